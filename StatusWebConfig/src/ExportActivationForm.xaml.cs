/*
 * Lets the user choose a folder and writes the current temporary licence XML there as an
 * activation request file. DisplayExport makes the window a modal child of the given window.
 * Export_Click checks and normalises the typed path, writes the file, confirms, and closes the
 * dialog with true. Cancel closes it with false, and Browse fills the path box from a folder
 * picker. On load the window is themed, and each resize keeps it fitted to the screen.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Data;
using LandaRia;
using System.Windows.Forms;

namespace StatusWebConfig
{
    /// <summary>
    /// Export Activation Request
    /// </summary>
    public partial class ExportActivationForm : Window
    {
        //Form-Specific Constants
        private const string ModuleName = "ExportActivationForm";

        //Private Attributes
        private bool EventsSubscribed = false;

        #region "Constructors/Destructors"
        /// <summary>
        /// constructor
        /// </summary>
        public ExportActivationForm()
        {
            InitializeComponent();
            SubscribeToEvents();
        } //New
        #endregion

        #region "Events Subscriptions"

        /// <summary>
        /// Subscribes to Events
        /// </summary>
        private void SubscribeToEvents()
        {
            // Guard so handlers attach only once; a second attach would run each handler twice per
            // event.
            if (EventsSubscribed == true)
                return;

            EventsSubscribed = true;

            //Subscribe to Events        
            this.Loaded += new System.Windows.RoutedEventHandler(ExportActivationForm_Loaded);
            this.SizeChanged += new SizeChangedEventHandler(ExportActivationForm_SizeChanged);
        } //SubscribeToEvents

        #endregion

        #region "Methods"

        public void DisplayExport(Window ParentForm)
        {
            Int32 iSPIProcBlkID = 0;

            try
            {
                // The block id from SPIEnter is handed to SPIExit in the finally, so the trace
                // entry is closed even when ShowDialog throws; if SPIEnter itself fails, SPIExit
                // receives the initial 0.
                iSPIProcBlkID = SPIBaseSource.cSPI.SPIEnter("ExportActivationForm.DisplayExport", SPIBase.EnterExitTraceLevels.Ten);

                //Configure Form Appearance 
                this.Owner = ParentForm;
                // Blocks until one of the click handlers sets DialogResult or the user closes the
                // window.
                this.ShowDialog();
            }
            catch (Exception e)
            {
                ConfigGlobals.g_WPFThemes.DebugNotify(e, this);
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(iSPIProcBlkID);
            }
        }
        #endregion
        
        #region "Members"

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it, and ShowDialog
            // returns false.
            this.DialogResult = false;
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            Int32 iSPIProcBlkID = 0;

            try
            {
                iSPIProcBlkID = SPIBaseSource.cSPI.SPIEnter("ExportActivationForm.cmdExport_Click", SPIBase.EnterExitTraceLevels.Ten);

                //Start Operation
                BusyIndicator.IsBusy = true;

                //Trim leading and trailing spaces from text values
                txtPath.Text = (txtPath.Text ?? string.Empty).Trim(' ');

                // Exit if Empty Path
                if ((txtPath.Text ?? string.Empty).Length == 0)
                {
                    // On an empty path the alert shows and the method returns early; the finally
                    // block still clears the busy indicator and closes the trace entry.
                    ConfigGlobals.g_WPFThemes.DisplayAlert(SPIBaseSource.SPI_Msg((int)SPIStd_Constant.eStdMessage.PathNotSpecified), this);
                    
                    txtPath.Focus();
                    return;
                }

                //Ensure Backslash at End
                txtPath.Text = SPIBaseSource.cSPI.SPI_BackslashAtEnd(txtPath.Text, "\\");

                // Exit if Path Doesn't Exist
                if (!Directory.Exists(txtPath.Text))
                {
                    // The check runs on the path after the trailing separator is added, and this
                    // is the same string the file name is appended to.
                    ConfigGlobals.g_WPFThemes.DisplayAlert(SPIBaseSource.SPI_Msg((int)SPIStd_Constant.eStdMessage.DirectoryNotFound), this);
                    txtPath.Focus();
                    return;
                }

                //Write Export File
                File.WriteAllText(txtPath.Text + "SPIStatusWebActivationRequest.lic", ConfigGlobals.g_cLicenseData.cSPILicense.TempLicenseXML());

                //Display Confirmation
                ConfigGlobals.g_WPFThemes.DisplayAlert("Your license request file has been successfully exported. Please e-mail the SPIStatusWebActivationRequest.lic file to support@vendor.example. A new license file will be returned to you. ", this);
                // Reached only after the file is written and the confirmation alert is dismissed,
                // so a true result means the export happened.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                ConfigGlobals.g_WPFThemes.DebugNotify(ex, this);
                // Any failure, such as a write error or a missing licence object, is reported and
                // the dialog closes with false instead of true.
                this.DialogResult = false;
            }
            finally
            {
                //Finished Operation
                BusyIndicator.IsBusy = false;
                // Runs on every exit path, including the early returns for a bad path.
                SPIBaseSource.cSPI.SPIExit(iSPIProcBlkID);
            }
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //Configure Directory to Select 
                FolderBrowserDialog objDirBrowse = new FolderBrowserDialog();
                objDirBrowse.Description = SPIBaseSource.SPI_Msg((int)SPIStd_Constant.eStdMessage.SpecifyPath);
                // The trimmed text seeds the picker, so it opens at the folder already typed; the
                // box keeps its text if the picker is cancelled.
                txtPath.Text = (txtPath.Text ?? string.Empty).Trim(' ');
                objDirBrowse.SelectedPath = txtPath.Text;
                objDirBrowse.ShowNewFolderButton = true;

                //Display Directory Selection Dialog
                if (objDirBrowse.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    //Assign User-Selected Directory Away
                    txtPath.Text = objDirBrowse.SelectedPath;
                }

                //Dispose of Directory Selection Control
                objDirBrowse.Dispose();
                objDirBrowse = null;
            }
            catch (Exception ex)
            {
                ConfigGlobals.g_WPFThemes.DebugNotify(ex, this);
            }
        }

        void ExportActivationForm_Loaded(object sender, RoutedEventArgs e)
        {
            //Apply Theme 
            ConfigGlobals.g_WPFThemes.SetWindowToTheme(this);
            // Runs after the window is loaded, so the named panel exists when the theme is
            // applied.
            ConfigGlobals.g_WPFThemes.SetPanelToTheme(panelPage, null, null, null, true, true, false);
        }

        private void ExportActivationForm_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Called on every size change, so a window that grows past the screen edge is fitted
            // back onto it.
            SPIWPFLib.WPFScreen.FitOntoScreen(this,e);
        }

        #endregion 
    }
}
