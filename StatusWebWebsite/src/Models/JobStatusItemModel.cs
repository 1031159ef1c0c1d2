/*
 * Wraps one status-monitor record, either a job or a group, for the status web page and for
 * pushing detail models to browser connections over SignalR. Refresh binds the record and caches
 * upper-cased folder and schedule names. Display properties read the bound record on every call
 * and turn counts into "n0" strings, HTML-encode names and build links and command paths.
 * UpdateAccessForConnection and RemoveConnectionId maintain a per-connection permission map under
 * a lock on that map. GetModelsToSend and both CreateJobDetailModel overloads read that map to
 * build one JobDetailModel per distinct permission set.
 */
using SPIComServiceSetLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Web;
using MFTConnectorLib;
using static SPIBaseSource;
using SPIComConfigLib;
using SPIStdEnumLib;
using StatusWebWebsite.Hubs;
using LandaRia;

namespace StatusWebWebsite.Models
{
    public class JobStatusItemModel
    {
		/// <summary>
		/// Bound record; it stays null after the parameterless constructor, so every property that
		/// dereferences it throws until Refresh has been called.
		/// </summary>
		protected SPIStatusMonLib.JobStatusItem item;
	    /// <summary>
	    /// Upper-cased with the invariant culture; a null source name becomes an empty string,
	    /// never null.
	    /// </summary>
	    public string ScheduleNameUpper;
	    public string DesktopFolderNameUpper;
	    /// <summary>
	    /// Connection id mapped to the last effective permission computed for it; every read and
	    /// write in this class locks on the dictionary itself.
	    /// </summary>
	    public Dictionary<string, SPIEnums.PermissionGrantedFlags> PermissionsForConnections =
		    new Dictionary<string, SPIEnums.PermissionGrantedFlags>();


	    public JobStatusItemModel()
	    {
		    item = null;
	    }

	    public JobStatusItemModel(SPIStatusMonLib.JobStatusItem item)
		{
			Refresh(item);
		}

	    /// <summary>
	    /// Rebinding leaves PermissionsForConnections untouched, so existing subscribers stay
	    /// attached when a fresh record replaces the old one.
	    /// </summary>
	    public void Refresh(SPIStatusMonLib.JobStatusItem item)		
		{
			// A null record is rejected before any field changes, so a failed call leaves the
			// previous binding and cached names intact.
			if (item == null)
			{
				throw new NullReferenceException("Invalid JobStatusItem reference.");
			}

		    this.item = item;
		    this.DesktopFolderNameUpper = (item.DesktopFolderName ?? "").ToUpperInvariant();
		    this.ScheduleNameUpper = (item.ScheduleName ?? "").ToUpperInvariant();
		}

	    public SPIStatusMonLib.JobStatusItem BoundItem
		{
			get { return item; }
		}

		public string Id { get { return item.EntKey; } }
		/// <summary>
		/// Key built by the library from the database guid and both folder ids; the same key is
		/// looked up in the session's FilteredJobsByGroup when job changes trigger a group reload.
		/// </summary>
		public string GroupId { get { return SPIStatusMonLib.JobStatusItem.CreateGroupKey(item.DBGuid, item.DesktopFolderId, item.DesktopFolderIdGuid); } }
		public Guid RuleSetId { get { return item.RuleSetId; } }
		public int RelationId { get { return item.RelationId; } }

		/// <summary>
		/// Encoding runs before the newline replacement, so the inserted "&lt;br /&gt;" tags
		/// survive as markup while the name's own characters are escaped; MFT records get a "Hub: "
		/// prefix.
		/// </summary>
		public string SchedulerName
        {
			get {
				if (IsMFT)
				{
					return "Hub: " + WebUtility.HtmlEncode(item.SchedulerName).Replace(Environment.NewLine, "<br />");
				}
				else
				{
					return WebUtility.HtmlEncode(item.SchedulerName).Replace(Environment.NewLine, "<br />");
				}                
			}
		}
        public SortedDictionary<string, Guid> SchedulerList { get { return item.SchedulerList; } }
		public string JobIconType {  get { return item.JobIconType; } }
		public string StatusIconName {
			// The record holds only the icon's base name; the ".png" extension is appended here.
			get { return item.StatusIconName+".png"; }
		}
		public string ScheduleName
		{
			get
            {
				// Groups show their full group name instead of the schedule name.
				if (this.IsGroup)
				{
					return WebUtility.HtmlEncode(item.GroupFullName);
				}
				return WebUtility.HtmlEncode(item.ScheduleName);
			}
		}

		public string CommandButtonName { get; set; }

        public string ScheduleNameAndLinks
        {
			get {
				// Only the first line of a multi-line scheduler name goes into link paths, e.g.
				// "A" followed by a newline and "B" yields "A".
				string schedulerNameAdjusted = item.SchedulerName;
				if (schedulerNameAdjusted.Contains(Environment.NewLine))
				{
					string[] list = item.SchedulerName.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
					schedulerNameAdjusted = list[0];
				}
				string schedulerEncoded = WebUtility.HtmlEncode(schedulerNameAdjusted);
				string scheduleNameEncoded = WebUtility.HtmlEncode(item.ScheduleName);
				// Groups get the encoded name with no links appended.
				if (item.IsGroup)
				{
				}
				else if (item.RuleSetId != Guid.Empty)
				{
					scheduleNameEncoded += string.Format("<br /><a href='{0}Alerts/{1}/{2}/{3}' target='_blank'>Alerts</a>", AgentAccess.WebRoot, item.DBGuid, item.RuleSetId, schedulerEncoded) + string.Format("&nbsp;&nbsp;&nbsp;<a href='{0}MFTLog/{1}/{2}/{3}/{4}' target='_blank'>MFT Log</a>", AgentAccess.WebRoot, item.DBGuid, item.RuleSetId, item.ExecId, schedulerEncoded);
				}
				else
				{
					scheduleNameEncoded += string.Format("<br /><a href='{0}Alerts/{1}/{2}/{3}' target='_blank'>Alerts</a>", AgentAccess.WebRoot, item.DBGuid, item.ScheduleId, schedulerEncoded) + string.Format("&nbsp;&nbsp;&nbsp;<a href='{0}JobLog/{1}/{2}/{3}/{4}' target='_blank'>SureSync Log</a>", AgentAccess.WebRoot, item.DBGuid, item.ScheduleId, item.ExecId, schedulerEncoded);
				}
				return scheduleNameEncoded;
			}
        }
		/// <summary>
		/// Relative command URL, empty until CommandButtonName is set. Groups add "?O=1" and are
		/// keyed by folder, using the folder guid for MFT and the integer folder id otherwise. Jobs
		/// are keyed by RuleSetId for MFT and by ScheduleId otherwise; e.g. a non-MFT job with
		/// ScheduleId 7 and "Start" gives "JobCmd/{DBGuid}/7/Start".
		/// </summary>
		public string CommandPath {
			get {
				if (string.IsNullOrEmpty(CommandButtonName))
				{
					return "";
				}
				string path;
				if (IsMFT)
				{
					if (IsGroup)
					{
						path = String.Format("JobCmd/{0}/{1}/{2}?O=1",
							 item.DBGuid,
							 item.DesktopFolderIdGuid, CommandButtonName);
					}
					else
					{
						path = String.Format("JobCmd/{0}/{1}/{2}",
							 item.DBGuid, 
							 item.RuleSetId, CommandButtonName);
					}
				}
				else
				{
					if (IsGroup)
					{
						path = String.Format("JobCmd/{0}/{1}/{2}?O=1",
							 item.DBGuid,
							 item.DesktopFolderId, CommandButtonName);
					}
					else
					{
						path = String.Format("JobCmd/{0}/{1}/{2}",
							 item.DBGuid,
							 item.ScheduleId, CommandButtonName);
					}
				}

				return path;
			}
		}
        public bool PromptForStartComment
        {
			get {
				return item.PromptForStartComment;
			}
		}
        public string PromptForStartMessage
        {
			get { return item.PromptForStartMessage; }
		}
        public bool PromptForStopComment {
			get { return item.PromptForStopComment; }
		}
        public string PromptForStopMessage{
			get {
				return item.PromptForStopMessage;
			}
		}

        public int ScheduleId
        {
			get
            {
				return item.ScheduleId;
			}
		}
        public int NumAlerts
		{
			get {
				return item.NumAlerts;
			}
		}
        /// <summary>
        /// With a running total, two lines are shown, e.g. NumAlerts 3 and TotalAlerts 1200 give
        /// "3&lt;br /&gt;Total: 1,200" (the separator follows the current culture); with no total,
        /// just "3".
        /// </summary>
        public string NumAlertsFormatted
		{
			get {
				if (item.TotalAlerts > 0)
				{
					return string.Format("{0:n0}<br />Total: {1:n0}", item.NumAlerts, item.TotalAlerts);
				}
				return item.NumAlerts.ToString("n0");
			}
		}
        public int TotalAlerts {
			get { return item.TotalAlerts; }
		}
        public string TotalAlertsFormatted
		{
			get {
				return item.TotalAlerts.ToString("n0");
			}
		}
        public int NumErrors {
			get {
				return item.NumErrors;
			}
		}
        public string NumErrorsFormatted
		{
			get {
				return item.NumErrors.ToString("n0");
			}
		}
        public int NumExceptions
		{
			get { 
				return item.NumExceptions;
			}
		}
        public string NumExceptionsFormatted
		{
			get {
				return item.NumExceptions.ToString("n0");
			}
		}
        public string NumLocksFormatted
		{
			get {
				return item.NumLocks.ToString("n0");
			}
		}
        public long NumJrnlEvents
		{
			get { return item.NumJrnlEvents; }
		}
        public string BytesCopiedFormatted
		{
			get {
				// Byte counts use the shared library formatter rather than "n0", unlike the other
				// counters here.
				return SPIBaseSource.cSPI.SPI_FormatByteCount(item.BytesCopied);
			}
		}
        public string BytesQueuedFormatted
		{
			get {
				return SPIBaseSource.cSPI.SPI_FormatByteCount(item.QueuedDestBytes);
			}
		}
        public string BytesTransmittedFormatted
		{
			get { return item.BytesTransmittedFormatted; }
		}
        public long ItemsScanned
		{
			get { return item.ItemsScanned; }
		}
        public string ItemsScannedFormatted
		{
			get
            {
				return item.ItemsScanned.ToString("n0");
			}
		}
        public string FoldersScannedFormatted
		{
			get {
				return item.FoldersScanned.ToString("n0");
			}
		}
        public long QueuedFolderScans
		{
			get { return item.QueuedFolderScans; }
		}
        public string ItemsAddedFormatted
		{
			get {
				return item.ItemsAdded.ToString("n0");
			}
		}
        public string ItemsReplacedFormatted
		{
			get {
				return item.ItemsReplaced.ToString("n0");
			}
		}
        public string ItemsDeletedFormatted
		{
			get {
				return item.ItemsDeleted.ToString("n0");
			}
		}
        public string ItemsAlteredFormatted
		{
			get {
				return item.ItemsAltered.ToString("n0");
			}
		}
        public string JobStatusDisplay
		{
			get {
				string status = "";
				// A non-empty StatusLine1 takes precedence; otherwise the record's generic status
				// text is shown, encoded the same way with line breaks.
				if ((item.StatusLine1 != null) && (item.StatusLine1.Length > 0))
				{
					status += WebUtility.HtmlEncode(item.StatusLine1).Replace(Environment.NewLine, "<br />");
				}
				else
				{
					status += WebUtility.HtmlEncode(item.JobStatusDisplay).Replace(Environment.NewLine, "<br />");
				}

				return status;
			}
		}
        public SPIEnums.JobObjectStatus JobStatus
		{
			get { return item.JobStatus; }
		}
        public string DurationFormatted
		{
			get {
				// A zero duration yields an empty string, which pairs with the empty
				// DurationHeader.
				if (!item.Duration.Equals(TimeSpan.Zero))
				{
					TimeSpan elapsed = item.Duration;
					// Subtracts the millisecond component before "g" formatting, so 1:02:03.456
					// with no finer ticks prints as 1:02:03.
					elapsed = elapsed.Add(-TimeSpan.FromMilliseconds(item.Duration.Milliseconds));
					return elapsed.ToString("g");
				}
				return "";
			}
		}
        public string DurationHeader
		{
			get {
				if (!item.Duration.Equals(TimeSpan.Zero))
				{
					return "Elapsed";
				}
				return "";
			}
		}
        /// <summary>
        /// Busy items show the start time and idle ones the completion time; the DBDateZero
        /// sentinel means no time, giving an empty string.
        /// </summary>
        public string JobStartStopTime {
			get { 
				if (IsBusy)
				{
					if (item.JobStartTime == SPIBase.DBDateZero)
					{
						return "";
					}
					return item.JobStartTimeLocal.ToShortDateString() + " " + item.JobStartTimeLocal.ToShortTimeString();
				}
				else
				{
					if (item.JobCompletedTime == SPIBase.DBDateZero)
					{
						return "";
					}
					return item.JobCompletedTimeLocal.ToShortDateString() + " " + item.JobCompletedTimeLocal.ToShortTimeString();
				}
			}
		}
        /// <summary>
        /// Uses the same busy and sentinel tests as JobStartStopTime so header and value are blank
        /// together; change both in step.
        /// </summary>
        public string JobStartStopTimeHeader
		{
			get
            {
				if (IsBusy)
				{
					if (item.JobStartTime == SPIBase.DBDateZero)
					{
						return "";
					}
					return "Job Started: ";
				}
				else
				{
					if (item.JobCompletedTime == SPIBase.DBDateZero)
					{
						return "";
					}
					return "Job Completed: ";
				}
			}
		}
        public SPIEnums.SyncObjectTypes JobType { get { return item.JobType; } }
        public long NumJrnlSkipped
		{
			get { return item.NumJrnlSkipped; }
		}
        public int NumActiveTasks
		{
			get { return item.NumActiveTasks; }
		}
        public string NumActiveTasksFormatted
		{
			get {
				return item.NumActiveTasks.ToString("n0");
			}
		}
        public long QueuedActions
		{
			get { return item.QueuedActions; }
		}
        public string QueuedActionsFormatted
		{
			get { 
				return item.QueuedActions.ToString("n0");
			}
		}
        public string NextExecution
		{
			get
            {
				// Shown only for an idle, non-blank schedule with a set date. The identical test
				// in NextExecutionHeader must be kept in step.
				if ((item.NextExecution == SPIBase.DBDateZero) || this.IsBusy || (JobStatus == SPIEnums.JobObjectStatus.BlankObject) || (JobType != SPIEnums.SyncObjectTypes.Schedule))
				{
					return "";
				}
				return item.NextExecutionLocal.ToShortDateString() + " " + item.NextExecutionLocal.ToShortTimeString();
			}
		}
        public string NextExecutionHeader
		{
			get
            {
				if ((item.NextExecution == SPIBase.DBDateZero) || this.IsBusy || (JobStatus == SPIEnums.JobObjectStatus.BlankObject) || (JobType != SPIEnums.SyncObjectTypes.Schedule))
				{
					return "";
				}
				return "Next Execution: ";
			}
		}
        /// <summary>
        /// MFTEnabled counts as busy for a job, but not for a group, which is busy only when
        /// running, canceling or stopping.
        /// </summary>
        public bool IsBusy
		{
			get
            {
				return (JobStatus == SPIEnums.JobObjectStatus.Running) ||
					(JobStatus == SPIEnums.JobObjectStatus.Canceling) ||
					(JobStatus == SPIEnums.JobObjectStatus.Stopping) ||
					((JobStatus == SPIEnums.JobObjectStatus.MFTEnabled) && !IsGroup);
			}
		}
        public bool IsGroup
		{
			get { return item.IsGroup; }
		}
        public bool IsJob {  get { return !item.IsGroup; } }
        public bool IsSchedule {  get { 
				return JobType == SPIEnums.SyncObjectTypes.Schedule; } }
        /// <summary>
        /// True only for the MFTEnabled status, so non-MFT records are never reported as enabled.
        /// </summary>
        public bool IsEnabled {  get { 
				return JobStatus == SPIEnums.JobObjectStatus.MFTEnabled; } }
        public bool IsMFT
		{
			get { return item.IsMFT; }
		}
        public bool IsSQLProtect
		{
			get { return item.IsSQLProtect; }
		}
        public string NumActiveScansFormatted
		{
			get
            {
				// MFT records show active scans; others reuse QueuedFolderScans here, matching the
				// "Scans Queued" header below.
				if (IsMFT)
				{
					return item.NumActiveScans.ToString("n0");
				}
				return item.QueuedFolderScans.ToString("n0");
			}
		}
        public string ActiveScansHeader
		{
			get
			{
				if (IsMFT)
				{
					return "Active Scans";
				}
				return "Scans Queued";
			}
		}
        /// <summary>
        /// The MFT-only counters below return empty strings for other records, as do their headers,
        /// so the page can hide the whole row.
        /// </summary>
        public string QueuedFolderScansFormatted {  get {
				if (IsMFT)
				{
					return item.QueuedFolderScans.ToString("n0");
				}
				return ""; } }
        public string FolderScansHeader {  get {
				if (IsMFT)
				{
					return "Folder Scans Queued";
				}
				return ""; } }
        public string QueuedStateScansFormatted {  get {
				if (IsMFT)
				{
					return item.QueuedFileStateScans.ToString("n0");
				}
				return ""; } }
        public string StateScansHeader {  get {
				if (IsMFT)
				{
					return "State Scans Queued";
				}
				return ""; } }
        public string QueuedRetriesFormatted {  get {
				return item.QueuedRetries.ToString("n0");
			} }
        public string NumComparesFormatted {  get {
				if (IsMFT)
				{
					return item.FileStateCompares.ToString("n0");
				}
				return "";
		} }
        public string NumComparesHeader {  get {
				if (IsMFT)
				{
					return "Compares";
				}
				return "";
			} }

		/// <summary>
		/// Diagnostic text; NumSubscribers is the number of entries in the permission map.
		/// </summary>
		public override string ToString()
        {
			return string.Format("JobStatusItemModel Id={0}, NumSubscribers={1:n0}", Id, PermissionsForConnections.Count) 
				+ Environment.NewLine
				+ string.Format("    IsGroup={0}, IsMFT={1}, ScheduleName={2}, DesktopFolderName={3}", IsGroup, IsMFT, item.ScheduleName, item.DesktopFolderName);
		}

		/// <summary>
		/// Recomputes the session's permission on this record for one connection and returns true
		/// when it includes read access. An unchanged permission returns at once with no message. A
		/// changed one is stored and sent. A new connection is recorded only for groups. Losing
		/// read removes the entry, and a message goes out only if an entry existed. Messages are
		/// sent after the lock is released.
		/// </summary>
		public bool UpdateAccessForConnection(SignalRContext SRContext)
        {
            bool result = false;
            bool notifyConnection = false;
            bool isSubscriberAdd = false;

            SPIEnums.PermissionGrantedFlags effectivePermission = SRContext.SPISession.EffectivePermissions(this.item);
            lock (PermissionsForConnections)
            {
                if ((effectivePermission & SPIEnums.PermissionGrantedFlags.AccessReadFlag) != SPIEnums.PermissionGrantedFlags.BlankFlag)
                {
	                result = true;
	                if (PermissionsForConnections.ContainsKey(SRContext.ConnectionId))
	                {
		                if (PermissionsForConnections[SRContext.ConnectionId] == effectivePermission)
			                return result;
		                PermissionsForConnections[SRContext.ConnectionId] = effectivePermission;
		                notifyConnection = true;
	                }
	                else
	                {
		                // Jobs with no existing entry are not recorded and get no message, though
		                // the method still returns true.
		                if (this.IsGroup)
		                {
			                isSubscriberAdd = true;
			                PermissionsForConnections.Add(SRContext.ConnectionId, effectivePermission);
			                notifyConnection = true;
		                }
	                }
                }
                else
                {
	                // Remove returns false for an absent id, so a connection that never had access
	                // is not sent a destroy.
	                notifyConnection = PermissionsForConnections.Remove(SRContext.ConnectionId);
                }
            }
            if (notifyConnection)
            {
                // Control and schedule flags become CanStart and CanStop for the model; the read
                // flag only decides which message goes out.
                JobDetailModel msg = CreateJobDetailModel((effectivePermission & SPIEnums.PermissionGrantedFlags.AccessControlFlag) != SPIEnums.PermissionGrantedFlags.BlankFlag, 
                                                          (effectivePermission & SPIEnums.PermissionGrantedFlags.AccessScheduleFlag) != SPIEnums.PermissionGrantedFlags.BlankFlag);
                // Groups get destroy on losing read, create on first subscription and updateGroup
                // on a permission change.
                if (BoundItem.IsGroup)
                {
                    if ((effectivePermission & SPIEnums.PermissionGrantedFlags.AccessReadFlag) == SPIEnums.PermissionGrantedFlags.BlankFlag) 
                        JobStatusHub.SignalRHubCtx.Clients.Client(SRContext.ConnectionId).destroy(msg);
                    else if (isSubscriberAdd)
                        JobStatusHub.SignalRHubCtx.Clients.Client(SRContext.ConnectionId).create(msg);
                    else
	                    JobStatusHub.SignalRHubCtx.Clients.Client(SRContext.ConnectionId).updateGroup(msg);
                }
                else 
                {
                    // A job that lost read access asks the client to reload its group's job list,
                    // but only when the session's FilteredJobsByGroup holds that group; otherwise
                    // nothing is sent.
                    if ((effectivePermission & SPIEnums.PermissionGrantedFlags.AccessReadFlag) == SPIEnums.PermissionGrantedFlags.BlankFlag)
                    {
	                    if (SRContext.SPISession.FilteredJobsByGroup.TryGetValue(msg.GroupId, out var fj))
	                    {
		                    // The log line is formatted only when logging is active.
		                    if (SPIBaseSource.cSPI.cSPILog.LogIsActive)
		                    {
			                    SPIBaseSource.cSPI.cSPILog.InsertMsg(String.Format("Deleting Job Id={0} triggering ReloadJobsForGroup for GroupId={1}", msg.Id, msg.GroupId));
		                    }
							JobStatusHub.SignalRHubCtx.Clients.Client(SRContext.ConnectionId).ReloadJobsForGroup(msg.GroupId);
					    }
	                }
	                else if (isSubscriberAdd)
	                {
		                if (SRContext.SPISession.FilteredJobsByGroup.TryGetValue(msg.GroupId, out var fj))
		                {
			                if (SPIBaseSource.cSPI.cSPILog.LogIsActive)
			                {
				                SPIBaseSource.cSPI.cSPILog.InsertMsg(String.Format("Adding Job Id={0} triggering ReloadJobsForGroup for GroupId={1}", msg.Id, msg.GroupId));
			                }
			                JobStatusHub.SignalRHubCtx.Clients.Client(SRContext.ConnectionId).ReloadJobsForGroup(msg.GroupId);
		                }
	                }
	                else
		                JobStatusHub.SignalRHubCtx.Clients.Client(SRContext.ConnectionId).updateJob(msg);
                }
            }
            return result;
        }

		/// <summary>
		/// Groups connections sharing the same permission value so one model is built per distinct
		/// value. E.g. two connections with read and control plus one with read only give two
		/// wrappers, the first listing two ids. The map and all model builds are held under the
		/// map's lock; wrapper order follows dictionary enumeration.
		/// </summary>
		public List<ModelWrapper> GetModelsToSend()
		{
			List<ModelWrapper> list = new List<ModelWrapper>();
			Dictionary<SPIEnums.PermissionGrantedFlags, List<string>> connectionsByPermission = new Dictionary<SPIEnums.PermissionGrantedFlags, List<string>>();
			lock(this.PermissionsForConnections)
			{
				foreach (KeyValuePair<string, SPIEnums.PermissionGrantedFlags> permission in this.PermissionsForConnections)
				{
					List<string> connectionIds = null;
					if (!connectionsByPermission.TryGetValue(permission.Value, out connectionIds))
					{
						connectionIds = new List<string>();
						connectionsByPermission.Add(permission.Value, connectionIds);
					}
					connectionIds.Add(permission.Key);
				}
				foreach (KeyValuePair<SPIEnums.PermissionGrantedFlags, List<string>> permissionGroup in connectionsByPermission)
				{
					ModelWrapper modelWrapper = new ModelWrapper();
					// Ids are copied into a fresh list per wrapper, so the caller's lists are
					// independent of the grouping dictionary.
					modelWrapper.ConnectionIdList = new List<string>();
					modelWrapper.ModelToSend = this.CreateJobDetailModel((permissionGroup.Key & SPIEnums.PermissionGrantedFlags.AccessControlFlag) != SPIEnums.PermissionGrantedFlags.BlankFlag, (permissionGroup.Key & SPIEnums.PermissionGrantedFlags.AccessScheduleFlag) != SPIEnums.PermissionGrantedFlags.BlankFlag);
					foreach (string connectionId in permissionGroup.Value)
					{
						modelWrapper.ConnectionIdList.Add(connectionId);
					}
					list.Add(modelWrapper);
				}
			}
			
			return list;
		}

		/// <summary>
		/// Drops a connection, typically on disconnect, without sending it any message; an unknown
		/// id is a no-op.
		/// </summary>
		public void RemoveConnectionId(string ConnectionId)
        {
			lock (this.PermissionsForConnections)
			{
				this.PermissionsForConnections.Remove(ConnectionId);
			}
		}

		/// <summary>
		/// Pairs one built model with every connection id that should receive that exact model.
		/// </summary>
		public class ModelWrapper
		{
			public List<string> ConnectionIdList { get; set; }
			public JobDetailModel ModelToSend { get; set; }
		}

		/// <summary>
		/// Picks the single allowed command before building the model. CommandPath reads
		/// CommandButtonName, so the name must be set first; one build at a time per item, as the
		/// name is shared.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public JobDetailModel CreateJobDetailModel(bool CanStart, bool CanStop)
        {
			// Reset first so a name chosen by a previous build cannot carry over into this model
			// or its CommandPath.
			CommandButtonName = "";
			// Only MFT groups get a command. Schedules get Start or Stop depending on IsBusy, and
			// other MFT groups get Disable when enabled or Enable otherwise. Non-MFT groups keep
			// the empty name, so their CommandPath is empty.
			if (IsGroup)
			{
				if (IsMFT)
				{
					if (IsSchedule)
					{
						if (!IsBusy)
						{
							CommandButtonName = "Start";
						}
						else
						{
							CommandButtonName = "Stop";
						}
					}
					else if (JobStatus == SPIEnums.JobObjectStatus.MFTEnabled)
					{
						CommandButtonName = "Disable";
					}
					else
					{
						CommandButtonName = "Enable";
					}
				}
			}
			else if (!IsBusy)
			{
				// An idle MFT job that is disabled offers Enable, and any other idle job offers
				// Start.
				if (IsMFT)
				{
					if (JobStatus == SPIEnums.JobObjectStatus.MFTDisabled)
					{
						CommandButtonName = "Enable";
					}
					else
					{
						CommandButtonName = "Start";
					}
				}
				else
				{
					CommandButtonName = "Start";
				}
			}
			else if (IsSchedule || !IsMFT)
			{
				// Busy schedules and busy non-MFT jobs offer Stop; a busy MFT job that is not a
				// schedule, e.g. one in MFTEnabled status, offers Disable.
				CommandButtonName = "Stop";
			}
			else if (IsMFT)
			{
				CommandButtonName = "Disable";
			}

			// CommandButtonName and CommandPath are read after the selection above. CanStart and
			// CanStop come straight from the permission flags, not from the chosen command.
			// TotalJournalEventsFormatted adds processed and skipped events, e.g. 1000 + 25 gives
			// "1,025".
			return new JobDetailModel
            {
                Id = this.Id,
                SchedulerName = this.SchedulerName,
				JobIconType = this.JobIconType,
				StatusIconName = this.StatusIconName,
				ScheduleName = this.ScheduleName,
				ScheduleNameAndLinks = this.ScheduleNameAndLinks,
				PromptForStartComment = this.PromptForStartComment,
				PromptForStartMessage = this.PromptForStartMessage,
				PromptForStopComment = this.PromptForStopComment,
				PromptForStopMessage = this.PromptForStopMessage,
				ScheduleId = this.ScheduleId,
				NumAlerts = this.NumAlerts,
				NumAlertsFormatted = this.NumAlertsFormatted,
				TotalAlerts = this.TotalAlerts,
				TotalAlertsFormatted = this.TotalAlertsFormatted,
				NumErrors = this.NumErrors,
				NumErrorsFormatted = this.NumErrorsFormatted,
				NumExceptions = this.NumExceptions,
				NumExceptionsFormatted = this.NumExceptionsFormatted,
				NumLocksFormatted = this.NumLocksFormatted,
				BytesCopiedFormatted = this.BytesCopiedFormatted,
				ItemsScanned = this.ItemsScanned,
				ItemsScannedFormatted = this.ItemsScannedFormatted,
				ItemsAddedFormatted = this.ItemsAddedFormatted,
				ItemsReplacedFormatted = this.ItemsReplacedFormatted,
				ItemsDeletedFormatted = this.ItemsDeletedFormatted,
				ItemsAlteredFormatted = this.ItemsAlteredFormatted,
				JobStatusDisplay = this.JobStatusDisplay,
				DurationFormatted = this.DurationFormatted,
				JobStartStopTimeHeader = this.JobStartStopTimeHeader,
				JobStartStopTime = this.JobStartStopTime,
				NumActiveTasksFormatted = this.NumActiveTasksFormatted,
				NextExecution = this.NextExecution,
				NextExecutionHeader = this.NextExecutionHeader,
				IsBusy = this.IsBusy,
				IsGroup = this.IsGroup,
				IsSchedule = this.IsSchedule,
				IsEnabled = this.IsEnabled,
				CanStart = CanStart,
				CanStop = CanStop,
				CommandButtonName = CommandButtonName,
				BytesQueuedFormatted = this.BytesQueuedFormatted,
				QueuedActionsFormatted = this.QueuedActionsFormatted,
				QueuedFolderScans = this.QueuedFolderScans,
				FoldersScannedFormatted = this.FoldersScannedFormatted,

				TotalJournalEventsFormatted = (NumJrnlEvents+NumJrnlSkipped).ToString("n0"),
				
				NumActiveScansFormatted = this.NumActiveScansFormatted,
				ActiveScansHeader = this.ActiveScansHeader,
				QueuedRetriesFormatted = this.QueuedRetriesFormatted,
				QueuedFolderScansFormatted = this.QueuedFolderScansFormatted,
				FolderScansHeader = this.FolderScansHeader,
				QueuedStateScansFormatted = this.QueuedStateScansFormatted,
				StateScansHeader = this.StateScansHeader,
				BytesTransmittedFormatted = this.BytesTransmittedFormatted,
				DurationHeader = this.DurationHeader,
				NumActiveTasks = this.NumActiveTasks,
				QueuedActions = item.QueuedActions,
				IsSQLProtect = this.IsSQLProtect,
				GroupId = GroupId,
				CommandPath = CommandPath,
				NumComparesFormatted = this.NumComparesFormatted,
				NumComparesHeader = this.NumComparesHeader,
				JobPackageLine = item.JobPackageLine,
			};
        }

		/// <summary>
		/// Returns null when the connection has no entry or its stored permission lacks read. The
		/// lock covers only the lookup, and the model is built afterwards by the synchronized
		/// overload.
		/// </summary>
		public JobDetailModel CreateJobDetailModel(string ConnectionId)
		{
			SPIEnums.PermissionGrantedFlags flags = SPIEnums.PermissionGrantedFlags.BlankFlag;
			lock (this.PermissionsForConnections)
			{
				if (!this.PermissionsForConnections.TryGetValue(ConnectionId, out flags))
				{
					return null;
				}
			}
			if ((flags & SPIEnums.PermissionGrantedFlags.AccessReadFlag) == SPIEnums.PermissionGrantedFlags.BlankFlag)
			{
				return null;
			}
			return CreateJobDetailModel((flags & SPIEnums.PermissionGrantedFlags.AccessControlFlag) != SPIEnums.PermissionGrantedFlags.BlankFlag, (flags & SPIEnums.PermissionGrantedFlags.AccessScheduleFlag) != SPIEnums.PermissionGrantedFlags.BlankFlag);
		}

	}

}
