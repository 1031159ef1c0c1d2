/*
 * Acts as the shared static link between the status-monitoring libraries and the SignalR hub
 * classes. ConnectToAgents builds one StatusMon for the two product lines, records which service
 * set belongs to each product, and forwards monitor events to JobStatusHub; Shutdown detaches
 * those handlers and disposes the monitor. StartJob and StopJob build command requests and send
 * them on background tasks to the scheduler found by computer name. RequestStatus sends a
 * file-status request through a hub connector and blocks until MFTConnSet_HubStatuses has merged
 * its final reply page, the send fails or five minutes pass. StatusRequestResponses, guarded by
 * LockStatusItems, is the table that links those two methods. StartJob and StopJob read the
 * service-set fields that ConnectToAgents fills, so ConnectToAgents has to run first.
 */
using MFTConnectorLib;
using SPIComServiceSetLib;
using SPIStatusMonLib;
using StatusWebWebsite.Hubs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;

namespace StatusWebWebsite.Models
{
    public static class AgentAccess
    {
        /// <summary>
        /// Single monitor for the local machine. ConnectToAgents creates it only while it is null,
        /// and Shutdown disposes it and sets it back to null so a later ConnectToAgents can build a
        /// new one.
        /// </summary>
        static public StatusMon cStatusMon = null;
        static string ModuleName = "AgentAccess";
        /// <summary>
        /// Service set whose product is SynchronizeItPro. StartJob and StopJob search it for the
        /// scheduler when that product is requested; it stays null if ConnectToAgents found no such
        /// set.
        /// </summary>
        static public SPIComServiceSetLib.ComServiceSet MFTHubServiceSet = null;
        /// <summary>
        /// Service set of any product other than SynchronizeItPro. If there are several such sets,
        /// the last one met in ConnectToAgents is kept.
        /// </summary>
        static public SPIComServiceSetLib.ComServiceSet SureSyncServiceSet = null;
        /// <summary>
        /// Built from the hub set's configuration and job id. Its HubStatuses event delivers every
        /// reply package that MFTConnSet_HubStatuses handles.
        /// </summary>
        static public MFTConnectorLib.MFTConnectorSet MFTConnSet = null;
        /// <summary>
        /// Guards StatusRequestResponses. Every read or write of that table in this class happens
        /// inside an SPIMutexWait on this lock, because replies arrive on event threads while
        /// RequestStatus callers and re-send tasks add and remove entries.
        /// </summary>
        static LandaRia.SPIMutexTraced LockStatusItems = new LandaRia.SPIMutexTraced("LockStatusItems");
        /// <summary>
        /// Outstanding one-off status requests, keyed by RequestId. RequestStatus adds an entry
        /// before sending, and the entry is removed on the final page, a failed send or a timeout.
        /// Subscription replies never get an entry.
        /// </summary>
        static Dictionary<Guid, StatusRequestResponse> StatusRequestResponses = new Dictionary<Guid, StatusRequestResponse>();
        internal static Dictionary<Guid, SPIComServiceSetLib.ComServiceItem> ComServiceByDBGuid = new Dictionary<Guid, SPIComServiceSetLib.ComServiceItem>();
        /// <summary>
        /// TrimEnd removes every trailing slash before one is appended, so "/" stays "/", and both
        /// "/status" and "/status/" give "/status/".
        /// </summary>
        public static string WebRoot { get { return HostingEnvironment.ApplicationVirtualPath.TrimEnd('/') + "/"; } }

        /// <summary>
        /// Connects to the local agents once and then asks the schedulers for job status on every
        /// call. Any failure is reported through SPI_AssertErrAttach and not thrown, so fields set
        /// before the failure keep their values.
        /// </summary>
        internal static void ConnectToAgents()
        {
            int iEnter = 0;

            try
            {
                iEnter = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".ConnectToAgents");

                // Repeated calls reuse the existing monitor and only rerun the scheduler query at
                // the end. Because of this, the three event handlers are attached once per
                // monitor.
                if(cStatusMon == null)
                {
                    List<LandaRia.SPIBase.ProductIds> ProductIds = new List<LandaRia.SPIBase.ProductIds>();
                    ProductIds.Add(LandaRia.SPIBase.ProductIds.SynchronizeIt);
                    ProductIds.Add(LandaRia.SPIBase.ProductIds.SynchronizeItPro);
                    cStatusMon = new SPIStatusMonLib.StatusMon(SPIBaseSource.cSPI, ProductIds, SPIStdBaseWLib.MachineName.LocalMachine.ComputerName);

                    foreach (var ServiceSet in cStatusMon.ServiceSets)
                    {
                        // The product of each set decides its role. SynchronizeItPro becomes the
                        // hub set and gets its own connector set with a HubStatuses handler; every
                        // other product becomes SureSyncServiceSet.
                        if(ServiceSet.clsSPIComConfig.ProductId == LandaRia.SPIBase.ProductIds.SynchronizeItPro)
                        {
                            MFTHubServiceSet = ServiceSet;
                            MFTConnSet = new MFTConnectorLib.MFTConnectorSet(SPIBaseSource.cSPI, MFTHubServiceSet.clsSPIComConfig, MFTHubServiceSet.JobId);
                            MFTConnSet.HubStatuses += MFTConnSet_HubStatuses;
                        }
                        else
                        {
                            SureSyncServiceSet = ServiceSet;
                        }

                        // Tracing settings come from this computer's configuration entry, which is
                        // created if missing. A set processed later can replace the log folder
                        // chosen by an earlier set.
                        SPIComConfigLib.ServiceConfig LocalConfig = ServiceSet.clsSPIComConfig.FindOrCreateServiceConfig(SPIStdBaseWLib.MachineName.LocalMachine.ComputerName);
                        if (!string.IsNullOrEmpty(LocalConfig.TracePath))
                        {
                            SPIBaseSource.cSPI.cSPILog.LogFolder = LocalConfig.TracePath;
                        }
                        if (LocalConfig.TraceTrayApp)
                        {
                            if (LocalConfig.TraceClientWrap)
                            {
                                SPIBaseSource.cSPI.cSPILog.LogStart(true, true, 1000);
                            }
                            else
                            {
                                SPIBaseSource.cSPI.cSPILog.LogStart(true, true);
                            }
                        }
                    }

                    // Subscribed only inside the null check, so each monitor gets these three
                    // handlers exactly once. Shutdown detaches the same three.
                    cStatusMon.StatusItemChanged += CStatusMon_StatusItemChanged;
                    cStatusMon.StatusListChanged += CStatusMon_StatusListChanged;
                    cStatusMon.PropertyChanged += CStatusMon_PropertyChanged;
                }

                // LongRunning lets the blocking scheduler query run on its own thread instead of
                // tying up a pool thread. The caller returns without waiting for it.
                System.Threading.Tasks.Task.Factory.StartNew(() => ConnectToSchedulers(), TaskCreationOptions.LongRunning);
            }
            catch (Exception e)
            {
                SPIBaseSource.SPI_AssertErrAttach(e);
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(iEnter);
            }
        }

        /// <summary>
        /// Mirrors changes in the monitor's job and group lists to JobStatusHub and builds a trace
        /// message describing them.
        /// </summary>
        private static void CStatusMon_StatusListChanged(System.Collections.ObjectModel.ObservableCollection<JobStatusItem> ChangedList, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Changes to the root tree collection are not passed to the hub; the method returns
            // before tracing is entered.
            if (ChangedList == cStatusMon.JobStatusRootTreeItems)
            {
                return;
            }

            int iEnter = 0;
            try
            {
                iEnter = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".CStatusMon_StatusListChanged");

                // Any list other than JobGroupItems is treated as a job list. The label is used
                // only in the trace text.
                string sListType = "JobStatusItems";
                if (ChangedList == cStatusMon.JobGroupItems)
                {
                    sListType = "JobGroupItems";
                }
                StringBuilder sb = new StringBuilder(4096);
                // A Reset carries no item lists, so the hub is told to clear either all groups or
                // the jobs of this particular list.
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
                {
                    sb.AppendLine(sListType + " cleared. ");
                    if (ChangedList == cStatusMon.JobGroupItems)
                    {
                        JobStatusHub.ClearAllJobGroups();
                    }
                    else
                    {
                        JobStatusHub.ClearAllJobsInGroup(ChangedList);
                    }
                }
                else
                {
                    // A Replace action fills both OldItems and NewItems, so it is handled as a
                    // removal followed by an addition.
                    if (e.OldItems != null && e.OldItems.Count > 0)
                    {
                        sb.AppendLine(sListType + " removed:");
                        //just in case there are multiple removals..
                        foreach (var Item in e.OldItems)
                        {
                            // The cast throws for any item that is not a JobStatusItem. The
                            // exception is reported below, and the remaining items of the change
                            // are skipped.
                            JobStatusItem ji = (JobStatusItem)Item;

                            sb.AppendFormat("SchedulerName={0}, ScheduleName={1}, ErrorMessage={2}", ji.SchedulerName, ji.ScheduleName, ji.ErrorMessage);
                            sb.Append(Environment.NewLine);
                            JobStatusHub.RemoveJobStatus(ji);
                        }
                        sb.AppendFormat("{0}.count={1:n0}", sListType, ChangedList.Count);
                        sb.Append(Environment.NewLine);
                    }

                    if (e.NewItems != null && e.NewItems.Count > 0)
                    {
                        sb.AppendLine(sListType + " added:");
                        //just in case there are multiple additions..
                        foreach (var Item in e.NewItems)
                        {
                            JobStatusItem ji = (JobStatusItem)Item;

                            sb.AppendFormat("SchedulerName={0}, ScheduleName={1}, ErrorMessage={2}", ji.SchedulerName, ji.ScheduleName, ji.ErrorMessage);
                            sb.Append(Environment.NewLine);
                            // Items with an empty ScheduleName are traced but never sent to the
                            // hub. IsGroup decides between the group call and the job call.
                            if (!string.IsNullOrEmpty(ji.ScheduleName))
                            {
                                if (ji.IsGroup)
                                {
                                    JobStatusHub.AddGroupStatus(ji);
                                }
                                else
                                {
                                    JobStatusHub.AddJobStatus(ji);
                                }
                            }
                        }

                        sb.AppendFormat("{0}.count={1:n0}", sListType, ChangedList.Count);
                    }
                }
                // The message is built on every call but written only while the log is active.
                if (SPIBaseSource.cSPI.cSPILog.LogIsActive)
                {
                    SPIBaseSource.cSPI.cSPILog.InsertMsg(sb.ToString());
                }
            }
            catch (Exception exp)
            {
                SPIBaseSource.SPI_AssertErrAttach(exp);
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(iEnter);
            }
        }

        /// <summary>
        /// Passes single-item changes straight to the hub, with no tracing or exception handling.
        /// </summary>
        private static void CStatusMon_StatusItemChanged(JobStatusItem StatusItem)
        {
            JobStatusHub.StatusItemChanged(StatusItem);
        }

        private static void CStatusMon_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to StatusErrorMessages reach the hub; all other property notifications
            // are ignored.
            if (e.PropertyName == nameof(cStatusMon.StatusErrorMessages))
            {
                JobStatusHub.StatusErrorMessagesChanged(cStatusMon.StatusErrorMessages);
            }
        }

        /// <summary>
        /// Detaches the three handlers before disposing, so the monitor being torn down raises no
        /// more events into JobStatusHub. Errors are reported, not thrown.
        /// </summary>
        public static void Shutdown()
        {
            int iEnter = 0;
            try
            {
                iEnter = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".Shutdown");

                if (cStatusMon != null)
                {
                    cStatusMon.StatusItemChanged -= CStatusMon_StatusItemChanged;
                    cStatusMon.StatusListChanged -= CStatusMon_StatusListChanged;
                    cStatusMon.PropertyChanged -= CStatusMon_PropertyChanged;
                    cStatusMon.Dispose();
                    cStatusMon = null;
                }
            }
            catch (Exception e)
            {
                SPIBaseSource.SPI_AssertErrAttach(e);
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(iEnter);
            }
        }

        /// <summary>
        /// Kernel mutex that makes the scheduler queries from repeated ConnectToAgents calls run
        /// one at a time. ReleaseMutex must run on the thread that called WaitOne; that holds here
        /// because both calls are in one synchronous method.
        /// </summary>
        static Mutex SchedRoutineBusy = new Mutex(false);
        static void ConnectToSchedulers()
        {
            int iEnter = 0;
            try
            {
                SchedRoutineBusy.WaitOne();
                iEnter = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".ConnectToSchedulers");

                // If Shutdown has already set cStatusMon to null, this call throws and the
                // exception is reported below.
                cStatusMon.AskSchedulersForJobsStatus();
            }
            catch (Exception e)
            {
                SPIBaseSource.SPI_AssertErrAttach(e);
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(iEnter);
                SchedRoutineBusy.ReleaseMutex();
            }
        }

        /// <summary>
        /// Builds a start command for one schedule and queues it for the chosen scheduler,
        /// returning before it is sent. Errors, including an unknown scheduler, are reported
        /// through SPI_AssertErrAttach rather than thrown to the caller.
        /// </summary>
        static public void StartJob(string ScheduleName, 
                                                        string SchedulerName, 
                                                        SPIStdEnumLib.SPIEnums.SyncObjectTypes JobType, 
                                                        Guid DBGuid, 
                                                        LandaRia.SPIBase.ProductIds ProductId, 
                                                        SignalRContext Client, 
                                                        string StartComment,
                                                        string UserId)
        {
            int iEnter = 0;
            try
            {
                iEnter = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".StartJob");

                ComServiceItem StatusServer;
                // SchedulerName can hold several names joined by Environment.NewLine, and only the
                // first is used. For example, HostA, a newline, then HostB targets HostA.
                if (SchedulerName.Contains(Environment.NewLine))
                {
                    string[] SchedulerNames = SchedulerName.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                    SchedulerName = SchedulerNames[0];
                }

                StringBuilder sb = new StringBuilder(1024);
                // The switch letter depends on the job type: /M for MirrorDir, /S for SyncPair, /R
                // for all other types. Quotes are doubled, so the name Daily "A" becomes /R"Daily
                // ""A""".
                if(JobType == SPIStdEnumLib.SPIEnums.SyncObjectTypes.MirrorDir)
                {
                    sb.AppendFormat(" /M\"{0}\" ", ScheduleName.Replace("\"", "\"\""));
                }
                else if(JobType == SPIStdEnumLib.SPIEnums.SyncObjectTypes.SyncPair)
                {
                    sb.AppendFormat(" /S\"{0}\" ", ScheduleName.Replace("\"", "\"\""));
                }
                else
                {
                    sb.AppendFormat(" /R\"{0}\" ", ScheduleName.Replace("\"", "\"\""));
                }

                // /C names this web server's computer. /U carries the user, with null sent as an
                // empty value. /N carries the comment and is added only when the comment is
                // non-empty.
                sb.AppendFormat(" /C\"{0}\" ", SPIStdBaseWLib.MachineName.LocalMachine.ComputerName);
                sb.AppendFormat(" /U\"{0}\" ", (UserId ?? "").Replace("\"", "\"\""));

                if (!string.IsNullOrEmpty(StartComment))
                {
                    sb.AppendFormat(" /N\"{0}\" ", StartComment.Replace("\"", "\"\""));
                }

                SPIFileIOShared.CommandRequest Command = new SPIFileIOShared.CommandRequest();
                Command.CommandText = sb.ToString();
                Command.CommandType = SPIFileIOShared.CommandRequest.CommandTypes.Start;
                Command.DBGuid = DBGuid;
                Command.FolderId = 0;
                Command.PermissionsGranted = SPIStdEnumLib.SPIEnums.PermissionGrantedFlags.None;
                Command.RelationId = 0;
                // Group names are joined with commas, so a user in Admins and Ops sends
                // "Admins,Ops".
                Command.RequestorGroups = string.Join(",", Client.SPISession.GroupsForUser);
                // The product decides which service set is searched. If ConnectToAgents recorded
                // no set for that product, the field is null and the lookup throws; this is
                // reported the same way as a missing scheduler.
                if (ProductId == LandaRia.SPIBase.ProductIds.SynchronizeItPro)
                {
                    StatusServer = MFTHubServiceSet.FindServiceByComputerName(SchedulerName);
                }
                else
                {
                    StatusServer = SureSyncServiceSet.FindServiceByComputerName(SchedulerName);
                }

                if (StatusServer == null)
                {
                    throw new ApplicationException(string.Format("Scheduler={0} was not found. ", SchedulerName));
                }

                // Sent from a pool task so the caller does not wait on the scheduler. Any failure
                // during the send shows up only in the report from SendAsyncCommand.
                Task.Factory.StartNew(() => SendAsyncCommand(StatusServer, Command));

            }
            catch (Exception e)
            {
                SPIBaseSource.SPI_AssertErrAttach(e);
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(iEnter);
            }
        }

        /// <summary>
        /// Queues a stop command for one job on the named scheduler. Unlike StartJob, the command
        /// text holds only the stop comment, and the requester's user id and machine go in their
        /// own fields.
        /// </summary>
        static public void StopJob(Guid DBGuid, 
                                                Guid JobId, 
                                                LandaRia.SPIBase.ProductIds ProductId, 
                                                string SchedulerName, 
                                                bool IsSyncEndpoint, 
                                                SignalRContext Client,
                                                string StopComment)
        {
            int iEnter = 0;
            try
            {
                iEnter = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".StopJob");

                ComServiceItem StatusServer;
                if (SchedulerName.Contains(Environment.NewLine))
                {
                    string[] SchedulerNames = SchedulerName.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                    SchedulerName = SchedulerNames[0];
                }

                SPIFileIOShared.CommandRequest Command = new SPIFileIOShared.CommandRequest();
                Command.CommandText = StopComment ?? "";
                // IsSyncEndpoint chooses stopping by sync endpoint instead of by JobId. JobId is
                // filled in either way.
                if (IsSyncEndpoint)
                {
                    Command.CommandType = SPIFileIOShared.CommandRequest.CommandTypes.StopBySyncEndpoint;
                }
                else
                {
                    Command.CommandType = SPIFileIOShared.CommandRequest.CommandTypes.StopByJobId;
                }
                Command.DBGuid = DBGuid;
                Command.FolderId = 0;
                Command.JobId = JobId;
                Command.PermissionsGranted = SPIStdEnumLib.SPIEnums.PermissionGrantedFlags.None;
                Command.RelationId = 0;
                Command.RequestorUserId = Client.SPISession.IdentityName;
                Command.RequestorMachine = SPIStdBaseWLib.MachineName.LocalMachine.ComputerName;
                Command.RequestorGroups = string.Join(",", Client.SPISession.GroupsForUser);
                if (ProductId == LandaRia.SPIBase.ProductIds.SynchronizeItPro)
                {
                    StatusServer = MFTHubServiceSet.FindServiceByComputerName(SchedulerName);
                }
                else
                {
                    StatusServer = SureSyncServiceSet.FindServiceByComputerName(SchedulerName);
                }

                if (StatusServer == null)
                {
                    throw new ApplicationException(string.Format("Scheduler={0} was not found. ", SchedulerName));
                }

                Task.Factory.StartNew(() => SendAsyncCommand(StatusServer, Command));

            }
            catch (Exception e)
            {
                SPIBaseSource.SPI_AssertErrAttach(e);
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(iEnter);
            }
        }

        /// <summary>
        /// Runs on a background task that nobody awaits. Any exception from the send is therefore
        /// reported here rather than lost inside the task.
        /// </summary>
        static void SendAsyncCommand(SPIComServiceSetLib.ComServiceItem StatusServer, SPIFileIOShared.CommandRequest Command)
        {
            int iEnter = 0;
            try
            {
                iEnter = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".SendAsyncCommand");

                StatusServer.StatusSendCommand(Command);
            }
            catch (Exception e)
            {
                SPIBaseSource.SPI_AssertErrAttach(e);
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(iEnter);
            }
        }

        /// <summary>
        /// Handles each reply package from the connector set. Pages for a one-off request are
        /// merged into that request's table entry until the last page arrives; each subscription
        /// package gets a new response object of its own. The whole body, including
        /// ProcessHubResponse, runs while LockStatusItems is held.
        /// </summary>
        static void MFTConnSet_HubStatuses(MFTFileStatusPkg FileStatusPkg)
        {
            int iEnter = 0;
            try
            {
                iEnter = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".MFTConnSet_HubStatuses");

                //bulk updates such as file state, can stress the GUI.
                //it will accumulate the updates until the browser can handle the processing
                using (new LandaRia.SPIMutexWait(LockStatusItems))
                {
                    if (SPIBaseSource.cSPI.cSPILog.LogIsActive)
                    {
                        SPIBaseSource.cSPI.cSPILog.InsertMsg(string.Format("Status Response: {0}", FileStatusPkg));
                    }

                    StatusRequestResponse CurStatusReqResponse = null;
                    // A missing entry means either a subscription push or a reply to a request
                    // that has already ended through a timeout or a failed send.
                    if (!StatusRequestResponses.TryGetValue(FileStatusPkg.RequestId, out CurStatusReqResponse))
                    {
                        if (FileStatusPkg.Flags.HasFlag(MFTFileStatusPkg.MFTFileStatus_Flags.dftpkg_ForSubscription))
                        {
                            // This object is not stored in the table, so each subscription package
                            // is processed on its own and nothing carries over to the next
                            // package.
                            CurStatusReqResponse = new StatusRequestResponse();
                        }
                        else
                        {
                            if (SPIBaseSource.cSPI.cSPILog.LogIsActive)
                            {
                                SPIBaseSource.cSPI.cSPILog.InsertMsg(string.Format("StatusResponse not found for {0}.  Will be discarded", FileStatusPkg.RequestId));
                            }
                            return;
                        }
                    }

                    CurStatusReqResponse.RequestId = FileStatusPkg.RequestId;
                    // TotalItemsAvailable changes only when the package carries this flag;
                    // otherwise the value from an earlier page is kept.
                    if (FileStatusPkg.Flags.HasFlag(MFTFileStatusPkg.MFTFileStatus_Flags.dftpkg_TotalItems))
                    {
                        CurStatusReqResponse.TotalItemsAvailable = FileStatusPkg.TotalItemsAvailable;
                    }

                    // Lists are appended, never replaced, so three pages of 100 file items leave
                    // 300 in FileItems. A null or empty list in a package adds nothing.
                    if (FileStatusPkg.RuleSets != null && FileStatusPkg.RuleSets.Count > 0)
                    {
                        CurStatusReqResponse.RuleSets.AddRange(FileStatusPkg.RuleSets);
                    }

                    if (FileStatusPkg.ComputerGroups != null && FileStatusPkg.ComputerGroups.Count > 0)
                    {
                        CurStatusReqResponse.ComputerGroups.AddRange(FileStatusPkg.ComputerGroups);
                    }

                    if (FileStatusPkg.ServerItems != null && FileStatusPkg.ServerItems.Count > 0)
                    {
                        CurStatusReqResponse.ServerItems.AddRange(FileStatusPkg.ServerItems);
                    }

                    if (FileStatusPkg.VolumeItems != null && FileStatusPkg.VolumeItems.Count > 0)
                    {
                         CurStatusReqResponse.VolumeStats.AddRange(FileStatusPkg.VolumeItems);
                    }

                    if (FileStatusPkg.JobStatistics != null && FileStatusPkg.JobStatistics.Count > 0)
                    {
                        CurStatusReqResponse.JobStatistics.AddRange(FileStatusPkg.JobStatistics);
                    }
                    if (FileStatusPkg.RootPathItems != null && FileStatusPkg.RootPathItems.Count > 0)
                    {
                        CurStatusReqResponse.RootPathItems.AddRange(FileStatusPkg.RootPathItems);
                    }

                    if (FileStatusPkg.FileItems != null && FileStatusPkg.FileItems.Count > 0)
                    {
                        CurStatusReqResponse.FileItems.AddRange(FileStatusPkg.FileItems);
                    }

                    if (FileStatusPkg.Alerts != null && FileStatusPkg.Alerts.Count > 0)
                    {
                        CurStatusReqResponse.Alerts.AddRange(FileStatusPkg.Alerts);
                    }

                    if (FileStatusPkg.CompletedActions != null && FileStatusPkg.CompletedActions.Count > 0)
                    {
                        CurStatusReqResponse.CompletedActions.AddRange(FileStatusPkg.CompletedActions);
                    }
                    if (FileStatusPkg.SubfolderItems != null && FileStatusPkg.SubfolderItems.Count > 0)
                    {
                        CurStatusReqResponse.SubfolderItems.AddRange(FileStatusPkg.SubfolderItems);
                    }

                    // Each package that carries exception data replaces SPIEx, so the last failing
                    // page wins.
                    if (FileStatusPkg.SPIExData != null)
                    {
                        CurStatusReqResponse.SPIEx = FileStatusPkg.SPIExData.CreateSPIException(SPIBaseSource.cSPI);
                    }

                    // The system counters are copied together, and only when the package includes
                    // SystemStatistics.
                    if (FileStatusPkg.SystemStatistics != null)
                    {
                        CurStatusReqResponse.SystemStatistics = FileStatusPkg.SystemStatistics;
                        CurStatusReqResponse.FileStateRecordsAdded = FileStatusPkg.FileStateRecordsAdded;
                        CurStatusReqResponse.NumOfflineMachines = FileStatusPkg.NumOfflineMachines;
                        CurStatusReqResponse.NumOfflineVolumes = FileStatusPkg.NumOfflineVolumes;
                        CurStatusReqResponse.NumSystemUnresolvedAlerts = FileStatusPkg.NumSystemUnresolvedAlerts;
                        CurStatusReqResponse.SystemMessage = FileStatusPkg.SystemMessage;
                        CurStatusReqResponse.TotalResolvedAlerts = FileStatusPkg.TotalResolvedAlerts;
                    }

                    // Only the final page of a one-off request completes it. When the hub marks
                    // more items and it is not a subscription, the request is re-sent with
                    // fetchMoreItems set and the accumulated response stays in the table for the
                    // next page.
                    if(FileStatusPkg.Flags.HasFlag(MFTFileStatusPkg.MFTFileStatus_Flags.hftpkg_HasMoreItems) && !FileStatusPkg.Flags.HasFlag(MFTFileStatusPkg.MFTFileStatus_Flags.dftpkg_ForSubscription))
                    {
                        // The flag on the stored request asks the hub for the next page. The same
                        // request object, and so the same RequestId, is sent again, so the reply
                        // finds this entry.
                        CurStatusReqResponse.StatusReq.Flags |= MFTFileStatusRequest.MFTFileStatusRequest_Flags.mftstatus_fetchMoreItems;
                        // The re-send runs on a separate task, outside the lock, so this handler
                        // can release LockStatusItems and return without waiting on the hub.
                        Task.Factory.StartNew(() =>
                        {
                            SPIFileIOShared.SPIExceptionData exData = CurStatusReqResponse.MFTConnector.HubFileStatusRequest(CurStatusReqResponse.StatusReq);
                            // A failed send means no further page will come: the request ends here
                            // with the error, unless it has already timed out.
                            if (exData != null)
                            {
                                CurStatusReqResponse.SPIEx = exData.CreateSPIException(SPIBaseSource.cSPI);
                                using (new LandaRia.SPIMutexWait(LockStatusItems))
                                {
                                    if (StatusRequestResponses.Remove(CurStatusReqResponse.StatusReq.RequestId))
                                        CurStatusReqResponse.WaitEvent.Set();
                                }
                            }
                        }, TaskCreationOptions.PreferFairness);
                        return;
                    }

                    // For a one-off request this ends its table entry. For a subscription object
                    // there is no entry, and Remove does nothing.
                    StatusRequestResponses.Remove(FileStatusPkg.RequestId);
                    // ForSubscription is passed as false for both kinds of reply;
                    // ProcessHubResponse tells them apart by whether StatusReq is null.
                    ProcessHubResponse(CurStatusReqResponse, false);
                    return;
                }
            }
            catch (Exception e)
            {
                SPIBaseSource.SPI_AssertErrAttach(e);
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(iEnter);
            }
        }

        /// <summary>
        /// Finishes a merged response. For a request, it wakes the RequestStatus caller. For a
        /// subscription object, whose StatusReq is null, it runs the timed clearing passes.
        /// </summary>
        static void ProcessHubResponse(StatusRequestResponse CurStatusReqResponse, bool ForSubscription)
        {
            int iEnter = 0;
            try
            {
                iEnter = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".ProcessHubResponse");
                // Sum of eight list counts, with Alerts and CompletedActions left out. For
                // example, 3 file items and 2 volume stats give 5.
                int ItemsToUpdate = 0;

                if (CurStatusReqResponse.FileItems != null)
                {
                    ItemsToUpdate += CurStatusReqResponse.FileItems.Count;
                }
                if (CurStatusReqResponse.RootPathItems != null)
                {
                    ItemsToUpdate += CurStatusReqResponse.RootPathItems.Count;
                }
                if (CurStatusReqResponse.RuleSets != null)
                {
                    ItemsToUpdate += CurStatusReqResponse.RuleSets.Count;
                }
                if (CurStatusReqResponse.ComputerGroups != null)
                {
                    ItemsToUpdate += CurStatusReqResponse.ComputerGroups.Count;
                }
                if (CurStatusReqResponse.ServerItems != null)
                {
                    ItemsToUpdate += CurStatusReqResponse.ServerItems.Count;
                }
                if (CurStatusReqResponse.SubfolderItems != null)
                {
                    ItemsToUpdate += CurStatusReqResponse.SubfolderItems.Count;
                }
                if (CurStatusReqResponse.VolumeStats != null)
                {
                    ItemsToUpdate += CurStatusReqResponse.VolumeStats.Count;
                }
                if (CurStatusReqResponse.JobStatistics != null)
                {
                    ItemsToUpdate += CurStatusReqResponse.JobStatistics.Count;
                }

                // The trace names the request when there is one, and otherwise the subscription's
                // RequestId.
                if (CurStatusReqResponse.StatusReq != null)
                {
                    if (SPIBaseSource.cSPI.cSPILog.LogIsActive)
                    {
                        SPIBaseSource.cSPI.cSPILog.InsertMsg(string.Format("ItemsToUpdate={0:n0}, StatusReq: {1}", ItemsToUpdate, CurStatusReqResponse.StatusReq));
                    }
                }
                else
                {
                    if (SPIBaseSource.cSPI.cSPILog.LogIsActive)
                    {
                        SPIBaseSource.cSPI.cSPILog.InsertMsg(string.Format("ItemsToUpdate={0:n0} for Subscription, RequestId={1}", ItemsToUpdate, CurStatusReqResponse.RequestId));
                    }
                }

                // A request-driven response is complete here: wake the waiting RequestStatus caller.
                if(CurStatusReqResponse.StatusReq != null)
                {
                    // The entry has already left the table at this point. The merged lists stay in
                    // place for the RequestStatus caller to read.
                    CurStatusReqResponse.WaitEvent.Set();
                }
                else
                {
                    // While any items remain, processing is rescheduled every 50 ms so bulk
                    // updates reach the browser gradually. This pass has taken the items counted
                    // above, so the next pass finds none left and the loop ends.
                    if (ItemsToUpdate > 0)
                    {
                        // The array names the same eight collections counted above. Alerts and
                        // CompletedActions keep their contents, and the null-conditional call
                        // skips any list that is null.
                        foreach (System.Collections.IList Items in new System.Collections.IList[] { CurStatusReqResponse.FileItems, CurStatusReqResponse.RootPathItems, CurStatusReqResponse.RuleSets, CurStatusReqResponse.ComputerGroups,
                            CurStatusReqResponse.ServerItems, CurStatusReqResponse.SubfolderItems, CurStatusReqResponse.VolumeStats, CurStatusReqResponse.JobStatistics })
                        {
                            Items?.Clear();
                        }
                        if (CurStatusReqResponse.StatusReq != null)
                        {
                            CurStatusReqResponse.StatusReq.Flags |= MFTFileStatusRequest.MFTFileStatusRequest_Flags.mftstatus_fetchMoreItems;
                        }
                        // The next pass runs on a new task after the 50 ms pause, without the lock
                        // that the first pass ran under.
                        Task.Factory.StartNew(() =>
                        {
                            System.Threading.Thread.Sleep(50);
                            ProcessHubResponse(CurStatusReqResponse, ForSubscription);
                        });
                    }
                }
            }
            catch (Exception e)
            {
                SPIBaseSource.SPI_AssertErrAttach(e);
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(iEnter);
            }
        }

        /// <summary>
        /// Sends one status request and blocks the calling thread until MFTConnSet_HubStatuses has
        /// merged all its pages, the send fails or five minutes pass. It never throws; errors come
        /// back in SPIEx of the returned object.
        /// </summary>
        static public StatusRequestResponse RequestStatus(MFTFileStatusRequest StatusReq, MFTConnectorLib.MFTConnector Connector)
        {
            StatusRequestResponse CurStatusReqResponse = new StatusRequestResponse();
            int iEnter = 0;
            try
            {
                iEnter = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".RequestStatus");


                CurStatusReqResponse.MFTConnector = Connector;
                CurStatusReqResponse.StatusReq = StatusReq;

                using (new LandaRia.SPIMutexWait(AgentAccess.LockStatusItems))
                {
                    // Registered before sending so that a reply arriving at once still finds its
                    // entry. A RequestId already in the table makes Add throw, and the catch turns
                    // that into SPIEx.
                    AgentAccess.StatusRequestResponses.Add(CurStatusReqResponse.StatusReq.RequestId, CurStatusReqResponse);
                }

                //in order to handle transfers of large amounts of data from the hub to the server, we will start this request
                //to the hub and let the hub send multiple replies.
                SPIFileIOShared.SPIExceptionData exData = Connector.HubFileStatusRequest(StatusReq);
                // On a send failure the method returns at once. WaitEvent is set to null first, so
                // the finally block does not dispose it a second time.
                if (exData != null)
                {
                    CurStatusReqResponse.SPIEx = exData.CreateSPIException(SPIBaseSource.cSPI);
                    using (new LandaRia.SPIMutexWait(AgentAccess.LockStatusItems))
                    {
                        //it will be removed as it is processed, so we need to remove ourselves if it was sent..
                        StatusRequestResponses.Remove(CurStatusReqResponse.StatusReq.RequestId);
                    }
                    CurStatusReqResponse.WaitEvent.Dispose();
                    CurStatusReqResponse.WaitEvent = null;
                    return CurStatusReqResponse;
                }

                //if the hub does not respond within 5 minutes.. something is wrong
                bool TimedOut = !CurStatusReqResponse.WaitEvent.WaitOne(TimeSpan.FromMinutes(5));

                if (TimedOut)
                {
                    // The entry goes, so a late reply is discarded as unknown.
                    using (new LandaRia.SPIMutexWait(AgentAccess.LockStatusItems))
                    {
                        StatusRequestResponses.Remove(CurStatusReqResponse.StatusReq.RequestId);
                    }
                    CurStatusReqResponse.SPIEx = new LandaRia.SPIException(
                        SPIBaseSource.cSPI,
                        null,
                        0,
                        string.Format("No response receive from Hub service on '{0}' after 5 minutes. ", Connector.ComputerName),
                        LandaRia.SPIBase.EventSeverity.Error,
                        LandaRia.SPIBase.EventCategory.Application);
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a null StatusReq or a duplicate RequestId, is wrapped
                // with an empty message and returned instead of thrown.
                CurStatusReqResponse.SPIEx = new LandaRia.SPIException(
                    SPIBaseSource.cSPI,
                    e,
                    0,
                    "",
                    LandaRia.SPIBase.EventSeverity.Error,
                    LandaRia.SPIBase.EventCategory.Application);
            }
            finally
            {
                // The event is disposed on every path. A request that timed out or failed to send
                // has left the table first, so a late reply is discarded instead of setting it.
                if (CurStatusReqResponse.WaitEvent != null)
                {
                    CurStatusReqResponse.WaitEvent.Dispose();
                    CurStatusReqResponse.WaitEvent = null;
                }
                SPIBaseSource.cSPI.SPIExit(iEnter);
            }
            return CurStatusReqResponse;
        }

        /// <summary>
        /// Holds an execution id together with its start time.
        /// </summary>
        public class JobInstanceEntry
        {
            public Int64 ExecId { get; set; }
            public DateTime StartTime { get; set; }
        }

    }
}
