using System;
using System.Windows;
using System.Windows.Input;
using LandaRia;
using SPIComServiceSetLib;

namespace StatusWebConfig
{
    /// <summary>
    /// The licence grid with its info texts, and a button for each job: refresh the licence status,
    /// import a licence, activate or deactivate online, export an activation request, export the grid
    /// to Excel, add a server (the known servers are listed beside the grid).
    /// </summary>
    public partial class MainWindow : Window
    {
        private const string ModuleName = "MainWindow";

        /// <summary>The product a dialog works for.</summary>
        public class ProductItem
        {
            public SPIBase.ProductIds ProductId { get; set; }
        }

        public MainWindow()
        {
            // LicenseData writes the info texts and reads the grid while it loads, so the window comes first.
            ConfigGlobals.g_MainWindow = this;
            InitializeComponent();
            ConfigGlobals.g_cLicenseData = new LicenseData();
            DataContext = ConfigGlobals.g_cLicenseData;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            int hFrame = 0;
            try {
                hFrame = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".Refresh_Click");
                ConfigGlobals.g_cLicenseData.LoadLicenses();
            } catch (Exception ex) {
                ConfigGlobals.g_WPFThemes.DebugNotify(ex, this);
            } finally {
                SPIBaseSource.cSPI.SPIExit(hFrame);
            }
        }

        private void ImportLicense_Click(object sender, RoutedEventArgs e) { ConfigGlobals.g_cLicenseData.ImportLicense(); }

        private void SelectAll_Click(object sender, RoutedEventArgs e) { ConfigGlobals.g_cLicenseData.SelectAll_Click(sender, e); }

        private void CmdHelp_Executed(object sender, ExecutedRoutedEventArgs e) { ConfigGlobals.g_cLicenseData.CmdHelp_Executed(sender, e); }

        private void Activate_Click(object sender, RoutedEventArgs e) { ConfigGlobals.g_cLicenseData.ActivateLicense(); }

        private void ExportActivation_Click(object sender, RoutedEventArgs e) { ConfigGlobals.g_cLicenseData.ExportActivation(); }

        private void ExportExcel_Click(object sender, RoutedEventArgs e) { ConfigGlobals.g_cLicenseData.LicenseExportExcel(); }

        /// <summary>Asks for the computer name and adds its scheduler service to the known servers.</summary>
        private void AddServer_Click(object sender, RoutedEventArgs e)
        {
            int hFrame = 0;
            try {
                hFrame = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".AddServer_Click");
                ServerAddForm frm = new ServerAddForm { Owner = this, Icon = Icon };
                string ServerName = frm.AddNewServer(new ProductItem { ProductId = SPIBaseSource.cSPI.SPI_ProductId });
                if (ServerName.Length > 0) {
                    ConfigGlobals.g_Servers.Add(new SchedulerServiceItem(new ComServiceItem(ServerName)));
                    lstServers.ItemsSource = ConfigGlobals.g_Servers.ConvertAll(s => s.ComService.MachineName.ComputerName);
                }
            } catch (Exception ex) {
                ConfigGlobals.g_WPFThemes.DebugNotify(ex, this);
            } finally {
                SPIBaseSource.cSPI.SPIExit(hFrame);
            }
        }
    }
}
