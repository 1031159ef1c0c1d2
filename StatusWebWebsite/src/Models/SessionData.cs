using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Web;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using SPIStatusMonLib;
using SPIStdEnumLib;
using LandaRia;
using static SPIBaseSource;

namespace StatusWebWebsite.Models
{
    /// <summary>
    /// One browser session of the site, found by the SPISessionId cookie: the signed-in identity's
    /// name and groups, the job and group name filters, the session's SignalR connections and the
    /// jobs it has listed per group.
    /// </summary>
    public class SessionData
    {
        private static string ModuleName = "SessionData";
        private const string SessionCookie = "SPISessionId";
        private const string JobFiltersCookie = "SPIJobFilters";
        private const string GroupFiltersCookie = "SPIGroupFilters";
        private static readonly TimeSpan ObsoleteAfter = TimeSpan.FromHours(12);

        public static ConcurrentDictionary<Guid, SessionData> s_Sessions = new ConcurrentDictionary<Guid, SessionData>();

        public Guid SessionId;
        public string IdentityName = "";
        public List<string> GroupsForUser = new List<string>();
        public bool UseAzureLogin = false;
        public List<string> JobFilters = new List<string>();
        public List<string> GroupFilters = new List<string>();
        public List<string> SignalRConnectionIds = new List<string>();
        public Dictionary<string, Dictionary<string, JobStatusItemModel>> FilteredJobsByGroup = new Dictionary<string, Dictionary<string, JobStatusItemModel>>();
        private DateTime LastUsedUtc = DateTime.UtcNow;

        public string GroupsForUserString
        {
            get { return string.Join(",", GroupsForUser); }
        }

        // MVC controllers.
        public static SessionData FindOrCreateSessionData(HttpRequestBase Request, HttpResponseBase Response, IIdentity Identity)
        {
            return FindOrCreateSessionData(Request.Cookies, Response.Cookies, Identity);
        }

        // WebForms pages.
        public static SessionData FindOrCreateSessionData(HttpRequest Request, HttpResponse Response, IIdentity Identity)
        {
            return FindOrCreateSessionData(Request.Cookies, Response.Cookies, Identity);
        }

        // SignalR connections: the session of the cookie, or an anonymous one.
        public static SessionData FindOrCreateSessionData(Guid SessionId, IIdentity Identity)
        {
            SessionData Session = s_Sessions.GetOrAdd(SessionId, id => new SessionData { SessionId = id });
            Session.LastUsedUtc = DateTime.UtcNow;
            return Session;
        }

        private static SessionData FindOrCreateSessionData(HttpCookieCollection RequestCookies, HttpCookieCollection ResponseCookies, IIdentity Identity)
        {
            Guid SessionId;
            if (RequestCookies[SessionCookie] == null || !Guid.TryParse(RequestCookies[SessionCookie].Value, out SessionId))
            {
                SessionId = Guid.NewGuid();
                ResponseCookies.Add(new HttpCookie(SessionCookie, SessionId.ToString()));
            }
            bool IsNew = !s_Sessions.ContainsKey(SessionId);
            SessionData Session = FindOrCreateSessionData(SessionId, Identity);
            if (IsNew)
            {
                // Filters outlive the session in their cookies.
                Session.JobFilters = FiltersFromText(HttpUtility.UrlDecode(RequestCookies[JobFiltersCookie]?.Value ?? ""));
                Session.GroupFilters = FiltersFromText(HttpUtility.UrlDecode(RequestCookies[GroupFiltersCookie]?.Value ?? ""));
            }
            // A signed-in Windows identity (the login) takes the session; the request's own,
            // anonymous identity leaves it as it is. The identity is copied, as the caller disposes it.
            if (Identity is WindowsIdentity WinIdentity && !WinIdentity.IsAnonymous && !string.IsNullOrEmpty(WinIdentity.Name))
            {
                Session.IdentityName = WinIdentity.Name;
                Session.GroupsForUser = GroupNames(WinIdentity).Where(new WindowsPrincipal(WinIdentity).IsInRole).Distinct().ToList();
                if (cSPI.cSPILog.LogIsActive)
                {
                    cSPI.cSPILog.InsertMsg(String.Format("{0}: session {1} is {2}, groups {3}", ModuleName, SessionId, Session.IdentityName, Session.GroupsForUserString), true);
                }
            }
            return Session;
        }

        // The groups the identity may be in: its own list on Windows, the machine's groups on Unix.
        private static IEnumerable<string> GroupNames(WindowsIdentity Identity)
        {
            try
            {
                return Identity.Groups.Translate(typeof(NTAccount)).Select(g => g.Value.Split('\\').Last()).ToList();
            }
            catch (NotImplementedException)
            {
                return File.ReadLines("/etc/group").Select(l => l.Split(':')[0]).Where(g => g.Length > 0).ToList();
            }
        }

        public static void LogoffSession(Guid SessionId)
        {
            SessionData Session;
            if (s_Sessions.TryRemove(SessionId, out Session))
            {
                Session.IdentityName = "";
                Session.GroupsForUser = new List<string>();
            }
        }

        // Drops sessions that have no SignalR connection and have not been used for a while.
        public static void ReleaseObsoleteSessions()
        {
            foreach (var Pair in s_Sessions)
            {
                lock (Pair.Value.SignalRConnectionIds)
                {
                    if (Pair.Value.SignalRConnectionIds.Count == 0 && DateTime.UtcNow - Pair.Value.LastUsedUtc > ObsoleteAfter)
                    {
                        s_Sessions.TryRemove(Pair.Key, out _);
                    }
                }
            }
        }

        /// <summary>
        /// The rights this session's groups hold on a job or group. A job or group whose name
        /// matches none of the session's filters of its kind cannot be viewed.
        /// </summary>
        public SPIEnums.PermissionGrantedFlags EffectivePermissions(JobStatusItem Item)
        {
            SPIEnums.PermissionGrantedFlags Permissions = SPIEnums.PermissionGrantedFlags.None;
            foreach (var Grant in Item.GroupPermissions)
            {
                if (GroupsForUser.Contains(Grant.Key, StringComparer.OrdinalIgnoreCase))
                {
                    Permissions |= Grant.Value;
                }
            }
            List<string> Filters = Item.IsGroup ? GroupFilters : JobFilters;
            if (Filters.Count > 0 && !Filters.Any(f => LikeOperator.LikeString(Item.ScheduleName, f, CompareMethod.Text)))
            {
                Permissions &= ~SPIEnums.PermissionGrantedFlags.LimitedViewingRights;
            }
            return Permissions;
        }

        /// <summary>
        /// Keeps the job and group filters (one per line) in the session and in cookies.
        /// </summary>
        public void SaveFilters(HttpRequest Request, HttpResponse Response, string JobFilterText, string GroupFilterText)
        {
            JobFilters = FiltersFromText(JobFilterText);
            GroupFilters = FiltersFromText(GroupFilterText);
            Response.Cookies.Add(new HttpCookie(JobFiltersCookie, HttpUtility.UrlEncode(string.Join("\n", JobFilters))) { Expires = DateTime.Now.AddYears(1) });
            Response.Cookies.Add(new HttpCookie(GroupFiltersCookie, HttpUtility.UrlEncode(string.Join("\n", GroupFilters))) { Expires = DateTime.Now.AddYears(1) });
        }

        private static List<string> FiltersFromText(string Text)
        {
            return (Text ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim()).Where(t => t.Length > 0).ToList();
        }
    }
}
