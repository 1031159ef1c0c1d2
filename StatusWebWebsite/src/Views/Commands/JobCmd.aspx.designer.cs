namespace StatusWebWebsite.Views.Commands
{
    public partial class JobCmd
    {
        protected global::System.Web.UI.WebControls.Panel panelPage;

        protected global::System.Web.UI.WebControls.Literal lblParams;

        protected global::System.Web.UI.WebControls.Literal lblJobName;

        protected global::Telerik.Web.UI.RadRadioButtonList radioList;

        protected global::System.Web.UI.WebControls.Panel panelSchedulerList;

        protected global::Telerik.Web.UI.RadComboBox comboSchedulers;

        protected global::System.Web.UI.WebControls.Panel panelPrompt;

        protected global::System.Web.UI.WebControls.Literal lblPrompt;

        protected global::Telerik.Web.UI.RadTextBox txtPrompt;

        protected global::Telerik.Web.UI.RadButton btnExecute;

        protected global::Telerik.Web.UI.RadButton btnCancel;

        protected global::StatusWebWebsite.Controls.WebErrorMessage WebErrorMessage;

        protected global::Telerik.Web.UI.RadCodeBlock RadCodeBlock1;
    }
}
