// Stands in for the maker's agent libraries (the sync schedulers and MFT hub services, which command
// other machines): the scheduler and hub side, on this machine. It reads schedulers, job groups and jobs
// from a data file (appSetting "AgentsDataFile", else the environment variable AGENTS_DATA_FILE, else
// agents.sample.json beside this assembly) and runs a job by mirroring its source folder into its
// destination folder, keeping the runs, log records and alerts in memory.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using LandaRia;
using Newtonsoft.Json;
using SPIComServiceSetLib;
using SPIFileIOShared;
using SPIStdEnumLib;
using static SPIStdEnumLib.SPIEnums;
using Sev = LandaRia.SPIBase.EventSeverity;
using Cat = LandaRia.SPIBase.EventCategory;

namespace SPIStatusMonLib;

internal static partial class Agent
{
    // The data file (JSON, member names matched ignoring case)
    internal class SchedDef
    {
        public string Name = ".";
        public string Kind = "sync";
        public bool Online = true;
    }
    internal class GroupDef
    {
        public string Name = "";
        public bool Mft;
    }
    internal class JobDef
    {
        public string Name = "", Type = "MirrorDir", Group = "", Source = "", Destination = "", PromptForStartMessage = "", PromptForStopMessage = "";
        public bool PromptForStartComment, PromptForStopComment;
        public int DelayMs;
        public List<string> View = new List<string>(), Start = new List<string>(), Stop = new List<string>();
    }
    internal class DataFile
    {
        public List<SchedDef> Schedulers = new List<SchedDef>();
        public List<GroupDef> Groups = new List<GroupDef>();
        public List<JobDef> Jobs = new List<JobDef>();
    }

    internal class Run
    {
        public long ExecId;
        public DateTime Start, End;
        public long Bytes, Scanned, Errors, Deleted;
    }
    internal class Grp
    {
        public string Name;
        public JobStatusItem Item;
        public bool Mft;
        public List<Job> Jobs = new List<Job>();
    }
    internal class Job
    {
        public JobDef Def;
        public JobStatusItem Item;
        public Grp Group;
        public bool Mft;
        public List<Run> Runs = new List<Run>();
        public List<LogRecord> Log = new List<LogRecord>();
        public List<StatusAlert> Alerts = new List<StatusAlert>();
        public CancellationTokenSource Cts;                     // set while a run goes on
        public JobObjectStatus Base = JobObjectStatus.Idle;     // the status when no run goes on
        public string Outcome = "";
        public DateTime LastRaise;
    }

    internal static List<ComServiceSet> Sets;
    internal static List<Grp> Groups;
    internal static List<Job> Jobs;
    internal static event Action<JobStatusItem> ItemChanged;
    private static SPIBase cSPI;
    private static long s_ExecId, s_AlertId;
    private const StringComparison IC = StringComparison.OrdinalIgnoreCase;

    internal static Guid IdFor(string Text) => new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(Text.ToUpperInvariant())));
    internal static string LocalName(string Name) => string.IsNullOrEmpty(Name) || Name == "." || Name.Equals("localhost", IC)
        ? SPIStdBaseWLib.MachineName.LocalMachine.ComputerName : Name;

    internal static void Load(SPIBase clsSPI)
    {
        lock (typeof(Agent))
        {
            cSPI = clsSPI;
            if (Sets != null) return;
            string DataPath = ConfigurationManager.AppSettings["AgentsDataFile"];
            if (string.IsNullOrEmpty(DataPath)) DataPath = Environment.GetEnvironmentVariable("AGENTS_DATA_FILE");
            if (string.IsNullOrEmpty(DataPath))
                DataPath = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Agent).Assembly.CodeBase).LocalPath), "agents.sample.json");
            DataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DataPath);
            var Data = JsonConvert.DeserializeObject<DataFile>(File.ReadAllText(DataPath));
            if (cSPI?.cSPILog.LogIsActive == true) cSPI.cSPILog.InsertMsg("Agents data file: " + DataPath);

            Sets = new List<ComServiceSet> { new ComServiceSet(false) };
            if (Data.Schedulers.Any(Sched => IsMft(Sched.Kind)) || Data.Groups.Any(Group => Group.Mft))
                Sets.Add(new ComServiceSet(true));
            foreach (var Sched in Data.Schedulers)
            {
                var Set = Sets.Last(ServiceSet => ServiceSet.IsMFT == IsMft(Sched.Kind));
                Set.Services.Add(new ComServiceItem { ComputerName = LocalName(Sched.Name), Set = Set, StatusConnected = Sched.Online });
            }

            Groups = Data.Groups.Select((Def, Index) => new Grp { Name = Def.Name, Mft = Def.Mft, Item = NewItem(Def.Mft, Def.Name, Def.Name) }).ToList();
            foreach (var (Group, Index) in Groups.Select((Group, Index) => (Group, Index)))
            {
                var Item = Group.Item;
                Item.IsGroup = true;
                Item.JobIconType = "JobIconGroup";
                if (Group.Mft)
                    Item.DesktopFolderIdGuid = IdFor("group:" + Group.Name);
                else
                    Item.DesktopFolderId = Index + 1;
                Item.EntKey = JobStatusItem.CreateGroupKey(Item.DBGuid, Item.DesktopFolderId, Item.DesktopFolderIdGuid);
            }
            Jobs = new List<Job>();
            foreach (var (Def, Index) in Data.Jobs.Select((Def, Index) => (Def, Index)))
            {
                var Group = Groups.Find(Candidate => Candidate.Name.Equals(Def.Group, IC)) ?? throw new InvalidDataException($"Job '{Def.Name}' names the unknown group '{Def.Group}'. ");
                var Job = new Job { Def = Def, Group = Group, Mft = Group.Mft, Item = NewItem(Group.Mft, Def.Name, Group.Name) };
                var Item = Job.Item;
                Item.JobType = (SyncObjectTypes)Enum.Parse(typeof(SyncObjectTypes), Def.Type, true);
                Item.JobIconType = Group.Mft ? "JobIconMFT" : "JobIconSync";
                Item.JobId = IdFor("job:" + Def.Name);
                if (Group.Mft)
                {
                    Item.RuleSetId = Item.JobId;
                    Item.DesktopFolderIdGuid = Group.Item.DesktopFolderIdGuid;
                }
                else
                {
                    Item.ScheduleId = Item.RelationId = Index + 1;
                    Item.DesktopFolderId = Group.Item.DesktopFolderId;
                }
                Item.EntKey = JobStatusItem.CreateJobKey(Item.ScheduleId, Item.DBGuid, Item.RuleSetId);
                Item.PromptForStartComment = Def.PromptForStartComment;
                Item.PromptForStartMessage = Def.PromptForStartMessage ?? "";
                Item.PromptForStopComment = Def.PromptForStopComment;
                Item.PromptForStopMessage = Def.PromptForStopMessage ?? "";
                // A group's rights are those of its jobs together.
                foreach (var (Names, Right) in new[] { (Def.View, PermissionGrantedFlags.AccessReadFlag),
                    (Def.Start, PermissionGrantedFlags.AccessControlFlag), (Def.Stop, PermissionGrantedFlags.AccessScheduleFlag) })
                    foreach (var Rights in new[] { Item.GroupPermissions, Group.Item.GroupPermissions })
                        foreach (string GroupName in Names)
                            Rights[GroupName] = (Rights.TryGetValue(GroupName, out var Granted) ? Granted : 0) | Right;
                Group.Jobs.Add(Job);
                Jobs.Add(Job);
                Display(Job);
            }
            Groups.ForEach(Aggregate);
        }
    }

    private static bool IsMft(string Kind) => string.Equals(Kind, "mft", IC);

    private static JobStatusItem NewItem(bool Mft, string Name, string GroupName)
    {
        var Item = new JobStatusItem
        {
            IsMFT = Mft, DBGuid = IdFor(Mft ? "db:mft" : "db:sync"), ScheduleName = Name, GroupFullName = GroupName, DesktopFolderName = GroupName,
            ProductId = Mft ? SPIBase.ProductIds.SynchronizeItPro : SPIBase.ProductIds.SynchronizeIt
        };
        var Names = Sets.Where(Set => Set.IsMFT == Mft).SelectMany(Set => Set.Services).Select(Service => Service.ComputerName).ToList();
        Names.ForEach(ComputerName => Item.SchedulerList[ComputerName] = IdFor("sched:" + ComputerName));
        Item.SchedulerName = string.Join(Environment.NewLine, Names);
        return Item;
    }

    private static void Display(Job Job)
    {
        var Item = Job.Item;
        if (Job.Cts != null) Item.Duration = DateTime.UtcNow - Item.JobStartTime;
        Item.BytesTransmittedFormatted = Job.Mft ? $"{Item.BytesCopied:n0} bytes" : "";
        lock (Job)
        {
            Item.NumAlerts = Job.Alerts.Count(Alert => !Alert.IsResolved);
            Item.TotalAlerts = Job.Alerts.Count;
        }
        SetIcon(Item, Job.Outcome == "" ? "" : $" (last run {Job.Outcome})");
    }

    private static void SetIcon(JobStatusItem Item, string Suffix)
        => (Item.StatusIconName, Item.JobStatusDisplay) = Item.JobStatus switch
        {
            JobObjectStatus.Running => ("StatusRunning", "Running"),
            JobObjectStatus.Canceling => ("StatusStopping", "Canceling"),
            JobObjectStatus.MFTEnabled => ("StatusEnabled", "Enabled" + Suffix),
            JobObjectStatus.MFTDisabled => ("StatusDisabled", "Disabled" + Suffix),
            JobObjectStatus.Held => ("StatusHeld", "Held" + Suffix),
            _ => (Item.NumErrors > 0 ? "StatusError" : "StatusIdle", "Idle" + Suffix)
        };

    /// <summary>A group shows the sums of its jobs and runs while any of them runs.</summary>
    private static void Aggregate(Grp Group)
    {
        var Items = Group.Jobs.Select(Job => Job.Item).ToList();
        var Item = Group.Item;
        Item.ItemsScanned = Items.Sum(JobItem => JobItem.ItemsScanned);
        Item.FoldersScanned = Items.Sum(JobItem => JobItem.FoldersScanned);
        Item.ItemsAdded = Items.Sum(JobItem => JobItem.ItemsAdded);
        Item.ItemsReplaced = Items.Sum(JobItem => JobItem.ItemsReplaced);
        Item.ItemsDeleted = Items.Sum(JobItem => JobItem.ItemsDeleted);
        Item.BytesCopied = Items.Sum(JobItem => JobItem.BytesCopied);
        Item.NumErrors = Items.Sum(JobItem => JobItem.NumErrors);
        Item.NumAlerts = Items.Sum(JobItem => JobItem.NumAlerts);
        Item.TotalAlerts = Items.Sum(JobItem => JobItem.TotalAlerts);
        Item.NumActiveTasks = Items.Count(JobItem => JobItem.JobStatus == JobObjectStatus.Running || JobItem.JobStatus == JobObjectStatus.Canceling);
        bool All(JobObjectStatus Status) => Group.Mft && Items.Count > 0 && Items.All(JobItem => JobItem.JobStatus == Status);
        Item.JobStatus = Item.NumActiveTasks > 0 ? JobObjectStatus.Running : All(JobObjectStatus.MFTEnabled) ? JobObjectStatus.MFTEnabled
            : All(JobObjectStatus.MFTDisabled) ? JobObjectStatus.MFTDisabled : JobObjectStatus.Idle;
        SetIcon(Item, "");
    }

    /// <summary>Reports a job and its group as changed (called with no lock held).</summary>
    private static void Changed(Job Job)
    {
        Job.LastRaise = DateTime.UtcNow;
        Display(Job);
        Aggregate(Job.Group);
        ItemChanged?.Invoke(Job.Item);
        ItemChanged?.Invoke(Job.Group.Item);
    }

    private static string StartRun(Job Job, string User, string Comment)
    {
        var Item = Job.Item;
        var Run = new Run { ExecId = Interlocked.Increment(ref s_ExecId), Start = DateTime.UtcNow, End = SPIBase.DBDateSafeMax };
        lock (Job)
        {
            if (Job.Cts != null) return $"The job '{Job.Def.Name}' is already running. ";
            if (Job.Base == JobObjectStatus.MFTDisabled) return $"The job '{Job.Def.Name}' is disabled. ";
            Job.Cts = new CancellationTokenSource();
            Job.Runs.Add(Run);
            Item.ExecId = Run.ExecId;
            Item.JobStartTime = Run.Start;
            Item.JobCompletedTime = SPIBase.DBDateZero;
            Item.Duration = TimeSpan.Zero;
            Item.ItemsScanned = Item.FoldersScanned = Item.ItemsAdded = Item.ItemsReplaced = Item.ItemsDeleted = Item.BytesCopied = 0;
            Item.NumErrors = 0;
            Item.ErrorMessage = "";
            Item.JobStatus = JobObjectStatus.Running;
        }
        var Token = Job.Cts.Token;
        new Thread(() => Execute(Job, Run, User, Comment, Token)) { IsBackground = true, Name = "Job " + Job.Def.Name }.Start();
        return null;
    }

    private static void Execute(Job Job, Run Run, string User, string Comment, CancellationToken Token)
    {
        var Item = Job.Item;
        string Outcome = "completed";
        try
        {
            Log(Job, Run, Sev.ES_Info, Cat.Application, (User == "" ? "Job started." : $"Job started by {User}.") + (Comment == "" ? "" : " " + Comment));
            Changed(Job);
            if (!Directory.Exists(Job.Def.Source))
                Fail(Job, Run, Cat.Application, $"The source folder '{Job.Def.Source}' does not exist. ", Job.Def.Source, null);
            else
            {   // A SyncPair copies newer files both ways and deletes nothing; the other types mirror.
                bool TwoWay = Item.JobType == SyncObjectTypes.SyncPair;
                Copy(Job, Run, Job.Def.Source, Job.Def.Destination, !TwoWay, Token);
                if (TwoWay) Copy(Job, Run, Job.Def.Destination, Job.Def.Source, false, Token);
            }
            if (Item.NumErrors > 0) Outcome = "completed with errors";
        }
        catch (OperationCanceledException) { Outcome = "canceled"; }
        catch (Exception Ex)
        {
            Fail(Job, Run, Cat.Application, Ex.Message, Job.Def.Source, null);
            Outcome = "failed";
        }
        lock (Job)
        {
            Run.End = DateTime.UtcNow;
            Run.Bytes = Item.BytesCopied;
            Run.Scanned = Item.ItemsScanned;
            Run.Errors = Item.NumErrors;
            Run.Deleted = Item.ItemsDeleted;
            Item.JobCompletedTime = Run.End;
            Item.Duration = Run.End - Run.Start;
            Item.StatusLine1 = "";
            Item.JobStatus = Job.Base;
            Job.Outcome = Outcome;
            Job.Cts = null;
        }
        Log(Job, Run, Sev.ES_Info, Cat.Application, $"Job {Outcome}: {Item.ItemsScanned:n0} scanned, {Item.ItemsAdded:n0} added, " +
            $"{Item.ItemsReplaced:n0} replaced, {Item.ItemsDeleted:n0} deleted, {Item.BytesCopied:n0} bytes, {Item.NumErrors:n0} errors.");
        Changed(Job);
    }

    /// <summary>Copies the new and changed files of From into To; a mirror also deletes what From lacks.</summary>
    private static void Copy(Job Job, Run Run, string From, string To, bool Mirror, CancellationToken Token)
    {
        var Item = Job.Item;
        Token.ThrowIfCancellationRequested();
        Item.FoldersScanned++;
        Item.StatusLine1 = "Scanning " + From;
        Log(Job, Run, Sev.ES_Debug, Cat.Undefined, "Scanning " + From, From);
        Directory.CreateDirectory(To);
        foreach (string SourcePath in Directory.GetFiles(From).OrderBy(Name => Name, StringComparer.Ordinal))
        {
            var Source = new FileInfo(SourcePath);
            var Dest = new FileInfo(Path.Combine(To, Source.Name));
            Item.ItemsScanned++;
            if (!Dest.Exists) Act(Job, Run, Cat.Add, Source.FullName, Dest.FullName);
            else if (Mirror ? Source.Length != Dest.Length || Micros(Source) != Micros(Dest) : Micros(Source) > Micros(Dest))
                Act(Job, Run, Cat.Replace, Source.FullName, Dest.FullName);
            else Log(Job, Run, Sev.ES_Trace, Cat.Undefined, "Unchanged " + Dest.FullName, Source.FullName);
            if (Job.Def.DelayMs > 0) Token.WaitHandle.WaitOne(Job.Def.DelayMs);
            Token.ThrowIfCancellationRequested();
            if ((DateTime.UtcNow - Job.LastRaise).TotalMilliseconds >= 250) Changed(Job);
        }
        if (Mirror)
            foreach (string DestPath in Directory.GetFileSystemEntries(To))
                if (!File.Exists(Path.Combine(From, Path.GetFileName(DestPath))) && !Directory.Exists(Path.Combine(From, Path.GetFileName(DestPath))))
                    Act(Job, Run, Cat.Delete, null, DestPath);
        foreach (string Sub in Directory.GetDirectories(From).OrderBy(Name => Name, StringComparer.Ordinal))
            Copy(Job, Run, Sub, Path.Combine(To, Path.GetFileName(Sub)), Mirror, Token);
    }

    /// <summary>A file's last write time in whole microseconds: the precision that the time set on a copy keeps.</summary>
    private static long Micros(FileInfo Info) => Info.LastWriteTimeUtc.Ticks / 10;

    /// <summary>Does one action (copy From to To, delete To, or find the source folder From) and returns the bytes copied.</summary>
    private static long Do(Cat Action, string From, string To)
    {
        if (Action == Cat.Application)
            return Directory.Exists(From) ? 0 : throw new DirectoryNotFoundException($"The source folder '{From}' does not exist. ");
        if (Action == Cat.Delete)
        {
            if (Directory.Exists(To))
                Directory.Delete(To, true);
            else
                File.Delete(To);
            return 0;
        }
        File.Copy(From, To, true);
        File.SetLastWriteTimeUtc(To, File.GetLastWriteTimeUtc(From));
        return new FileInfo(To).Length;
    }

    private static void Act(Job Job, Run Run, Cat Action, string From, string To)
    {
        var Item = Job.Item;
        string Verb = Action == Cat.Add ? "add" : Action == Cat.Replace ? "replace" : "delete";
        DateTime Begin = DateTime.UtcNow;
        try
        {
            long Bytes = Do(Action, From, To);
            Item.BytesCopied += Bytes;
            if (Action == Cat.Add)
                Item.ItemsAdded++;
            else if (Action == Cat.Replace)
                Item.ItemsReplaced++;
            else
                Item.ItemsDeleted++;
            Log(Job, Run, Sev.ActionCompleted, Action, Verb.TrimEnd('e') + "ed " + To, From ?? To, From, To, Bytes, (DateTime.UtcNow - Begin).TotalSeconds);
        }
        catch (Exception Ex) { Fail(Job, Run, Action, $"Could not {Verb} {To}: {Ex.Message}", From, To); }
    }

    /// <summary>Records a failed action: an error in the log and an alert that a retry can act on.</summary>
    private static void Fail(Job Job, Run Run, Cat Action, string Message, string From, string To)
    {
        Job.Item.NumErrors++;
        Job.Item.ErrorMessage = Message;
        Log(Job, Run, Sev.Error, Action, Message, From ?? To, From, To);
        var Alert = new StatusAlert
        {
            AlertId = Job.Mft ? 0 : (int)Interlocked.Increment(ref s_AlertId), MFTAlertId = Job.Mft ? Guid.NewGuid() : Guid.Empty,
            DisplayPath = From ?? To ?? "", RelationId = Job.Item.RelationId, RuleSetId = Job.Item.RuleSetId, EventCategory = Action,
            AlertType = MFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterTypes_ExceptionsFailures, EventTime = DateTime.UtcNow,
            Message = Message, ExecId = Run.ExecId, Source = From, Dest = To
        };
        lock (Job) Job.Alerts.Add(Alert);
    }

    private static void Log(Job Job, Run Run, Sev Severity, Cat Category, string Desc, string Source = null,
                            string From = null, string To = null, long Bytes = 0, double Seconds = 0)
    {
        var Rec = new LogRecord
        {
            EventTime = DateTime.UtcNow, EventSeverity = Severity, EventCategory = Category, EventDesc = Desc, EventSource = Source ?? Job.Def.Name,
            ExecId = Run.ExecId, Source = From, Dest = To, Bytes = Bytes, Seconds = Seconds
        };
        lock (Job) Job.Log.Add(Rec);
    }
}
