/*
 * Builds this error message control's contents in code: a hidden error panel that holds a hidden
 * button panel, which holds a link-style button to the acknowledgement page. FrameworkInitialize
 * starts the build, which nests panelError, panelButton and btnClose and stores each one in its
 * field along the way. The error panel draws itself through __RenderpanelError, which wraps the
 * Text property and the button panel in an ErrorPanel div. Nothing shown here makes either panel
 * visible.
 */
namespace ASP {
    public class controls_weberrormessage_ascx : StatusWebWebsite.Controls.WebErrorMessage {
        private static bool __initialized;
        [System.Diagnostics.DebuggerNonUserCode()] 
        public controls_weberrormessage_ascx() {
            // Records the control's app-relative location, which the framework uses when it
            // resolves paths for this control.
            base.AppRelativeVirtualPath = "~/Controls/WebErrorMessage.ascx";
            if ((controls_weberrormessage_ascx.__initialized == false)) {
                controls_weberrormessage_ascx.__initialized = true;
            }
        }

        /// <summary>
        /// Returns the request's profile as the default profile type; the cast throws if the
        /// context holds a different profile type.
        /// </summary>
        protected System.Web.Profile.DefaultProfile Profile {
            get {
                return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
            }
        }

        /// <summary>
        /// Returns the running application object as global_asax; the cast throws if the
        /// application instance is of another type.
        /// </summary>
        protected global_asax ApplicationInstance {
            get {
                return ((global_asax)(this.Context.ApplicationInstance));
            }
        }

        [System.Diagnostics.DebuggerNonUserCode()] 
        private Telerik.Web.UI.RadButton __BuildControlbtnClose() {
            Telerik.Web.UI.RadButton @__ctrl;
            // If the runtime has an object activator registered, the button comes from it, so an
            // injection container can supply instances; otherwise the button is created directly.
            if ((System.Web.HttpRuntime.WebObjectActivator != null)) {
                @__ctrl = ((Telerik.Web.UI.RadButton)(System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(Telerik.Web.UI.RadButton))));
            }
            else {
                @__ctrl = new Telerik.Web.UI.RadButton();
            }
            this.btnClose = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this.Page);
            @__ctrl.ID = "btnClose";
            // With validation and postback turned off and NavigateUrl set, clicking the button
            // goes to the acknowledgement page instead of submitting the form.
            @__ctrl.CausesValidation = false;
            @__ctrl.ButtonType = Telerik.Web.UI.RadButtonType.LinkButton;
            @__ctrl.NavigateUrl = "~/AlertAcknowledged.aspx";
            @__ctrl.AutoPostBack = false;
            @__ctrl.Text = "Do Not Display Again";
            return @__ctrl;
        }

        [System.Diagnostics.DebuggerNonUserCode()] 
        private System.Web.UI.WebControls.Panel __BuildControlpanelButton() {
            System.Web.UI.WebControls.Panel @__ctrl;
            if ((System.Web.HttpRuntime.WebObjectActivator != null)) {
                @__ctrl = ((System.Web.UI.WebControls.Panel)(System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(System.Web.UI.WebControls.Panel))));
            }
            else {
                @__ctrl = new System.Web.UI.WebControls.Panel();
            }
            this.panelButton = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this.Page);
            @__ctrl.ID = "panelButton";
            // Starts hidden, and it can show only while its parent panelError is visible as well.
            @__ctrl.Visible = false;
            System.Web.UI.IParserAccessor @__parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n            <!-- Since the button is pressed on the Master Page we cannot allo" +
                        "w a postback\r\n                or we will get a \"System.ArgumentException: I" +
                        "nvalid postback or callback argument\" \r\n                since we use enab" +
                        "leEventValidation=\"true\".\r\n                We use a link to avoid the e" +
                        "rror. -->\r\n            <div style=\"font-weight:normal;\">\r\n              " +
                        "  "));
            Telerik.Web.UI.RadButton btnClose1 = this.__BuildControlbtnClose();
            @__parser.AddParsedSubObject(btnClose1);
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("                   \r\n            </div>\r\n        "));
            return @__ctrl;
        }

        [System.Diagnostics.DebuggerNonUserCode()] 
        private System.Web.UI.WebControls.Panel __BuildControlpanelError() {
            System.Web.UI.WebControls.Panel @__ctrl;
            if ((System.Web.HttpRuntime.WebObjectActivator != null)) {
                @__ctrl = ((System.Web.UI.WebControls.Panel)(System.Web.HttpRuntime.WebObjectActivator.GetService(typeof(System.Web.UI.WebControls.Panel))));
            }
            else {
                @__ctrl = new System.Web.UI.WebControls.Panel();
            }
            this.panelError = @__ctrl;
            @__ctrl.ApplyStyleSheetSkin(this.Page);
            @__ctrl.Visible = false;
            @__ctrl.ID = "panelError";
            // The button panel is this panel's only child, so it sits at index 0, which
            // __RenderpanelError depends on.
            System.Web.UI.WebControls.Panel panelButton1 = this.__BuildControlpanelButton();
            System.Web.UI.IParserAccessor @__parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            @__parser.AddParsedSubObject(panelButton1);
            // Once a render delegate is set, the panel draws its content through
            // __RenderpanelError instead of rendering its children itself; that method receives
            // this panel as parameterContainer.
            @__ctrl.SetRenderMethodDelegate(new System.Web.UI.RenderMethod(this.__RenderpanelError));
            return @__ctrl;
        }

        private void __RenderpanelError(System.Web.UI.HtmlTextWriter __w, System.Web.UI.Control parameterContainer) {
            __w.Write("\r\n    <div class=\"ErrorPanel\">\r\n        ");
            // Writes the Text property's value between the opening div markup and the button
            // panel.
            __w.Write(this.Text);
            __w.Write("\r\n        ");
            // Renders only the first child, which is panelButton; a child added at a later index
            // would not be drawn.
            parameterContainer.Controls[0].RenderControl(__w);
            __w.Write("\r\n    </div>\r\n    <br />    \r\n");
        }

        [System.Diagnostics.DebuggerNonUserCode()] 
        private void __BuildControlTree(controls_weberrormessage_ascx @__ctrl) {
            System.Web.UI.WebControls.Panel panelError1 = this.__BuildControlpanelError();
            System.Web.UI.IParserAccessor @__parser = ((System.Web.UI.IParserAccessor)(@__ctrl));
            @__parser.AddParsedSubObject(panelError1);
            // Adds a trailing newline after the error panel in the control's output.
            @__parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n"));
        }

        [System.Diagnostics.DebuggerNonUserCode()] 
        protected override void FrameworkInitialize() {
            // Base initialization runs first, and the tree is built after it, so the child
            // controls exist before the later page lifecycle stages.
            base.FrameworkInitialize();
            this.__BuildControlTree(this);
        }
    }
}
