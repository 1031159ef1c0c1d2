/*
 * Loads the license files through an SPILicense object, turns each product's active machines into
 * ServerActivationItem rows in ServersList, and writes summary counts into the main window's two
 * activation info text blocks. Activation starts in ActivateLicense or ExportActivation. Both call
 * PrepareActivationExport, which turns the user's row requests into temp-license flags and saves
 * them. ActivateLicense then runs a BackgroundWorker that sends the temp license XML to
 * ActivateLicenses. When it completes, LoadLicenses rebuilds the rows and each status service set
 * is asked for its license status. The methods share cSPILicense, ServersList, the license file
 * name fields and the main window, and bracket their work with SPIEnter/SPIExit.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Collections.ObjectModel;
using SPIBase = LandaRia.SPIBase;
using System.Windows.Input;
using SPIWPFLib;
using SPIStdEnumLib;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System.Text;
using ActivationFlags = SPILicenseLib.SPILicense.Activations_Flags;

namespace StatusWebConfig
{
    /// <summary>
    /// Implements INotifyPropertyChanged so bindings on the three licensed-org display properties
    /// refresh when FillServersList raises their names at its end.
    /// </summary>
    public class LicenseData : INotifyPropertyChanged
    {
        #region Initializers and Properties
        private const string ModuleName = "LicenseData";
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when a handler is attached, so calls made before any binding
        /// exists do nothing.
        /// </summary>
        protected void OnPropertyChanged(String propname)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propname));
        }

        /// <summary>
        /// File names passed to every LoadLicenses and SaveLicenseChangesToFile call. The first
        /// names the primary license file and the second the temp license file that holds pending
        /// activation requests.
        /// </summary>
        private string m_LicFileName = "SureSyncWebLicense.lic";
        private string m_TempLicFileName = "SureSyncWebTempLicense.lic";
        /// <summary>
        /// Rebuilt on every FillServersList call. PrepareActivationExport reads each row's
        /// RequestActivation and RequestDeactivation from it to decide which machines to flag.
        /// </summary>
        public ObservableCollection<ServerActivationItem> ServersList { get; set; } = new ObservableCollection<ServerActivationItem>();
        /// <summary>
        /// Created in the constructor before anything else uses it. The display properties below
        /// dereference it, so they only give values once construction has got past that assignment.
        /// </summary>
        internal SPILicenseLib.SPILicense cSPILicense { get; set; }
        public string LicensedOrgDisplayName { get { return cSPILicense.LicensedOrgName; } }
        public string LicensedGroupDisplayName { get { return $"Group: {cSPILicense.LicensedGroupName}"; } }
        /// <summary>
        /// Message 6731 serves as the format string, with the org id placed into its first
        /// argument.
        /// </summary>
        public string LicensedOrgDisplayId { get { return string.Format(SPIBaseSource.SPI_Msg(6731), cSPILicense.LicensedOrgId); } }

        /// <summary>
        /// Builds the license object and then loads and displays licenses. Exceptions are reported
        /// through DebugNotify rather than thrown, so the object can exist with partly loaded data.
        /// </summary>
        public LicenseData()
        {
            int iLoc = 0;

            try
            {
                // SPIEnter returns a token that SPIExit takes back in the finally block. iLoc
                // starts at 0, so SPIExit is still called with 0 if SPIEnter itself throws.
                iLoc = SPIBaseSource.cSPI.SPIEnter("LicenseData.New");

                cSPILicense = new SPILicenseLib.SPILicense(SPIBaseSource.cSPI);
                LoadLicenses();
            }
            catch (Exception ex)
            {
                ConfigGlobals.g_WPFThemes.DebugNotify(ex, ConfigGlobals.g_MainWindow);
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(iLoc);
            }

        }
        #endregion

        #region  Private Methods
        /// <summary>
        /// Saves pending license changes, then builds one row per active machine of every product
        /// that allows activation, composing its status, type, expiration and remaining-bytes text.
        /// Finally it writes the summary counts to txtActivateInfo1 and txtActivateInfo2.
        /// </summary>
        private void FillServersList()
        {
            // NumActThisPass and NumDeactThisPass are filled by SaveLicenseChangesToFile through
            // ref. NumDeactivated is counted here from primary-license machines that are no longer
            // licensed.
            int iLoc = 0, NumActThisPass = 0, NumDeactThisPass = 0, NumDeactivated = 0;
            ServerActivationItem licenseItem = null;

            try
            {
                iLoc = SPIBaseSource.cSPI.SPIEnter("LicenseData.FillServersList");

                // Cleared first so repeated loads replace the rows instead of appending
                // duplicates.
                ServersList.Clear();

                //all licenses have been changed one way or another
                cSPILicense.SaveLicenseChangesToFile(m_LicFileName, m_TempLicFileName, AuditPath + AuditFileName, ref NumActThisPass, ref NumDeactThisPass, true, false);

                //displays the licensed computers for this application
                //searches all possible products, but this will also find product upgrades
                foreach (SPIBase.ProductIds prod in cSPILicense.ProductsAllowingActivation)
                {
                    SPILicenseLib.SPILicense.SPI_LicenseSummary summary = cSPILicense.LicenseSummary(prod);
                    // A product whose summary has no ActiveMachines dictionary adds no rows, but
                    // its summary is still read.
                    if (summary.ActiveMachines != null)
                    {
                        foreach (KeyValuePair<string, SPILicenseLib.SPILicense.SPI_ActiveMachine> item in summary.ActiveMachines)
                        {
                            licenseItem = new ServerActivationItem();
                            StringBuilder sbStatus = new StringBuilder(256);
                            SPILicenseLib.SPILicense.SPI_ActiveMachine activeMachine = item.Value;

                            // The first status part is chosen by precedence: primary license
                            // (licensed or deactivated), then the trial flag, then temp license
                            // (expired or not), then the rest. For example, a non-primary machine
                            // with both kTrialLic and FromTempLicense gets the trial message,
                            // because the trial test comes first.
                            if (activeMachine.FromPrimaryLicense)
                            {
                                if (activeMachine.IsLicensed)
                                {
                                    sbStatus.Append(SPIBaseSource.SPI_Msg(4132));
                                }
                                else
                                {
                                    //has been deactivated
                                    sbStatus.Append(SPIBaseSource.SPI_Msg(6179));
                                    NumDeactivated++;
                                }
                            }
                            else if ((activeMachine.Flags & ActivationFlags.kTrialLic) != 0)
                                sbStatus.Append(SPIBaseSource.SPI_Msg(6661));    //trial license has been applied
                            else if (activeMachine.FromTempLicense)
                            {
                                if ((activeMachine.Flags & ActivationFlags.kExpired) != 0)
                                    sbStatus.Append(SPIBaseSource.SPI_Msg(4134));    //License re-requested
                                else
                                    sbStatus.Append(SPIBaseSource.SPI_Msg(4133));    //License requested
                            }
                            else
                            {
                                if ((activeMachine.Flags & ActivationFlags.kExpired) != 0)
                                    sbStatus.Append(SPIBaseSource.SPI_Msg(4135));    //License needed
                                else
                                    sbStatus.Append(SPIBaseSource.SPI_Msg(4133));    //License requested
                            }

                            //since the number of licenses is now based on members, these cases will no longer be used for group licenses
                            if ((cSPILicense.LicenseSummary(prod).Expiration != SPIBase.DBDateZero) && (cSPILicense.LicenseSummary(prod).Expiration <= System.DateTime.Today))
                            {
                                // At most one second part is added, chosen in this order: product
                                // expired, byte limit reached, not licensed. The separator goes in
                                // only when the first part left text in the builder.
                                if (sbStatus.Length > 0)
                                    sbStatus.Append(", ");

                                sbStatus.Append(SPIBaseSource.SPI_Msg(4136));
                            }
                            else if ((activeMachine.Limit1 > 0) && (activeMachine.Limit1Current >= activeMachine.Limit1))
                            {
                                // Limit1 of 0 means this check is skipped. With Limit1 500 and
                                // Limit1Current 500, the limit-reached message is appended.
                                if (sbStatus.Length > 0)
                                    sbStatus.Append(", ");

                                sbStatus.Append(SPIBaseSource.SPI_Msg(4137));
                            }
                            else if (!activeMachine.IsLicensed)
                            {
                                if (sbStatus.Length > 0)
                                    sbStatus.Append(", ");

                                sbStatus.Append("Not Licensed");
                            }

                            licenseItem.ProductId = prod;
                            licenseItem.FromPrimaryLicense = activeMachine.FromPrimaryLicense;
                            licenseItem.ActivationFlags = activeMachine.Flags;
                            // A server count takes precedence, so a machine with both server and
                            // workstation counts is shown as Server.
                            if (activeMachine.ServerCount > 0)
                                licenseItem.Type = "Server";
                            else if (activeMachine.WorkstationCount > 0)
                                licenseItem.Type = "Workstation";
                            else
                                licenseItem.Type = "Unknown Type";

                            // Only a licensed machine from the primary license counts as
                            // activated. PrepareActivationExport uses this to allow deactivation
                            // requests only on activated rows and activation requests only on the
                            // rest.
                            licenseItem.IsActivated = activeMachine.FromPrimaryLicense && activeMachine.IsLicensed;
                            licenseItem.ComputerName = activeMachine.ComputerName;
                            licenseItem.Status = sbStatus.ToString();
                            // The ActiveMachines dictionary key, which PrepareActivationExport
                            // uses to find this same machine again.
                            licenseItem.Key = item.Key;

                            // The product expiration is used by default. The machine's own
                            // expiration replaces it when the product has none. It also replaces
                            // it when the machine's date is earlier, the product does not require
                            // activation or the machine is a trial, and the row is not activated.
                            // Example: product expires in 30 days and an unactivated trial machine
                            // in 10, so 10 is shown; once activated, 30 is shown.
                            System.DateTime dtExpire = cSPILicense.LicenseSummary(prod).Expiration;
                            if ((dtExpire == SPIBase.DBDateZero) || ((activeMachine.Expiration < dtExpire) && ((cSPILicense.LicenseSummary(prod).LicOptions & SPIBase.LicenseOptions.kOptMustActivate) == 0 || (activeMachine.Flags & ActivationFlags.kTrialLic) != 0) && !licenseItem.IsActivated))
                                dtExpire = activeMachine.Expiration;
                            // Stays empty when no expiration applies, and DaysRemaining is then
                            // left unset.
                            licenseItem.ExpirationString = "";
                            if (dtExpire != SPIBase.DBDateZero)
                            {
                                licenseItem.ExpirationString = dtExpire.ToShortDateString();
                                // A date at or before the current UTC time gets the expired text.
                                // Otherwise the fractional TotalDays goes to message 4140's
                                // format; a date 2.5 days ahead passes 2.5.
                                if (dtExpire <= System.DateTime.UtcNow)
                                    licenseItem.DaysRemaining = SPIBaseSource.SPI_Msg(4138);
                                else
                                    licenseItem.DaysRemaining = String.Format(SPIBaseSource.SPI_Msg(4140), (dtExpire - System.DateTime.UtcNow).TotalDays);
                            }

                            // Any nonzero Limit1 shows remaining bytes as Limit1 minus
                            // Limit1Current, formatted by SPI_ByteCountToString. Limit1 1000 with
                            // 400 used shows 600 bytes formatted, and 1000 used shows the
                            // limit-reached message.
                            if (activeMachine.Limit1 != 0)
                            {
                                if (activeMachine.Limit1Current >= activeMachine.Limit1)
                                    licenseItem.BytesRemaining = SPIBaseSource.SPI_Msg(4137);
                                else
                                    licenseItem.BytesRemaining = SPIBaseSource.cSPI.SPI_ByteCountToString(activeMachine.Limit1 - activeMachine.Limit1Current);
                            }

                            if (licenseItem != null)
                                ServersList.Add(licenseItem);
                            // Reset so each machine starts with a fresh item.
                            licenseItem = null;
                        }
                    }
                }

                StringBuilder sb = new StringBuilder(4096);
                // The summary lines use only the running product's summary, not the totals of the
                // products looped above.
                SPILicenseLib.SPILicense.SPI_LicenseSummary rSummary = cSPILicense.LicenseSummary(SPIBaseSource.cSPI.SPI_ProductId);

                // Singular or plural label by count. Servers 1 gives "1 Licensed Server" and 1200
                // gives "1,200 Licensed Servers", since n0 adds group separators and no decimals.
                if (rSummary.Servers == 1)
                    sb.AppendFormat("{0:n0} Licensed Server", rSummary.Servers);
                else
                    sb.AppendFormat("{0:n0} Licensed Servers", rSummary.Servers);

                // The trial part is left out when the count is zero, while the used count is
                // always shown.
                if (rSummary.TrialServers > 0)
                {
                    if (rSummary.TrialServers == 1)
                        sb.AppendFormat(", {0:n0} Trial License", rSummary.TrialServers);
                    else
                        sb.AppendFormat(", {0:n0} Trial Licenses", rSummary.TrialServers);
                }

                if (rSummary.UsedServers == 1)
                    sb.AppendFormat(", {0:n0} License Used", rSummary.UsedServers);
                else
                    sb.AppendFormat(", {0:n0} Licenses Used", rSummary.UsedServers);

                ConfigGlobals.g_MainWindow.txtActivateInfo1.Text = sb.ToString();

                // The second line reuses the builder. It reports activations from the save,
                // deactivations counted in the loop, and NumDeactThisPass under the
                // activations-needed label.
                sb.Clear();
                if (NumActThisPass == 1)
                    sb.AppendFormat("{0:n0} License Activated", NumActThisPass);
                else
                    sb.AppendFormat("{0:n0} Licenses Activated", NumActThisPass);

                if (NumDeactivated > 0)
                {
                    if (NumDeactivated == 1)
                        sb.AppendFormat(", {0:n0} License Deactivated", NumDeactivated);
                    else
                        sb.AppendFormat(", {0:n0} Licenses Deactivated", NumDeactivated);
                }

                if (NumDeactThisPass == 1)
                    sb.AppendFormat(", {0:n0} Activation Needed", NumDeactThisPass);
                else
                    sb.AppendFormat(", {0:n0} Activations Needed", NumDeactThisPass);
                ConfigGlobals.g_MainWindow.txtActivateInfo2.Text = sb.ToString();

            }
            catch (Exception ex)
            {
                ConfigGlobals.g_WPFThemes.DebugNotify(ex, ConfigGlobals.g_MainWindow);
            }
            finally
            {
                // Raised in finally so the display properties refresh even when loading failed
                // partway.
                OnPropertyChanged("LicensedOrgDisplayName");
                OnPropertyChanged("LicensedGroupDisplayName");
                OnPropertyChanged("LicensedOrgDisplayId");
                SPIBaseSource.cSPI.SPIExit(iLoc);
            }
        }

        /// <summary>
        /// Walks the grid's Items rather than ServersList and sets RequestActivation only on rows
        /// whose AllowActivate is true. Passing false clears those rows' requests.
        /// </summary>
        internal void MarkAllRows(bool activate)
        {
            try
            {
                foreach (ServerActivationItem item in ConfigGlobals.g_MainWindow.ServerGrid.Items)
                {
                    if (item.AllowActivate)
                        item.RequestActivation = activate;
                }
            }
            catch (Exception ex)
            {
                ConfigGlobals.g_WPFThemes.DebugNotify(ex, ConfigGlobals.g_MainWindow);
            }
        }

        internal void CmdHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Fixed help topic id for this page.
            ConfigGlobals.DisplayHelpTopic("305");
        }
        internal void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Marks every row that allows activation as requesting it.
            MarkAllRows(true);
        }

        /// <summary>
        /// Deactivates (new) deactivated licenses, Activates (requested) licenses
        /// Displays message and saves any license changes
        /// </summary>
        internal void ActivateLicense()
        {
            int iLoc = 0;

            try
            {
                iLoc = SPIBaseSource.cSPI.SPIEnter("LicenseData.ActivateLicense");

                // Shows the in-progress text and busy indicator before any work starts. The busy
                // indicator is cleared only in m_ActivateInBackground_RunWorkerCompleted.
                ConfigGlobals.g_MainWindow.txtActivateInfo1.Text = SPIBaseSource.SPI_Msg(4172);
                ConfigGlobals.g_MainWindow.txtActivateInfo2.Text = "";
                ConfigGlobals.g_MainWindow.BusyIndicator.BusyContent = SPIBaseSource.SPI_Msg(5348);
                ConfigGlobals.g_MainWindow.BusyIndicator.IsBusy = true;

                // Must run before the worker starts, because the worker sends TempLicenseXML and
                // that reflects the flags saved here.
                PrepareActivationExport();    //license file updated

                // Assigning through the property unhooks the previous worker's handlers and hooks
                // DoWork and RunWorkerCompleted to the new one, so each activation has one
                // subscription per event.
                m_ActivateInBackground = new BackgroundWorker();
                m_ActivateInBackground.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                ConfigGlobals.g_WPFThemes.DebugNotify(ex, ConfigGlobals.g_MainWindow);
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(iLoc);
            }
        }

        /// <summary>
        /// Update License file for export, including clearing kNeedActivation and kDeactivate bits
        /// </summary>
        /// <returns>True if the license file was updated</returns>
        private bool PrepareActivationExport()
        {
            int iLoc = 0;
            bool retVal = false;
            retVal = false;

            try
            {
                // After any clearing, the save below writes summaries marked UpdatePending
                // together with the new request flags.
                iLoc = SPIBaseSource.cSPI.SPIEnter("LicenseData.PrepareActivationExport");
                //check the active machines and if they need activation then flag them so we do not keep sending up requests
                foreach (KeyValuePair<SPIBase.ProductIds, SPILicenseLib.SPILicense.SPI_LicenseSummary> item in cSPILicense.LicenseSummaries)
                {
                    if (item.Value.ActiveMachines != null)
                    {
                        foreach (KeyValuePair<string, SPILicenseLib.SPILicense.SPI_ActiveMachine> activeMachineItem in item.Value.ActiveMachines)
                        {
                            SPILicenseLib.SPILicense.SPI_ActiveMachine activeMachine = activeMachineItem.Value;
                            // Clears both bits on every machine that has either one and marks its
                            // summary pending. For example, Flags kNeedActivation|kTrialLic
                            // becomes kTrialLic.
                            if ((activeMachine.Flags & (ActivationFlags.kNeedActivation | ActivationFlags.kDeactivate)) != 0)
                            {
                                activeMachine.Flags = activeMachine.Flags & ~(ActivationFlags.kNeedActivation | ActivationFlags.kDeactivate);
                                item.Value.UpdatePending = true;
                            }
                        }
                    }
                }
                //flag any requests
                foreach (ServerActivationItem selectedItem in ServersList)
                {
                    //deactivated
                    if (selectedItem.IsActivated && selectedItem.RequestDeactivation)
                    {
                        //flagging the local license as temp and setting the kDeactivate flag will cause the next activation call to 
                        //send this license up to be deactivated, which will cause the server to remove the license from the account activation list.
                        SPILicenseLib.SPILicense.SPI_LicenseSummary lsummary = cSPILicense.LicenseSummary(selectedItem.ProductId);
                        // Requires an activated row. Marking the machine temp with kDeactivate,
                        // ServerCount 1 and WorkstationCount 0 sends it up as a server
                        // deactivation. The activation branch below needs IsActivated false, so a
                        // row never takes both branches.
                        lsummary.UpdatePending = true;
                        // The indexer throws KeyNotFoundException if the key has left the
                        // dictionary since the rows were built. The catch then reports the error,
                        // the save is skipped and false is returned.
                        lsummary.ActiveMachines[selectedItem.Key].FromTempLicense = true;
                        lsummary.ActiveMachines[selectedItem.Key].Flags |= ActivationFlags.kDeactivate;
                        lsummary.ActiveMachines[selectedItem.Key].ServerCount = 1;
                        lsummary.ActiveMachines[selectedItem.Key].WorkstationCount = 0;
                    }
                    //activated
                    if (!selectedItem.IsActivated && selectedItem.RequestActivation)
                    {
                        //flagging the local license as temp will cause the server to
                        //sync/add this license to the account, once it has been synced the server will return it to the local license file.
                        SPILicenseLib.SPILicense.SPI_LicenseSummary lsummary = cSPILicense.LicenseSummary(selectedItem.ProductId);
                        lsummary.UpdatePending = true;
                        // Same lookup as above, held in a local so the four changes go to one
                        // machine entry.
                        SPILicenseLib.SPILicense.SPI_ActiveMachine actMachine = lsummary.ActiveMachines[selectedItem.Key];
                        actMachine.FromTempLicense = true;
                        actMachine.Flags |= ActivationFlags.kNeedActivation;
                        actMachine.ServerCount = 1;
                        actMachine.WorkstationCount = 0;
                    }
                }
                int NumActThisPass = 0;
                int NumDeactThisPass = 0;
                // Writes the flags set above to the license and temp files. The activated and
                // deactivated counts it returns are not shown here.
                cSPILicense.SaveLicenseChangesToFile(m_LicFileName, m_TempLicFileName, AuditPath + AuditFileName, ref NumActThisPass, ref NumDeactThisPass, true, false);

                // Reached only when every step above, including the save, finished without an
                // exception.
                retVal = true;             //ready for export
            }
            catch (Exception ex)
            {
                ConfigGlobals.g_WPFThemes.DebugNotify(ex);
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(iLoc);
            }
            return retVal;
        }


        /// <summary>
        /// Activates thru a Background worker so we do not block the UI.
        /// </summary>
        private void ActivateInBackground_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread started by ActivateLicense.
            int iLoc = 0;

            try
            {
                iLoc = SPIBaseSource.cSPI.SPIEnter("LicenseData." + MethodBase.GetCurrentMethod().Name);
                string ActivateStatus = "";
                // Sends the temp license XML and gets status text back through ActivateStatus. On
                // success the changes are saved and Result is set to true; on failure Result is
                // false. If an exception is caught, Result is never set.
                if (cSPILicense.ActivateLicenses(cSPILicense.TempLicenseXML(), ref ActivateStatus))
                {
                    //success
                    int NumActThisPass = 0;
                    int NumDeactThisPass = 0;
                    cSPILicense.SaveLicenseChangesToFile(m_LicFileName, m_TempLicFileName, AuditPath + AuditFileName, ref NumActThisPass, ref NumDeactThisPass, true, false);
                    // The alert joins two message texts and then the returned status on a new
                    // line.
                    ConfigGlobals.g_WPFThemes.DisplayAlert(SPIBaseSource.SPI_Msg(4143) + SPIBaseSource.SPI_Msg(4144) + "\r\n" + ActivateStatus, ConfigGlobals.g_MainWindow);
                    e.Result = true;
                }
                else
                {
                    ConfigGlobals.g_WPFThemes.DisplayAlert(SPIBaseSource.SPI_Msg(4145) + "\r\n" + ActivateStatus, ConfigGlobals.g_MainWindow);
                    e.Result = false;
                }
            }
            catch (Exception ex)
            {
                ConfigGlobals.g_WPFThemes.DebugNotify(ex);
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(iLoc);
            }
        }

        private void m_ActivateInBackground_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            int iLoc = 0;
            int NumNeedActivation = 0;
            int NumDeactivated = 0;
            int NumActivated = 0;

            try
            {
                iLoc = SPIBaseSource.cSPI.SPIEnter("LicenseData." + MethodBase.GetCurrentMethod().Name);

                //reload to see the new activations
                LoadLicenses();

                // If an exception escaped DoWork, e.Error is set and the Result check is skipped,
                // so counting and the status update still run.
                if (e.Error == null)
                {
                    // An unset Result converts to false, so only a reported success goes on to
                    // update the status service. The busy indicator is cleared in the finally block.
                    if (Convert.ToBoolean(e.Result) == false)
                    {
                        return;
                    }
                }

                // Adds NumLicensesActivated's three counts across every product that allows
                // activation, on the license data just reloaded.
                foreach (SPIBase.ProductIds prod in cSPILicense.ProductsAllowingActivation)
                {
                    int NeedAct = 0;
                    int Deact = 0;
                    int Act = NumLicensesActivated(prod, ref NeedAct, ref Deact);
                    NumActivated += Act;
                    NumNeedActivation += NeedAct;
                    NumDeactivated += Deact;
                }

                //update systray status service
                foreach (SPIComServiceSetLib.ComServiceSet item in ConfigGlobals.g_StatusMon.ServiceSets)
                {
                    // Starts from no flags and adds only the license flag, asking each service
                    // set's local service for its license status.
                    SPIFileIOShared.StatusServiceStatus.Status_Flags Flags = SPIFileIOShared.StatusServiceStatus.Status_Flags.kFlagsNone;
                    Flags |= SPIFileIOShared.StatusServiceStatus.Status_Flags.kFlagLicense;
                    item.LocalServiceItem.StatusGetServiceStatus(Flags);
                }
            }
            catch (Exception ex)
            {
                ConfigGlobals.g_WPFThemes.DebugNotify(ex);
            }
            finally
            {
                // In finally so the busy indicator clears on the early return and on errors as
                // well.
                ConfigGlobals.g_MainWindow.BusyIndicator.IsBusy = false;
                SPIBaseSource.cSPI.SPIExit(iLoc);
            }
        }

        /// <summary>
        /// Shows the busy indicator, saves the prepared request flags, then opens the export form
        /// owned by the main window. The indicator is cleared once DisplayExport returns or an
        /// exception is caught.
        /// </summary>
        internal void ExportActivation()
        {
            int iLoc = 0;

            try
            {
                iLoc = SPIBaseSource.cSPI.SPIEnter("LicenseData.ExportActivation");

                ConfigGlobals.g_MainWindow.BusyIndicator.BusyContent = SPIBaseSource.SPI_Msg(5349);
                ConfigGlobals.g_MainWindow.BusyIndicator.IsBusy = true;

                PrepareActivationExport();        //license file updated

                ExportActivationForm frm = new ExportActivationForm();
                frm.Owner = ConfigGlobals.g_MainWindow; frm.Icon = ConfigGlobals.g_MainWindow.Icon;
                frm.DisplayExport(ConfigGlobals.g_MainWindow);
            }
            catch (Exception ex)
            {
                ConfigGlobals.g_WPFThemes.DebugNotify(ex, ConfigGlobals.g_MainWindow);
            }
            finally
            {
                ConfigGlobals.g_MainWindow.BusyIndicator.IsBusy = false;
                SPIBaseSource.cSPI.SPIExit(iLoc);
            }
        }

        internal void LicenseExportExcel()
        {
            int iLoc = 0;
            // Read before the try so the finally block can put colDays back as the user had it.
            bool bVisible = ConfigGlobals.g_MainWindow.ServerGrid.Columns["colDays"].IsVisible;

            try
            {
                iLoc = SPIBaseSource.cSPI.SPIEnter("LicenseData.LicenseExportExcel");
                string DefaultFileExt = "xml";
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog() {
                         DefaultExt = DefaultFileExt,
                         Filter = String.Format("{1} files (*.{0})|*.{0}|All files (*.*)|*.*", DefaultFileExt, "Excel Xml"),
                         FilterIndex = 1 };

                // ShowDialog returns a nullable bool, and only true goes on. On cancel nothing is
                // written, but the finally block still resets the columns.
                if (dlg.ShowDialog() == true)
                {
                    // The exported grid shows colActivated in place of colAct, colDeact and
                    // colDays.
                    ConfigGlobals.g_MainWindow.ServerGrid.Columns["colAct"].IsVisible = false;
                    ConfigGlobals.g_MainWindow.ServerGrid.Columns["colDeact"].IsVisible = false;
                    ConfigGlobals.g_MainWindow.ServerGrid.Columns["colDays"].IsVisible = false;
                    ConfigGlobals.g_MainWindow.ServerGrid.Columns["colActivated"].IsVisible = true;

                    // The stream comes from the chosen file and is disposed right after the
                    // ExcelML export.
                    using (Stream stream = dlg.OpenFile())
                    {
                        ConfigGlobals.g_MainWindow.ServerGrid.Export(stream, new GridViewExportOptions() {
                             Format = ExportFormat.ExcelML,
                             ShowColumnHeaders = true,
                             ShowColumnFooters = false,
                             ShowGroupFooters = false });
                    }
                    ConfigGlobals.g_WPFThemes.DisplayAlert(SPIBaseSource.SPI_Msg(6439) + SPIBaseSource.SPI_Msg(6440), ConfigGlobals.g_MainWindow);

                }
            }
            catch (Exception ex)
            {
                ConfigGlobals.g_WPFThemes.DebugNotify(ex, ConfigGlobals.g_MainWindow);
            }
            finally
            {
                // colAct and colDeact always end up visible, colDays returns to its earlier state
                // and colActivated ends up hidden, whether or not the export ran.
                ConfigGlobals.g_MainWindow.ServerGrid.Columns["colAct"].IsVisible = true;
                ConfigGlobals.g_MainWindow.ServerGrid.Columns["colDeact"].IsVisible = true;
                ConfigGlobals.g_MainWindow.ServerGrid.Columns["colDays"].IsVisible = bVisible;
                ConfigGlobals.g_MainWindow.ServerGrid.Columns["colActivated"].IsVisible = false;

                SPIBaseSource.cSPI.SPIExit(iLoc);
            }

        }

        /// <summary>
        /// Count the number of License using explicit flags
        /// </summary>
        /// <param name="ProdId">Product id to look for</param>
        /// <param name="NumNeedActivation">Pending number of licensed activations</param>
        /// <param name="NumDeactivated">Number of deactivated licenses</param>
        /// <returns>Count of activated licenses for this product id</returns>
        private int NumLicensesActivated(SPIBase.ProductIds ProdId, ref int NumNeedActivation, ref int NumDeactivated)
        {
            // The outputs are reset to zero on entry, so callers get per-product counts and must
            // add them up themselves.
            int retVal = 0;
            int iLoc = 0;
            retVal = 0;
            NumNeedActivation = 0;
            NumDeactivated = 0;

            try
            {
                iLoc = SPIBaseSource.cSPI.SPIEnter("LicenseData.NumLicensesActivated");
                SPILicenseLib.SPILicense.SPI_LicenseSummary Summary = cSPILicense.LicenseSummary(ProdId);
                if (Summary.ActiveMachines != null)
                {
                    foreach (KeyValuePair<string, SPILicenseLib.SPILicense.SPI_ActiveMachine> item in Summary.ActiveMachines)
                    {
                        SPILicenseLib.SPILicense.SPI_ActiveMachine am = item.Value;
                        // Precedence: a primary machine that is no longer licensed counts as
                        // deactivated. Otherwise, a machine with a server or workstation count
                        // counts as activated if primary. A temp, expired, non-trial one counts as
                        // needing activation, unless it is a workstation with kWakeupRequired.
                        // Example: temp, expired, WorkstationCount 2, kWakeupRequired is not
                        // counted; the same with WorkstationCount 0 is.
                        if (am.FromPrimaryLicense && !am.IsLicensed)
                            NumDeactivated++;
                        else if ((am.ServerCount > 0) || (am.WorkstationCount > 0))
                        {
                            if (am.FromPrimaryLicense)
                                retVal++;
                            else if (am.FromTempLicense && ((am.Flags & ActivationFlags.kExpired) != 0) && ((am.Flags & ActivationFlags.kTrialLic) == 0))
                            {
                                //has been activated previously and now requested activation
                                if ((am.WorkstationCount == 0) || ((am.Flags & ActivationFlags.kWakeupRequired) == 0))
                                    NumNeedActivation++;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this rethrows after attaching the error, so the
                // caller's catch handles it. In m_ActivateInBackground_RunWorkerCompleted that
                // skips the status update.
                SPIBaseSource.SPI_AssertErrAttach(ex);
                throw;
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(iLoc);
            }
            return retVal;
        }
        #endregion

        #region Audit Directory & Support
        /// <summary>
        /// Checks the folder on every access. The first time, it creates it and marks it Hidden and
        /// System; the Substring drops the trailing backslash before the attributes are set.
        /// </summary>
        private string AuditPath
        {
            get
            {
                string path = null;
                // A fixed subfolder name under the shared data folder, kept with its trailing
                // backslash so AuditFileName can be appended directly.
                path = SPIBaseSource.cSPI.SharedDataFolder + "\\{FA98661C-6BD7-443e-A77A-032E2DA14306}\\";
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                    File.SetAttributes(path.Substring(0, path.Length - 1), (FileAttributes.Hidden | FileAttributes.System));
                }
                return path;
            }
        }

        private string AuditFileName
        {
            get
            {
                // The running product id as an integer plus ".adt"; a product id of 12 gives
                // "12.adt".
                return ((int)SPIBaseSource.cSPI.SPI_ProductId).ToString() + ".adt";
            }
        }
        #endregion

        #region Message Fields
        private BackgroundWorker _m_ActivateInBackground;
        /// <summary>
        /// The setter keeps event subscriptions paired with the current worker: the old instance is
        /// unhooked before the new one is hooked.
        /// </summary>
        private BackgroundWorker m_ActivateInBackground
        {
            get
            {
                return _m_ActivateInBackground;
            }
            set
            {
                if (_m_ActivateInBackground != null)
                {
                    _m_ActivateInBackground.DoWork -= ActivateInBackground_DoWork;
                    _m_ActivateInBackground.RunWorkerCompleted -= m_ActivateInBackground_RunWorkerCompleted;
                }
                _m_ActivateInBackground = value;
                if (value != null)
                {
                    _m_ActivateInBackground.DoWork += ActivateInBackground_DoWork;
                    _m_ActivateInBackground.RunWorkerCompleted += m_ActivateInBackground_RunWorkerCompleted;
                }
            }
        }
        #endregion

        #region Import License
        /// <summary>
        /// Shows the import form with messages returned through LicMsgs, then reloads licenses
        /// whether or not anything was imported.
        /// </summary>
        internal void ImportLicense()
        {
            int iLoc = 0;

            try
            {
                iLoc = SPIBaseSource.cSPI.SPIEnter("LicenseData.ImportLicense");

                string LicMsgs = "";
                ImportLicenseForm frm = new ImportLicenseForm();
                frm.Owner = ConfigGlobals.g_MainWindow; frm.Icon = ConfigGlobals.g_MainWindow.Icon;
                frm.DisplayLicenseImport(ref LicMsgs);

                LoadLicenses();
            }
            catch (Exception ex)
            {
                ConfigGlobals.g_WPFThemes.DebugNotify(ex, ConfigGlobals.g_MainWindow);
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(iLoc);
            }
        }
        #endregion

        #region Common subroutines
        internal void LoadLicenses()
        {
            // Has no try block of its own. Exceptions reach the callers (constructor, completion
            // handler, import), each of which catches and reports them.
            cSPILicense.LoadLicenses(m_LicFileName, m_TempLicFileName, "SureSyncWebTrialLicense.lic", AuditPath + AuditFileName);
            cSPILicense.UseLicense(true);       // so one instance all activations will check this every WebConfigService Cycle.

            // FillServersList also saves pending changes to the license files before rebuilding
            // the rows.
            FillServersList();
        }
        #endregion
    }
}
