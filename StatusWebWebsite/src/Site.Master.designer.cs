namespace StatusWebWebsite
{
    public partial class Site
    {
        protected global::System.Web.UI.HtmlControls.HtmlTitle Title1;

        protected global::System.Web.UI.HtmlControls.HtmlMeta MetaDescription;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder head;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;

        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;

        protected global::Telerik.Web.UI.RadAjaxLoadingPanel panelLoading;

        protected global::Telerik.Web.UI.RadSkinManager RadSkinManager1;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolder1;

        protected global::System.Web.UI.WebControls.Literal lblOrgName;

        protected global::System.Web.UI.WebControls.Literal lblCopyYears;
    }
}
