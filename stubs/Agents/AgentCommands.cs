// Stands in for the maker's agent libraries (the sync schedulers and MFT hub services, which command
// other machines): how the schedulers and the MFT hub answer the site's commands and status requests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LandaRia;
using MFTConnectorLib;
using SPIComServiceSetLib;
using SPIFileIOShared;
using static SPIStdEnumLib.SPIEnums;
using Cmd = SPIFileIOShared.CommandRequest.CommandTypes;
using CF = SPIFileIOShared.CommandRequest.CommandFlags;
using Sev = LandaRia.SPIBase.EventSeverity;
using Cat = LandaRia.SPIBase.EventCategory;
using ReqFlags = MFTConnectorLib.MFTFileStatusRequest.MFTFileStatusRequest_Flags;
using PkgFlags = MFTConnectorLib.MFTFileStatusPkg.MFTFileStatus_Flags;

namespace SPIStatusMonLib;

internal static partial class Agent
{
    private static readonly Dictionary<Guid, Queue<MFTFileStatusPkg>> s_Pending = new Dictionary<Guid, Queue<MFTFileStatusPkg>>();
    private const int HubPageSize = 100;

    /// <summary>Answers a command sent to a scheduler or hub; a refusal sets ExData.</summary>
    internal static void Command(ComServiceItem Service, CommandRequest Request)
    {
        int TraceNbr = cSPI?.SPIEnter("Agents.StatusSendCommand") ?? 0;
        try
        {
            if (cSPI?.cSPILog.LogIsActive == true)
                cSPI.cSPILog.InsertMsg($"{Service.ComputerName}: {Request.CommandType} ScheduleId={Request.ScheduleId} JobId={Request.JobId} ExecId={Request.ExecId} {Request.CommandText}");
            Request.ExData = null;
            string Error = Service.StatusConnected ? Answer(Service, Request) : $"{Service.Set.Kind} {Service.ComputerName} is offline. ";
            if (Error != null) Request.ExData = new SPIExceptionData { Message = Error };
        }
        catch (Exception Ex) { Request.ExData = new SPIExceptionData { Message = Ex.Message }; }
        finally { cSPI?.SPIExit(TraceNbr); }
    }

    private static string Answer(ComServiceItem Service, CommandRequest Request)
    {
        if (Request.CommandType == Cmd.SPICommand_StatusRetryAlertsRequest || Request.CommandType == Cmd.SPICommand_StatusResolveAlertsRequest)
            return RetryOrResolve(Service, Request);
        bool IsStart = Request.CommandType == Cmd.Start || Request.CommandType == Cmd.StartJob, IsQuery = Request.CommandType >= Cmd.GetJobLogRecords;
        // A start line the site builds: /M"name" | /S"name" | /R"name", /N"comment" /U"user" /C"machine" /2folder /3schedule /4relation
        var Sw = new Dictionary<char, string>();
        if (IsStart)
            foreach (Match SwitchMatch in Regex.Matches(Request.CommandText ?? "", "/([A-Za-z0-9])(?:\"((?:[^\"]|\"\")*)\"|(\\S*))"))
                Sw[char.ToUpperInvariant(SwitchMatch.Groups[1].Value[0])] = SwitchMatch.Groups[2].Success ? SwitchMatch.Groups[2].Value.Replace("\"\"", "\"") : SwitchMatch.Groups[3].Value;
        var Found = Targets(Service, Request, Sw);
        if (Found.Count == 0) return "The job was not found. ";
        var Need = IsQuery ? PermissionGrantedFlags.AccessReadFlag
            : Request.CommandType <= Cmd.EnableNoActions ? PermissionGrantedFlags.AccessControlFlag : PermissionGrantedFlags.AccessScheduleFlag;
        Job Denied = Found.Find(Job => !Allowed(Job.Item, Request.RequestorGroups, Need, !IsQuery));
        if (Denied != null) return $"The groups of the requestor may not {(IsQuery ? "view" : "control")} '{Denied.Def.Name}'. ";
        return IsQuery ? Query(Found[0], Request) : Control(Found, Request, IsStart, Sw);
    }

    private static string Query(Job Job, CommandRequest Request)
    {
        lock (Job)
        {
            if (Request.CommandType == Cmd.kListLogJobs)   // one run a line: name, flags, start (UTC), exec id, relation id, schedule id
                Request.CommandText = string.Join("\r\n", Job.Runs.Select(Run => string.Join("\t", Job.Def.Name, 0,
                    Run.Start.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), Run.ExecId, Job.Item.RelationId, Job.Item.ScheduleId)));
            else if (Request.CommandType == Cmd.SPICommand_StatusAlertQueryRequest)
            {
                var AlertQuery = Request.StatusAlertQuery ?? new StatusAlertQuery();
                long Last = Job.Runs.Count == 0 ? -1 : Job.Runs[Job.Runs.Count - 1].ExecId;
                Request.StatusAlerts = Job.Alerts.Where(Alert => Alert.EventTime >= AlertQuery.LowEventTime && Alert.EventTime <= AlertQuery.HighEventTime
                    && (AlertQuery.Flags.HasFlag(StatusAlertQuery.StatusAlertQuery_Flags.IncludeResolved) || !Alert.IsResolved)
                    && (!AlertQuery.Flags.HasFlag(StatusAlertQuery.StatusAlertQuery_Flags.OnlyLastExecutionId) || Alert.ExecId == Last)).Select(Alert => Alert.Copy()).ToList();
                if (Request.StatusAlerts.Count == 0) Request.StatusAlerts = null;   // no match: no list
            }
            else if (Request.CommandType == Cmd.GetJobLogRecords)   // every record of the run (ExecId 0: of all runs)
                Request.LogRecords = Job.Log.Where(Record => Request.ExecId == 0 || Record.ExecId == Request.ExecId).Select(Record => Record.Copy()).ToList();
            else if (Request.CommandType == Cmd.kListLogRows)
            {   // One page (RangeStart is 0-based); RangeCount comes back as the number of matching records.
                var Flags = Request.Flags;
                int Min = Flags.HasFlag(CF.kCF_LogSearchValues) ? 0 : Flags.HasFlag(CF.kCF_LogShowDetails) ? 1 : 2;
                var Rows = Job.Log.Where(Record => (Request.ExecId == 0 || Record.ExecId == Request.ExecId) && Rank(Record.EventSeverity) >= Min
                    && (Record.EventSeverity != Sev.ActionCompleted || Shown(Record.EventCategory, (int)Flags >> 4 ^ 0xF))).ToList();  // bulk bits 2-5 leave actions out
                int Count = Request.RangeCount > 0 ? (int)Request.RangeCount : int.MaxValue;
                Request.RangeCount = Rows.Count;
                Request.LogRecords = Rows.Skip(Math.Max(0, Request.RangeStart)).Take(Count).Select(Record => Record.Copy()).ToList();
            }
        }
        return null;
    }

    /// <summary>Start, stop, enable and disable; a group command acts on each of the group's jobs.</summary>
    private static string Control(List<Job> Found, CommandRequest Request, bool IsStart, Dictionary<char, string> Sw)
    {
        var CommandType = Request.CommandType;
        bool Starting = CommandType <= Cmd.StartMFT, Stopping = CommandType >= Cmd.StopEndpoint;
        string Comment = (IsStart && Sw.Count > 0 ? (Sw.TryGetValue('N', out string Note) ? Note : "") : Request.CommandText ?? "").Trim();
        Job NoComment = Found.Find(Job => Starting ? Job.Def.PromptForStartComment : (Stopping || CommandType == Cmd.DisableJob && !Job.Mft) && Job.Def.PromptForStopComment);
        if (NoComment != null && Comment == "") return $"A comment is required for '{NoComment.Def.Name}'. ";
        string User = Sw.TryGetValue('U', out string UserName) && UserName != "" ? UserName : Request.RequestorUserId ?? "";
        var Errors = new List<string>();
        foreach (Job Job in Found)
        {
            string Err = null;
            if (Starting) Err = StartRun(Job, User, Comment);
            else if (CommandType == Cmd.EnableJob) SetBase(Job, Job.Mft ? JobObjectStatus.MFTEnabled : JobObjectStatus.Idle, false);
            else if (CommandType == Cmd.EnableNoActions || CommandType == Cmd.StopMFT) SetBase(Job, JobObjectStatus.Held, CommandType == Cmd.StopMFT);
            else if (CommandType == Cmd.DisableJob && Job.Mft) SetBase(Job, JobObjectStatus.MFTDisabled, true);
            else if (!SetBase(Job, Job.Base, true)) Err = $"The job '{Job.Def.Name}' is not running. ";
            if (Err != null) Errors.Add(Err);
            if (!Starting) Changed(Job);
        }
        return Errors.Count == Found.Count ? string.Concat(Errors) : null;
    }

    /// <summary>Sets the status a job keeps between runs; Cancel also stops its run. Returns whether a run was stopped.</summary>
    private static bool SetBase(Job Job, JobObjectStatus Base, bool Cancel)
    {
        lock (Job)
        {
            Job.Base = Base;
            if (Job.Cts == null)
            {
                Job.Item.JobStatus = Base;
                return false;
            }
            if (Cancel)
            {
                Job.Cts.Cancel();
                Job.Item.JobStatus = JobObjectStatus.Canceling;
            }
            return Cancel;
        }
    }

    /// <summary>The jobs a command names: by job id, schedule id, relation id, the name in a start line, else (control) by group.</summary>
    private static List<Job> Targets(ComServiceItem Service, CommandRequest Request, Dictionary<char, string> Sw)
    {
        int Num(char Key, int Given) => Given != 0 ? Given : int.TryParse(Sw.TryGetValue(Key, out string Value) ? Value : "", out int Number) ? Number : 0;
        var In = InSet(Service, Request);
        Guid Id = Request.JobId != Guid.Empty ? Request.JobId : Request.JobKey;
        int Sched = Num('3', Request.ScheduleId), Rel = Num('4', Request.RelationId), Folder = Num('2', Request.FolderId);
        string Name = Sw.TryGetValue('M', out string Named) || Sw.TryGetValue('S', out Named) || Sw.TryGetValue('R', out Named) ? Named : null;
        if (Id != Guid.Empty) return In.FindAll(Job => Job.Item.JobId == Id || Job.Item.RuleSetId == Id);
        if (Sched > 0) return In.FindAll(Job => Job.Item.ScheduleId == Sched);
        if (Rel > 0) return In.FindAll(Job => Job.Item.RelationId == Rel);
        if (Name != null) return In.FindAll(Job => Job.Def.Name.Equals(Name, IC));
        if (Request.CommandType >= Cmd.GetJobLogRecords) return new List<Job>();
        return In.FindAll(Job => Request.DesktopFolderId != Guid.Empty ? Job.Group.Item.DesktopFolderIdGuid == Request.DesktopFolderId
            : Folder != 0 && Job.Group.Item.DesktopFolderId == Folder);
    }

    private static List<Job> InSet(ComServiceItem Service, CommandRequest Request)
        => Jobs.FindAll(Job => Job.Mft == Service.Set.IsMFT && (Request.DBGuid == Guid.Empty || Job.Item.DBGuid == Request.DBGuid));

    /// <summary>
    /// Whether one of the requestor's groups (a comma list) holds the right. A query without groups, and a
    /// command without a group list at all (an in-process caller), are not checked.
    /// </summary>
    private static bool Allowed(JobStatusItem Item, string Groups, PermissionGrantedFlags Need, bool Control)
        => Groups == null || !Control && Groups.Trim() == ""
           || Groups.Split(',').Any(Group => Item.GroupPermissions.TryGetValue(Group.Trim(), out var Granted) && (Granted & Need) != 0);

    /// <summary>Whether an action is shown, given the bits 1 add, 2 replace, 4 delete, 8 alter.</summary>
    private static bool Shown(Cat Action, int Bits)
        => (Bits & (Action == Cat.Add ? 1 : Action == Cat.Replace ? 2 : Action == Cat.Delete ? 4 : Action == Cat.Alter ? 8 : 0xF)) != 0;

    /// <summary>0 trace records, 1 detail records (folder scans and file actions), 2 the rest.</summary>
    private static int Rank(Sev Severity) => Severity == Sev.ES_Trace ? 0 : Severity == Sev.ES_Debug || Severity == Sev.ActionCompleted ? 1 : 2;

    /// <summary>Retry does each failed action again and resolves its alert when it succeeds; resolve only marks the alerts.</summary>
    private static string RetryOrResolve(ComServiceItem Service, CommandRequest Request)
    {
        bool Resolve = Request.CommandType == Cmd.SPICommand_StatusResolveAlertsRequest;
        var Ids = (Request.CommandText ?? "").Split(',').Select(Id => Id.Trim()).Where(Id => Id != "").ToList();
        var Found = new List<(Job Job, StatusAlert Alert)>();
        foreach (Job Job in InSet(Service, Request))
            lock (Job)
                Found.AddRange(Job.Alerts.Where(Alert => Ids.Any(Id => Guid.TryParse(Id, out Guid AlertGuid) ? Alert.MFTAlertId == AlertGuid : int.TryParse(Id, out int AlertId) && Alert.AlertId == AlertId))
                    .Select(Alert => (Job, Alert)));
        if (Found.Count == 0) return "No matching alerts were found. ";
        var Denied = Found.Find(Pair => !Allowed(Pair.Job.Item, Request.RequestorGroups, PermissionGrantedFlags.AccessControlFlag, true));
        if (Denied.Job != null) return $"The groups of the requestor may not act on the alerts of '{Denied.Job.Def.Name}'. ";
        int Done = 0;
        string Failures = "";
        foreach (var (Job, Alert) in Found)
        {
            try { if (!Resolve) Do(Alert.EventCategory, Alert.Source, Alert.Dest); }
            catch (Exception Ex)
            {
                Failures += Ex.Message + " ";
                continue;
            }
            lock (Job)
            {
                Alert.IsResolved = true;
                Alert.ResolvedByUser = Request.RequestorUserId ?? "";
            }
            Done++;
        }
        foreach (Job Job in Found.Select(Pair => Pair.Job).Distinct()) Changed(Job);
        Request.FolderId = Done;
        Request.CommandText = Resolve ? $"{Done:n0} alert(s) resolved. " : $"{Done:n0} of {Found.Count:n0} alert(s) retried. " + Failures;
        return null;
    }

    /// <summary>
    /// Sends a request to the hub and answers it through HubStatuses, one page at a time: a page marked
    /// hftpkg_HasMoreItems is followed by the next when the request (same RequestId) comes again with
    /// mftstatus_fetchMoreItems. Returns null when sent.
    /// </summary>
    internal static SPIExceptionData HubRequest(MFTConnector Conn, MFTFileStatusRequest Req)
    {
        var Hub = Sets.Find(Set => Set.IsMFT)?.FindServiceByComputerName(Conn.ComputerName);
        if (Hub == null || !Hub.StatusConnected)
            return new SPIExceptionData { Message = $"The MFT hub {Conn.ComputerName} is {(Hub == null ? "unknown" : "offline")}. " };
        MFTFileStatusPkg Pkg;
        lock (s_Pending)
        {
            if (!Req.Flags.HasFlag(ReqFlags.mftstatus_fetchMoreItems) || !s_Pending.TryGetValue(Req.RequestId, out var Pages))
                s_Pending[Req.RequestId] = Pages = new Queue<MFTFileStatusPkg>(HubPages(Req));
            Pkg = Pages.Dequeue();
            if (Pages.Count == 0) s_Pending.Remove(Req.RequestId);
        }
        Task.Run(() => Conn.Owner.Send(Pkg));
        return null;
    }

    private static List<MFTFileStatusPkg> HubPages(MFTFileStatusRequest Req)
    {
        Job Job = Jobs.Find(Candidate => Candidate.Mft && Candidate.Item.RuleSetId == Req.RuleSetId);
        string Error = Job == null ? "The job was not found. " : !Allowed(Job.Item, Req.RequesterGroups, PermissionGrantedFlags.AccessReadFlag, false)
            ? $"The groups of the requestor may not view '{Job.Def.Name}'. " : null;
        if (Error != null) return Pages(Req, new List<object>(), (Pkg, Items) => Pkg.SPIExData = new SPIExceptionData { Message = Error });
        var Item = Job.Item;
        lock (Job)
        {
            if (Req.CommandType == MFTFileStatusRequest.CommandTypes.CmdType_GetJobExecs)   // a run that goes on shows the live counts
                return Pages(Req, Job.Runs.Where(Run => Run.Start >= Req.LowDate && Run.Start <= Req.HighDate).Select(Run => Run.End != SPIBase.DBDateSafeMax ? Run
                    : new Run { ExecId = Run.ExecId, Start = Run.Start, End = Run.End, Bytes = Item.BytesCopied, Scanned = Item.ItemsScanned, Errors = Item.NumErrors, Deleted = Item.ItemsDeleted })
                    .Select(Run => new MFTJobStatistics { RuleSetId = Item.RuleSetId, ExecId = Run.ExecId, JobStart = Run.Start, JobEnd = Run.End,
                        LogicalBytesCopied = Run.Bytes, FileStateCompares = Run.Scanned, NumErrors = Run.Errors, ItemsDeleted = Run.Deleted }).ToList(),
                    (Pkg, Statistics) => Pkg.JobStatistics = Statistics);
            if (Req.CommandType != MFTFileStatusRequest.CommandTypes.CmdType_GetMFTLogOutput)
                return Pages(Req, new List<object>(), (Pkg, Items) => { });

            // The log of a run (ExecId 0: of all runs) between the dates, at or above the severity, the file actions the flags
            // show, the other records with IncludeEvents, paths containing SubfolderPath; RangeStart is 1-based.
            var Flags = Req.Flags;
            string Name = (Req.SubfolderPath ?? "").Trim();
            var Rows = Job.Log.Where(Record => (Req.ExecId == 0 || Record.ExecId == Req.ExecId) && Record.EventTime >= Req.LowDate && Record.EventTime <= Req.HighDate
                && Rank(Record.EventSeverity) >= Rank(Req.EventSeverity)
                && (Record.EventSeverity == Sev.ActionCompleted ? Shown(Record.EventCategory, (int)Flags & 0xF) : Flags.HasFlag(ReqFlags.ReqFlag_IncludeEvents))
                && (Name == "" || (Record.Source + "|" + Record.Dest).IndexOf(Name, IC) >= 0)).ToList();
            if (!Flags.HasFlag(ReqFlags.ReqFlag_SortStateDesc)) Rows.Reverse();   // newest first unless time order is asked for
            var Total = Rows.Count;
            return Pages(Req, Rows.Skip((int)Math.Max(0, Req.RangeStart - 1)).Take(Req.RangeNumRecords > 0 ? (int)Req.RangeNumRecords : int.MaxValue)
                .Select(Record => new MFTCompletedAction
                {
                    CompletionTime = Record.EventTime, Message = Record.EventDesc, SourcePath = Record.Source ?? "", DestPath = Record.Dest ?? "", DataBytesCopied = Record.Bytes,
                    BytesTransmitted = Record.Bytes, Duration = Record.Seconds, EventSeverity = Record.EventSeverity, EventCategory = Record.EventCategory
                }).ToList(), (Pkg, Actions) => Pkg.CompletedActions = Actions, Total);
        }
    }

    /// <summary>Splits a reply into pages of HubPageSize; every page but the last is marked hftpkg_HasMoreItems.</summary>
    private static List<MFTFileStatusPkg> Pages<T>(MFTFileStatusRequest Req, List<T> Items, Action<MFTFileStatusPkg, List<T>> Fill, long Total = -1)
    {
        int Count = Math.Max(1, (Items.Count + HubPageSize - 1) / HubPageSize);
        return Enumerable.Range(0, Count).Select(Index =>
        {
            var Pkg = new MFTFileStatusPkg { RequestId = Req.RequestId, TotalItemsAvailable = Total < 0 ? Items.Count : Total, Flags = PkgFlags.dftpkg_TotalItems };
            if (Index < Count - 1) Pkg.Flags |= PkgFlags.hftpkg_HasMoreItems;
            Fill(Pkg, Items.Skip(Index * HubPageSize).Take(HubPageSize).ToList());
            return Pkg;
        }).ToList();
    }
}
