namespace StatusWebWebsite.Views.Status
{
    public partial class JobFilter
    {
        protected global::Telerik.Web.UI.RadAjaxManagerProxy RadAjaxManagerProxy1;

        protected global::System.Web.UI.WebControls.Panel panelPage;

        protected global::Telerik.Web.UI.RadTextBox txtJobFilters;

        protected global::Telerik.Web.UI.RadTextBox txtGroupFilters;

        protected global::StatusWebWebsite.Controls.WebErrorMessage WebErrorMessage;

        protected global::Telerik.Web.UI.RadButton btnCancel;

        protected global::Telerik.Web.UI.RadButton btnClearFilter;

        protected global::Telerik.Web.UI.RadButton btnSave;
    }
}
