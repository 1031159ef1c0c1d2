using System;
using System.Windows;
using LandaRia;
using SPIWPFLib;

namespace StatusWebConfig
{
	/// <summary>
	/// Interaction logic for ServerAddForm.xaml
	/// </summary>
	internal partial class ServerAddForm : Window {
		const string ModuleName="ServerAddForm";
		private string m_ServerName = "";
		private MainWindow.ProductItem m_CurProductInfo;
		
		private bool EventsSubscribed;

		public ServerAddForm() {
			InitializeComponent();
			SubscribeToEvents();
		}
		// Subscribe (connect) to WPF events from xaml code.
		private void SubscribeToEvents() {
			// The flag guards against wiring handlers twice, which would run each click handler
			// twice.
			if (EventsSubscribed) return;	// Prevent duplicate subscriptions.  It is possible for
											// InitializeComponent() to be performed more than once if
											// Show() is used instead of ShowDialog() and this window is
											// re-displayed without the window actually being destructed.
			EventsSubscribed = true;		// Prevent duplicate subscriptions.
			this.Loaded += ServerAddForm_Loaded;
			btnSaveAdd.Click += btnSaveAdd_Click;
			btnCancelAdd.Click += btnCancelAdd_Click;
			this.SizeChanged += ServerAddForm_SizeChanged;
		}
		private void ServerAddForm_SizeChanged(object sender, SizeChangedEventArgs e) {
			// Constrain the window size to fit on the current monitor screen.
			WPFScreen.FitOntoScreen(this, e);
		}
		
		private void btnSaveAdd_Click(object sender, RoutedEventArgs e) {
			int hFrame = 0;
	        try {
	            // hFrame stays 0 if SPIEnter throws, and SPIExit in finally still receives it.
	            hFrame = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".btnSaveAdd_Click");
	            // Trim any leading and trailing spaces.
				txtComputerName.Text = txtComputerName.Text.Trim();
				// Strips one leading "\\" only; the empty check below runs after this so a bare
				// "\\" is still rejected.
				if (txtComputerName.Text.StartsWith("\\\\")) {		// You can't have this.
					txtComputerName.Text = txtComputerName.Text.Substring(2);
				}
	            if ((txtComputerName.Text ?? "").Length == 0) {
	                ConfigGlobals.g_WPFThemes.DisplayAlert(SPIBaseSource.SPI_Msg("wscNeedComputerName"), this);
	                return;
	            }

	            bool NameExists = false;
	            foreach(SchedulerServiceItem sItem in ConfigGlobals.g_Servers) {
		            // Comparison ignores case, so "Server1" and "SERVER1" count as the same
		            // machine.
		            if (sItem.ComService.MachineName.ComputerName.Equals(txtComputerName.Text, StringComparison.InvariantCultureIgnoreCase)) {
		            	NameExists = true;
		            	break;
		            }
	            };
	            if (NameExists) {
	            	ConfigGlobals.g_WPFThemes.DisplayAlert(SPIBaseSource.SPI_Msg("wscScheduler") +
	            	                                       SPIBaseSource.SPI_Msg("ccCouldNotAddServerAlreadyAdded"));
	            	return;
	            } else if (txtComputerName.Text.Contains(".")) {
	                if (!ConfigGlobals.g_WPFThemes.DisplayConfirm(SPIBaseSource.SPI_Msg("ccIPAddresses") +
	                                                              SPIBaseSource.SPI_Msg("ccRiskUsingIPAddress") +
	                                                              SPIBaseSource.SPI_Msg("ccContinueConfirmation"),this)) {
	                    return;
	                }
	            }
	            // Set only after every check passes; any early return leaves the name empty.
	            m_ServerName = txtComputerName.Text;
	            this.Close();
	    	} catch (Exception ex) {
	        	ConfigGlobals.g_WPFThemes.DebugNotify(ex, this);
	        } finally {
				SPIBaseSource.cSPI.SPIExit(hFrame);
			}
		}
		
		private void btnCancelAdd_Click(object sender, RoutedEventArgs e) {
			int hFrame = 0;
	        try {
	            hFrame = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".btnCancelAdd_Click");
				Close();
	    	} catch (Exception ex) {
	        	ConfigGlobals.g_WPFThemes.DebugNotify(ex, this);
	        } finally {
				SPIBaseSource.cSPI.SPIExit(hFrame);
			}
		}
		
		// Loaded event called after InitializeComponent() finish building the visual tree.
		private void ServerAddForm_Loaded(object sender, RoutedEventArgs e) {
			int hFrame = 0;
			try {
				hFrame = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".ServerAddForm_Loaded");
				// Set graphical elements to current application theme.
				ConfigGlobals.g_WPFThemes.SetWindowToTheme(this);
                // Set the theme colors to stack panel non-default color to handle this non-default background case.
                ConfigGlobals.g_WPFThemes.SetPanelToTheme(panelPage);
				
				txtComputerName.Focus();
				// Reads m_CurProductInfo, which AddNewServer sets before ShowDialog, so Loaded
				// sees the caller's product.
				if (m_CurProductInfo.ProductId == SPIBase.ProductIds.scServer_ID) {
					lblSchedulerMsg.Text = "You should only add machines that will be running a SureSync MFT Hub Service. " + lblSchedulerMsg.Text;
				} else {
					lblSchedulerMsg.Text = "You should only add machines that will be running a SureSync Scheduler Service. " + lblSchedulerMsg.Text;
				}
            } catch (Exception ex) {
                ConfigGlobals.g_WPFThemes.DebugNotify(ex, this);
			}	finally {
				SPIBaseSource.cSPI.SPIExit(hFrame);
			}
		}
		
		/// <summary>
		/// Shows the dialog modally and returns the trimmed computer name, or "" if nothing was
		/// added.
		/// </summary>
		public string AddNewServer(MainWindow.ProductItem ProductItem) {
			string RetVal = null;
			int hFrame = 0;
			try {
				hFrame = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".AddNewServer");
				// Must be set before ShowDialog because Loaded reads it while the window opens.
				m_CurProductInfo = ProductItem;
				this.ShowDialog();
			} catch (Exception ex) {
	        	ConfigGlobals.g_WPFThemes.DebugNotify(ex, this);
			} finally {
				// Read in finally so callers get "" rather than null when the dialog is cancelled,
				// closed, or ShowDialog throws; only a successful Add sets a non-empty name.
				RetVal = m_ServerName;
				SPIBaseSource.cSPI.SPIExit(hFrame);
			}
			return RetVal;
		}
	}
}
