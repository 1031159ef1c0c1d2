using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace StatusWebWebsite.Controls
{
    /// <summary>
    /// The error panel of the pages (~/Controls/WebErrorMessage.ascx): shown while it has text.
    /// </summary>
    public partial class WebErrorMessage : UserControl
    {
        protected Telerik.Web.UI.RadButton btnClose;
        protected Panel panelButton;
        protected Panel panelError;

        /// <summary>The error text, as HTML.</summary>
        public string Text { get; set; }

        protected override void OnPreRender(EventArgs e)
        {
            panelError.Visible = !String.IsNullOrEmpty(Text);
            base.OnPreRender(e);
        }
    }
}
