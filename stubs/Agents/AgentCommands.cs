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
    internal static void Command(ComServiceItem Service, CommandRequest c)
    {
        int I = cSPI?.SPIEnter("Agents.StatusSendCommand") ?? 0;
        try
        {
            if (cSPI?.cSPILog.LogIsActive == true)
                cSPI.cSPILog.InsertMsg($"{Service.ComputerName}: {c.CommandType} ScheduleId={c.ScheduleId} JobId={c.JobId} ExecId={c.ExecId} {c.CommandText}");
            c.ExData = null;
            string Error = Service.StatusConnected ? Answer(Service, c) : $"{Service.Set.Kind} {Service.ComputerName} is offline. ";
            if (Error != null) c.ExData = new SPIExceptionData { Message = Error };
        }
        catch (Exception e) { c.ExData = new SPIExceptionData { Message = e.Message }; }
        finally { cSPI?.SPIExit(I); }
    }

    private static string Answer(ComServiceItem Service, CommandRequest c)
    {
        if (c.CommandType == Cmd.SPICommand_StatusRetryAlertsRequest || c.CommandType == Cmd.SPICommand_StatusResolveAlertsRequest)
            return RetryOrResolve(Service, c);
        bool IsStart = c.CommandType == Cmd.Start || c.CommandType == Cmd.StartJob, IsQuery = c.CommandType >= Cmd.GetJobLogRecords;
        // A start line the site builds: /M"name" | /S"name" | /R"name", /N"comment" /U"user" /C"machine" /2folder /3schedule /4relation
        var Sw = new Dictionary<char, string>();
        if (IsStart)
            foreach (Match m in Regex.Matches(c.CommandText ?? "", "/([A-Za-z0-9])(?:\"((?:[^\"]|\"\")*)\"|(\\S*))"))
                Sw[char.ToUpperInvariant(m.Groups[1].Value[0])] = m.Groups[2].Success ? m.Groups[2].Value.Replace("\"\"", "\"") : m.Groups[3].Value;
        var Found = Targets(Service, c, Sw);
        if (Found.Count == 0) return "The job was not found. ";
        var Need = IsQuery ? PermissionGrantedFlags.AccessReadFlag
            : c.CommandType <= Cmd.EnableNoActions ? PermissionGrantedFlags.AccessControlFlag : PermissionGrantedFlags.AccessScheduleFlag;
        Job Denied = Found.Find(j => !Allowed(j.Item, c.RequestorGroups, Need, !IsQuery));
        if (Denied != null) return $"The groups of the requestor may not {(IsQuery ? "view" : "control")} '{Denied.Def.Name}'. ";
        return IsQuery ? Query(Found[0], c) : Control(Found, c, IsStart, Sw);
    }

    private static string Query(Job j, CommandRequest c)
    {
        lock (j)
        {
            if (c.CommandType == Cmd.kListLogJobs)   // one run a line: name, flags, start (UTC), exec id, relation id, schedule id
                c.CommandText = string.Join("\r\n", j.Runs.Select(r => string.Join("\t", j.Def.Name, 0,
                    r.Start.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), r.ExecId, j.Item.RelationId, j.Item.ScheduleId)));
            else if (c.CommandType == Cmd.SPICommand_StatusAlertQueryRequest)
            {
                var q = c.StatusAlertQuery ?? new StatusAlertQuery();
                long Last = j.Runs.Count == 0 ? -1 : j.Runs[j.Runs.Count - 1].ExecId;
                c.StatusAlerts = j.Alerts.Where(a => a.EventTime >= q.LowEventTime && a.EventTime <= q.HighEventTime
                    && (q.Flags.HasFlag(StatusAlertQuery.StatusAlertQuery_Flags.IncludeResolved) || !a.IsResolved)
                    && (!q.Flags.HasFlag(StatusAlertQuery.StatusAlertQuery_Flags.OnlyLastExecutionId) || a.ExecId == Last)).Select(a => a.Copy()).ToList();
                if (c.StatusAlerts.Count == 0) c.StatusAlerts = null;   // no match: no list
            }
            else if (c.CommandType == Cmd.GetJobLogRecords)   // every record of the run (ExecId 0: of all runs)
                c.LogRecords = j.Log.Where(x => c.ExecId == 0 || x.ExecId == c.ExecId).Select(x => x.Copy()).ToList();
            else if (c.CommandType == Cmd.kListLogRows)
            {   // One page (RangeStart is 0-based); RangeCount comes back as the number of matching records.
                var f = c.Flags;
                int Min = f.HasFlag(CF.kCF_LogSearchValues) ? 0 : f.HasFlag(CF.kCF_LogShowDetails) ? 1 : 2;
                var Rows = j.Log.Where(x => (c.ExecId == 0 || x.ExecId == c.ExecId) && Rank(x.EventSeverity) >= Min
                    && (x.EventSeverity != Sev.ActionCompleted || Shown(x.EventCategory, (int)f >> 4 ^ 0xF))).ToList();  // bulk bits 2-5 leave actions out
                int Count = c.RangeCount > 0 ? (int)c.RangeCount : int.MaxValue;
                c.RangeCount = Rows.Count;
                c.LogRecords = Rows.Skip(Math.Max(0, c.RangeStart)).Take(Count).Select(x => x.Copy()).ToList();
            }
        }
        return null;
    }

    /// <summary>Start, stop, enable and disable; a group command acts on each of the group's jobs.</summary>
    private static string Control(List<Job> Found, CommandRequest c, bool IsStart, Dictionary<char, string> Sw)
    {
        var t = c.CommandType;
        bool Starting = t <= Cmd.StartMFT, Stopping = t >= Cmd.StopEndpoint;
        string Comment = (IsStart && Sw.Count > 0 ? (Sw.TryGetValue('N', out string n) ? n : "") : c.CommandText ?? "").Trim();
        Job NoComment = Found.Find(j => Starting ? j.Def.PromptForStartComment : (Stopping || t == Cmd.DisableJob && !j.Mft) && j.Def.PromptForStopComment);
        if (NoComment != null && Comment == "") return $"A comment is required for '{NoComment.Def.Name}'. ";
        string User = Sw.TryGetValue('U', out string u) && u != "" ? u : c.RequestorUserId ?? "";
        var Errors = new List<string>();
        foreach (Job j in Found)
        {
            string Err = null;
            if (Starting) Err = StartRun(j, User, Comment);
            else if (t == Cmd.EnableJob) SetBase(j, j.Mft ? JobObjectStatus.MFTEnabled : JobObjectStatus.Idle, false);
            else if (t == Cmd.EnableNoActions || t == Cmd.StopMFT) SetBase(j, JobObjectStatus.Held, t == Cmd.StopMFT);
            else if (t == Cmd.DisableJob && j.Mft) SetBase(j, JobObjectStatus.MFTDisabled, true);
            else if (!SetBase(j, j.Base, true)) Err = $"The job '{j.Def.Name}' is not running. ";
            if (Err != null) Errors.Add(Err);
            if (!Starting) Changed(j);
        }
        return Errors.Count == Found.Count ? string.Concat(Errors) : null;
    }

    /// <summary>Sets the status a job keeps between runs; Cancel also stops its run. Returns whether a run was stopped.</summary>
    private static bool SetBase(Job j, JobObjectStatus Base, bool Cancel)
    {
        lock (j)
        {
            j.Base = Base;
            if (j.Cts == null) { j.Item.JobStatus = Base; return false; }
            if (Cancel) { j.Cts.Cancel(); j.Item.JobStatus = JobObjectStatus.Canceling; }
            return Cancel;
        }
    }

    /// <summary>The jobs a command names: by job id, schedule id, relation id, the name in a start line, else (control) by group.</summary>
    private static List<Job> Targets(ComServiceItem Service, CommandRequest c, Dictionary<char, string> Sw)
    {
        int Num(char Key, int Given) => Given != 0 ? Given : int.TryParse(Sw.TryGetValue(Key, out string v) ? v : "", out int i) ? i : 0;
        var In = InSet(Service, c);
        Guid Id = c.JobId != Guid.Empty ? c.JobId : c.JobKey;
        int Sched = Num('3', c.ScheduleId), Rel = Num('4', c.RelationId), Folder = Num('2', c.FolderId);
        string Name = Sw.TryGetValue('M', out string m) || Sw.TryGetValue('S', out m) || Sw.TryGetValue('R', out m) ? m : null;
        if (Id != Guid.Empty) return In.FindAll(j => j.Item.JobId == Id || j.Item.RuleSetId == Id);
        if (Sched > 0) return In.FindAll(j => j.Item.ScheduleId == Sched);
        if (Rel > 0) return In.FindAll(j => j.Item.RelationId == Rel);
        if (Name != null) return In.FindAll(j => j.Def.Name.Equals(Name, IC));
        if (c.CommandType >= Cmd.GetJobLogRecords) return new List<Job>();
        return In.FindAll(j => c.DesktopFolderId != Guid.Empty ? j.Group.Item.DesktopFolderIdGuid == c.DesktopFolderId
            : Folder != 0 && j.Group.Item.DesktopFolderId == Folder);
    }

    private static List<Job> InSet(ComServiceItem Service, CommandRequest c)
        => Jobs.FindAll(j => j.Mft == Service.Set.IsMFT && (c.DBGuid == Guid.Empty || j.Item.DBGuid == c.DBGuid));

    /// <summary>
    /// Whether one of the requestor's groups (a comma list) holds the right. A query without groups, and a
    /// command without a group list at all (an in-process caller), are not checked.
    /// </summary>
    private static bool Allowed(JobStatusItem Item, string Groups, PermissionGrantedFlags Need, bool Control)
        => Groups == null || !Control && Groups.Trim() == ""
           || Groups.Split(',').Any(g => Item.GroupPermissions.TryGetValue(g.Trim(), out var f) && (f & Need) != 0);

    /// <summary>Whether an action is shown, given the bits 1 add, 2 replace, 4 delete, 8 alter.</summary>
    private static bool Shown(Cat Action, int Bits)
        => (Bits & (Action == Cat.Add ? 1 : Action == Cat.Replace ? 2 : Action == Cat.Delete ? 4 : Action == Cat.Alter ? 8 : 0xF)) != 0;

    /// <summary>0 trace records, 1 detail records (folder scans and file actions), 2 the rest.</summary>
    private static int Rank(Sev s) => s == Sev.ES_Trace ? 0 : s == Sev.ES_Debug || s == Sev.ActionCompleted ? 1 : 2;

    /// <summary>Retry does each failed action again and resolves its alert when it succeeds; resolve only marks the alerts.</summary>
    private static string RetryOrResolve(ComServiceItem Service, CommandRequest c)
    {
        bool Resolve = c.CommandType == Cmd.SPICommand_StatusResolveAlertsRequest;
        var Ids = (c.CommandText ?? "").Split(',').Select(x => x.Trim()).Where(x => x != "").ToList();
        var Found = new List<(Job j, StatusAlert a)>();
        foreach (Job j in InSet(Service, c))
            lock (j)
                Found.AddRange(j.Alerts.Where(a => Ids.Any(x => Guid.TryParse(x, out Guid g) ? a.MFTAlertId == g : int.TryParse(x, out int n) && a.AlertId == n))
                    .Select(a => (j, a)));
        if (Found.Count == 0) return "No matching alerts were found. ";
        var Denied = Found.Find(x => !Allowed(x.j.Item, c.RequestorGroups, PermissionGrantedFlags.AccessControlFlag, true));
        if (Denied.j != null) return $"The groups of the requestor may not act on the alerts of '{Denied.j.Def.Name}'. ";
        int Done = 0;
        string Failures = "";
        foreach (var (j, a) in Found)
        {
            try { if (!Resolve) Do(a.EventCategory, a.Source, a.Dest); }
            catch (Exception e) { Failures += e.Message + " "; continue; }
            lock (j) { a.IsResolved = true; a.ResolvedByUser = c.RequestorUserId ?? ""; }
            Done++;
        }
        foreach (Job j in Found.Select(x => x.j).Distinct()) Changed(j);
        c.FolderId = Done;
        c.CommandText = Resolve ? $"{Done:n0} alert(s) resolved. " : $"{Done:n0} of {Found.Count:n0} alert(s) retried. " + Failures;
        return null;
    }

    /// <summary>
    /// Sends a request to the hub and answers it through HubStatuses, one page at a time: a page marked
    /// hftpkg_HasMoreItems is followed by the next when the request (same RequestId) comes again with
    /// mftstatus_fetchMoreItems. Returns null when sent.
    /// </summary>
    internal static SPIExceptionData HubRequest(MFTConnector Conn, MFTFileStatusRequest Req)
    {
        var Hub = Sets.Find(s => s.IsMFT)?.FindServiceByComputerName(Conn.ComputerName);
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
        Job j = Jobs.Find(x => x.Mft && x.Item.RuleSetId == Req.RuleSetId);
        string Error = j == null ? "The job was not found. " : !Allowed(j.Item, Req.RequesterGroups, PermissionGrantedFlags.AccessReadFlag, false)
            ? $"The groups of the requestor may not view '{j.Def.Name}'. " : null;
        if (Error != null) return Pages(Req, new List<object>(), (p, l) => p.SPIExData = new SPIExceptionData { Message = Error });
        var it = j.Item;
        lock (j)
        {
            if (Req.CommandType == MFTFileStatusRequest.CommandTypes.CmdType_GetJobExecs)   // a run that goes on shows the live counts
                return Pages(Req, j.Runs.Where(r => r.Start >= Req.LowDate && r.Start <= Req.HighDate).Select(r => r.End != SPIBase.DBDateSafeMax ? r
                    : new Run { ExecId = r.ExecId, Start = r.Start, End = r.End, Bytes = it.BytesCopied, Scanned = it.ItemsScanned, Errors = it.NumErrors, Deleted = it.ItemsDeleted })
                    .Select(r => new MFTJobStatistics { RuleSetId = it.RuleSetId, ExecId = r.ExecId, JobStart = r.Start, JobEnd = r.End,
                        LogicalBytesCopied = r.Bytes, FileStateCompares = r.Scanned, NumErrors = r.Errors, ItemsDeleted = r.Deleted }).ToList(),
                    (p, l) => p.JobStatistics = l);
            if (Req.CommandType != MFTFileStatusRequest.CommandTypes.CmdType_GetMFTLogOutput)
                return Pages(Req, new List<object>(), (p, l) => { });

            // The log of a run (ExecId 0: of all runs) between the dates, at or above the severity, the file actions the flags
            // show, the other records with IncludeEvents, paths containing SubfolderPath; RangeStart is 1-based.
            var f = Req.Flags;
            string Name = (Req.SubfolderPath ?? "").Trim();
            var Rows = j.Log.Where(x => (Req.ExecId == 0 || x.ExecId == Req.ExecId) && x.EventTime >= Req.LowDate && x.EventTime <= Req.HighDate
                && Rank(x.EventSeverity) >= Rank(Req.EventSeverity)
                && (x.EventSeverity == Sev.ActionCompleted ? Shown(x.EventCategory, (int)f & 0xF) : f.HasFlag(ReqFlags.ReqFlag_IncludeEvents))
                && (Name == "" || (x.Source + "|" + x.Dest).IndexOf(Name, IC) >= 0)).ToList();
            if (!f.HasFlag(ReqFlags.ReqFlag_SortStateDesc)) Rows.Reverse();   // newest first unless time order is asked for
            var Total = Rows.Count;
            return Pages(Req, Rows.Skip((int)Math.Max(0, Req.RangeStart - 1)).Take(Req.RangeNumRecords > 0 ? (int)Req.RangeNumRecords : int.MaxValue)
                .Select(x => new MFTCompletedAction
                {
                    CompletionTime = x.EventTime, Message = x.EventDesc, SourcePath = x.Source ?? "", DestPath = x.Dest ?? "", DataBytesCopied = x.Bytes,
                    BytesTransmitted = x.Bytes, Duration = x.Seconds, EventSeverity = x.EventSeverity, EventCategory = x.EventCategory
                }).ToList(), (p, l) => p.CompletedActions = l, Total);
        }
    }

    /// <summary>Splits a reply into pages of HubPageSize; every page but the last is marked hftpkg_HasMoreItems.</summary>
    private static List<MFTFileStatusPkg> Pages<T>(MFTFileStatusRequest Req, List<T> Items, Action<MFTFileStatusPkg, List<T>> Fill, long Total = -1)
    {
        int Count = Math.Max(1, (Items.Count + HubPageSize - 1) / HubPageSize);
        return Enumerable.Range(0, Count).Select(i =>
        {
            var p = new MFTFileStatusPkg { RequestId = Req.RequestId, TotalItemsAvailable = Total < 0 ? Items.Count : Total, Flags = PkgFlags.dftpkg_TotalItems };
            if (i < Count - 1) p.Flags |= PkgFlags.hftpkg_HasMoreItems;
            Fill(p, Items.Skip(i * HubPageSize).Take(HubPageSize).ToList());
            return p;
        }).ToList();
    }
}
