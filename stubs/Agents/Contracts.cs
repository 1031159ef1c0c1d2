// Stands in for the maker's agent libraries (the sync schedulers and MFT hub services, which command
// other machines): the requests and replies of SPIFileIOShared, the service sets of SPIComServiceSetLib
// and SPIComConfigLib, the hub channel of MFTConnectorLib. SPIStatusMonLib.Agent does the work.
using System;
using System.Collections.Generic;
using LandaRia;
using SPIStatusMonLib;
using SPIStdEnumLib;

namespace SPIFileIOShared
{
    /// <summary>A command to a scheduler; StatusSendCommand writes the reply into the same object.</summary>
    public class CommandRequest
    {
        public enum CommandTypes
        {
            Start, StartJob, StartMFT, EnableJob, EnableNoActions, DisableJob, StopEndpoint, StopMFT, StopStepMFT, StopByJobId,
            StopBySyncEndpoint, GetJobLogRecords, kListLogRows, kListLogJobs, SPICommand_StatusAlertQueryRequest,
            SPICommand_StatusRetryAlertsRequest, SPICommand_StatusResolveAlertsRequest
        }
        [Flags]
        public enum CommandFlags
        {
            None = 0, kCF_None = 0, Command_Input_LogRecords = 1, kCF_LogShowDetails = 2, kCF_LogSearchValues = 4,
            kCF_BulkFlagsBit2 = 0x10, kCF_BulkFlagsBit3 = 0x20, kCF_BulkFlagsBit4 = 0x40, kCF_BulkFlagsBit5 = 0x80
        }
        public string CommandText = "", RequestorGroups, RequestorUserId, RequestorMachine;
        public CommandTypes CommandType;
        public CommandFlags Flags;
        public Guid DBGuid, JobId, JobKey, DesktopFolderId;
        public int FolderId, ScheduleId, RelationId, NodeId, RangeStart;
        public long ExecId, RangeCount;
        public SPIEnums.PermissionGrantedFlags PermissionsGranted;
        public StatusAlertQuery StatusAlertQuery;
        // The reply
        public SPIExceptionData ExData;
        public List<LogRecord> LogRecords;
        public List<StatusAlert> StatusAlerts;
    }

    public class StatusServiceStatus
    {
        [Flags]
        public enum Status_Flags { kFlagsNone = 0, kFlagLicense = 1 }
    }

    public class SPIExceptionData
    {
        public string Message = "";
        public SPIEnums.SPISeverityLevels EventSeverity = SPIEnums.SPISeverityLevels.Error;
        public SPIException CreateSPIException(SPIBase cSPI)
            => new SPIException(cSPI, null, 0, Message, SPIBase.EventSeverity.Error, SPIBase.EventCategory.Application);
        public override string ToString() => Message;
    }

    public class StatusAlertQuery
    {
        [Flags]
        public enum StatusAlertQuery_Flags { None = 0, SpecificRuleSetId = 1, OnlyLastExecutionId = 2, IncludeResolved = 4, MatchRelationId_NotScheduleId = 8 }
        public DateTime LowEventTime = SPIBase.DBDateZero, HighEventTime = SPIBase.DBDateSafeMax;
        public StatusAlertQuery_Flags Flags;
        public List<MFTEnums.AlertFilter_FilterTypes> AlertTypes;
    }

    /// <summary>An alert raised by a failed action of a job run (times in UTC).</summary>
    public class StatusAlert
    {
        public int AlertId { get; set; }
        public Guid MFTAlertId { get; set; }
        public string DisplayPath { get; set; } = "";
        public int RelationId { get; set; }
        public Guid RuleSetId { get; set; }
        public MFTEnums.AlertFilter_FilterTypes AlertType { get; set; }
        public SPIBase.EventCategory EventCategory { get; set; }
        public DateTime EventTime { get; set; }
        public string ResolvedByUser { get; set; } = "";
        public bool IsResolved { get; set; }
        public string Message { get; set; } = "";
        internal long ExecId;
        internal string Source, Dest;
        internal StatusAlert Copy() => (StatusAlert)MemberwiseClone();
    }

    /// <summary>One record of a job's log (times in UTC).</summary>
    public class LogRecord
    {
        public DateTime EventTime { get; set; }
        public SPIBase.EventSeverity EventSeverity { get; set; }
        public SPIBase.EventCategory EventCategory { get; set; }
        public string EventDesc { get; set; } = "";
        public string EventSource { get; set; } = "";
        public long ExecId { get; set; }
        internal string Source, Dest;
        internal long Bytes;
        internal double Seconds;
        internal LogRecord Copy() => (LogRecord)MemberwiseClone();
        public override string ToString() => $"{EventTime:u} {EventSeverity} {EventCategory} {EventDesc} ({EventSource})";
    }
}

namespace SPIComConfigLib
{
    public class SPIComConfig
    {
        internal SPIComConfig(SPIBase.ProductIds ProductId) { this.ProductId = ProductId; }
        public SPIBase.ProductIds ProductId { get; }
        /// <summary>The stand-in keeps no per-computer settings: tracing stays as the site sets it.</summary>
        public ServiceConfig FindOrCreateServiceConfig(string ComputerName) => new ServiceConfig();
    }

    public class ServiceConfig { public string TracePath = ""; public bool TraceTrayApp, TraceClientWrap; }
}

namespace SPIComServiceSetLib
{
    using SPIComConfigLib;
    using SPIFileIOShared;

    public class ComServiceSet
    {
        internal readonly bool IsMFT;
        internal readonly List<ComServiceItem> Services = new List<ComServiceItem>();
        internal string Kind => IsMFT ? "The MFT hub" : "The scheduler";
        internal ComServiceSet(bool IsMFT)
        {
            this.IsMFT = IsMFT;
            clsSPIComConfig = new SPIComConfig(IsMFT ? SPIBase.ProductIds.SynchronizeItPro : SPIBase.ProductIds.SynchronizeIt);
        }
        public SPIComConfig clsSPIComConfig { get; }
        public Guid JobId => Agent.IdFor(IsMFT ? "set:mft" : "set:sync");
        public ComServiceItem FindServiceByComputerName(string ComputerName)
            => Services.Find(s => string.Equals(s.ComputerName, Agent.LocalName(ComputerName), StringComparison.OrdinalIgnoreCase));
        /// <summary>The channel to this machine's service (an unconnected one when the data names none).</summary>
        public ComServiceItem LocalServiceItem => FindServiceByComputerName(".") ?? new ComServiceItem { ComputerName = Agent.LocalName("."), Set = this };
    }

    public class ComServiceItem
    {
        internal string ComputerName;
        internal ComServiceSet Set;
        public bool StatusConnected { get; internal set; }
        internal ComServiceItem() { }
        /// <summary>A channel to the scheduler of the named computer; connected when the data names it online.</summary>
        public ComServiceItem(string ComputerName)
        {
            Set = Agent.Sets?.Find(s => !s.IsMFT);
            this.ComputerName = Agent.LocalName(ComputerName);
            StatusConnected = Set?.FindServiceByComputerName(ComputerName)?.StatusConnected == true;
        }
        public SPIStdBaseWLib.MachineName MachineName => new SPIStdBaseWLib.MachineName(ComputerName);
        /// <summary>Asks the service for its status. The stand-in holds no licence to re-read (kFlagLicense): the answer is whether it is connected.</summary>
        public bool StatusGetServiceStatus(StatusServiceStatus.Status_Flags Flags) => StatusConnected;
        public void StatusSendCommand(CommandRequest Command) => Agent.Command(this, Command);
    }
}

namespace MFTConnectorLib
{
    using SPIComConfigLib;
    using SPIFileIOShared;

    /// <summary>The channels to the MFT hubs; replies arrive through HubStatuses.</summary>
    public class MFTConnectorSet
    {
        private readonly Dictionary<string, MFTConnector> m_Connectors = new Dictionary<string, MFTConnector>(StringComparer.OrdinalIgnoreCase);
        public MFTConnectorSet(SPIBase cSPI, SPIComConfig Config, Guid JobId) { }
        public event Action<MFTFileStatusPkg> HubStatuses;
        internal void Send(MFTFileStatusPkg Pkg) => HubStatuses?.Invoke(Pkg);
        public MFTConnector FindOrCreateMFTConnector(string ComputerName, string Unused, MFTEnums.AgentConfig_Flags Flags)
        {
            lock (m_Connectors)
            {
                if (!m_Connectors.TryGetValue(ComputerName ?? "", out MFTConnector Conn))
                    m_Connectors.Add(ComputerName ?? "", Conn = new MFTConnector { ComputerName = ComputerName ?? "", Owner = this });
                return Conn;
            }
        }
    }

    public class MFTConnector
    {
        internal MFTConnectorSet Owner;
        public string ComputerName { get; internal set; }
        /// <summary>Sends the request; null means sent. The reply comes later through HubStatuses.</summary>
        public SPIExceptionData HubFileStatusRequest(MFTFileStatusRequest Request) => Agent.HubRequest(this, Request);
    }

    public class MFTFileStatusRequest
    {
        public enum CommandTypes { CmdType_GetMFTLogOutput, CmdType_GetJobExecs }
        [Flags]
        public enum MFTFileStatusRequest_Flags
        {
            ReqFlag_NoFlags = 0, ReqFlag_FilterShowAdds = 1, ReqFlag_FilterShowReplaces = 2, ReqFlag_FilterShowDeletes = 4,
            ReqFlag_FilterShowAlters = 8, ReqFlag_SortStateDesc = 0x10, ReqFlag_IncludeEvents = 0x20, mftstatus_fetchMoreItems = 0x40
        }
        public CommandTypes CommandType;
        public Guid RequestId, GroupId, RootPathId, RuleSetId;
        public long ExecId, InstanceId, ParentFolderId, ServerId, TotalItemsReported, VolumeId, RangeStart = 1, RangeNumRecords;
        public string SubfolderPath = "", RequesterGroups;
        public DateTime LowDate = SPIBase.DBDateZero, HighDate = SPIBase.DBDateSafeMax;
        public MFTFileStatusRequest_Flags Flags;
        public SPIBase.EventSeverity EventSeverity = SPIBase.EventSeverity.ES_Info;
        public override string ToString()
            => $"{CommandType} RequestId={RequestId} RuleSetId={RuleSetId} ExecId={ExecId} RangeStart={RangeStart} RangeNumRecords={RangeNumRecords} Flags={Flags}";
    }

    /// <summary>One page of a hub's reply. Lists the stand-in never fills stay null.</summary>
    public class MFTFileStatusPkg
    {
        [Flags]
        public enum MFTFileStatus_Flags { None = 0, hftpkg_HasMoreItems = 1, dftpkg_ForSubscription = 2, dftpkg_TotalItems = 4 }
        public Guid RequestId;
        public MFTFileStatus_Flags Flags;
        public long TotalItemsAvailable, FileStateRecordsAdded;
        public List<object> RuleSets, ComputerGroups, ServerItems, VolumeItems, RootPathItems, FileItems, Alerts, SubfolderItems;
        public List<MFTJobStatistics> JobStatistics;
        public List<MFTCompletedAction> CompletedActions;
        public SPIExceptionData SPIExData;
        public object SystemStatistics;
        public int NumOfflineMachines, NumOfflineVolumes, NumSystemUnresolvedAlerts, TotalResolvedAlerts;
        public string SystemMessage = "";
        public override string ToString()
            => $"RequestId={RequestId} Flags={Flags} Total={TotalItemsAvailable} JobStatistics={JobStatistics?.Count ?? 0} CompletedActions={CompletedActions?.Count ?? 0} Error={SPIExData?.Message}";
    }

    /// <summary>One record of an MFT job's log (times in UTC, Duration in seconds).</summary>
    public class MFTCompletedAction
    {
        public DateTime CompletionTime;
        public string Message = "", DestPath = "", SourcePath = "";
        public long DataBytesCopied, BytesTransmitted;
        public double Duration;
        public SPIBase.EventSeverity EventSeverity;
        public SPIBase.EventCategory EventCategory;
        public override string ToString() => $"{CompletionTime:u} {EventSeverity} {EventCategory} {Message}";
    }

    /// <summary>One run of an MFT job (JobEnd is DBDateSafeMax while it runs).</summary>
    public class MFTJobStatistics
    {
        public Guid RuleSetId;
        public long ExecId, LogicalBytesCopied, FileStateCompares, NumErrors, ItemsDeleted, ItemsAltered;
        public DateTime JobStart, JobEnd;
    }
}
