/*
 * Builds the server control tree for the job command page and hands each control to the inherited
 * field of the same name. The constructor works out the page's file dependencies once per process
 * into static fields. FrameworkInitialize then builds the tree, attaches those dependencies and
 * turns on request input validation. __BuildControlTree sets Site.Master as the master page and
 * registers two content templates; the second, __BuildControlContent2, builds panelPage and the
 * script block. Each control builder gets its instance from HttpRuntime.WebObjectActivator when
 * one is set, or else with new, sets its properties and adds literal markup and child controls in
 * document order.
 */
namespace ASP {
    using System;
    using System.Web;
    
    /// <summary>
    /// Derives from JobCmd, which declares the control fields assigned below and the
    /// btnExecute_Click and btnCancel_Click handlers. IRequiresSessionState gives requests to this
    /// page read-write session access.
    /// </summary>
    public class views_commands_jobcmd_aspx : StatusWebWebsite.Views.Commands.JobCmd, System.Web.SessionState.IRequiresSessionState, System.Web.IHttpHandler {
        /// <summary>
        /// Static and shared by all instances: once the first instance sets it to true, later
        /// instances skip building the dependency list and reuse __fileDependencies.
        /// </summary>
        private static bool __initialized;
        /// <summary>
        /// Holds the wrapped dependency list from the first constructor call; FrameworkInitialize
        /// passes it to AddWrappedFileDependencies for every request.
        /// </summary>
        private static object __fileDependencies;
        [System.Diagnostics.DebuggerNonUserCode()]
        public views_commands_jobcmd_aspx() {
            string[] dependencies;
            // Set on every instance, unlike the dependency list below, which is built only once.
            this.AppRelativeVirtualPath = "~/Views/Commands/JobCmd.aspx";
            if ((ASP.views_commands_jobcmd_aspx.__initialized == false)) {
                // Three entries: the page itself, its master page and the error message user
                // control it embeds; a new master or user control reference would need a fourth
                // slot here.
                dependencies = new string[3];
                dependencies[0] = "~/Views/Commands/JobCmd.aspx";
                dependencies[1] = "~/Site.Master";
                dependencies[2] = "~/Controls/WebErrorMessage.ascx";
                ASP.views_commands_jobcmd_aspx.__fileDependencies = this.GetWrappedFileDependencies(dependencies);
                ASP.views_commands_jobcmd_aspx.__initialized = true;
            }
        }
        /// <summary>
        /// Profile property.
        /// </summary>
        protected global::System.Web.Profile.DefaultProfile Profile {
            get {
                // A null profile gives null; a profile that is not a DefaultProfile throws
                // InvalidCastException.
                return ((global::System.Web.Profile.DefaultProfile)(this.Context.Profile));
            }
        }
        /// <summary>
        /// ApplicationInstance property.
        /// </summary>
        protected global::ASP.global_asax ApplicationInstance {
            get {
                // Throws InvalidCastException if the running application instance is not
                // global_asax.
                return ((global::ASP.global_asax)(this.Context.ApplicationInstance));
            }
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        private void __BuildControlContent1(System.Web.UI.Control __ctrl) {
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(__ctrl));
            
            // Content for the master's "head" placeholder is a single line break, so the page adds
            // nothing to the head.
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n"));
        }
        /// <summary>
        /// lblParams control.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private global::System.Web.UI.WebControls.Literal __BuildControllblParams() {
            global::System.Web.UI.WebControls.Literal __ctrl;
            // When a WebObjectActivator is registered, it supplies the control instance; without
            // one a plain new is used, and every builder in this class follows this same pattern.
            if ((global::System.Web.HttpRuntime.WebObjectActivator != null)) {
                __ctrl = ((global::System.Web.UI.WebControls.Literal)(global::System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(global::System.Web.UI.WebControls.Literal))));
            }
            else {
                __ctrl = new global::System.Web.UI.WebControls.Literal();
            }
            // The field is assigned before any property is set, so JobCmd code sees the same
            // instance that goes into the tree.
            this.lblParams = __ctrl;
            __ctrl.ID = "lblParams";
            // PassThrough writes Text to the response without HTML encoding, so any markup JobCmd
            // puts in lblParams renders as markup.
            __ctrl.Mode = global::System.Web.UI.WebControls.LiteralMode.PassThrough;
            return __ctrl;
        }
        /// <summary>
        /// lblJobName control.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private global::System.Web.UI.WebControls.Literal __BuildControllblJobName() {
            global::System.Web.UI.WebControls.Literal __ctrl;
            if ((global::System.Web.HttpRuntime.WebObjectActivator != null)) {
                __ctrl = ((global::System.Web.UI.WebControls.Literal)(global::System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(global::System.Web.UI.WebControls.Literal))));
            }
            else {
                __ctrl = new global::System.Web.UI.WebControls.Literal();
            }
            this.lblJobName = __ctrl;
            __ctrl.ID = "lblJobName";
            // Same PassThrough rule as lblParams: the job name text is emitted unencoded.
            __ctrl.Mode = global::System.Web.UI.WebControls.LiteralMode.PassThrough;
            return __ctrl;
        }
        /// <summary>
        /// radioList control.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private global::Telerik.Web.UI.RadRadioButtonList __BuildControlradioList() {
            global::Telerik.Web.UI.RadRadioButtonList __ctrl;
            if ((global::System.Web.HttpRuntime.WebObjectActivator != null)) {
                __ctrl = ((global::Telerik.Web.UI.RadRadioButtonList)(global::System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(global::Telerik.Web.UI.RadRadioButtonList))));
            }
            else {
                __ctrl = new global::Telerik.Web.UI.RadRadioButtonList();
            }
            this.radioList = __ctrl;
            // The page's style sheet skin is applied before ID and the other properties, so values
            // set afterwards win over the skin.
            __ctrl.ApplyStyleSheetSkin(this.Page);
            __ctrl.ID = "radioList";
            // With AutoPostBack off, a change of selection stays in the browser and reaches the
            // server only with the next postback, such as the Execute button's.
            __ctrl.AutoPostBack = false;
            return __ctrl;
        }
        /// <summary>
        /// comboSchedulers control.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private global::Telerik.Web.UI.RadComboBox __BuildControlcomboSchedulers() {
            global::Telerik.Web.UI.RadComboBox __ctrl;
            if ((global::System.Web.HttpRuntime.WebObjectActivator != null)) {
                __ctrl = ((global::Telerik.Web.UI.RadComboBox)(global::System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(global::Telerik.Web.UI.RadComboBox))));
            }
            else {
                __ctrl = new global::Telerik.Web.UI.RadComboBox();
            }
            this.comboSchedulers = __ctrl;
            __ctrl.ApplyStyleSheetSkin(this.Page);
            __ctrl.ID = "comboSchedulers";
            // Only the ID is set; the combo is created with no items in this tree.
            return __ctrl;
        }
        /// <summary>
        /// panelSchedulerList control.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private global::System.Web.UI.WebControls.Panel __BuildControlpanelSchedulerList() {
            global::System.Web.UI.WebControls.Panel __ctrl;
            if ((global::System.Web.HttpRuntime.WebObjectActivator != null)) {
                __ctrl = ((global::System.Web.UI.WebControls.Panel)(global::System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(global::System.Web.UI.WebControls.Panel))));
            }
            else {
                __ctrl = new global::System.Web.UI.WebControls.Panel();
            }
            this.panelSchedulerList = __ctrl;
            __ctrl.ApplyStyleSheetSkin(this.Page);
            __ctrl.ID = "panelSchedulerList";
            // A Panel with Visible false renders nothing, its combo included, until code sets
            // Visible to true.
            __ctrl.Visible = false;
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(__ctrl));
            
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                    "));
            // The combo is added as a child of the panel, so the panel's Visible value decides
            // whether the combo renders.
            System.Web.UI.Control __ctrl1 = this.__BuildControlcomboSchedulers();
            __parser.AddParsedSubObject(__ctrl1);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("                         \r\n                "));
            return __ctrl;
        }
        /// <summary>
        /// lblPrompt control.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private global::System.Web.UI.WebControls.Literal __BuildControllblPrompt() {
            global::System.Web.UI.WebControls.Literal __ctrl;
            if ((global::System.Web.HttpRuntime.WebObjectActivator != null)) {
                __ctrl = ((global::System.Web.UI.WebControls.Literal)(global::System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(global::System.Web.UI.WebControls.Literal))));
            }
            else {
                __ctrl = new global::System.Web.UI.WebControls.Literal();
            }
            this.lblPrompt = __ctrl;
            // Unlike lblParams and lblJobName, Mode is left at its default here.
            __ctrl.ID = "lblPrompt";
            return __ctrl;
        }
        /// <summary>
        /// txtPrompt control.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private global::Telerik.Web.UI.RadTextBox __BuildControltxtPrompt() {
            global::Telerik.Web.UI.RadTextBox __ctrl;
            if ((global::System.Web.HttpRuntime.WebObjectActivator != null)) {
                __ctrl = ((global::Telerik.Web.UI.RadTextBox)(global::System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(global::Telerik.Web.UI.RadTextBox))));
            }
            else {
                __ctrl = new global::Telerik.Web.UI.RadTextBox();
            }
            this.txtPrompt = __ctrl;
            __ctrl.ApplyStyleSheetSkin(this.Page);
            __ctrl.ID = "txtPrompt";
            // MaxLength caps entry at 255 characters in the browser.
            __ctrl.MaxLength = 255;
            // EmptyMessage is shown inside the empty box only as a hint; no validator is added for
            // txtPrompt in this tree.
            __ctrl.EmptyMessage = "Required value";
            return __ctrl;
        }
        /// <summary>
        /// panelPrompt control.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private global::System.Web.UI.WebControls.Panel __BuildControlpanelPrompt() {
            global::System.Web.UI.WebControls.Panel __ctrl;
            if ((global::System.Web.HttpRuntime.WebObjectActivator != null)) {
                __ctrl = ((global::System.Web.UI.WebControls.Panel)(global::System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(global::System.Web.UI.WebControls.Panel))));
            }
            else {
                __ctrl = new global::System.Web.UI.WebControls.Panel();
            }
            this.panelPrompt = __ctrl;
            __ctrl.ApplyStyleSheetSkin(this.Page);
            __ctrl.ID = "panelPrompt";
            // Hidden until code shows it; the panel holds lblPrompt, a line break and txtPrompt,
            // which all render or hide together.
            __ctrl.Visible = false;
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(__ctrl));
            
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                    "));
            System.Web.UI.Control __ctrl1 = this.__BuildControllblPrompt();
            __parser.AddParsedSubObject(__ctrl1);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                    <br />\r\n                    "));
            System.Web.UI.Control __ctrl2 = this.__BuildControltxtPrompt();
            __parser.AddParsedSubObject(__ctrl2);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                "));
            return __ctrl;
        }
        /// <summary>
        /// btnExecute control.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private global::Telerik.Web.UI.RadButton __BuildControlbtnExecute() {
            global::Telerik.Web.UI.RadButton __ctrl;
            if ((global::System.Web.HttpRuntime.WebObjectActivator != null)) {
                __ctrl = ((global::Telerik.Web.UI.RadButton)(global::System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(global::Telerik.Web.UI.RadButton))));
            }
            else {
                __ctrl = new global::Telerik.Web.UI.RadButton();
            }
            this.btnExecute = __ctrl;
            __ctrl.ApplyStyleSheetSkin(this.Page);
            __ctrl.ID = "btnExecute";
            __ctrl.Text = "Execute Command";
            // Removing before adding keeps the handler attached exactly once; removing a delegate
            // that was never added does nothing.
            __ctrl.Click -= new System.EventHandler(this.btnExecute_Click);
            __ctrl.Click += new System.EventHandler(this.btnExecute_Click);
            return __ctrl;
        }
        /// <summary>
        /// btnCancel control.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private global::Telerik.Web.UI.RadButton __BuildControlbtnCancel() {
            global::Telerik.Web.UI.RadButton __ctrl;
            if ((global::System.Web.HttpRuntime.WebObjectActivator != null)) {
                __ctrl = ((global::Telerik.Web.UI.RadButton)(global::System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(global::Telerik.Web.UI.RadButton))));
            }
            else {
                __ctrl = new global::Telerik.Web.UI.RadButton();
            }
            this.btnCancel = __ctrl;
            __ctrl.ApplyStyleSheetSkin(this.Page);
            __ctrl.ID = "btnCancel";
            __ctrl.Text = "Cancel";
            // Same remove-then-add step as for btnExecute, so btnCancel_Click runs once per click.
            __ctrl.Click -= new System.EventHandler(this.btnCancel_Click);
            __ctrl.Click += new System.EventHandler(this.btnCancel_Click);
            return __ctrl;
        }
        /// <summary>
        /// WebErrorMessage control.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private global::ASP.controls_weberrormessage_ascx __BuildControlWebErrorMessage() {
            global::ASP.controls_weberrormessage_ascx __ctrl;
            if ((global::System.Web.HttpRuntime.WebObjectActivator != null)) {
                __ctrl = ((global::ASP.controls_weberrormessage_ascx)(global::System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(global::ASP.controls_weberrormessage_ascx))));
            }
            else {
                __ctrl = new global::ASP.controls_weberrormessage_ascx();
            }
            this.WebErrorMessage = __ctrl;
            // Ties the user control to this page so that it builds its own controls and takes part
            // in the page's lifecycle.
            __ctrl.InitializeAsUserControl(this.Page);
            __ctrl.ID = "WebErrorMessage";
            return __ctrl;
        }
        /// <summary>
        /// panelPage control.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private global::System.Web.UI.WebControls.Panel __BuildControlpanelPage() {
            global::System.Web.UI.WebControls.Panel __ctrl;
            if ((global::System.Web.HttpRuntime.WebObjectActivator != null)) {
                __ctrl = ((global::System.Web.UI.WebControls.Panel)(global::System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(global::System.Web.UI.WebControls.Panel))));
            }
            else {
                __ctrl = new global::System.Web.UI.WebControls.Panel();
            }
            this.panelPage = __ctrl;
            // Although panelPage is created inside a content template, setting TemplateControl to
            // this page makes paths and handlers resolve against this page.
            __ctrl.TemplateControl = this;
            __ctrl.ApplyStyleSheetSkin(this.Page);
            __ctrl.ID = "panelPage";
            // Fixed width of 550 pixels; the content inside wraps to this width.
            __ctrl.Width = new System.Web.UI.WebControls.Unit(550D, System.Web.UI.WebControls.UnitType.Pixel);
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(__ctrl));
            
            // Opens two nested divs. lblParams, lblJobName, radioList, the scheduler panel and the
            // prompt panel follow in order, then the buttons in a centred div. The markup added
            // before WebErrorMessage closes all three divs, so the error message sits outside the
            // highlighted panel.
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n        <div class=\"SoftHighlightPanel\" style=\"margin-top:20px;\">\r\n            <div" +
                        " style=\"margin:20px;\">\r\n                "));
            System.Web.UI.Control __ctrl1 = this.__BuildControllblParams();
            __parser.AddParsedSubObject(__ctrl1);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                "));
            System.Web.UI.Control __ctrl2 = this.__BuildControllblJobName();
            __parser.AddParsedSubObject(__ctrl2);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\r\n                "));
            System.Web.UI.Control __ctrl3 = this.__BuildControlradioList();
            __parser.AddParsedSubObject(__ctrl3);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\r\n                "));
            System.Web.UI.Control __ctrl4 = this.__BuildControlpanelSchedulerList();
            __parser.AddParsedSubObject(__ctrl4);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\r\n                "));
            System.Web.UI.Control __ctrl5 = this.__BuildControlpanelPrompt();
            __parser.AddParsedSubObject(__ctrl5);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\r\n                <div class=\"center\">\r\n                    "));
            System.Web.UI.Control __ctrl6 = this.__BuildControlbtnExecute();
            __parser.AddParsedSubObject(__ctrl6);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                    "));
            System.Web.UI.Control __ctrl7 = this.__BuildControlbtnCancel();
            __parser.AddParsedSubObject(__ctrl7);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                </div>\r\n            </div>\r\n        </div>\r\n        "));
            // WebErrorMessage is built after the buttons, so it follows them in the rendered
            // output.
            System.Web.UI.Control __ctrl8 = this.__BuildControlWebErrorMessage();
            __parser.AddParsedSubObject(__ctrl8);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n    "));
            return __ctrl;
        }
        /// <summary>
        /// RadCodeBlock1 control.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private global::Telerik.Web.UI.RadCodeBlock __BuildControlRadCodeBlock1() {
            global::Telerik.Web.UI.RadCodeBlock __ctrl;
            if ((global::System.Web.HttpRuntime.WebObjectActivator != null)) {
                __ctrl = ((global::Telerik.Web.UI.RadCodeBlock)(global::System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(global::Telerik.Web.UI.RadCodeBlock))));
            }
            else {
                __ctrl = new global::Telerik.Web.UI.RadCodeBlock();
            }
            this.RadCodeBlock1 = __ctrl;
            // As with panelPage, TemplateControl points at this page because the block lives
            // inside a content template.
            __ctrl.TemplateControl = this;
            __ctrl.ID = "RadCodeBlock1";
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(__ctrl));
            
            // SPIFitIFrameTilesToContent sets each frame with class spifitcontentheight to its
            // document height. CancelAndClose looks up the Kendo window with id winCommand in the
            // parent's parent window; in the dashboard's dialog iframe that is the dashboard, as the
            // top window is its own parent.
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n        <script type=\"text/javascript\">\r\n            $(document).ready(funct" +
                        "ion () {\r\n                // Try to resize the iframe to fit the c" +
                        "ontent.\r\n                SPIFitIFrameTilesToContent();\r\n            });\r\n            // This runs on the window ready to size each iframe \r\n            // to it vertical content. Each iFrame to alter needs class=\"spifitcontentheight\".\r\n            // The iframe is expected to be styled for 100% width.\r\n            // When the main page is resized, this should be called again.\r\n            // On pages with iframe controls to resize use:\r\n            // " +
                        "$(window).bind(\'resize\', function () { SPIFitIFrameTilesToContent(); });\r\n       " +
                        "     // $(document).ready(function () { SPIFitIFrameTilesToContent(); });\r\n    " +
                        "        function SPIFitIFrameTilesToContent() {\r\n                var frames" +
                        " = $(\".spifitcontentheight\");\r\n                if (frames.length) {\r\n           " +
                        "         for (var idx = 0; idx < frames.length; idx++) {\r\n                  " +
                        "      $(frames[idx]).height($(frames[idx]).contents().find(\'html\').height(" +
                        "));\r\n                    }\r\n                }\r\n            }\r\n            //" +
                        " This function is used to close a dialog window.\r\n            function CancelAn" +
                        "dClose() {\r\n                var parentWindow = self.parent;\r\n                va" +
                        "r parent2Window = parentWindow.parent;\r\n                // search for window" +
                        " control. Tried many ways to get this. This is the only one that worked.\r\n    " +
                        "            //var kendoWin = parentWindow.opener.$(\"#winCommand\");\r\n          " +
                        "      var kendoWin = parent2Window.$(\"#winCommand\");\r\n                var ken" +
                        "doDialog = kendoWin.data(\"kendoWindow\")\r\n                kendoDialog.close();" +
                        "\r\n            }\r\n        </script>\r\n    "));
            return __ctrl;
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        private void __BuildControlContent2(System.Web.UI.Control __ctrl) {
            // Fills ContentPlaceHolder1 with panelPage and then RadCodeBlock1, so the script
            // markup follows the page body in the output.
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(__ctrl));
            
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\r\n\r\n\r\n    "));
            System.Web.UI.Control __ctrl1 = this.__BuildControlpanelPage();
            __parser.AddParsedSubObject(__ctrl1);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\r\n    "));
            System.Web.UI.Control __ctrl2 = this.__BuildControlRadCodeBlock1();
            __parser.AddParsedSubObject(__ctrl2);
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n"));
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        private void __BuildControlTree(ASP.views_commands_jobcmd_aspx __ctrl) {
            // An empty Title, so any title comes from the master page or from code that sets it
            // later.
            __ctrl.Title = "";
            // Content templates below are only placed if Site.Master defines matching
            // placeholders; JobCmd can change MasterPageFile only up to the PreInit stage.
            __ctrl.MasterPageFile = "~/Site.Master";
            // Runs before the content templates are added, so a culture set in an
            // InitializeCulture override applies before the controls are built.
            this.InitializeCulture();
            // Content IDs head and ContentPlaceHolder1 must match placeholders in Site.Master or
            // the page fails when it loads.
            this.AddContentTemplate("head", new System.Web.UI.CompiledTemplateBuilder(new System.Web.UI.BuildTemplateMethod(this.__BuildControlContent1)));
            // The delegate is only stored here; __BuildControlContent2, and with it panelPage and
            // the script block, runs when the master page instantiates this template.
            this.AddContentTemplate("ContentPlaceHolder1", new System.Web.UI.CompiledTemplateBuilder(new System.Web.UI.BuildTemplateMethod(this.__BuildControlContent2)));
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(__ctrl));
            
            // With a master page, the page's own top-level content may only be whitespace and
            // content templates; these two line breaks are that whitespace.
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n"));
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n"));
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void FrameworkInitialize() {
            // Base initialisation runs first, then the control tree is built, and only then are
            // dependencies and validation set up.
            base.FrameworkInitialize();
            this.__BuildControlTree(this);
            // Uses the list the first constructor call stored in the static field.
            this.AddWrappedFileDependencies(ASP.views_commands_jobcmd_aspx.__fileDependencies);
            // Marks Form, QueryString and Cookies for checking, so reading a value that holds
            // markup-like input throws HttpRequestValidationException.
            this.Request.ValidateInput();
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        public override int GetTypeHashCode() {
            // Returns the same constant on every call.
            return -1321193478;
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        public override void ProcessRequest(System.Web.HttpContext context) {
            // Hands the request to the base page, which runs the full page lifecycle,
            // FrameworkInitialize included.
            base.ProcessRequest(context);
        }
    }
}
#pragma warning restore 1591
