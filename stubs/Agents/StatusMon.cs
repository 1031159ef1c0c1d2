// Stands in for the maker's agent libraries (the sync schedulers and MFT hub services, which command
// other machines): SPIStatusMonLib's status monitor and the status of one job or job group.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using LandaRia;
using SPIComServiceSetLib;
using SPIStdEnumLib;

namespace SPIStatusMonLib;

/// <summary>Watches the schedulers and hubs of the given products and lists their groups and jobs.</summary>
public class StatusMon : INotifyPropertyChanged, IDisposable
{
    private readonly List<ComServiceSet> m_Sets;

    public StatusMon(SPIBase cSPI, List<SPIBase.ProductIds> ProductIds, string LocalComputerName)
    {
        Agent.Load(cSPI);
        m_Sets = Agent.Sets.Where(s => ProductIds.Contains(s.clsSPIComConfig.ProductId)).ToList();
        foreach (var List in new[] { JobStatusRootTreeItems, JobGroupItems, JobStatusItems })
            List.CollectionChanged += (s, e) => StatusListChanged?.Invoke(List, e);
        Agent.ItemChanged += OnItemChanged;
    }

    public IEnumerable<ComServiceSet> ServiceSets => m_Sets;
    public ObservableCollection<JobStatusItem> JobStatusRootTreeItems { get; } = new ObservableCollection<JobStatusItem>();
    public ObservableCollection<JobStatusItem> JobGroupItems { get; } = new ObservableCollection<JobStatusItem>();
    public ObservableCollection<JobStatusItem> JobStatusItems { get; } = new ObservableCollection<JobStatusItem>();
    public event Action<JobStatusItem> StatusItemChanged;
    public event Action<ObservableCollection<JobStatusItem>, NotifyCollectionChangedEventArgs> StatusListChanged;
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>One line naming each scheduler or hub that does not answer.</summary>
    public string StatusErrorMessages
        => string.Join(" ", m_Sets.SelectMany(s => s.Services).Where(s => !s.StatusConnected)
            .Select(s => $"{s.Set.Kind} {s.ComputerName} is offline."));

    /// <summary>The stand-in holds no licence.</summary>
    public string LicensedOrgName => "";

    /// <summary>The first call lists the groups and jobs of the schedulers that answer; later calls report them again.</summary>
    public void AskSchedulersForJobsStatus()
    {
        var Sets = m_Sets.Where(s => s.Services.Any(i => i.StatusConnected)).ToList();
        if (JobGroupItems.Count == 0)
        {
            foreach (var Group in Agent.Groups.Where(g => Sets.Any(s => s.IsMFT == g.Mft)))
            {
                JobStatusRootTreeItems.Add(Group.Item);
                JobGroupItems.Add(Group.Item);
            }
            foreach (var Job in Agent.Jobs.Where(j => Sets.Any(s => s.IsMFT == j.Mft)))
                JobStatusItems.Add(Job.Item);
        }
        else
            foreach (var Item in JobGroupItems.Concat(JobStatusItems).ToList())
                StatusItemChanged?.Invoke(Item);
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusErrorMessages)));
    }

    private void OnItemChanged(JobStatusItem Item)
    {
        if (JobGroupItems.Contains(Item) || JobStatusItems.Contains(Item))
            StatusItemChanged?.Invoke(Item);
    }

    public void Dispose() => Agent.ItemChanged -= OnItemChanged;
}

/// <summary>The status of one job or job group, as its scheduler or hub reports it (times in UTC).</summary>
public class JobStatusItem
{
    public static string CreateJobKey(int ScheduleId, Guid DBGuid, Guid RuleSetId) => $"J_{DBGuid:N}_{ScheduleId}_{RuleSetId:N}";
    public static string CreateGroupKey(Guid DBGuid, int DesktopFolderId, Guid DesktopFolderIdGuid) => $"G_{DBGuid:N}_{DesktopFolderId}_{DesktopFolderIdGuid:N}";

    public string EntKey = "", ScheduleName = "", SchedulerName = "", GroupFullName = "", DesktopFolderName = "", JobIconType = "",
        StatusIconName = "StatusIdle", StatusLine1 = "", JobStatusDisplay = "", JobPackageLine = "", BytesTransmittedFormatted = "",
        ErrorMessage = "", PromptForStartMessage = "", PromptForStopMessage = "";
    public bool IsGroup, IsMFT, IsSQLProtect, IsSyncEndpoint, PromptForStartComment, PromptForStopComment;
    public Guid DBGuid, RuleSetId, JobId, DesktopFolderIdGuid;
    public int ScheduleId, RelationId, DesktopFolderId, NumSteps = 1, StepNum = 1, NumAlerts, TotalAlerts, NumErrors, NumExceptions, NumActiveTasks;
    public long ExecId, NumLocks, NumJrnlEvents, NumJrnlSkipped, ItemsScanned, FoldersScanned, QueuedFolderScans, ItemsAdded, ItemsReplaced,
        ItemsDeleted, ItemsAltered, QueuedActions, NumActiveScans, QueuedFileStateScans, QueuedRetries, FileStateCompares, BytesCopied, QueuedDestBytes;
    public SPIBase.ProductIds ProductId;
    public SPIEnums.SyncObjectTypes JobType;
    public SPIEnums.JobObjectStatus JobStatus = SPIEnums.JobObjectStatus.Idle;
    /// <summary>The rights of each (Unix) group name, compared ignoring case.</summary>
    public Dictionary<string, SPIEnums.PermissionGrantedFlags> GroupPermissions = new Dictionary<string, SPIEnums.PermissionGrantedFlags>(StringComparer.OrdinalIgnoreCase);
    /// <summary>The computer names of the schedulers that can run the job.</summary>
    public SortedDictionary<string, Guid> SchedulerList = new SortedDictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
    public TimeSpan Duration;
    public DateTime JobStartTime = SPIBase.DBDateZero, JobCompletedTime = SPIBase.DBDateZero, NextExecution = SPIBase.DBDateZero;
    public DateTime JobStartTimeLocal => ToLocal(JobStartTime);
    public DateTime JobCompletedTimeLocal => ToLocal(JobCompletedTime);
    public DateTime NextExecutionLocal => ToLocal(NextExecution);
    private static DateTime ToLocal(DateTime Utc) => Utc == SPIBase.DBDateZero ? Utc : DateTime.SpecifyKind(Utc, DateTimeKind.Utc).ToLocalTime();

    public override string ToString() => $"{EntKey} {ScheduleName} {JobStatus}";
}
