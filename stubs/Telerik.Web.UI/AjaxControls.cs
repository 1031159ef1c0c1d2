// Stands in for Telerik UI for ASP.NET AJAX (Telerik.Web.UI): the script manager, the AJAX
// manager and its proxy, the loading panel, the skin manager and the code block. There is no
// AJAX here: every request is a full postback, so these controls only carry their settings.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI;

namespace Telerik.Web.UI
{
    public enum TelerikCdnMode { Disabled, Enabled }

    public class CdnSettings
    {
        public TelerikCdnMode TelerikCdn { get; set; }
    }

    public class RadScriptReference : ScriptReference { }

    public class ScriptReferenceGroup
    {
        public ScriptReferenceCollection Scripts { get; } = new ScriptReferenceCollection();
    }

    /// <summary>Writes no Microsoft Ajax scripts. Its "…jQuery.js" reference is jQuery: the site's
    /// own copy, ~/Scripts/jquery-{version}[.min].js, is loaded in its place.</summary>
    [ParseChildren(true)]
    public class RadScriptManager : Control
    {
        public int AsyncPostBackTimeout { get; set; }
        public CdnSettings CdnSettings { get; } = new CdnSettings();
        public List<ScriptReferenceGroup> Groups { get; } = new List<ScriptReferenceGroup>();

        protected override void Render(HtmlTextWriter writer)
        {
            if (!Groups.SelectMany(g => g.Scripts).Any(s => (s.Name ?? "").EndsWith(".jQuery.js"))) return;
            string dir = Context.Server.MapPath("~/Scripts");
            string file = !Directory.Exists(dir) ? null : Directory.GetFiles(dir, "jquery-*.js").Select(Path.GetFileName)
                .Where(f => Regex.IsMatch(f, @"^jquery-\d[\d.]*(\.min)?\.js$")).OrderBy(f => !f.EndsWith(".min.js")).FirstOrDefault();
            if (file != null) writer.Write("<script src=\"" + ResolveUrl("~/Scripts/" + file) + "\" type=\"text/javascript\"></script>");
        }
    }

    public class AjaxClientEvents
    {
        public string OnRequestStart { get; set; }
    }

    [ParseChildren(true)]
    public class RadAjaxManager : Control
    {
        public string DefaultLoadingPanelID { get; set; }
        public AjaxClientEvents ClientEvents { get; } = new AjaxClientEvents();
    }

    public class AjaxUpdatedControl
    {
        public string ControlID { get; set; }
    }

    public class AjaxUpdatedControlsCollection : List<AjaxUpdatedControl> { }

    public class AjaxSetting
    {
        public string AjaxControlID { get; set; }
        public AjaxUpdatedControlsCollection UpdatedControls { get; } = new AjaxUpdatedControlsCollection();
    }

    public class AjaxSettingsCollection : List<AjaxSetting> { }

    [ParseChildren(true)]
    public class RadAjaxManagerProxy : Control
    {
        public AjaxSettingsCollection AjaxSettings { get; } = new AjaxSettingsCollection();
    }

    /// <summary>Shown only while an AJAX request runs, which never happens here: renders nothing.</summary>
    public class RadAjaxLoadingPanel : Control
    {
        protected override void Render(HtmlTextWriter writer) { }
    }

    public class RadSkinManager : Control
    {
        public bool ShowChooser { get; set; }
    }

    /// <summary>Renders its children, code blocks included.</summary>
    public class RadCodeBlock : Control { }
}
