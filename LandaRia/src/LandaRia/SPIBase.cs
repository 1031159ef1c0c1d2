using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace LandaRia
{
    /// <summary>
    /// The per-process context: product identity, the trace log (cSPILog), enter/exit tracing and
    /// the error state of each thread, shared folders and small helpers.
    /// </summary>
    public class SPIBase
    {
        public enum EnterExitTraceLevels { Basic = 0, basic = Basic, Routines = 1, Detail = 2, kDetails = Detail, Debug = 3, Ten = 10 }
        public enum EventSeverity { Undefined = 0, Event_None = Undefined, Unknown = Undefined, ES_Trace, ES_Debug, ES_Info, ActionCompleted, Important, Exception, Error, Err_Critical = Error, Fatal, Off }
        public enum EventCategory { Undefined = 0, None = Undefined, Application, Add, Replace, Delete, Alter, ArchiveAdd, ArchiveDelete, ArchiveAlter, AutoRetry }
        public enum ProductIds
        {
            None = 0, zNone = None, Test, Web, scServer_ID, SynchronizeIt, SynchronizeItPro, MFT, MFTAgent, MFTService, MFTHub, MFTEndpoint, MFTComService,
            SureSync8, SureSync8Agent, SureSync8Console, SureSync8Service, SureSync8StatusMon, SureSync8Scheduler,
            SureSync9, SureSync9Agent, SureSync9Console, SureSync9Service, SureSync9StatusMon, SyncLockStatus9, SPIComService9, SQLProtect9, SyncEndpoint9
        }
        public enum SPIProgramIds { Unknown = 0, StatusWeb = 1 }
        [Flags]
        public enum LicenseOptions { kOptMustActivate = 1 }

        public static readonly DateTime DBDateZero = new DateTime(1900, 1, 1);      // NULL or unset date
        public static readonly DateTime DBDateMax = new DateTime(9999, 12, 31);     // never expires
        public static readonly DateTime DBDateSafeMax = new DateTime(3000, 1, 1);   // upper bound of pickers and queries, "not ended"

        private class ThreadState
        {   // What one thread has entered and the last error attached on it
            public readonly List<(int Token, string Routine, bool Logged)> Stack = new List<(int, string, bool)>();
            public SPIException Exception;
            public Exception LastException;
            public string LogTaskId;
            public string SessionId;
        }
        private readonly ThreadLocal<ThreadState> m_Thread = new ThreadLocal<ThreadState>(() => new ThreadState());
        private static int s_LastToken;
        private string m_SharedDataFolder;

        public SPILog cSPILog { get; }
        public Guid InstanceId { get; } = Guid.NewGuid();
        public bool DebugMode { get; }
        public string ProductName { get; }
        public string ProductVersion { get; }
        public string AssemblyVersion { get; }
        public ProductIds SPI_ProductId { get; }
        public string SPI_ProgramName { get; }

        public SPIBase(string ProductName, ProductIds ProductId, string ProductVersion, string AssemblyVersion, bool DebugMode, SPIProgramIds ProgramId)
        {
            this.ProductName = ProductName;
            SPI_ProductId = ProductId;
            this.ProductVersion = ProductVersion ?? "";
            this.AssemblyVersion = AssemblyVersion;
            this.DebugMode = DebugMode;
            SPI_ProgramName = ProgramId.ToString();
            cSPILog = new SPILog(this);
            if (!SPIBaseSource.IsSPICommonInitialized)
                SPIBaseSource.cSPI = this;      // the first instance is the library's own
        }

        public string SPI_ProductNameFromId(ProductIds ProductId) => ProductId.ToString();
        public string SPI_ProductNameAndVersionFromId(ProductIds ProductId) =>
            ProductId == SPI_ProductId ? ProductId.ToString() + " " + ProductVersion : ProductId.ToString();

        #region Enter/exit tracing
        /// <summary>Thread's key in the log</summary>
        public static int SPIThreadId => Environment.CurrentManagedThreadId;
        /// <summary>Depth of SPIEnter calls not yet exited on this thread</summary>
        public int SPI_StackEntries => m_Thread.Value.Stack.Count;
        public string LogTaskId { get => m_Thread.Value.LogTaskId; set => m_Thread.Value.LogTaskId = value; }
        public string ThreadSessionId { get => m_Thread.Value.SessionId; set => m_Thread.Value.SessionId = value; }

        /// <summary>Traces the entry when Level is at or under cSPILog.DetailLevel and returns the token for SPIExit (never 0).</summary>
        public int SPIEnter(string Routine, EnterExitTraceLevels Level = EnterExitTraceLevels.Basic)
        {
            int Token = Interlocked.Increment(ref s_LastToken) & 0x7fffffff;
            if (Token == 0)
                Token = 1;
            bool Logged = cSPILog.LogIsActive && (int)Level <= cSPILog.DetailLevel;
            if (Logged)
                cSPILog.InsertMsg("Enter " + Routine);
            m_Thread.Value.Stack.Add((Token, Routine, Logged));
            return Token;
        }

        /// <summary>Exits the entry of Token and any entries above it left without an exit. 0 or an unknown token does nothing.</summary>
        public void SPIExit(int Token)
        {
            var Stack = m_Thread.Value.Stack;
            int Index = Stack.FindLastIndex(e => e.Token == Token);
            while (Index >= 0 && Stack.Count > Index)
            {
                var Entry = Stack[Stack.Count - 1];
                Stack.RemoveAt(Stack.Count - 1);
                if (Entry.Logged && cSPILog.LogIsActive)
                    cSPILog.InsertMsg("Exit " + Entry.Routine);
            }
        }

        public static string StackTrace(bool NeedFileInfo, int SkipFrames) => new StackTrace(SkipFrames + 1, NeedFileInfo).ToString();
        #endregion

        #region Errors
        /// <summary>Last error attached on this thread, null before the first</summary>
        public SPIException SPI_ThreadException => m_Thread.Value.Exception;
        /// <summary>The exception behind the last error of this thread</summary>
        public Exception SPIErr_LastException => m_Thread.Value.LastException;

        /// <summary>Records the error on this thread and logs it. NativeErr is a Win32/OS error number, -1 for none.</summary>
        public void SPI_ErrAttach(int ErrNo, string Desc, bool Option1, int NativeErr, bool Option2 = false, EventSeverity Severity = EventSeverity.Undefined,
                                 EventCategory Category = EventCategory.Undefined, Exception Exception = null, string Suffix = "")
        {
            if (Exception is null && NativeErr != -1 && NativeErr != 0)
                Exception = new Win32Exception(NativeErr);
            if (Exception is SPIException SPIEx && string.IsNullOrEmpty(Desc + Suffix))
                ErrRecord(SPIEx, Category);
            else
                new SPIException(this, Exception, ErrNo, Desc + Suffix, Severity, Category);
        }

        public SPIException SPI_AssertErrAttach(Exception Exception, string Desc = "", string Suffix = "")
        {
            SPI_ErrAttach(0, Desc, false, -1, false, EventSeverity.Undefined, EventCategory.Undefined, Exception, Suffix);
            if (SPI_ThreadException.EventSeverity >= EventSeverity.Error)
                cSPILog.FlushBufferedLinesAllThreads();
            return SPI_ThreadException;
        }

        internal void ErrRecord(SPIException Exception, EventCategory Category)
        {
            m_Thread.Value.Exception = Exception;
            m_Thread.Value.LastException = Exception.InnerException ?? Exception;
            if (Exception.EventSeverity != EventSeverity.Off && cSPILog.LogIsActive)
                cSPILog.InsertMsg(string.Format("Error attached: Severity={0}, Category={1}, {2}", Exception.EventSeverity, Category, Exception.Message) +
                                  (Exception.InnerException is null ? "" : Environment.NewLine + Exception.InnerException.ToString()));
        }

        /// <summary>There is no Windows Event Log here: the event goes to stderr, and to the trace when WriteToTrace.</summary>
        public void SPI_LogEvent(string Msg, bool WriteToTrace, EventLogEntryType EntryType = EventLogEntryType.Information)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1} {2}: {3}", DateTime.Now, ProductName, EntryType, Msg);
            if (WriteToTrace && cSPILog.LogIsActive)
                cSPILog.InsertMsg(EntryType.ToString() + ": " + Msg);
        }
        #endregion

        #region Machine and folders
        public bool NoUserInterface => !Environment.UserInteractive;
        public bool Is_x64Mode => Environment.Is64BitProcess;
        public static string LocalMachineClusterName => Environment.MachineName;
        public string SPI_GetLogonId() => Environment.UserName;
        public string SPI_GetAppPath() => SPI_BackslashAtEnd(AppDomain.CurrentDomain.BaseDirectory);

        /// <summary>Major version 0.0 names this machine's system</summary>
        public string GetOperatingSystemName(int Major, int Minor, bool Server) =>
            Major == 0 ? RuntimeInformation.OSDescription : string.Format("{0} {1}.{2}{3}", Environment.OSVersion.Platform, Major, Minor, Server ? " Server" : "");

        /// <summary>Separator and product name, appended to a base folder</summary>
        public string BaseFolderForProduct => Path.DirectorySeparatorChar + ProductName;

        /// <summary>The product's folder under the first of the machine-wide, the user's and the temp data folders
        /// where its version folder can be written (on Linux the machine-wide one is writable by root only). No separator at the end.</summary>
        public string SharedDataFolder
        {
            get
            {
                if (m_SharedDataFolder is null)
                {
                    foreach (string Root in new[] { Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Path.GetTempPath() })
                    {
                        string Folder = Root.TrimEnd('\\', '/') + BaseFolderForProduct;
                        if (Root.Length > 0 && CanWriteFolder(Folder + ProductVersionMajor))
                            return m_SharedDataFolder = Folder;
                    }
                    m_SharedDataFolder = Path.GetTempPath().TrimEnd('\\', '/') + BaseFolderForProduct;
                }
                return m_SharedDataFolder;
            }
        }

        /// <summary>SharedDataFolder with the major version, separator at the end</summary>
        public string SharedDataFolderForProductVersion => SharedDataFolder + ProductVersionMajor + Path.DirectorySeparatorChar;

        private string ProductVersionMajor => int.TryParse(ProductVersion.Split('.')[0], out int Major) && Major != 0 ? Major.ToString() : "";

        private static bool CanWriteFolder(string Folder)
        {
            try
            {
                Directory.CreateDirectory(Folder);
                string Probe = Path.Combine(Folder, Guid.NewGuid().ToString("N"));
                File.WriteAllText(Probe, "");
                File.Delete(Probe);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Moves the file, retrying for about 5 seconds while it is in use</summary>
        public void MoveFileWithRetry(string Source, string Dest)
        {
            for (int Try = 1; ; Try++)
            {
                try
                {
                    File.Move(Source, Dest);
                    return;
                }
                catch (IOException) when (Try < 25 && File.Exists(Source) && !File.Exists(Dest))
                {
                    Thread.Sleep(200);
                }
            }
        }
        #endregion

        #region Helpers
        /// <summary>"" for null and DBNull</summary>
        public string SPI_StringFromObj(object Obj) => Obj is null || Obj is DBNull ? "" : Obj.ToString();

        public string SPI_BackslashAtEnd(string Path, string Separator = null)
        {
            Separator ??= System.IO.Path.DirectorySeparatorChar.ToString();
            Path ??= "";
            return Path.EndsWith(Separator) ? Path : Path + Separator;
        }

        public string SPI_GetFileFromPath(string Path) => (Path ?? "").Substring((Path ?? "").LastIndexOfAny(new[] { '\\', '/' }) + 1);

        public string SPI_GetDirFromPath(string Path, bool WithSeparator)
        {
            int Index = (Path ?? "").LastIndexOfAny(new[] { '\\', '/' });
            return Index < 0 ? "" : Path.Substring(0, WithSeparator ? Index + 1 : Index);
        }

        /// <summary>Replaces the characters this machine does not allow in a file name with '_'</summary>
        public string ForceValidFileName(string Name)
        {
            Name ??= "";
            foreach (char c in Path.GetInvalidFileNameChars())
                Name = Name.Replace(c, '_');
            return Name;
        }

        /// <summary>1023 gives "1,023 bytes", 1536 gives "1.50 KB"</summary>
        public string SPI_ByteCountToString(long Bytes)
        {
            string[] Units = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB" };
            double Value = Bytes;
            int Unit = 0;
            while (Math.Abs(Value) >= 1024 && Unit < Units.Length - 1)
            {
                Value /= 1024;
                Unit++;
            }
            return Unit == 0 ? Bytes.ToString("n0") + " bytes" : Value.ToString("n2") + " " + Units[Unit];
        }

        public string SPI_FormatByteCount(long Bytes) => SPI_ByteCountToString(Bytes);

        /// <summary>Seconds as [h:]mm[:ss][.fff]: 3725.5 with (true, true, false) gives "1:02:05"</summary>
        public string SPI_FormatDuration(double Seconds, bool ShowHours, bool ShowSeconds, bool ShowMilliseconds)
        {
            TimeSpan Span = TimeSpan.FromSeconds(Seconds);
            string Text = ShowHours ? string.Format("{0}:{1:00}", (int)Span.TotalHours, Span.Minutes) : ((int)Span.TotalMinutes).ToString();
            if (ShowSeconds)
                Text += string.Format(":{0:00}", Span.Seconds);
            if (ShowMilliseconds)
                Text += string.Format(".{0:000}", Span.Milliseconds);
            return Text;
        }
        #endregion
    }
}
