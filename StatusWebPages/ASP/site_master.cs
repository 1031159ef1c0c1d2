/*
 * Builds the control tree for the site's master page and the factory that creates it. The page is
 * an HTML document whose head holds fixed title, meta and link tags plus a head placeholder, and
 * whose body form holds the Telerik script, ajax, loading-panel and skin managers, the main
 * content placeholder and two footer literals. Most builder methods ask
 * HttpRuntime.WebObjectActivator for an instance when one is registered and otherwise construct
 * the control directly. FrameworkInitialize starts the build through __BuildControlTree, which
 * calls the head and form builders; those call the per-control builders and add the results in a
 * fixed order. The form renders through __Renderform1, which picks children by position, so the
 * add order in __BuildControlform1 and the indexes there must stay in step.
 */
namespace __ASP {
    using System;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;
    
    
    /// <summary>
    /// Holds only a static creation routine; the private constructor blocks instances.
    /// </summary>
    internal class FastObjectFactory_app_web_f3xz0d20 {
        private FastObjectFactory_app_web_f3xz0d20() {
        }

        /// <summary>
        /// Lets a registered activator, such as a dependency-injection container, supply the
        /// master; otherwise builds it with new. The result is typed as object, so whoever calls
        /// this must cast it.
        /// </summary>
        private static object Create_ASP_site_master() {
            System.IServiceProvider wao = System.Web.HttpRuntime.WebObjectActivator;
            if ((wao != null)) {
                return wao.GetService(typeof(ASP.site_master));
            }
            else {
                return new ASP.site_master();
            }
        }
    }
}
namespace ASP {
    
    
    /// <summary>
    /// Control members assigned below, such as Title1, head and form1, are not declared in this
    /// class, so they come from StatusWebWebsite.Site or its bases.
    /// </summary>
    public class site_master : StatusWebWebsite.Site {
        
        /// <summary>
        /// Template a content page supplies for the head placeholder. It stays null until set
        /// through Template_head or read from ContentTemplates in __BuildControlhead.
        /// </summary>
        private System.Web.UI.ITemplate __Template_head;

        private System.Web.UI.ITemplate __Template_ContentPlaceHolder1;

        private static bool __initialized;
        
        [System.Diagnostics.DebuggerNonUserCode()]
        public site_master() {
            // Records where the master lives in the application, which the framework uses when
            // resolving this control's relative paths.
            this.AppRelativeVirtualPath = "~/Site.Master";
            if ((__initialized == false)) {
                __initialized = true;
            }
            // Registers the names of the two placeholders this master offers, so content pages can
            // target them.
            this.ContentPlaceHolders.Add("head");
            this.ContentPlaceHolders.Add("contentplaceholder1");
        }
        
        /// <summary>
        /// Typed view of the request's profile. The explicit cast throws InvalidCastException if
        /// the profile object is another type, and Context must be non-null.
        /// </summary>
        protected System.Web.Profile.DefaultProfile Profile {
            get {
                return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
            }
        }
        
        /// <summary>
        /// Typed view of the application object. The cast throws InvalidCastException if the
        /// running application class is not global_asax.
        /// </summary>
        protected global_asax ApplicationInstance {
            get {
                return ((global_asax)(this.Context.ApplicationInstance));
            }
        }
        
        /// <summary>
        /// TemplateInstance.Single declares that the template is instantiated exactly once, which
        /// lets controls declared in it be exposed as members of the page.
        /// </summary>
        [System.Web.UI.TemplateContainer(typeof(StatusWebWebsite.Site))]
        [System.Web.UI.TemplateInstanceAttribute(System.Web.UI.TemplateInstance.Single)]
        public virtual System.Web.UI.ITemplate Template_head {
            get {
                return this.__Template_head;
            }
            set {
                this.__Template_head = value;
            }
        }
        
        [System.Web.UI.TemplateContainer(typeof(StatusWebWebsite.Site))]
        [System.Web.UI.TemplateInstanceAttribute(System.Web.UI.TemplateInstance.Single)]
        public virtual System.Web.UI.ITemplate Template_ContentPlaceHolder1 {
            get {
                return this.__Template_ContentPlaceHolder1;
            }
            set {
                this.__Template_ContentPlaceHolder1 = value;
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.HtmlControls.HtmlTitle __BuildControlTitle1() {
            System.Web.UI.HtmlControls.HtmlTitle @__ctrl;
            if ((System.Web.HttpRuntime.WebObjectActivator != null)) {
                @__ctrl = ((System.Web.UI.HtmlControls.HtmlTitle)(System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(System.Web.UI.HtmlControls.HtmlTitle))));
            }
            else {
                @__ctrl = new System.Web.UI.HtmlControls.HtmlTitle();
            }
            this.Title1 = @__ctrl;
            @__ctrl.ID = "Title1";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.HtmlControls.HtmlMeta __BuildControl__control3() {
            System.Web.UI.HtmlControls.HtmlMeta @__ctrl;
            if ((System.Web.HttpRuntime.WebObjectActivator != null)) {
                @__ctrl = ((System.Web.UI.HtmlControls.HtmlMeta)(System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(System.Web.UI.HtmlControls.HtmlMeta))));
            }
            else {
                @__ctrl = new System.Web.UI.HtmlControls.HtmlMeta();
            }
            ((System.Web.UI.IAttributeAccessor)(@__ctrl)).SetAttribute("charset", "utf-8");
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.HtmlControls.HtmlMeta __BuildControl__control4() {
            System.Web.UI.HtmlControls.HtmlMeta @__ctrl;
            if ((System.Web.HttpRuntime.WebObjectActivator != null)) {
                @__ctrl = ((System.Web.UI.HtmlControls.HtmlMeta)(System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(System.Web.UI.HtmlControls.HtmlMeta))));
            }
            else {
                @__ctrl = new System.Web.UI.HtmlControls.HtmlMeta();
            }
            ((System.Web.UI.IAttributeAccessor)(@__ctrl)).SetAttribute("http-equiv", "X-UA-Compatible");
            @__ctrl.Content = "IE=edge";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.HtmlControls.HtmlMeta __BuildControlMetaDescription() {
            System.Web.UI.HtmlControls.HtmlMeta @__ctrl;
            if ((System.Web.HttpRuntime.WebObjectActivator != null)) {
                @__ctrl = ((System.Web.UI.HtmlControls.HtmlMeta)(System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(System.Web.UI.HtmlControls.HtmlMeta))));
            }
            else {
                @__ctrl = new System.Web.UI.HtmlControls.HtmlMeta();
            }
            // Among the head's meta tags, only this one gets an ID and a member reference, so its
            // Content can be replaced at run time. The others are anonymous.
            this.MetaDescription = @__ctrl;
            @__ctrl.ID = "MetaDescription";
            @__ctrl.Name = "Description";
            @__ctrl.Content = "SureSync Status Web";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.HtmlControls.HtmlMeta __BuildControl__control5() {
            System.Web.UI.HtmlControls.HtmlMeta @__ctrl;
            if ((System.Web.HttpRuntime.WebObjectActivator != null)) {
                @__ctrl = ((System.Web.UI.HtmlControls.HtmlMeta)(System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(System.Web.UI.HtmlControls.HtmlMeta))));
            }
            else {
                @__ctrl = new System.Web.UI.HtmlControls.HtmlMeta();
            }
            ((System.Web.UI.IAttributeAccessor)(@__ctrl)).SetAttribute("http-equiv", "imagetoolbar");
            @__ctrl.Content = "no";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.HtmlControls.HtmlLink __BuildControl__control6() {
            System.Web.UI.HtmlControls.HtmlLink @__ctrl;
            if ((System.Web.HttpRuntime.WebObjectActivator != null)) {
                @__ctrl = ((System.Web.UI.HtmlControls.HtmlLink)(System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(System.Web.UI.HtmlControls.HtmlLink))));
            }
            else {
                @__ctrl = new System.Web.UI.HtmlControls.HtmlLink();
            }
            // This href is root-absolute rather than "~/", so the icon is always requested from
            // the site root. For example, an application under /status still fetches /favicon.ico.
            @__ctrl.Href = "/favicon.ico";
            ((System.Web.UI.IAttributeAccessor)(@__ctrl)).SetAttribute("rel", "icon");
            ((System.Web.UI.IAttributeAccessor)(@__ctrl)).SetAttribute("sizes", "any");
            ((System.Web.UI.IAttributeAccessor)(@__ctrl)).SetAttribute("type", "image/x-icon");
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.HtmlControls.HtmlMeta __BuildControl__control7() {
            System.Web.UI.HtmlControls.HtmlMeta @__ctrl;
            if ((System.Web.HttpRuntime.WebObjectActivator != null)) {
                @__ctrl = ((System.Web.UI.HtmlControls.HtmlMeta)(System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(System.Web.UI.HtmlControls.HtmlMeta))));
            }
            else {
                @__ctrl = new System.Web.UI.HtmlControls.HtmlMeta();
            }
            // Makes mobile browsers lay the page out at device width with no initial zoom.
            @__ctrl.Name = "viewport";
            @__ctrl.Content = "width=device-width, initial-scale=1.0";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.HtmlControls.HtmlLink __BuildControl__control8() {
            System.Web.UI.HtmlControls.HtmlLink @__ctrl;
            if ((System.Web.HttpRuntime.WebObjectActivator != null)) {
                @__ctrl = ((System.Web.UI.HtmlControls.HtmlLink)(System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(System.Web.UI.HtmlControls.HtmlLink))));
            }
            else {
                @__ctrl = new System.Web.UI.HtmlControls.HtmlLink();
            }
            // The "~/" href is resolved when the link renders, so it follows the application's
            // virtual directory instead of the site root.
            @__ctrl.Href = "~/Content/Windows7.min.css";
            ((System.Web.UI.IAttributeAccessor)(@__ctrl)).SetAttribute("rel", "stylesheet");
            ((System.Web.UI.IAttributeAccessor)(@__ctrl)).SetAttribute("type", "text/css");
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.HtmlControls.HtmlLink __BuildControl__control9() {
            System.Web.UI.HtmlControls.HtmlLink @__ctrl;
            if ((System.Web.HttpRuntime.WebObjectActivator != null)) {
                @__ctrl = ((System.Web.UI.HtmlControls.HtmlLink)(System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(System.Web.UI.HtmlControls.HtmlLink))));
            }
            else {
                @__ctrl = new System.Web.UI.HtmlControls.HtmlLink();
            }
            // This link comes after the Windows7 sheet, so for rules of equal specificity this
            // sheet wins.
            @__ctrl.Href = "~/Content/Site.min.css";
            ((System.Web.UI.IAttributeAccessor)(@__ctrl)).SetAttribute("rel", "stylesheet");
            ((System.Web.UI.IAttributeAccessor)(@__ctrl)).SetAttribute("type", "text/css");
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.ContentPlaceHolder __BuildControlhead() {
            System.Web.UI.WebControls.ContentPlaceHolder @__ctrl;
            if ((System.Web.HttpRuntime.WebObjectActivator != null)) {
                @__ctrl = ((System.Web.UI.WebControls.ContentPlaceHolder)(System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(System.Web.UI.WebControls.ContentPlaceHolder))));
            }
            else {
                @__ctrl = new System.Web.UI.WebControls.ContentPlaceHolder();
            }
            this.head = @__ctrl;
            @__ctrl.ID = "head";
            // When ContentTemplates is non-null, the field is overwritten even if the lookup
            // yields null. For example, a content page that fills only ContentPlaceHolder1 gets
            // the whitespace default here.
            if ((this.ContentTemplates != null)) {
                this.__Template_head = ((System.Web.UI.ITemplate)(this.ContentTemplates["head"]));
            }
            if ((this.__Template_head != null)) {
                this.InstantiateInContentPlaceHolder(@__ctrl, this.__Template_head);
            }
            else {
                System.Web.UI.IParserAccessor @__parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
                @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n    "));
            }
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.HtmlControls.HtmlHead __BuildControl__control2() {
            // The head is created directly with the tag name "head" rather than through the
            // activator. Each child is added right after it is built, and this add order is the
            // render order inside the head.
            System.Web.UI.HtmlControls.HtmlHead @__ctrl = new System.Web.UI.HtmlControls.HtmlHead("head");
            System.Web.UI.HtmlControls.HtmlTitle __ctrl1 = this.__BuildControlTitle1();
            System.Web.UI.IParserAccessor @__parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            @__parser.AddParsedSubObject(__ctrl1);
            System.Web.UI.HtmlControls.HtmlMeta __ctrl3 = this.__BuildControl__control3();
            @__parser.AddParsedSubObject(__ctrl3);
            System.Web.UI.HtmlControls.HtmlMeta __ctrl4 = this.__BuildControl__control4();
            @__parser.AddParsedSubObject(__ctrl4);
            System.Web.UI.HtmlControls.HtmlMeta __ctrl5 = this.__BuildControlMetaDescription();
            @__parser.AddParsedSubObject(__ctrl5);
            System.Web.UI.HtmlControls.HtmlMeta __ctrl6 = this.__BuildControl__control5();
            @__parser.AddParsedSubObject(__ctrl6);
            System.Web.UI.HtmlControls.HtmlLink __ctrl7 = this.__BuildControl__control6();
            @__parser.AddParsedSubObject(__ctrl7);
            System.Web.UI.HtmlControls.HtmlMeta __ctrl8 = this.__BuildControl__control7();
            @__parser.AddParsedSubObject(__ctrl8);
            System.Web.UI.HtmlControls.HtmlLink __ctrl9 = this.__BuildControl__control8();
            @__parser.AddParsedSubObject(__ctrl9);
            System.Web.UI.HtmlControls.HtmlLink __ctrl10 = this.__BuildControl__control9();
            @__parser.AddParsedSubObject(__ctrl10);
            // The placeholder is added last, so anything a content page puts in its head renders
            // after the site stylesheets and can override them.
            System.Web.UI.WebControls.ContentPlaceHolder __ctrl11 = this.__BuildControlhead();
            @__parser.AddParsedSubObject(__ctrl11);
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private void __BuildControl__control10(Telerik.Web.UI.CdnSettings @__ctrl) {
            @__ctrl.TelerikCdn = Telerik.Web.UI.TelerikCdnMode.Enabled;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private Telerik.Web.UI.RadScriptReference __BuildControl__control14() {
            Telerik.Web.UI.RadScriptReference @__ctrl = new Telerik.Web.UI.RadScriptReference();
            @__ctrl.Assembly = "Telerik.Web.UI";
            @__ctrl.Name = "Telerik.Web.UI.Common.Core.js";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private Telerik.Web.UI.RadScriptReference __BuildControl__control15() {
            Telerik.Web.UI.RadScriptReference @__ctrl = new Telerik.Web.UI.RadScriptReference();
            @__ctrl.Assembly = "Telerik.Web.UI";
            @__ctrl.Name = "Telerik.Web.UI.Common.jQuery.js";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private Telerik.Web.UI.RadScriptReference __BuildControl__control16() {
            Telerik.Web.UI.RadScriptReference @__ctrl = new Telerik.Web.UI.RadScriptReference();
            @__ctrl.Assembly = "Telerik.Web.UI";
            @__ctrl.Name = "Telerik.Web.UI.Common.jQueryInclude.js";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private void __BuildControl__control13(System.Web.UI.ScriptReferenceCollection @__ctrl) {
            Telerik.Web.UI.RadScriptReference __ctrl1 = this.__BuildControl__control14();
            @__ctrl.Add(__ctrl1);
            Telerik.Web.UI.RadScriptReference __ctrl2 = this.__BuildControl__control15();
            @__ctrl.Add(__ctrl2);
            Telerik.Web.UI.RadScriptReference __ctrl3 = this.__BuildControl__control16();
            @__ctrl.Add(__ctrl3);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private Telerik.Web.UI.ScriptReferenceGroup __BuildControl__control12() {
            Telerik.Web.UI.ScriptReferenceGroup @__ctrl = new Telerik.Web.UI.ScriptReferenceGroup();
            this.__BuildControl__control13(@__ctrl.Scripts);
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private void __BuildControl__control11(System.Collections.Generic.List<Telerik.Web.UI.ScriptReferenceGroup> @__ctrl) {
            Telerik.Web.UI.ScriptReferenceGroup __ctrl1 = this.__BuildControl__control12();
            @__ctrl.Add(__ctrl1);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private Telerik.Web.UI.RadScriptManager __BuildControlRadScriptManager1() {
            Telerik.Web.UI.RadScriptManager @__ctrl;
            if ((System.Web.HttpRuntime.WebObjectActivator != null)) {
                @__ctrl = ((Telerik.Web.UI.RadScriptManager)(System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(Telerik.Web.UI.RadScriptManager))));
            }
            else {
                @__ctrl = new Telerik.Web.UI.RadScriptManager();
            }
            this.RadScriptManager1 = @__ctrl;
            @__ctrl.ID = "RadScriptManager1";
            @__ctrl.AsyncPostBackTimeout = 3600;
            this.__BuildControl__control10(@__ctrl.CdnSettings);
            this.__BuildControl__control11(@__ctrl.Groups);
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private void __BuildControl__control17(Telerik.Web.UI.AjaxClientEvents @__ctrl) {
            @__ctrl.OnRequestStart = "SPIonAjaxRequestStart";
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private Telerik.Web.UI.RadAjaxManager __BuildControlRadAjaxManager1() {
            Telerik.Web.UI.RadAjaxManager @__ctrl;
            if ((System.Web.HttpRuntime.WebObjectActivator != null)) {
                @__ctrl = ((Telerik.Web.UI.RadAjaxManager)(System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(Telerik.Web.UI.RadAjaxManager))));
            }
            else {
                @__ctrl = new Telerik.Web.UI.RadAjaxManager();
            }
            this.RadAjaxManager1 = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this.Page);
            @__ctrl.ID = "RadAjaxManager1";
            @__ctrl.DefaultLoadingPanelID = "panelLoading";
            this.__BuildControl__control17(@__ctrl.ClientEvents);
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private Telerik.Web.UI.RadAjaxLoadingPanel __BuildControlpanelLoading() {
            Telerik.Web.UI.RadAjaxLoadingPanel @__ctrl;
            if ((System.Web.HttpRuntime.WebObjectActivator != null)) {
                @__ctrl = ((Telerik.Web.UI.RadAjaxLoadingPanel)(System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(Telerik.Web.UI.RadAjaxLoadingPanel))));
            }
            else {
                @__ctrl = new Telerik.Web.UI.RadAjaxLoadingPanel();
            }
            this.panelLoading = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this.Page);
            @__ctrl.ID = "panelLoading";
            System.Web.UI.IParserAccessor @__parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n        "));
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private Telerik.Web.UI.RadSkinManager __BuildControlRadSkinManager1() {
            Telerik.Web.UI.RadSkinManager @__ctrl;
            if ((System.Web.HttpRuntime.WebObjectActivator != null)) {
                @__ctrl = ((Telerik.Web.UI.RadSkinManager)(System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(Telerik.Web.UI.RadSkinManager))));
            }
            else {
                @__ctrl = new Telerik.Web.UI.RadSkinManager();
            }
            this.RadSkinManager1 = @__ctrl;
            @__ctrl.ID = "RadSkinManager1";
            @__ctrl.ShowChooser = false;
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.ContentPlaceHolder __BuildControlContentPlaceHolder1() {
            System.Web.UI.WebControls.ContentPlaceHolder @__ctrl;
            if ((System.Web.HttpRuntime.WebObjectActivator != null)) {
                @__ctrl = ((System.Web.UI.WebControls.ContentPlaceHolder)(System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(System.Web.UI.WebControls.ContentPlaceHolder))));
            }
            else {
                @__ctrl = new System.Web.UI.WebControls.ContentPlaceHolder();
            }
            this.ContentPlaceHolder1 = @__ctrl;
            @__ctrl.ID = "ContentPlaceHolder1";
            if ((this.ContentTemplates != null)) {
                this.__Template_ContentPlaceHolder1 = ((System.Web.UI.ITemplate)(this.ContentTemplates["ContentPlaceHolder1"]));
            }
            if ((this.__Template_ContentPlaceHolder1 != null)) {
                this.InstantiateInContentPlaceHolder(@__ctrl, this.__Template_ContentPlaceHolder1);
            }
            else {
                System.Web.UI.IParserAccessor @__parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
                @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n            "));
            }
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.Literal __BuildControllblOrgName() {
            System.Web.UI.WebControls.Literal @__ctrl;
            if ((System.Web.HttpRuntime.WebObjectActivator != null)) {
                @__ctrl = ((System.Web.UI.WebControls.Literal)(System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(System.Web.UI.WebControls.Literal))));
            }
            else {
                @__ctrl = new System.Web.UI.WebControls.Literal();
            }
            this.lblOrgName = @__ctrl;
            @__ctrl.ID = "lblOrgName";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.WebControls.Literal __BuildControllblCopyYears() {
            System.Web.UI.WebControls.Literal @__ctrl;
            if ((System.Web.HttpRuntime.WebObjectActivator != null)) {
                @__ctrl = ((System.Web.UI.WebControls.Literal)(System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(System.Web.UI.WebControls.Literal))));
            }
            else {
                @__ctrl = new System.Web.UI.WebControls.Literal();
            }
            this.lblCopyYears = @__ctrl;
            @__ctrl.ID = "lblCopyYears";
            return @__ctrl;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private System.Web.UI.HtmlControls.HtmlForm __BuildControlform1() {
            System.Web.UI.HtmlControls.HtmlForm @__ctrl;
            if ((System.Web.HttpRuntime.WebObjectActivator != null)) {
                @__ctrl = ((System.Web.UI.HtmlControls.HtmlForm)(System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(System.Web.UI.HtmlControls.HtmlForm))));
            }
            else {
                @__ctrl = new System.Web.UI.HtmlControls.HtmlForm();
            }
            this.form1 = @__ctrl;
            @__ctrl.ID = "form1";
            Telerik.Web.UI.RadScriptManager __ctrl1 = this.__BuildControlRadScriptManager1();
            System.Web.UI.IParserAccessor @__parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            @__parser.AddParsedSubObject(__ctrl1);
            Telerik.Web.UI.RadAjaxManager __ctrl3 = this.__BuildControlRadAjaxManager1();
            @__parser.AddParsedSubObject(__ctrl3);
            Telerik.Web.UI.RadAjaxLoadingPanel __ctrl5 = this.__BuildControlpanelLoading();
            @__parser.AddParsedSubObject(__ctrl5);
            Telerik.Web.UI.RadSkinManager __ctrl7 = this.__BuildControlRadSkinManager1();
            @__parser.AddParsedSubObject(__ctrl7);
            System.Web.UI.WebControls.ContentPlaceHolder __ctrl8 = this.__BuildControlContentPlaceHolder1();
            @__parser.AddParsedSubObject(__ctrl8);
            System.Web.UI.WebControls.Literal __ctrl9 = this.__BuildControllblOrgName();
            @__parser.AddParsedSubObject(__ctrl9);
            System.Web.UI.WebControls.Literal __ctrl10 = this.__BuildControllblCopyYears();
            @__parser.AddParsedSubObject(__ctrl10);
            // The delegate replaces the form's normal child rendering, so only the children
            // __Renderform1 renders by index appear. A control appended later at index 7 is not
            // output, and inserting one earlier shifts every index after it.
            @__ctrl.SetRenderMethodDelegate(new System.Web.UI.RenderMethod(this.__Renderform1));
            return @__ctrl;
        }
        
        /// <summary>
        /// parameterContainer is the form itself. The method interleaves fixed markup with its
        /// children, fetched by position, so output order follows these calls and not the order of
        /// the Controls collection.
        /// </summary>
        private void __Renderform1(System.Web.UI.HtmlTextWriter __w, System.Web.UI.Control parameterContainer) {
            __w.Write("\r\n        ");
            parameterContainer.Controls[0].RenderControl(__w);
            __w.Write("\r\n        ");
            parameterContainer.Controls[1].RenderControl(__w);
            __w.Write("\r\n\r\n        ");
            parameterContainer.Controls[2].RenderControl(__w);
            __w.Write("\r\n        ");
            parameterContainer.Controls[3].RenderControl(__w);
            __w.Write("\r\n\r\n        <div class=\"BodyFull\">\r\n            ");
            parameterContainer.Controls[4].RenderControl(__w);
            // The org name renders directly after the "Licensed to" text. For example, a Text of
            // "Example Org" gives "Licensed to Example Org".
            __w.Write("\r\n        </div>\r\n\r\n        <!-- FOOTER -->\r\n        <footer class=\"footer\">\r\n            <div class=\"BodyFooter\">\r\n                <p class=\"text-muted\">\r\n                    Licensed to \r\n                    ");
            parameterContainer.Controls[5].RenderControl(__w);
            __w.Write("\r\n                    <br />\r\n                    &copy; \r\n                    ");
            parameterContainer.Controls[6].RenderControl(__w);
            // After the year, the method writes a fixed external link and a rights line, closes
            // the footer, and opens the script tag for the common site script.
            __w.Write("\r\n                    <a href=\"https://www.BravaDor.com\" target=\"_blank\">BravaDor, Inc.</a>\r\n                    All rights reserved.\r\n                </p>\r\n            </div>\r\n        </footer>\r\n\r\n        <script src=\'");
            // ResolveClientUrl turns the "~/" path into one relative to the current request. For
            // an application at /app and a request for /app/Status/Jobs.aspx, it gives
            // "../Scripts/SPI_Common.min.js".
            __w.Write(this.ResolveClientUrl("~/Scripts/SPI_Common.min.js"));
            __w.Write("\' \r\n            type=\"text/javascript\"></script>\r\n    ");
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        private void __BuildControlTree(site_master @__ctrl) {
            System.Web.UI.IParserAccessor @__parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\r\n<!DOCTYPE html>\r\n\r\n<html lang=\"en\">\r\n"));
            System.Web.UI.HtmlControls.HtmlHead __ctrl2 = this.__BuildControl__control2();
            @__parser.AddParsedSubObject(__ctrl2);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n<body id=\"sitecontent\">\r\n    "));
            System.Web.UI.HtmlControls.HtmlForm __ctrl11 = this.__BuildControlform1();
            @__parser.AddParsedSubObject(__ctrl11);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n</body>\r\n</html>\r\n"));
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void FrameworkInitialize() {
            // Base initialization runs first, then the tree is built onto this instance. Each
            // build creates new controls and reassigns every member reference to them.
            base.FrameworkInitialize();
            this.__BuildControlTree(this);
        }
    }
}
