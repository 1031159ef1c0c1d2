/*
 * Shows a modal dialog where the user picks a license file, checks that it holds an XML license
 * usable by the current product, and saves it into the product's shared data folder.
 * DisplayLicenseImport opens the window and, once it closes, hands back m_LicMsgs.
 * ImportLicenseFile fills m_LicMsgs when the license cannot be used. Browse_Click fills the path
 * box, and ImportLicense_Click validates that path and runs the import under a busy indicator. Any
 * existing license file is moved to a single .bak copy before the new one is written.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text;
using System.IO;

using Microsoft.Win32;

namespace StatusWebConfig
{
    /// <summary>
    /// Interaction logic for ImportLicenseForm.xaml
    /// </summary>
    public partial class ImportLicenseForm : Window
    {
        // Fields.

        // Constants.
        private const string ModuleName = "ImportLicenseForm";

        // Class data.
        private string m_LicMsgs;

        /// <summary>
        /// Initialize this window.
        /// </summary>
        public ImportLicenseForm()
        {
            InitializeComponent();
            SubscribeToEvents();
        }

        /// <summary>
        /// Guards SubscribeToEvents so that a second call cannot attach the Loaded and SizeChanged
        /// handlers twice, which would make each of them run twice per event.
        /// </summary>
        private bool EventsSubscribed = false;

        /// <summary>
        /// Add event subscribers for controls and other events.
        /// </summary>
        private void SubscribeToEvents()
        {
            if (EventsSubscribed)
            {
                // Already done.
                return;
            }
            EventsSubscribed = true;

            // Window events.
            Loaded += this.ImportLicenseForm_Loaded;
            SizeChanged += this.ImportLicenseForm_SizeChanged;
        }

        /// <summary>
        /// Display the form and return selection info.
        /// </summary>
        /// <param name="LicMsgs">The message (if any) describing the license, including warnings for problems, updated with license info.</param>
        public void DisplayLicenseImport(ref string LicMsgs)
        {
            // ShowDialog blocks until the window closes, so m_LicMsgs already holds the import
            // outcome here. If no import ran, the field was never assigned and the caller's string
            // becomes null.
            ShowDialog();
            LicMsgs = m_LicMsgs;
        }

        /// <summary>
        /// Exit without making any changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Just make sure nothing will be changed.
            DialogResult = false;
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Title = SPIBaseSource.SPI_Msg(4161);

                // If a path/file is already in the text box (e.g. from a previous selection), pre-povulate so the user doesn't have to retype.
                txtPath.Text = txtPath.Text.Trim(' ');
                // Only spaces are trimmed, so a path made of tabs or other whitespace still counts
                // as non-empty and is used to seed the dialog.
                if (txtPath.Text.Length > 0)
                {
                    dlg.InitialDirectory = SPIBaseSource.cSPI.SPI_GetDirFromPath(txtPath.Text, true);
                    dlg.FileName = SPIBaseSource.cSPI.SPI_GetFileFromPath(txtPath.Text);
                }

                dlg.DefaultExt = ".lic";
                dlg.Filter = "License Files (*.lic)|*.lic|All Files (*.*)|*.*";
                dlg.FilterIndex = 0;
                dlg.CheckFileExists = true;
                dlg.CheckPathExists = true;
                // ShowDialog returns a nullable bool, and only true means a file was chosen;
                // cancelling leaves the text box as it was.
                if (dlg.ShowDialog(this) == true)
                {
                    txtPath.Text = dlg.FileName;
                }
                dlg = null;
            }
            catch (Exception e2)
            {
                // Failures while building or showing the dialog are reported through DebugNotify
                // and never reach the caller.
                ConfigGlobals.g_WPFThemes.DebugNotify(e2, this);
            }
        }

        private void ImportLicense_Click(object sender, RoutedEventArgs e)
        {
            // EnterLevel starts at 0 so the finally block has a value to pass even if
            // SPIEnter throws.
            int EnterLevel = 0;

            try
            {
                // The early returns below still pass through finally, so SPIExit always gets the
                // level recorded here and the busy indicator is cleared.
                EnterLevel = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".ImportLicense_Click");

                txtPath.Text = txtPath.Text.Trim(' ');
                if (txtPath.Text.Length == 0)
                {
                    ConfigGlobals.g_WPFThemes.DisplayAlert(SPIBaseSource.SPI_Msg(4162), this);
                    txtPath.Focus();
                    return;
                }

                // Make sure the path/file specified exists.
                if (!File.Exists(txtPath.Text))
                {
                    ConfigGlobals.g_WPFThemes.DisplayAlert(SPIBaseSource.SPI_Msg(4163), this);
                    // Selecting the whole bad path lets the user overwrite it by typing straight
                    // away.
                    txtPath.SelectAll();
                    txtPath.Focus();
                    return;
                }

                BusyIndicator.IsBusy = true;

                ImportLicenseFile(txtPath.Text);
                // The window closes after any import attempt that does not throw, whatever its
                // outcome; messages about the license travel back to the caller through
                // DisplayLicenseImport.
                Close();
            }
            catch (Exception e2)
            {
                ConfigGlobals.g_WPFThemes.DebugNotify(e2, this);
            }
            finally
            {
                BusyIndicator.IsBusy = false;
                SPIBaseSource.cSPI.SPIExit(EnterLevel);
            }
        }

        private bool ImportLicenseFile(string Path)
        {
            bool bRetVal = false;
            int EnterLevel = 0;

            bRetVal = false;
            try
            {
                EnterLevel = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".ImportLicenseFile");

                // Cleared at the start so that text from an earlier attempt cannot block this save
                // or be returned again.
                m_LicMsgs = "";

                // The default read honours a byte order mark. If the text does not begin with an
                // XML prologue, the file is read again as UTF-16 little-endian, which covers
                // UTF-16 files that have no mark.
                string StrFromFile = System.IO.File.ReadAllText(Path);
                if (!StrFromFile.StartsWith("<?"))
                {
                    StrFromFile = File.ReadAllText(Path, new UnicodeEncoding());
                }

                if (!StrFromFile.StartsWith("<?"))
                {
                    // This is not an XML file.
                    ConfigGlobals.g_WPFThemes.DisplayAlert(SPIBaseSource.SPI_Msg(4171), this);
                    return bRetVal;
                }

                try
                {
                    // A license whose summary for the running product reports zero servers is
                    // rejected. The message names this product, adds the license's own primary
                    // product unless that is zNone, and then adds a closing note.
                    SPILicenseLib.SPILicense License = new SPILicenseLib.SPILicense(SPIBaseSource.cSPI);
                    License.LoadLicenseString(StrFromFile);
                    if (License.LicenseSummary(SPIBaseSource.cSPI.SPI_ProductId).Servers == 0)
                    {
                        m_LicMsgs = String.Format(SPIBaseSource.SPI_Msg(6441), SPIBaseSource.cSPI.SPI_ProductNameAndVersionFromId(SPIBaseSource.cSPI.SPI_ProductId));
                        if (License.PrimaryProductId != LandaRia.SPIBase.ProductIds.zNone)
                        {
                            m_LicMsgs += String.Format(SPIBaseSource.SPI_Msg(6442), SPIBaseSource.cSPI.SPI_ProductNameAndVersionFromId(License.PrimaryProductId));
                        }
                        m_LicMsgs += $"\r\n\r\n{SPIBaseSource.SPI_Msg(6729)}";
                    }
                }
                catch (Exception E)
                {
                    // A load failure is turned into a message instead of being rethrown, so it is
                    // shown and returned in the same way as a rejected license.
                    m_LicMsgs = SPIBaseSource.SPI_Msg(6444) + "\r\n" + LandaRia.SPIException.SPI_ExceptionMessage(E);
                }

                // If there is a license message, display it and return.
                if (m_LicMsgs.Length > 0)
                {
                    // A non-empty message stops the import before anything is saved, and the
                    // message stays in m_LicMsgs for the caller.
                    ConfigGlobals.g_WPFThemes.DisplayAlert(m_LicMsgs);
                    return bRetVal;
                }

                // Save the file.
                {
                    string LicFileNameOnly = "SureSyncWebLicense.lic";
                    // The path is joined by plain concatenation, so the folder value must end with
                    // a separator; for example, a folder of "D:\Shared\" gives
                    // "D:\Shared\SureSyncWebLicense.lic".
                    string LicFolder = SPIBaseSource.cSPI.SharedDataFolderForProductVersion;
                    if (File.Exists(LicFolder + LicFileNameOnly))
                    {
                        string LicFileBak = LicFileNameOnly + ".bak";
                        if (File.Exists(LicFolder + LicFileBak))
                        {
                            // The old backup is deleted first so that the move has a free target;
                            // only one previous license is kept.
                            File.Delete(LicFolder + LicFileBak);
                        }
                        SPIBaseSource.cSPI.MoveFileWithRetry(LicFolder + LicFileNameOnly, LicFolder + LicFileBak);
                    }

                    // The text is written exactly as it was decoded, so a UTF-16 source is stored
                    // as UTF-8. The encoding writes a byte order mark and throws on invalid
                    // characters.
                    System.IO.File.WriteAllText(LicFolder + LicFileNameOnly, StrFromFile, new UTF8Encoding(true, true));
                }

                ConfigGlobals.g_WPFThemes.DisplayAlert(SPIBaseSource.SPI_Msg(4164), this);
            }
            catch (Exception e2)
            {
                // Read, delete, move and write errors are reported here; in that case m_LicMsgs
                // may still be empty even though no license was saved.
                ConfigGlobals.g_WPFThemes.DebugNotify(e2, this);
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(EnterLevel);
            }

            return bRetVal;
        }


        private void ImportLicenseForm_Loaded(object sender, RoutedEventArgs e)
        {
            ConfigGlobals.g_WPFThemes.SetWindowToTheme(this);
            // Theming waits for Loaded so that the window and panelPage already exist.
            ConfigGlobals.g_WPFThemes.SetPanelToTheme(panelPage);
        }

        private void CmdHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ConfigGlobals.DisplayHelpTopic("305");
        }


        private void ImportLicenseForm_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the resized window within the visible screen area.
            SPIWPFLib.WPFScreen.FitOntoScreen(this, e);
        }
    }
}
