/*
 * Builds HTML snippets for the event manager's registration and payment views, and handles saving
 * and deleting e-mail template files. Both GetPaymentInfo overloads parse the payment XML, take a
 * localized template that contains angle-bracket tokens, and swap each token for a value from the
 * XML. Amounts are read from the XML in invariant format and written out with FormatCulture. The
 * overload that takes an EventPayment also fills the edit boxes of tblEditPaymentData. The
 * template handlers write and delete .html files in one folder, rebuild ddlEmailTemplate from
 * disk, and load the selected file into the content box.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;
using System.Globalization;
using System.IO;
using System.Linq;
using EvriRen.Modules.LanraVexNews.Events;
using EvriRen.Modules.LanraVexnews.Library;
using System.Xml.Linq;
using DotNetNuke.Services.Localization;
using System.Collections.Generic;
using EvriRen.Modules.LanraVexNews.Users;
using SettingsController = EvriRen.Modules.LanraVexNews.Controllers.SettingsController;

namespace EvriRen.Modules.LanraVexNews
{
    public partial class EventManager : AdminModuleBase
    {
        /// <summary>
        /// Get payment data
        /// </summary>
        protected string GetPaymentInfo(object Id, object SubTotal, object Discount, object TaxValue, object EstimatedTotal, object PaymentStatus, object PaymentXML)
        {
            // An empty Id stands for a row with no payment, so nothing is shown for it.
            if (string.IsNullOrEmpty(Id.ToString()))
            {
                return string.Empty;
            }
            else
            {
                // XDocument.Parse throws on malformed XML, so PaymentXML must hold a full document
                // with a root element.
                XDocument doc = XDocument.Parse(PaymentXML.ToString());

                // The template comes from the resource key "PaymentStatus". The angle-bracket
                // tokens in it are replaced step by step below.
                string result = Localization.GetString("PaymentStatus", LocalResourceFile);
                
                //Fallback
                if (string.IsNullOrEmpty(result))
                {
                    // The fallback shows each amount with the currency code.
                    result = "<b>Subtotal:</b> <sub_total><currency>, <b>Discount: </b> <discount> <currency>, <b>Tax: </b> <tax_value> <currency>, <b>Estimated total:</b> <grand_total> <currency>";
                }

                // A token is replaced only when the template contains it, so a localized template
                // may leave any token out. String.Replace replaces every occurrence, so a token
                // used twice, like <currency> in the fallback, is filled each time.
                if (result.Contains("<currency>"))
                {
                    result = result.Replace("<currency>", doc.Root.Element("currency").Value);
                }

                if (result.Contains("<status>"))
                {
                    // The stored status is converted to a byte and cast to payment_status. Enum
                    // ToString gives the member name, or the bare number when no member has that
                    // value.
                    result = result.Replace("<status>", ((payment_status)Convert.ToByte(PaymentStatus)).ToString());
                }

                if (result.Contains("<tax>"))
                {
                    if (doc.Root.Element("tax_value") != null)
                    {
                        // <tax> reads a tax_value directly under the root, not the one under
                        // payment_data. It treats that value as a fraction and shows a whole
                        // percent using the current culture, so "0.19" becomes "19".
                        result = result.Replace("<tax>", (Convert.ToDecimal(doc.Root.Element("tax_value").Value, CultureInfo.InvariantCulture) * 100).ToString(@"n0"));
                    }
                    else
                    {
                        result = result.Replace("<tax>", "0");
                    }
                }

                if (result.Contains("<sub_total>"))
                {
                    if (doc.Root.Element("payment_data").Element("subtotal") != null)
                    {
                        // XML amounts use invariant format with a "." decimal point and are shown
                        // in FormatCulture with two decimals, so "1234.5" shows as "1,234.50"
                        // under en-US. The &nbsp; supplies the space the fallback template lacks
                        // between <sub_total> and <currency>.
                        result = result.Replace("<sub_total>", string.Format(FormatCulture, "{0:n2}", Convert.ToDecimal(doc.Root.Element("payment_data").Element("subtotal").Value, CultureInfo.InvariantCulture)) + "&nbsp;");
                    }
                    else
                    {
                        // A missing element shows as zero in the same two-decimal format, for
                        // example "0.00".
                        result = result.Replace("<sub_total>", string.Format(FormatCulture, "{0:n2}", 0) + "&nbsp;");
                    }
                }

                if (result.Contains("<discount>"))
                {
                    if (doc.Root.Element("payment_data").Element("discount") != null)
                    {
                        result = result.Replace("<discount>", string.Format(FormatCulture, "{0:n2}", Convert.ToDecimal(doc.Root.Element("payment_data").Element("discount").Value, CultureInfo.InvariantCulture)));
                    }
                    else
                    {
                        result = result.Replace("<discount>", string.Format(FormatCulture, "{0:n2}", 0));
                    }
                }

                if (result.Contains("<tax_value>"))
                {
                    if (doc.Root.Element("payment_data").Element("tax_value") != null)
                    {
                        result = result.Replace("<tax_value>", string.Format(FormatCulture, "{0:n2}", Convert.ToDecimal(doc.Root.Element("payment_data").Element("tax_value").Value, CultureInfo.InvariantCulture)));
                    }
                    else
                    {
                        result = result.Replace("<tax_value>", string.Format(FormatCulture, "{0:n2}", 0));
                    }
                }

                if (result.Contains("<grand_total>"))
                {
                    if (doc.Root.Element("payment_data").Element("estimated_total") != null)
                    {
                        result = result.Replace("<grand_total>", string.Format(FormatCulture, "{0:n2}", Convert.ToDecimal(doc.Root.Element("payment_data").Element("estimated_total").Value, CultureInfo.InvariantCulture)));
                    }
                    else
                    {
                        result = result.Replace("<grand_total>", string.Format(FormatCulture, "{0:n2}", 0)); 
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Get payment data
        /// </summary>
        protected string GetPaymentInfo(EventPayment eventPayment)
        {
            // A null payment shows nothing and leaves the edit table's visibility unchanged.
            if (eventPayment == null)
            {
                return string.Empty;
            }
            else
            {
                XDocument PaymentData = XDocument.Parse(eventPayment.PaymentXML.ToString());

                // Only completed USD payments open the edit table. For every other payment the
                // table is hidden.
                if (PaymentData.Root.Element("currency").Value == "USD" && PaymentData.Root.Element("status").Value == "Completed")
                {
                    // If any read below fails, the catch hides the table again, so a partly filled
                    // edit form is not shown.
                    try
                    {
                        tblEditPaymentData.Visible = true;

                        if (PaymentData.Root.Element("payment_data").Element("tax_value") != null)
                        {
                            // The text boxes get the raw XML text in invariant format, not the
                            // FormatCulture display form used in the returned HTML.
                            tbTaxValue.Text = PaymentData.Root.Element("payment_data").Element("tax_value").Value;
                        }
                        else
                        {
                            tbTaxValue.Text = "0";
                        }

                        if (PaymentData.Root.Element("payment_data").Element("subtotal") != null)
                        {
                            tbEditSubtotal.Text = PaymentData.Root.Element("payment_data").Element("subtotal").Value;
                        }
                        else
                        {
                            tbEditSubtotal.Text = "0";
                        }

                        if (PaymentData.Root.Element("payment_data").Element("discount") != null)
                        {
                            tbDiscount.Text = PaymentData.Root.Element("payment_data").Element("discount").Value;
                        }
                        else
                        {
                            tbDiscount.Text = "0";
                        }

                        if (PaymentData.Root.Element("payment_data").Element("estimated_total") != null)
                        {
                            tbEstimatedTotal.Text = PaymentData.Root.Element("payment_data").Element("estimated_total").Value;
                        }
                        else
                        {
                            tbEstimatedTotal.Text = "0";
                        }
                    }
                    catch
                    {
                        tblEditPaymentData.Visible = false;
                    }
                }
                else
                {
                    tblEditPaymentData.Visible = false;
                }

                // This overload reads the resource key "paymentData". The token replacement that
                // follows matches the first overload, except that <status> is not handled here.
                string result = Localization.GetString("paymentData", LocalResourceFile);
                
                //Fallback
                if (string.IsNullOrEmpty(result))
                {
                    result = "<b>Subtotal:</b> <sub_total><currency>, <b>Discount: </b> <discount> <currency>, <b>Tax: </b> <tax_value> <currency>, <b>Estimated total:</b> <grand_total> <currency>";
                }

                if (result.Contains("<currency>"))
                {
                    result = result.Replace("<currency>", PaymentData.Root.Element("currency").Value);
                }

                if (result.Contains("<tax>"))
                {
                    // As in the first overload, <tax> reads the root-level tax_value and shows it
                    // multiplied by 100.
                    if (PaymentData.Root.Element("tax_value") != null)
                    {
                        result = result.Replace("<tax>", (Convert.ToDecimal(PaymentData.Root.Element("tax_value").Value, CultureInfo.InvariantCulture) * 100).ToString(@"n0"));
                    }
                    else
                    {
                        result = result.Replace("<tax>", "0");
                    }
                }

                if (result.Contains("<sub_total>"))
                {
                    if (PaymentData.Root.Element("payment_data").Element("subtotal") != null)
                    {
                        result = result.Replace("<sub_total>", string.Format(FormatCulture, "{0:n2}", Convert.ToDecimal(PaymentData.Root.Element("payment_data").Element("subtotal").Value, CultureInfo.InvariantCulture)) + "&nbsp;");
                    }
                    else
                    {
                        result = result.Replace("<sub_total>", string.Format(FormatCulture, "{0:n2}", 0) + "&nbsp;");
                    }
                }

                if (result.Contains("<discount>"))
                {
                    if (PaymentData.Root.Element("payment_data").Element("discount") != null)
                    {
                        result = result.Replace("<discount>", string.Format(FormatCulture, "{0:n2}", Convert.ToDecimal(PaymentData.Root.Element("payment_data").Element("discount").Value, CultureInfo.InvariantCulture)));
                    }
                    else
                    {
                        result = result.Replace("<discount>", string.Format(FormatCulture, "{0:n2}", 0));
                    }
                }

                if (result.Contains("<tax_value>"))
                {
                    if (PaymentData.Root.Element("payment_data").Element("tax_value") != null)
                    {
                        result = result.Replace("<tax_value>", string.Format(FormatCulture, "{0:n2}", Convert.ToDecimal(PaymentData.Root.Element("payment_data").Element("tax_value").Value, CultureInfo.InvariantCulture)));
                    }
                    else
                    {
                        result = result.Replace("<tax_value>", string.Format(FormatCulture, "{0:n2}", 0));
                    }
                }

                if (result.Contains("<grand_total>"))
                {
                    if (PaymentData.Root.Element("payment_data").Element("estimated_total") != null)
                    {
                        result = result.Replace("<grand_total>", string.Format(FormatCulture, "{0:n2}", Convert.ToDecimal(PaymentData.Root.Element("payment_data").Element("estimated_total").Value, CultureInfo.InvariantCulture)));
                    }
                    else
                    {
                        result = result.Replace("<grand_total>", string.Format(FormatCulture, "{0:n2}", 0));
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Get moderated status
        /// </summary>
        protected string GetModerated(object RegistrationApproval)
        {
            // True shows the yes label and false shows the no label, each after the localized
            // moderated caption.
            return "<br />" + moderated + ": " + (Convert.ToBoolean(RegistrationApproval) ? yes : no);
        }

        /// <summary>
        /// Get Active registration status
        /// </summary>
        protected string GetActiveRegistration(object DisableFurtherRegistration)
        {
            // The mapping is inverted: when further registration is disabled, the
            // active-registration line reads no.
            return "<br />" + activeReg + ": " + (Convert.ToBoolean(DisableFurtherRegistration) ? no : yes);
        }

        /// <summary>
        /// Get count of attendees waiting for approval
        /// </summary>
        protected string GetApproveAttendeeCount(object ApproveAttendeeCount)
        {
            // The count is added unformatted. The &nbsp; keeps the caption and the number on one
            // line.
            return "<br />" + waitingForApproval + ":&nbsp;" + ApproveAttendeeCount.ToString();
        }

        /// <summary>
        /// Get registration date
        /// </summary>
        protected string GetRegistrationDate(DateTime RegistrationDate)
        {
            // The date is formatted by GetFormatedDate, not by the culture directly.
            return "<br />" + registrationDate + ": " + GetFormatedDate(RegistrationDate);
        }

        /// <summary>
        /// Gets user full name 
        /// </summary>
        protected string GetUserFullName(object FirstName, object LastName)
        {
            // The names are joined with one space, so an empty last name leaves a trailing space.
            return FirstName.ToString() + " " + LastName.ToString();
        }

        /// <summary>
        /// Save EmailTemplate
        /// </summary>
        protected void btnSaveEmailTemplate_Click(object sender, EventArgs e)
        {
            // The checks run in order, and the first one that fails shows a red message and
            // returns before anything is written.
            if (tbxEmailTemplateContent.Text.Trim().Length == 0)
            {
                lblSaveEmailTemplateInfo.CssClass = "NormalRed";
                lblSaveEmailTemplateInfo.Text = Localization.GetString("AddEmailContent", LocalResourceFile);
                return;
            }
            else if (string.IsNullOrEmpty(tbxTemplateName.Text.Trim()))
            {
                lblSaveEmailTemplateInfo.CssClass = "NormalRed";
                lblSaveEmailTemplateInfo.Text = Localization.GetString("AddEmailName", LocalResourceFile);
                return;
            }
            else if (tbxTemplateName.Text.Trim().IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
            {
                lblSaveEmailTemplateInfo.CssClass = "NormalRed";
                lblSaveEmailTemplateInfo.Text = Localization.GetString("AddValidEmailName", LocalResourceFile);
                return;
            }
            else if (tbxTemplateName.Text.Trim().Length > 100)
            {
                lblSaveEmailTemplateInfo.CssClass = "NormalRed";
                lblSaveEmailTemplateInfo.Text = Localization.GetString("AddValidEmailNameLength", LocalResourceFile);
                return;
            }

            // The control path is lowercased and every "/module" is removed, so
            // "/DesktopModules/News/Module" becomes "/desktopmodules/news". The templates
            // subfolder from the module settings is then added, and the path ends with a slash.
            string path = Server.MapPath(_ControlPath.ToLower().Replace("/module", "") + @"/Containers/default/" + ModuleSettings().TemplatesFolderDetails + "/");
            // Any extension the user typed is dropped and ".html" is always used, so
            // "Email-Invite.txt" is saved as "Email-Invite.html".
            string fileName = Path.GetFileNameWithoutExtension(tbxTemplateName.Text.Trim());
            string extension = ".html";

            try
            {
                // An existing file with the same name is overwritten. A write error, such as a
                // missing templates folder, is shown and keeps the typed text in the box.
                File.WriteAllText(path + fileName + extension, tbxEmailTemplateContent.Text.Trim()); 
            }
            catch
            {
                lblSaveEmailTemplateInfo.CssClass = "NormalRed";
                lblSaveEmailTemplateInfo.Text = Localization.GetString("SaveEmailTemplateFailed", LocalResourceFile);
                return;
            }

            // The content box is cleared once the template is written.
            ddlEmailTemplate.Items.Clear();

            tbxEmailTemplateContent.Text = string.Empty;

            // The list is rebuilt from disk, so it shows the saved file and any other matching
            // files in the folder.
            DirectoryInfo dir = new DirectoryInfo(path);

            if (dir.Exists)
            {
                string[] folderFiles = Directory.GetFiles(path, "*.html");
                // The "Email" test is case-insensitive and runs on the full path from GetFiles. A
                // saved name without "Email" therefore stays out of the list unless the folder
                // path itself contains that word.
                List<string> addFolderFiles = folderFiles.Where(x => x.IndexOf("Email", StringComparison.OrdinalIgnoreCase) > -1).ToList();

                foreach (string addFolderFile in addFolderFiles)
                {
                    // As with the theme templates, the value is the path from "Containers/" on, so
                    // GetEmailTemplate finds the file under the module folder.
                    ddlEmailTemplate.Items.Add(new ListItem(Path.GetFileName(addFolderFile), addFolderFile.Replace('\\', '/').Substring(addFolderFile.Replace('\\', '/').IndexOf("Containers/"))));
                }

                // After the rebuild, the DropDownList selects its first item, so the box shows
                // that file's text, which may not be the file just saved.
                if (ddlEmailTemplate.Items.Count > 0)
                {
                    tbxEmailTemplateContent.Text = GetEmailTemplate(ddlEmailTemplate.SelectedValue);
                }
            }
        }

        /// <summary>
        /// Deletes the chosen template from the folder the save writes to, and drops it from the list.
        /// </summary>
        protected void btnDeleteEmailTemplate_Click(object sender, EventArgs e)
        {
            // Path.GetFileName keeps only the file name from the stored "Containers/..." value and
            // joins it to the same folder the save writes to. With an empty list, the value is
            // empty and the path names the folder itself. File.Exists is false for a directory, so
            // nothing is deleted.
            string file = Server.MapPath(_ControlPath.ToLower().Replace("/module", "") + @"/Containers/default/" + ModuleSettings().TemplatesFolderDetails + "/") + Path.GetFileName(ddlEmailTemplate.SelectedValue);
            if (File.Exists(file))
            {
                File.Delete(file);
                // The item is removed only after the file is gone, so a missing file leaves the
                // list unchanged.
                ddlEmailTemplate.Items.Remove(ddlEmailTemplate.SelectedItem);
            }
        }

        /// <summary>
        /// Sets visible SendingTime
        /// </summary>
        protected void rblSendingTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only the option with value "1" shows the sending-time panel. Any other choice hides
            // it.
            divSendingTime.Visible = rblSendingTime.SelectedValue == "1";
        }

        /// <summary>
        /// Before select event  
        /// </summary>
        protected void odsGetPostSettings_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
        {
            // Cancelling the select means the data source runs no query for a user without access,
            // and the bound control gets no rows.
            if (!CanAccess)
            {
                e.Cancel = true;
            }
        }
    }
}
