using System.Collections.Generic;
using System.Reflection;
using SPIStatusMonLib;
using SPIWPFLib;

namespace StatusWebConfig
{
    /// <summary>
    /// What the tool's windows share: the main window, the dialogs' look, the licence data, the known
    /// scheduler services and the status monitor of this machine's services.
    /// </summary>
    internal static class ConfigGlobals
    {
        internal static MainWindow g_MainWindow;
        internal static WPFThemes g_WPFThemes = new WPFThemes();
        internal static LicenseData g_cLicenseData;
        internal static List<SchedulerServiceItem> g_Servers = new List<SchedulerServiceItem>();
        internal static StatusMon g_StatusMon;

        /// <summary>Opens the topic of the help file beside the program (StatusWebConfig.chm).</summary>
        internal static void DisplayHelpTopic(string Topic)
        {
            System.Windows.Forms.Help.ShowHelp(null, System.IO.Path.ChangeExtension(Assembly.GetEntryAssembly().Location, ".chm"),
                System.Windows.Forms.HelpNavigator.TopicId, Topic);
        }
    }
}
