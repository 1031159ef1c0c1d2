namespace StatusWebWebsite.Views.Alerts
{
    public partial class ViewAlerts
    {
        protected global::Telerik.Web.UI.RadAjaxManagerProxy RadAjaxManagerProxy1;
        protected global::System.Web.UI.WebControls.Panel panelPage;
        protected global::System.Web.UI.WebControls.Literal lblJobName;
        protected global::System.Web.UI.WebControls.Literal lblServer;
        protected global::System.Web.UI.WebControls.CheckBox chkIncludeResolved;
        protected global::System.Web.UI.WebControls.CheckBox chkOnlyLastExec;
        protected global::Telerik.Web.UI.RadDateTimePicker timeLow;
        protected global::Telerik.Web.UI.RadDateTimePicker timeHigh;
        protected global::Telerik.Web.UI.RadButton btnRefresh;
        protected global::Telerik.Web.UI.RadButton btnCheckAllRetry;
        protected global::Telerik.Web.UI.RadButton btnCheckAllResolved;
        protected global::Telerik.Web.UI.RadButton btnPerformActions;
        protected global::StatusWebWebsite.Controls.WebErrorMessage WebErrorMessage;
        protected global::Telerik.Web.UI.RadGrid gridAlerts;
    }
}
