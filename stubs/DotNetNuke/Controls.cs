// Stand-in for DNN's label control and rich-text editor (DotNetNuke.UI.*): a plain label with its help text,
// and a text area whose posted value comes back as Value.
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DotNetNuke.UI.UserControls
{
    public class LabelControl : UserControl
    {
        public string Text { get; set; }
        public string ControlName { get; set; }
        public string HelpText { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            Control target = string.IsNullOrEmpty(ControlName) || Parent == null ? null : Parent.FindControl(ControlName);
            writer.Write("<label{0} title=\"{1}\">{2}</label>", target == null ? string.Empty : " for=\"" + target.ClientID + "\"",
                HttpUtility.HtmlAttributeEncode(HelpText ?? string.Empty), Text);
        }
    }
}

namespace DotNetNuke.UI.WebControls
{
    public class DNNRichTextEditControl : WebControl, IPostBackDataHandler
    {
        /// <summary>
        /// Renders a plain textarea, unlike DNN, whose control hosts the site's rich-text editor.
        /// </summary>
        public DNNRichTextEditControl() : base(HtmlTextWriterTag.Textarea)
        {
        }

        public object Value
        {
            get { return ViewState["Value"]; }
            set { ViewState["Value"] = value; }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.WriteEncodedText(Value == null ? string.Empty : Value.ToString());
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            if (posted == null || posted == (Value as string))
            {
                return false;
            }
            Value = posted;
            return true;
        }

        public void RaisePostDataChangedEvent()
        {
        }
    }
}
