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
    internal class SchedDef { public string Name = "."; public string Kind = "sync"; public bool Online = true; }
    internal class GroupDef { public string Name = ""; public bool Mft; }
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

    internal class Run { public long ExecId; public DateTime Start, End; public long Bytes, Scanned, Errors, Deleted; }
    internal class Grp { public string Name; public JobStatusItem Item; public bool Mft; public List<Job> Jobs = new List<Job>(); }
    internal class Job
    {
        public JobDef Def; public JobStatusItem Item; public Grp Group; public bool Mft;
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
            if (Data.Schedulers.Any(s => IsMft(s.Kind)) || Data.Groups.Any(g => g.Mft))
                Sets.Add(new ComServiceSet(true));
            foreach (var s in Data.Schedulers)
            {
                var Set = Sets.Last(x => x.IsMFT == IsMft(s.Kind));
                Set.Services.Add(new ComServiceItem { ComputerName = LocalName(s.Name), Set = Set, StatusConnected = s.Online });
            }

            Groups = Data.Groups.Select((d, i) => new Grp { Name = d.Name, Mft = d.Mft, Item = NewItem(d.Mft, d.Name, d.Name) }).ToList();
            foreach (var (g, i) in Groups.Select((g, i) => (g, i)))
            {
                var it = g.Item;
                it.IsGroup = true;
                it.JobIconType = "JobIconGroup";
                if (g.Mft) it.DesktopFolderIdGuid = IdFor("group:" + g.Name); else it.DesktopFolderId = i + 1;
                it.EntKey = JobStatusItem.CreateGroupKey(it.DBGuid, it.DesktopFolderId, it.DesktopFolderIdGuid);
            }
            Jobs = new List<Job>();
            foreach (var (d, i) in Data.Jobs.Select((d, i) => (d, i)))
            {
                var g = Groups.Find(x => x.Name.Equals(d.Group, IC)) ?? throw new InvalidDataException($"Job '{d.Name}' names the unknown group '{d.Group}'. ");
                var j = new Job { Def = d, Group = g, Mft = g.Mft, Item = NewItem(g.Mft, d.Name, g.Name) };
                var it = j.Item;
                it.JobType = (SyncObjectTypes)Enum.Parse(typeof(SyncObjectTypes), d.Type, true);
                it.JobIconType = g.Mft ? "JobIconMFT" : "JobIconSync";
                it.JobId = IdFor("job:" + d.Name);
                if (g.Mft) { it.RuleSetId = it.JobId; it.DesktopFolderIdGuid = g.Item.DesktopFolderIdGuid; }
                else { it.ScheduleId = it.RelationId = i + 1; it.DesktopFolderId = g.Item.DesktopFolderId; }
                it.EntKey = JobStatusItem.CreateJobKey(it.ScheduleId, it.DBGuid, it.RuleSetId);
                it.PromptForStartComment = d.PromptForStartComment; it.PromptForStartMessage = d.PromptForStartMessage ?? "";
                it.PromptForStopComment = d.PromptForStopComment; it.PromptForStopMessage = d.PromptForStopMessage ?? "";
                // A group's rights are those of its jobs together.
                foreach (var (Names, Right) in new[] { (d.View, PermissionGrantedFlags.AccessReadFlag),
                    (d.Start, PermissionGrantedFlags.AccessControlFlag), (d.Stop, PermissionGrantedFlags.AccessScheduleFlag) })
                    foreach (var Rights in new[] { it.GroupPermissions, g.Item.GroupPermissions })
                        foreach (string n in Names)
                            Rights[n] = (Rights.TryGetValue(n, out var f) ? f : 0) | Right;
                g.Jobs.Add(j);
                Jobs.Add(j);
                Display(j);
            }
            Groups.ForEach(Aggregate);
        }
    }

    private static bool IsMft(string Kind) => string.Equals(Kind, "mft", IC);

    private static JobStatusItem NewItem(bool Mft, string Name, string GroupName)
    {
        var it = new JobStatusItem
        {
            IsMFT = Mft, DBGuid = IdFor(Mft ? "db:mft" : "db:sync"), ScheduleName = Name, GroupFullName = GroupName, DesktopFolderName = GroupName,
            ProductId = Mft ? SPIBase.ProductIds.SynchronizeItPro : SPIBase.ProductIds.SynchronizeIt
        };
        var Names = Sets.Where(x => x.IsMFT == Mft).SelectMany(x => x.Services).Select(s => s.ComputerName).ToList();
        Names.ForEach(n => it.SchedulerList[n] = IdFor("sched:" + n));
        it.SchedulerName = string.Join(Environment.NewLine, Names);
        return it;
    }

    private static void Display(Job j)
    {
        var it = j.Item;
        if (j.Cts != null) it.Duration = DateTime.UtcNow - it.JobStartTime;
        it.BytesTransmittedFormatted = j.Mft ? $"{it.BytesCopied:n0} bytes" : "";
        lock (j) { it.NumAlerts = j.Alerts.Count(a => !a.IsResolved); it.TotalAlerts = j.Alerts.Count; }
        SetIcon(it, j.Outcome == "" ? "" : $" (last run {j.Outcome})");
    }

    private static void SetIcon(JobStatusItem it, string Suffix)
        => (it.StatusIconName, it.JobStatusDisplay) = it.JobStatus switch
        {
            JobObjectStatus.Running => ("StatusRunning", "Running"),
            JobObjectStatus.Canceling => ("StatusStopping", "Canceling"),
            JobObjectStatus.MFTEnabled => ("StatusEnabled", "Enabled" + Suffix),
            JobObjectStatus.MFTDisabled => ("StatusDisabled", "Disabled" + Suffix),
            JobObjectStatus.Held => ("StatusHeld", "Held" + Suffix),
            _ => (it.NumErrors > 0 ? "StatusError" : "StatusIdle", "Idle" + Suffix)
        };

    /// <summary>A group shows the sums of its jobs and runs while any of them runs.</summary>
    private static void Aggregate(Grp g)
    {
        var Items = g.Jobs.Select(x => x.Item).ToList();
        var it = g.Item;
        it.ItemsScanned = Items.Sum(x => x.ItemsScanned); it.FoldersScanned = Items.Sum(x => x.FoldersScanned);
        it.ItemsAdded = Items.Sum(x => x.ItemsAdded); it.ItemsReplaced = Items.Sum(x => x.ItemsReplaced);
        it.ItemsDeleted = Items.Sum(x => x.ItemsDeleted); it.BytesCopied = Items.Sum(x => x.BytesCopied);
        it.NumErrors = Items.Sum(x => x.NumErrors); it.NumAlerts = Items.Sum(x => x.NumAlerts); it.TotalAlerts = Items.Sum(x => x.TotalAlerts);
        it.NumActiveTasks = Items.Count(x => x.JobStatus == JobObjectStatus.Running || x.JobStatus == JobObjectStatus.Canceling);
        bool All(JobObjectStatus s) => g.Mft && Items.Count > 0 && Items.All(x => x.JobStatus == s);
        it.JobStatus = it.NumActiveTasks > 0 ? JobObjectStatus.Running : All(JobObjectStatus.MFTEnabled) ? JobObjectStatus.MFTEnabled
            : All(JobObjectStatus.MFTDisabled) ? JobObjectStatus.MFTDisabled : JobObjectStatus.Idle;
        SetIcon(it, "");
    }

    /// <summary>Reports a job and its group as changed (called with no lock held).</summary>
    private static void Changed(Job j)
    {
        j.LastRaise = DateTime.UtcNow;
        Display(j);
        Aggregate(j.Group);
        ItemChanged?.Invoke(j.Item);
        ItemChanged?.Invoke(j.Group.Item);
    }

    private static string StartRun(Job j, string User, string Comment)
    {
        var it = j.Item;
        var r = new Run { ExecId = Interlocked.Increment(ref s_ExecId), Start = DateTime.UtcNow, End = SPIBase.DBDateSafeMax };
        lock (j)
        {
            if (j.Cts != null) return $"The job '{j.Def.Name}' is already running. ";
            if (j.Base == JobObjectStatus.MFTDisabled) return $"The job '{j.Def.Name}' is disabled. ";
            j.Cts = new CancellationTokenSource();
            j.Runs.Add(r);
            it.ExecId = r.ExecId; it.JobStartTime = r.Start; it.JobCompletedTime = SPIBase.DBDateZero; it.Duration = TimeSpan.Zero;
            it.ItemsScanned = it.FoldersScanned = it.ItemsAdded = it.ItemsReplaced = it.ItemsDeleted = it.BytesCopied = 0;
            it.NumErrors = 0; it.ErrorMessage = ""; it.JobStatus = JobObjectStatus.Running;
        }
        var Token = j.Cts.Token;
        new Thread(() => Execute(j, r, User, Comment, Token)) { IsBackground = true, Name = "Job " + j.Def.Name }.Start();
        return null;
    }

    private static void Execute(Job j, Run r, string User, string Comment, CancellationToken Token)
    {
        var it = j.Item;
        string Outcome = "completed";
        try
        {
            Log(j, r, Sev.ES_Info, Cat.Application, (User == "" ? "Job started." : $"Job started by {User}.") + (Comment == "" ? "" : " " + Comment));
            Changed(j);
            if (!Directory.Exists(j.Def.Source))
                Fail(j, r, Cat.Application, $"The source folder '{j.Def.Source}' does not exist. ", j.Def.Source, null);
            else
            {   // A SyncPair copies newer files both ways and deletes nothing; the other types mirror.
                bool TwoWay = it.JobType == SyncObjectTypes.SyncPair;
                Copy(j, r, j.Def.Source, j.Def.Destination, !TwoWay, Token);
                if (TwoWay) Copy(j, r, j.Def.Destination, j.Def.Source, false, Token);
            }
            if (it.NumErrors > 0) Outcome = "completed with errors";
        }
        catch (OperationCanceledException) { Outcome = "canceled"; }
        catch (Exception e) { Fail(j, r, Cat.Application, e.Message, j.Def.Source, null); Outcome = "failed"; }
        lock (j)
        {
            r.End = DateTime.UtcNow; r.Bytes = it.BytesCopied; r.Scanned = it.ItemsScanned; r.Errors = it.NumErrors; r.Deleted = it.ItemsDeleted;
            it.JobCompletedTime = r.End; it.Duration = r.End - r.Start; it.StatusLine1 = "";
            it.JobStatus = j.Base; j.Outcome = Outcome; j.Cts = null;
        }
        Log(j, r, Sev.ES_Info, Cat.Application, $"Job {Outcome}: {it.ItemsScanned:n0} scanned, {it.ItemsAdded:n0} added, " +
            $"{it.ItemsReplaced:n0} replaced, {it.ItemsDeleted:n0} deleted, {it.BytesCopied:n0} bytes, {it.NumErrors:n0} errors.");
        Changed(j);
    }

    /// <summary>Copies the new and changed files of From into To; a mirror also deletes what From lacks.</summary>
    private static void Copy(Job j, Run r, string From, string To, bool Mirror, CancellationToken Token)
    {
        var it = j.Item;
        Token.ThrowIfCancellationRequested();
        it.FoldersScanned++;
        it.StatusLine1 = "Scanning " + From;
        Log(j, r, Sev.ES_Debug, Cat.Undefined, "Scanning " + From, From);
        Directory.CreateDirectory(To);
        foreach (string f in Directory.GetFiles(From).OrderBy(x => x, StringComparer.Ordinal))
        {
            var s = new FileInfo(f);
            var d = new FileInfo(Path.Combine(To, s.Name));
            it.ItemsScanned++;
            if (!d.Exists) Act(j, r, Cat.Add, s.FullName, d.FullName);
            else if (Mirror ? s.Length != d.Length || Micros(s) != Micros(d) : Micros(s) > Micros(d))
                Act(j, r, Cat.Replace, s.FullName, d.FullName);
            else Log(j, r, Sev.ES_Trace, Cat.Undefined, "Unchanged " + d.FullName, s.FullName);
            if (j.Def.DelayMs > 0) Token.WaitHandle.WaitOne(j.Def.DelayMs);
            Token.ThrowIfCancellationRequested();
            if ((DateTime.UtcNow - j.LastRaise).TotalMilliseconds >= 250) Changed(j);
        }
        if (Mirror)
            foreach (string d in Directory.GetFileSystemEntries(To))
                if (!File.Exists(Path.Combine(From, Path.GetFileName(d))) && !Directory.Exists(Path.Combine(From, Path.GetFileName(d))))
                    Act(j, r, Cat.Delete, null, d);
        foreach (string Sub in Directory.GetDirectories(From).OrderBy(x => x, StringComparer.Ordinal))
            Copy(j, r, Sub, Path.Combine(To, Path.GetFileName(Sub)), Mirror, Token);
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
            if (Directory.Exists(To)) Directory.Delete(To, true); else File.Delete(To);
            return 0;
        }
        File.Copy(From, To, true);
        File.SetLastWriteTimeUtc(To, File.GetLastWriteTimeUtc(From));
        return new FileInfo(To).Length;
    }

    private static void Act(Job j, Run r, Cat Action, string From, string To)
    {
        var it = j.Item;
        string Verb = Action == Cat.Add ? "add" : Action == Cat.Replace ? "replace" : "delete";
        DateTime Begin = DateTime.UtcNow;
        try
        {
            long n = Do(Action, From, To);
            it.BytesCopied += n;
            if (Action == Cat.Add) it.ItemsAdded++; else if (Action == Cat.Replace) it.ItemsReplaced++; else it.ItemsDeleted++;
            Log(j, r, Sev.ActionCompleted, Action, Verb.TrimEnd('e') + "ed " + To, From ?? To, From, To, n, (DateTime.UtcNow - Begin).TotalSeconds);
        }
        catch (Exception e) { Fail(j, r, Action, $"Could not {Verb} {To}: {e.Message}", From, To); }
    }

    /// <summary>Records a failed action: an error in the log and an alert that a retry can act on.</summary>
    private static void Fail(Job j, Run r, Cat Action, string Message, string From, string To)
    {
        j.Item.NumErrors++;
        j.Item.ErrorMessage = Message;
        Log(j, r, Sev.Error, Action, Message, From ?? To, From, To);
        var a = new StatusAlert
        {
            AlertId = j.Mft ? 0 : (int)Interlocked.Increment(ref s_AlertId), MFTAlertId = j.Mft ? Guid.NewGuid() : Guid.Empty,
            DisplayPath = From ?? To ?? "", RelationId = j.Item.RelationId, RuleSetId = j.Item.RuleSetId, EventCategory = Action,
            AlertType = MFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterTypes_ExceptionsFailures, EventTime = DateTime.UtcNow,
            Message = Message, ExecId = r.ExecId, Source = From, Dest = To
        };
        lock (j) j.Alerts.Add(a);
    }

    private static void Log(Job j, Run r, Sev Severity, Cat Category, string Desc, string Source = null,
                            string From = null, string To = null, long Bytes = 0, double Seconds = 0)
    {
        var Rec = new LogRecord
        {
            EventTime = DateTime.UtcNow, EventSeverity = Severity, EventCategory = Category, EventDesc = Desc, EventSource = Source ?? j.Def.Name,
            ExecId = r.ExecId, Source = From, Dest = To, Bytes = Bytes, Seconds = Seconds
        };
        lock (j) j.Log.Add(Rec);
    }
}
