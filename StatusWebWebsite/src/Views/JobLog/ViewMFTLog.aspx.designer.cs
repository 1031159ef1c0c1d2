namespace StatusWebWebsite.Views.JobLog
{
  public partial class ViewMFTLog
  {
    protected global::Telerik.Web.UI.RadAjaxManagerProxy RadAjaxManagerProxy1;

    protected global::System.Web.UI.WebControls.Panel panelPage;

    protected global::System.Web.UI.WebControls.Literal lblLogHeader;

    protected global::Telerik.Web.UI.RadComboBox comboJobs;

    protected global::System.Web.UI.WebControls.CheckBox chkShowDetails;

    protected global::System.Web.UI.WebControls.CheckBox chkShowTrace;

    protected global::Telerik.Web.UI.RadTextBox txtFileName;

    protected global::System.Web.UI.WebControls.CheckBox chkShowAdds;

    protected global::System.Web.UI.WebControls.CheckBox chkShowReplaces;

    protected global::System.Web.UI.WebControls.CheckBox chkShowDeletes;

    protected global::System.Web.UI.WebControls.CheckBox chkShowAlters;

    protected global::Telerik.Web.UI.RadDateTimePicker dateLowDate;

    protected global::Telerik.Web.UI.RadDateTimePicker dateHighDate;

    protected global::Telerik.Web.UI.RadButton btnRefresh;

    protected global::System.Web.UI.WebControls.Panel panelSegments;

    protected global::System.Web.UI.WebControls.Panel panelSegments2;

    protected global::System.Web.UI.WebControls.Literal lblRecordCount;

    protected global::Telerik.Web.UI.RadComboBox comboSegments;

    protected global::StatusWebWebsite.Controls.WebErrorMessage WebErrorMessage;

    protected global::Telerik.Web.UI.RadGrid gridLog;

    protected global::Telerik.Web.UI.RadButton btnExportExcel;

    protected global::Telerik.Web.UI.RadButton btnExportCSV;
  }
}
