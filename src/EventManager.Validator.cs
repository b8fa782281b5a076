/*
 * Builds one ASP.NET validator for a form field from a DataRow of validator settings, choosing the
 * kind by a numeric type code: 5 gives a regular-expression check, 4 an integer check and 1 a
 * decimal check. Each kind reads the same row columns and joins the "EM_ControlsEdit_Details"
 * group, so it fires only for controls in that group.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Security;
using System.Data;
using EvriRen.Modules.LanraVexnews.Library;
namespace EvriRen.Modules.LanraVexNews
{
    public partial class EventManager : AdminModuleBase
    {
        /// <summary>
        /// Any other type code, such as 2 or 3, matches no branch and returns null.
        /// </summary>
        private Control CreateValidator(int type, DataRow row, string valControlIDs)
        {

            if (type == 5)
            {
                RegularExpressionValidator validator = new RegularExpressionValidator();
                // Each kind adds its own prefix to the ID, so ValidatorID 7 gives
                // "RegularExpressionValidator7", "CompareValidatorINT7" or
                // "CompareValidatorDOUBLE7" without clashing.
                validator.ID = "RegularExpressionValidator" + row["ValidatorID"].ToString();
                validator.ControlToValidate = valControlIDs;
                // Dynamic display takes up no page space until the message is shown.
                validator.Display = ValidatorDisplay.Dynamic;
                validator.ErrorMessage = row["ErrorMessage"].ToString();
                // Convert.ToBoolean throws if the column holds DBNull.
                validator.SetFocusOnError = Convert.ToBoolean((row["SetFocusOnError"]));
                validator.ValidationGroup = "EM_ControlsEdit_Details";
                validator.ValidationExpression = "<validation-expression>";

                return validator;
            }
            else if (type == 4)
            {
                CompareValidator validator = new CompareValidator();
                // ValidatorID keeps IDs unique when several fields use the same code. IDs hold no
                // parentheses, as the client script uses them as variable names.
                validator.ID = "CompareValidatorINT" + row["ValidatorID"].ToString();
                validator.ControlToValidate = valControlIDs;
                validator.Display = ValidatorDisplay.Dynamic;
                validator.ErrorMessage = row["ErrorMessage"].ToString();
                validator.SetFocusOnError = Convert.ToBoolean((row["SetFocusOnError"]));
                // DataTypeCheck only tests that the text parses as the type, and an empty field is
                // not checked, so it passes.
                validator.Operator = ValidationCompareOperator.DataTypeCheck;
                validator.Type = ValidationDataType.Integer;
                validator.ValidationGroup = "EM_ControlsEdit_Details";

                return validator;
            }
            if (type == 1)
            {
                CompareValidator validator = new CompareValidator();
                validator.ID = "CompareValidatorDOUBLE" + row["ValidatorID"].ToString();
                validator.ControlToValidate = valControlIDs;
                validator.Display = ValidatorDisplay.Dynamic;
                validator.ErrorMessage = row["ErrorMessage"].ToString();
                validator.SetFocusOnError = Convert.ToBoolean((row["SetFocusOnError"]));
                validator.Operator = ValidationCompareOperator.DataTypeCheck;
                // The "DOUBLE" check uses the Double data type, so a decimal with any number of
                // fraction digits, e.g. 1.2345, passes.
                validator.Type = ValidationDataType.Double;
                validator.ValidationGroup = "EM_ControlsEdit_Details";

                return validator;
            }
            return null;
        }
    }
}
