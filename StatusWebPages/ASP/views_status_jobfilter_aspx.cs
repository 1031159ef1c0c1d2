/*
 * Builds the "Filter Job Listing" page in code as a subclass of
 * StatusWebWebsite.Views.Status.JobFilter. A factory creates page instances, and each control is
 * created the same way: through HttpRuntime.WebObjectActivator when one is set, otherwise with its
 * constructor. FrameworkInitialize calls __BuildControlTree, which sets the title and master page
 * and registers one template for each of the master's "head" and "ContentPlaceHolder1" regions.
 * The second template builds an Ajax proxy and nested panels holding two multi-line filter boxes,
 * an error-message user control and three buttons. The click handlers those buttons wire up are
 * inherited from the base class.
 */
namespace __ASP {
    using System;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Telerik.Web.UI;
    
    
    /// <summary>
    /// Holds only a static creation method; the private constructor keeps it from being
    /// instantiated.
    /// </summary>
    internal class FastObjectFactory_app_web_oa4qumjz {
        
        private FastObjectFactory_app_web_oa4qumjz() {
        }
        
        /// <summary>
        /// When a service provider is registered with the runtime, the page instance comes from its
        /// GetService call, so a dependency-injection container can supply it. With no provider,
        /// the page is constructed directly.
        /// </summary>
        private static object Create_ASP_views_status_jobfilter_aspx() {
            System.IServiceProvider servProvider = System.Web.HttpRuntime.WebObjectActivator;
            if ((servProvider != null)) {
                return servProvider.GetService(typeof(ASP.views_status_jobfilter_aspx));
            }
            else {
                return new ASP.views_status_jobfilter_aspx();
            }
        }
    }
}

namespace ASP {
    using System;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Telerik.Web.UI;
    
    
    /// <summary>
    /// IRequiresSessionState gives the page read-write session access for each request, and
    /// IHttpHandler lets the runtime hand requests straight to ProcessRequest.
    /// </summary>
    public class views_status_jobfilter_aspx : StatusWebWebsite.Views.Status.JobFilter, System.Web.SessionState.IRequiresSessionState, System.Web.IHttpHandler {

        /// <summary>
        /// Static, so the file-dependency setup in the constructor runs for the first instance and
        /// later instances skip it.
        /// </summary>
        private static bool __initialized;

        /// <summary>
        /// Shared by every instance. It holds the wrapped list of the three files this page is
        /// built from, and FrameworkInitialize attaches it to each request's page.
        /// </summary>
        private static object __fileDependencies;

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public views_status_jobfilter_aspx() {
            // Set first, so later steps in construction can resolve "~/" paths relative to this
            // page.
            this.AppRelativeVirtualPath = "~/Views/Status/JobFilter.aspx";
            if ((global::ASP.views_status_jobfilter_aspx.__initialized == false)) {
                string[] dependencies;
                // The three entries are the page markup, the master page it uses, and the user
                // control it embeds; a change to any of them should invalidate the page.
                dependencies = new string [3];
                dependencies[0] = "~/Views/Status/JobFilter.aspx";
                dependencies[1] = "~/Site.Master";
                dependencies[2] = "~/Controls/WebErrorMessage.ascx";
                global::ASP.views_status_jobfilter_aspx.__fileDependencies = this.GetWrappedFileDependencies(dependencies);
                global::ASP.views_status_jobfilter_aspx.__initialized = true;
            }
        }
        
        /// <summary>
        /// Casts the request's profile to DefaultProfile; if the configured profile is of another
        /// type, the cast throws InvalidCastException.
        /// </summary>
        protected System.Web.Profile.DefaultProfile Profile {
            get {
                return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
            }
        }
        
        /// <summary>
        /// Gives typed access to the application object; like Profile, the cast throws if the
        /// running application instance is not global_asax.
        /// </summary>
        protected global_asax ApplicationInstance {
            get {
                return ((global_asax)(this.Context.ApplicationInstance));
            }
        }

        /// <summary>
        /// Template for the master's "head" region; it contributes only a line break and no
        /// controls.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void __BuildControlContent1(System.Web.UI.Control __ctrl) {
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(__ctrl));
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n"));
        }

        /// <summary>
        /// Names "panelPage" as the control to refresh. The string must match the panel ID set in
        /// __BuildControlpanelPage, or the setting points at nothing.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private Telerik.Web.UI.AjaxUpdatedControl __BuildControl__control5() {
            Telerik.Web.UI.AjaxUpdatedControl __ctrl;
            __ctrl = new Telerik.Web.UI.AjaxUpdatedControl();
            __ctrl.ControlID = "panelPage";
            return __ctrl;
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void __BuildControl__control4(Telerik.Web.UI.AjaxUpdatedControlsCollection __ctrl) {
            Telerik.Web.UI.AjaxUpdatedControl __ctrl1 = this.__BuildControl__control5();
            __ctrl.Add(__ctrl1);
        }

        /// <summary>
        /// A single Ajax setting in which panelPage is both the control that starts the request and
        /// the one updated. A postback from inside the panel, such as a button click, then
        /// refreshes just that panel rather than the whole page.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private Telerik.Web.UI.AjaxSetting __BuildControl__control3() {
            Telerik.Web.UI.AjaxSetting __ctrl;
            __ctrl = new Telerik.Web.UI.AjaxSetting();
            __ctrl.AjaxControlID = "panelPage";
            this.__BuildControl__control4(__ctrl.UpdatedControls);
            return __ctrl;
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void __BuildControl__control2(Telerik.Web.UI.AjaxSettingsCollection __ctrl) {
            Telerik.Web.UI.AjaxSetting __ctrl1 = this.__BuildControl__control3();
            __ctrl.Add(__ctrl1);
        }

        /// <summary>
        /// The proxy is stored in the RadAjaxManagerProxy1 field before it is configured, so page
        /// code can reach it once the template has run. TemplateControl is set to this page so that
        /// relative control IDs resolve against it.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private Telerik.Web.UI.RadAjaxManagerProxy __BuildControlRadAjaxManagerProxy1() {
            global::Telerik.Web.UI.RadAjaxManagerProxy @__ctrl;
            @__ctrl = global::System.Web.HttpRuntime.WebObjectActivator != null ? ((global::Telerik.Web.UI.RadAjaxManagerProxy)(global::System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(global::Telerik.Web.UI.RadAjaxManagerProxy)))) : (new global::Telerik.Web.UI.RadAjaxManagerProxy());
            this.RadAjaxManagerProxy1 = @__ctrl;
            @__ctrl.TemplateControl = this;
            @__ctrl.ID = "RadAjaxManagerProxy1";
            this.__BuildControl__control2(@__ctrl.AjaxSettings);
            return @__ctrl;
        }

        /// <summary>
        /// Multi-line job-name box, three rows tall and full width. EmptyMessage supplies the
        /// placeholder text shown while the box is empty. The field txtJobFilters is null until the
        /// ContentPlaceHolder1 template is instantiated.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private Telerik.Web.UI.RadTextBox __BuildControltxtJobFilters() {
            global::Telerik.Web.UI.RadTextBox @__ctrl;
            @__ctrl = global::System.Web.HttpRuntime.WebObjectActivator != null ? ((global::Telerik.Web.UI.RadTextBox)(global::System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(global::Telerik.Web.UI.RadTextBox)))) : (new global::Telerik.Web.UI.RadTextBox());
            this.txtJobFilters = @__ctrl;
            // The theme skin is applied before the explicit property assignments below, so those
            // assignments take precedence over any skin value.
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "txtJobFilters";
            @__ctrl.Width = new System.Web.UI.WebControls.Unit(100, System.Web.UI.WebControls.UnitType.Percentage);
            @__ctrl.EmptyMessage = "Job Name Filters";
            @__ctrl.TextMode = Telerik.Web.UI.InputMode.MultiLine;
            @__ctrl.Rows = 3;
            return @__ctrl;
        }

        /// <summary>
        /// Highlighted panel for the job filter. The instruction text tells users to put one name
        /// per line, and states that an empty list shows every job.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.Panel __BuildControl__control7() {
            global::System.Web.UI.WebControls.Panel @__ctrl;
            @__ctrl = global::System.Web.HttpRuntime.WebObjectActivator != null ? ((global::System.Web.UI.WebControls.Panel)(global::System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(global::System.Web.UI.WebControls.Panel)))) : (new global::System.Web.UI.WebControls.Panel());
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.CssClass = "HighlightTextPanel";
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                <p>\r\n                    Enter job name filters below. Start each name on a new line.\r\n  " +
                        "                  These filters will filter jobs in the groups that pass the group filt" +
                        "er.\r\n                    Only job names matching an item in this list will be dis" +
                        "played.\r\n                    If no list is present, all job names will be displaye" +
                        "d.\r\n                </p>\r\n                "));
            // Controls render in the order they are added, so the text box appears below the
            // instruction paragraph and above the trailing whitespace literal.
            global::Telerik.Web.UI.RadTextBox @__ctrl1 = this.__BuildControltxtJobFilters();
            __parser.AddParsedSubObject(@__ctrl1);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n            "));
            return @__ctrl;
        }

        /// <summary>
        /// Same layout as the job-name box; only the ID, the field it fills and the placeholder
        /// text differ.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private Telerik.Web.UI.RadTextBox __BuildControltxtGroupFilters() {
            global::Telerik.Web.UI.RadTextBox @__ctrl;
            @__ctrl = global::System.Web.HttpRuntime.WebObjectActivator != null ? ((global::Telerik.Web.UI.RadTextBox)(global::System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(global::Telerik.Web.UI.RadTextBox)))) : (new global::Telerik.Web.UI.RadTextBox());
            this.txtGroupFilters = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "txtGroupFilters";
            @__ctrl.Width = new System.Web.UI.WebControls.Unit(100, System.Web.UI.WebControls.UnitType.Percentage);
            @__ctrl.EmptyMessage = "Job Group Filters";
            @__ctrl.TextMode = Telerik.Web.UI.InputMode.MultiLine;
            @__ctrl.Rows = 3;
            return @__ctrl;
        }

        /// <summary>
        /// Highlighted panel for the group filter. Its text says groups are filtered first and an
        /// empty list shows all groups.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.Panel __BuildControl__control8() {
            global::System.Web.UI.WebControls.Panel @__ctrl;
            @__ctrl = global::System.Web.HttpRuntime.WebObjectActivator != null ? ((global::System.Web.UI.WebControls.Panel)(global::System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(global::System.Web.UI.WebControls.Panel)))) : (new global::System.Web.UI.WebControls.Panel());
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.CssClass = "HighlightTextPanel";
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                <p>\r\n                    Enter job group name filters below. Start each name on a new line." +
                        "\r\n                    This list determines which job groups will display.\r\n     " +
                        "               Only group names matching an item in this list will be displayed.\r" +
                        "\n                    If no list is present, all groups are displayed.\r\n       " +
                        "         </p>\r\n                "));
            global::Telerik.Web.UI.RadTextBox @__ctrl1 = this.__BuildControltxtGroupFilters();
            __parser.AddParsedSubObject(@__ctrl1);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n            "));
            return @__ctrl;
        }

        /// <summary>
        /// The embedded user control is created with its constructor rather than loaded from
        /// markup. InitializeAsUserControl ties it to this page before the ID is set and it is
        /// added to the tree.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private controls_weberrormessage_ascx __BuildControlWebErrorMessage() {
            controls_weberrormessage_ascx @__ctrl;
            @__ctrl = global::System.Web.HttpRuntime.WebObjectActivator != null ? ((controls_weberrormessage_ascx)(global::System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(controls_weberrormessage_ascx)))) : (new controls_weberrormessage_ascx());
            this.WebErrorMessage = @__ctrl;
            @__ctrl.InitializeAsUserControl(this.Page);
            @__ctrl.ID = "WebErrorMessage";
            return @__ctrl;
        }

        /// <summary>
        /// Removing the handler before adding it leaves exactly one subscription. Removing a
        /// delegate that is not attached does nothing, so the pair is harmless on first build.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private Telerik.Web.UI.RadButton __BuildControlbtnCancel() {
            global::Telerik.Web.UI.RadButton @__ctrl;
            @__ctrl = global::System.Web.HttpRuntime.WebObjectActivator != null ? ((global::Telerik.Web.UI.RadButton)(global::System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(global::Telerik.Web.UI.RadButton)))) : (new global::Telerik.Web.UI.RadButton());
            this.btnCancel = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "btnCancel";
            @__ctrl.Text = "Cancel";
            @__ctrl.Click -= new System.EventHandler(this.btnCancel_Click);
            @__ctrl.Click += new System.EventHandler(this.btnCancel_Click);
            return @__ctrl;
        }

        /// <summary>
        /// The tooltip tells users that clearing shows all jobs; the clearing work happens in
        /// btnClearFilter_Click.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private Telerik.Web.UI.RadButton __BuildControlbtnClearFilter() {
            global::Telerik.Web.UI.RadButton @__ctrl;
            @__ctrl = global::System.Web.HttpRuntime.WebObjectActivator != null ? ((global::Telerik.Web.UI.RadButton)(global::System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(global::Telerik.Web.UI.RadButton)))) : (new global::Telerik.Web.UI.RadButton());
            this.btnClearFilter = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "btnClearFilter";
            @__ctrl.Text = "Clear Filters";
            @__ctrl.ToolTip = "All jobs will be displayed";
            @__ctrl.Click -= new System.EventHandler(this.btnClearFilter_Click);
            @__ctrl.Click += new System.EventHandler(this.btnClearFilter_Click);
            return @__ctrl;
        }

        /// <summary>
        /// Its ID "btnSave" is referenced by the outer panel's DefaultButton, so renaming it
        /// requires changing both places.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private Telerik.Web.UI.RadButton __BuildControlbtnSave() {
            global::Telerik.Web.UI.RadButton @__ctrl;
            @__ctrl = global::System.Web.HttpRuntime.WebObjectActivator != null ? ((global::Telerik.Web.UI.RadButton)(global::System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(global::Telerik.Web.UI.RadButton)))) : (new global::Telerik.Web.UI.RadButton());
            this.btnSave = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "btnSave";
            @__ctrl.Text = "Save Filter Changes";
            @__ctrl.Click -= new System.EventHandler(this.btnSave_Click);
            @__ctrl.Click += new System.EventHandler(this.btnSave_Click);
            return @__ctrl;
        }

        /// <summary>
        /// Outer content panel whose DefaultButton makes btnSave the panel's default submit button.
        /// It holds the help text, both filter panels, the error control and the button row.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.Panel __BuildControl__control6() {
            global::System.Web.UI.WebControls.Panel @__ctrl;
            @__ctrl = global::System.Web.HttpRuntime.WebObjectActivator != null ? ((global::System.Web.UI.WebControls.Panel)(global::System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(global::System.Web.UI.WebControls.Panel)))) : (new global::System.Web.UI.WebControls.Panel());
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.CssClass = "HighlightTextPanel";
            @__ctrl.DefaultButton = "btnSave";
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            // Static help text only. It describes cookie storage, the wildcard characters *, ? and
            // #, and the rule that items must pass both filters when both are given; nothing in
            // this class applies those rules.
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\r\n            <h1>Filter Jobs and Job Groups</h1>\r\n            <p>\r\n                S" +
                        "pecify the jobs and groups you want to have appear in the job listing.\r\n          " +
                        "      Filters that you specify will be saved in a cookie for your\r\n               " +
                        " browser and will be present when you use this browser again\r\n                to d" +
                        "isplay your jobs.\r\n            </p>\r\n            <p>\r\n                You may u" +
                        "se \"wildcard\" characters in your filters. \r\n                \"*\" indicates a match" +
                        " on any number of characters.\r\n                \"?\" indicates that the character po" +
                        "sition is not examined.\r\n                \"#\" indicates that a numeric digit is requir" +
                        "ed in that character position.\r\n                To select all jobs starting with \"ab" +
                        "c\" you would specify \"abc*\".\r\n            </p>\r\n            <p>\r\n                C" +
                        "aution: The square bracket characters, \"[\" and \"]\", are also used for\r\n            " +
                        "    filtering on character ranges. It is recommended that you not use these\r\n    " +
                        "            characters in your filter, perhaps using \"?\" where a bracket characte" +
                        "r\r\n                appears in your job or group name.\r\n            </p>\r\n       " +
                        "     <p>\r\n                If both job and group filters are provided, items must" +
                        "\r\n                be selected by both filters.\r\n            </p>\r\n\r\n            "));
            // Job filter panel first, then group filter panel, separated by a line break.
            global::System.Web.UI.WebControls.Panel @__ctrl1 = this.__BuildControl__control7();
            __parser.AddParsedSubObject(@__ctrl1);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n            <br />\r\n            "));
            global::System.Web.UI.WebControls.Panel @__ctrl2 = this.__BuildControl__control8();
            __parser.AddParsedSubObject(@__ctrl2);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n            <br />\r\n            <br />\r\n            "));
            // The error control sits between the filter boxes and the buttons, so messages appear
            // just above the actions.
            controls_weberrormessage_ascx @__ctrl3 = this.__BuildControlWebErrorMessage();
            __parser.AddParsedSubObject(@__ctrl3);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n            <div class=\"center\">\r\n                "));
            // Buttons render left to right as Cancel, Clear Filters, Save inside a div with the
            // "center" class.
            global::Telerik.Web.UI.RadButton @__ctrl4 = this.__BuildControlbtnCancel();
            __parser.AddParsedSubObject(@__ctrl4);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                "));
            global::Telerik.Web.UI.RadButton @__ctrl5 = this.__BuildControlbtnClearFilter();
            __parser.AddParsedSubObject(@__ctrl5);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                "));
            global::Telerik.Web.UI.RadButton @__ctrl6 = this.__BuildControlbtnSave();
            __parser.AddParsedSubObject(@__ctrl6);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n            </div>\r\n        "));
            return @__ctrl;
        }

        /// <summary>
        /// The panel's ID "panelPage" is the name both Ajax settings use. The panel is stored in a
        /// field and given this page as TemplateControl so that it, and the controls inside it, can
        /// be found and refreshed.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private System.Web.UI.WebControls.Panel __BuildControlpanelPage() {
            global::System.Web.UI.WebControls.Panel @__ctrl;
            @__ctrl = global::System.Web.HttpRuntime.WebObjectActivator != null ? ((global::System.Web.UI.WebControls.Panel)(global::System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(global::System.Web.UI.WebControls.Panel)))) : (new global::System.Web.UI.WebControls.Panel());
            this.panelPage = @__ctrl;
            @__ctrl.TemplateControl = this;
            @__ctrl.ApplyStyleSheetSkin(this);
            @__ctrl.ID = "panelPage";
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\r\n        "));
            global::System.Web.UI.WebControls.Panel @__ctrl1 = this.__BuildControl__control6();
            __parser.AddParsedSubObject(@__ctrl1);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n    "));
            return @__ctrl;
        }

        /// <summary>
        /// Template for "ContentPlaceHolder1". The Ajax proxy is added before panelPage, followed
        /// by the panel that carries all visible content.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void __BuildControlContent2(System.Web.UI.Control __ctrl) {
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(__ctrl));
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n    "));
            global::Telerik.Web.UI.RadAjaxManagerProxy @__ctrl1 = this.__BuildControlRadAjaxManagerProxy1();
            __parser.AddParsedSubObject(@__ctrl1);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\r\n    "));
            global::System.Web.UI.WebControls.Panel @__ctrl2 = this.__BuildControlpanelPage();
            __parser.AddParsedSubObject(@__ctrl2);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n"));
        }

        /// <summary>
        /// The master page file is set here during FrameworkInitialize, early enough for the page
        /// lifecycle to accept it. InitializeCulture runs before any control is built, so
        /// culture-dependent formatting is in place first.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void __BuildControlTree(global::ASP.views_status_jobfilter_aspx @__ctrl) {
            @__ctrl.Title = "Filter Job Listing";
            @__ctrl.MasterPageFile = "~/Site.Master";
            this.InitializeCulture();
            // The templates are wrapped, not run. Each builder is called later, when the master
            // page instantiates its placeholders, and the fields for the inner controls stay null
            // until then. The names "head" and "ContentPlaceHolder1" must match placeholder IDs in
            // Site.Master.
            @__ctrl.AddContentTemplate("head", new System.Web.UI.CompiledTemplateBuilder(new System.Web.UI.BuildTemplateMethod(this.__BuildControlContent1)));
            @__ctrl.AddContentTemplate("ContentPlaceHolder1", new System.Web.UI.CompiledTemplateBuilder(new System.Web.UI.BuildTemplateMethod(this.__BuildControlContent2)));
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            // Literals added directly to a page that uses a master page are whitespace only; the
            // visible content comes from the two templates.
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n"));
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n"));
        }

        /// <summary>
        /// The base class initializes first, then the control tree is set up and the shared file
        /// dependencies are attached. ValidateInput runs last, so request validation applies to
        /// form, query string and cookie values when they are first read.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void FrameworkInitialize() {
            base.FrameworkInitialize();
            this.__BuildControlTree(this);
            this.AddWrappedFileDependencies(global::ASP.views_status_jobfilter_aspx.__fileDependencies);
            this.Request.ValidateInput();
        }
        
        /// <summary>
        /// Returns a fixed value that the framework uses to identify this page type, for example
        /// when checking view state posted back to it.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public override int GetTypeHashCode() {
            return 2090705247;
        }
        
        /// <summary>
        /// Adds nothing of its own; the full page lifecycle runs in Page.ProcessRequest.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public override void ProcessRequest(System.Web.HttpContext context) {
            base.ProcessRequest(context);
        }
    }
}
