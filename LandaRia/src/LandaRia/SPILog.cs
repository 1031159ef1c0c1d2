using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;

namespace LandaRia
{
    public class SPILog: IDisposable
    // Standard logging routines for many programs based on PC_BaseLib, may get installed in the GAC
    {
        private static string s_DefaultLogFolder;               // The default log folder that can be passed in as a null string to a log method

        private readonly SPIBase m_cSPI;                        // reference to a CSPI object
        private string m_LogFileNamePrefix;                     // Prefix of the log file name.  Actual file name will have a date time after the prefix
        private string m_LogFileNameExtension;                  //
        private string m_LogFolder = "";                        // where the log file is put.  Name is automatically set at time of logging
        private string m_LogFullPath;                           // Full name of the log file
        private LogWriter m_LogWriter;                          // File writer should not be called directly, make sure to lock m_LogLock when using
        private Mutex m_LogLock = new Mutex(false);        // multiple threads can try to access the same log, & file writer does not do locking
        private readonly object m_ThreadLoggingLock = new object(); //lock for modifying m_ThreadLogging

        private bool m_IncludeTimeStamp = false;                // include timestamp in display lines
        private bool m_IncludeDurations = false;                //include duration and timestamp in display lines
        private decimal m_LogFileSize = 0;                      // Keeps track of the log size.  When this gets too big, the log is restarted (split)
        private bool m_TraceMemory = false;                     // When true, InsertMsg writes the memory usage with each message
        private bool m_FlushingBuffers = false;                 // When true, FlushWriteBuffers is working on a read line cache queue

        private string[] m_WrapTrace;                           // Array of saved event lines when LogStart has not been called
        private int m_WrapTraceNext = -1;                       // Next location to write when logging to m_WrapTrace, -1 if not enabled
        private int m_WrapTraceStart = 0;                       // first item in m_WrapTrace to Dump in m_WrapTrace when LogStart is called
        private DateTime m_LastDateDisplayed;                   //date last displayed
        private int m_NumWrapTraces;     // Number of times DumpWrapTrace hsa been called
        private bool m_SplittingTrace = false;                  // When true log is being split

        private Dictionary<int, bool> m_ThreadLogging;          // defines what logging is done for each thread
        private Dictionary<int, ThreadOptions> m_ThreadOptionList = new Dictionary<int, ThreadOptions>();          // Contains buffered line information for each thread
        private class SavedLine
        {   // Used when flushing cached lines
            public string LogTaskId { get; set; }
            public string SessionId { get; set; }
            public int ThreadId { get; set; }
            public int ManagedThreadId { get; set; }
            public string LogLine { get; set; } // One line of the log
        }   // end SavedLine
        private class ThreadOptions
        {   // contains buffering thread lines for one thread
            public Queue<SavedLine> ThreadBufferedLines { get; set; }
            public int ThreadBufferedLinesMax { get; set; }
            public int ManagedThreadId { get; set; }
            public Stopwatch LastLineStopwatch { get; set; }
        }


        internal int BufferedLineCount { get; set; }    // Number of lines currently being cached

        public static bool LogHandleCount { get; set; } = false;  // Set to true to add handle count info


        public string Title
        {
            get { return _Title; }
            set
            {
                if ((value ?? "") != (_Title ?? ""))
                {
                    _Title = value;
                    if (!string.IsNullOrWhiteSpace(_Title) && m_GenerateInfoLines)
                        InsertMsg(Environment.NewLine + "Title=" + Title + Environment.NewLine, true , true);
                }       // end if title changed
            }      // end set
        }                 // end Title

        internal Guid ClassGuid => _ClassGuid;            //unique of this object
        private Guid _ClassGuid = Guid.NewGuid();


        // Application sets this to the desired detail or max for insertmsg
        public int DetailLevel { get; set; } = 0;           // DetailLevel defaults to 0

        public string LogFolder
        {
            get
            {
                // A lone backslash counts as "no folder", so OpenLogFile falls back to the default
                // folder.
                if (m_LogFolder == "\\")
                    return "";
                return m_LogFolder;
            }
            set
            {
                value = (value ?? "").Trim(' ');
                if (Path.DirectorySeparatorChar == '/') value = value.Replace('\\', '/');    // Unix: rooted path with '/' separators
                // A value is accepted only as a drive path, with ':' as its second character, as a
                // UNC path starting with two backslashes, or as a rooted Unix path starting with '/'.
                // Anything shorter or relative is silently ignored, and the previous folder is kept.
                if (value.Length >= 2)
                    if (value.Substring(1, 1) == ":" || value.StartsWith(@"\\") || value.StartsWith("/"))
                    {   // trailing "" at end
                        value = m_cSPI.SPI_BackslashAtEnd(value);

                        // When running as SYSTEM, UNC paths are rejected. The existing folder
                        // stays in place.
                        if (value.StartsWith(@"\\") && Environment.UserName.ToUpperInvariant() == "SYSTEM")
                            return;  // Service can not use remote machines

                        // Only the first valid folder assigned by any instance becomes the static
                        // default. Later instances constructed with an empty folder inherit it.
                        if (string.IsNullOrWhiteSpace(s_DefaultLogFolder))
                            s_DefaultLogFolder = value;      // First one becomes static default for future logs

                        // The comparison ignores case, so re-assigning the same folder with
                        // different casing neither restarts the log nor changes the stored value.
                        if (value.ToUpperInvariant() != m_LogFolder.ToUpperInvariant())
                        {   // condition occurs when new LogStart is called with the same value
                            if (LogIsOpen())
                            {   // When folder name changes logs need to be closed and restarted
                                InsertMsg("Closing trace to change to new trace folder: " + value);
                                LogStop();    // This will save the old folder for InsertMsg of change on opening new log
                                string OldLogFolder = m_LogFolder;
                                // m_LogFolder must be assigned before LogStart runs. Otherwise
                                // OpenLogFile would see the old or empty folder and could
                                // re-derive a default.
                                m_LogFolder = value;    // assign to prevent further save of log folder
                                LogStart(true, true, 0);               // Restart trace in new folder
                                InsertMsg("Trace folder changed from: " + OldLogFolder);
                            }
                            else
                                m_LogFolder = value;
                        }       // end if not the same as existing folder
                    }       // end if a valud file name
            }               // end set LogFolder
        }                   // end LogFolder property

        public string LogFileNamePrefix
        {
            get { return m_LogFileNamePrefix; }
            set { m_LogFileNamePrefix = m_cSPI.ForceValidFileName(value); }
        }                   // end LogFileNamePrefix

        public string LogFileNameExtension
        {
            get { return m_LogFileNameExtension; }
            set
            {
                m_LogFileNameExtension = m_cSPI.ForceValidFileName(value);
                if (!m_LogFileNameExtension.StartsWith("."))
                    m_LogFileNameExtension = "." + m_LogFileNameExtension;
            }
        }                   // end LogFileNameExtension

        public bool LogIsActive => m_LogWriter != null || m_WrapTraceNext >= 0;

        /// <summary>Logging base does not automatically generate Info lines after start at beginning off each log.
        /// Lines listing title, start time, and stack as well as end messages are not generated until next start</summary>
        public bool LogStart(bool GenerateInfoLines, int WrapTraceSize)
        {
            return LogStart(false, false, GenerateInfoLines, WrapTraceSize);
        }                   // end LogStart (GenerateInfoOnce)

        /// <summary>Logging base always generates Info lines after start at beginning off each log.
        /// Lines listing title, start time, and stack as well as end messages are always generated</summary>
        public bool LogStart(bool IncludeTimeStamp = true, bool IncludeDurations = true, int WrapTraceSize = 0)
        {
            return LogStart(IncludeTimeStamp, IncludeDurations, true, WrapTraceSize);
        }                   // end LogStart (GenerateInfoOncePerLog)

        public bool LogStart(bool IncludeTimeStamp, bool IncludeDurations, bool GenerateInfoLines, int WrapTraceSize)
        {
            bool OK = false;

            try
            {
                // The open mutex is re-entrant for the owning thread. OpenLogFile, DumpWrapTrace
                // and LogStop all take it again while it is held here, and each WaitOne is paired
                // with a ReleaseMutex.
                m_LogLock.WaitOne();
                if (m_LogWriter != null)
                    return true;    // Already open

                m_IncludeTimeStamp = IncludeTimeStamp;     // by default include time stamp
                m_IncludeDurations = IncludeDurations;
                m_GenerateInfoLines = GenerateInfoLines;

                // A positive WrapTraceSize keeps lines in memory, in a ring of that many entries,
                // until DumpWrapTrace writes them out. An already running ring keeps its size and
                // its contents.
                if (WrapTraceSize > 0)
                {   // Caller asked to batch logging until bad stuff happens
                    if (m_WrapTraceNext == -1)
                    {   // only set the array area if not already set up and running
                        m_WrapTrace = new string[WrapTraceSize];
                        m_WrapTraceStart = 0;
                        m_WrapTraceNext = 0;
                    }       // end if wrap trace not already running
                }       // end if requesting a wrap trace
                else
                {   // normal case, start a trace right away
                    // LogIsActive here can only be true through a running wrap trace, because an
                    // open writer has already returned above. In that case the cached lines are
                    // dumped into the new file, and tracing continues.
                    if (LogIsActive)
                        DumpWrapTrace(true);        // flush out any cached lines  Even one from Logging Base
                    else
                        OpenLogFile();         // kicks off the log with title, stack etc.
                }       // end else logging right off the start

                OK = true;
            }           // end try to start log
            catch (Exception ex)
            {
                m_cSPI.SPI_LogEvent("SPILog.LogStart error: " + Environment.NewLine + ex.ToString(), false);
                // A failed start leaves neither a file nor a wrap buffer active.
                LogStop();
            }           // end catch
            finally
            {
                m_LogLock.ReleaseMutex();
            }           // end finally

            return OK;
        }                   // end LogStart

        private void OpenLogFile()
        {
            try
            {
                m_LogLock.WaitOne();

                if (m_LogWriter != null)
                    return; // Log is already open


                // Check if folder is valid
                if (string.IsNullOrWhiteSpace(LogFolder))
                {
                    if (m_cSPI.NoUserInterface)
                        LogFolder = m_cSPI.SharedDataFolderForProductVersion + @"Traces\";  // PC Software initializes shared data folder *after* log is opened
                    else
                    {
                        // A version such as "3.1.2" yields 3, so the folder gets a "3" suffix. An
                        // unparsable or zero major version leaves ProdVerMajor at 0, and then no
                        // suffix is added.
                        int.TryParse(m_cSPI.ProductVersion.Split('.')[0], out int ProdVerMajor);
                        string SpecialFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                        if (string.IsNullOrWhiteSpace(SpecialFolder))
                            SpecialFolder = @"c:\Traces";

                        if (ProdVerMajor == 0)
                            LogFolder = SpecialFolder + m_cSPI.BaseFolderForProduct + @"\Traces\";
                        else
                            LogFolder = SpecialFolder + m_cSPI.BaseFolderForProduct + ProdVerMajor.ToString() + @"\Traces\";
                    }
                }        // end if LogFolder is empty

                if (!Directory.Exists(LogFolder))
                {      // If still not valid try once to create folder at MyDocuments
                    try
                    {
                        Directory.CreateDirectory(LogFolder);    // Create the folder so log file can be made
                    }           // end try to create folder
                    catch (Exception)
                    {
                        string SpecialFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                        if (string.IsNullOrWhiteSpace(SpecialFolder))
                            SpecialFolder = @"c:\Traces";

                        LogFolder = SpecialFolder + m_cSPI.BaseFolderForProduct + @"\Traces\";
                        if (!Directory.Exists(LogFolder))
                            Directory.CreateDirectory(LogFolder);
                    }           // end catch
                }       // end if folder not valid

                // Store the log prefix locally, it may change if a running service is cloned to new hardware (with new cluster name)
                string FilePrefix = m_LogFileNamePrefix;
                string MachineName = Environment.MachineName.ToUpperInvariant();
                if (!FilePrefix.EndsWith(MachineName))
                    FilePrefix = FilePrefix + " " + MachineName;

                // The two branches differ only in whether the timestamp comes before or after the
                // prefix. In both, a collision within the same second gets "-1", "-2" and so on,
                // placed before the extension.
                if (StartFileNameWithDate)
                {
                    // An example: the folder "C:\T\", prefix "AppLog PC1" and 14:05:09 on
                    // 2024-03-07 give "C:\T\240307 140509 AppLog PC1", and the extension is then
                    // appended.
                    string LogBase = string.Format("{0}{1:yyMMdd HHmmss} {2}", LogFolder, DateTime.Now, FilePrefix);
                    m_LogFullPath = LogBase + m_LogFileNameExtension;
                    int i = 0;
                    while (File.Exists(m_LogFullPath))
                    {           // Add a sequence after the date and still be valid
                        i += 1;
                        m_LogFullPath = LogBase + "-" + i.ToString() + m_LogFileNameExtension;
                    }           // end while file exists and appending a sequence
                }               // end if StartFileNameWithDate
                else
                {
                    string LogBase = string.Format("{0}{1} {2:yyMMdd HHmmss}", LogFolder, FilePrefix, DateTime.Now);
                    m_LogFullPath = LogBase + m_LogFileNameExtension;
                    int i = 0;
                    while (File.Exists(m_LogFullPath))
                    {           // Add a sequence after the date and still be valid
                        i += 1;
                        m_LogFullPath = LogBase + "-" + i.ToString() + m_LogFileNameExtension;
                    }           // end while file exists and appending a sequence
                }               // end if start filename with date

                m_LogWriter = new LogWriter(m_LogFullPath, this);
                // A new file starts the split counter at zero. m_LogFileSize counts characters
                // plus two for each line ending, and it is compared against m_MaxLogFileSize.
                m_LogFileSize = 0;


                if (m_GenerateInfoLines)
                {   // Identify who, where, when and what
                    m_LogWriter.WriteLine(Environment.NewLine + string.Format("TraceLog for {0}, {1}, Product={2} {3}",
                                                m_cSPI.ProductName, m_cSPI.SPI_ProgramName, m_cSPI.SPI_ProductNameFromId(m_cSPI.SPI_ProductId), m_cSPI.ProductVersion) +
                                            ", AssemblyVersion=" + m_cSPI.AssemblyVersion + Environment.NewLine + "Interactive=" +
                                            Environment.UserInteractive.ToString() + ", Process ID=" + Process.GetCurrentProcess().Id.ToString() +
                                            ", UserId=" + Environment.UserDomainName + @"\" + m_cSPI.SPI_GetLogonId() + ", " +
                                            @"Machine=" + Environment.MachineName +
                                            ", Cluster=" + SPIBase.LocalMachineClusterName + ", DebugMode=" + m_cSPI.DebugMode.ToString() + Environment.NewLine +
                                            "TraceFile='" + m_LogFullPath + "'" + Environment.NewLine +
                                            "OS Version=" + Environment.OSVersion.VersionString + ", " + m_cSPI.GetOperatingSystemName(0, 0, false) +
                                            ", Processor Count=" + Environment.ProcessorCount.ToString() +
                                            ", x64 mode=" + m_cSPI.Is_x64Mode.ToString() +
                                            ", .Net Ver=" + Environment.Version.ToString() + Environment.NewLine +
                                            "PlatForm=" + Environment.OSVersion.Platform.ToString() + ", OSDescription=" + RuntimeInformation.OSDescription +
                                            ", FrameworkDescription=" + RuntimeInformation.FrameworkDescription +
                                            ", OSArchitecture=" + RuntimeInformation.OSArchitecture.ToString() +
                                            ", ProcessArchitecture=" + RuntimeInformation.ProcessArchitecture.ToString() + Environment.NewLine +
                                            string.Format("CurrentCulture={0}, CurrentUICulture={1}, CultureName={2}, UICultureName={3}",
                                                    Thread.CurrentThread.CurrentCulture.EnglishName,
                                                    Thread.CurrentThread.CurrentUICulture.EnglishName,
                                                    Thread.CurrentThread.CurrentCulture.Name, Thread.CurrentThread.CurrentUICulture.Name) +
                                            Environment.NewLine + "CommandLine=" + Environment.CommandLine + Environment.NewLine +
                                            "Local times displayed. ");

                    if (!string.IsNullOrWhiteSpace(Title))
                        m_LogWriter.WriteLine(Environment.NewLine + "Title=" + Title);

                    // The LogStart stack is left out when the file is reopened by a size split, so
                    // only real starts record their caller.
                    if (!m_SplittingTrace)
                        m_LogWriter.WriteLine(Environment.NewLine + "LogStart from: " + Environment.NewLine + SPIBase.StackTrace(true, 2));
                }           // end if generate info lines
                // Resetting the last date to DBDateZero makes the next written line emit a
                // date/thread header in the new file.
                m_LastDateDisplayed = SPIBase.DBDateZero;     // Initialize last date displayed


            }               // end try
            catch (Exception ex)
            {
                // If opening fails, the wrap buffer is turned off, so lines are no longer cached
                // for a file that cannot be created.
                m_WrapTraceNext = -1;           // Write fails, stop wrap trace and go to unbuffered
                m_LogFileSize = 0;              // Fool the other guys who look at this into writing without a log
                CloseLogFile();
                m_cSPI.SPI_LogEvent("SPILog.OpenLogFile error: " + Environment.NewLine + ex.ToString(), false);
            }               // end catch
            finally
            {
                m_LogLock.ReleaseMutex();
            }               // end finally
        }                   // end OpenLogFile

        /// <summary>
        /// This closes only the file. Because the wrap and thread settings are kept, a later
        /// OpenLogFile can resume.
        /// </summary>
        private void CloseLogFile()
        {   // Closes log, but does not stop logging, if log thread is started again then OpenLogFile is called
            try
            {
                m_LogLock.WaitOne();
                if (m_LogWriter != null)
                {   // A log file is open, close it and wait till it returns before continuing
                    if (m_GenerateInfoLines)
                        m_LogWriter.WriteLine(string.Format("{0:HH:mm:ss.fff} Log Closed. {0:yyyy-MM-dd} ", DateTime.Now) +
                                        new string('=', 60));

                    m_LogWriter.Dispose();
                }           // end if not logging
            }               // end try to close write
            catch (Exception ex)
            {
                m_cSPI.SPI_LogEvent("SPILog.CloseLogFile error: " + Environment.NewLine + ex.ToString(), false);
            }               // end catch
            finally
            {
                // Clearing the writer in finally means that even a failing Dispose leaves
                // LogIsOpen false, so callers never reuse a broken writer.
                m_LogWriter = null;
                m_LogFileSize = 0;
                if (m_LogLock != null)
                    m_LogLock.ReleaseMutex();
            }               // end finally
        }                   // end CloseLogFile


        /// <summary>Disables logging until next Start Log.</summary>
        public void LogStop()
        {
            try
            {
                m_LogLock.WaitOne();

                // Write out any lingering lines first
                FlushBufferedLinesAllThreads();

                // Remove all the buffering related items in case user does not call BufferedLinesMax before next log start
                BufferedLinesMax = 0;     // short buffers may block writes

                // When splitting a log, ThreadOptionList is still valid since logging is all in one thread
                // Keep excess log lines that have been written
                if (!m_SplittingTrace)
                    m_ThreadOptionList.Clear();

                m_LogFileSize = 0;
                if (m_WrapTraceNext != -1)
                {   //  Future calls to write will NOT be cached since wrap trace is off
                    // After the empty array is assigned, m_WrapTraceNext of -1 marks the ring as
                    // off. Every ring write checks that index, never the array length.
                    m_WrapTrace = new string[0];             // deallocate array will be smaller on next start
                    m_WrapTraceStart = 0;
                    m_WrapTraceNext = -1;                    // LogIsActive will be false now
                }           // end if not batched logging

                if (m_LogWriter == null)
                    return;    // Logging is already stopped, log file is closed

                // The closing stack trace is skipped during a split, which matches the skipped
                // "LogStart from" on reopen.
                if (m_GenerateInfoLines && !m_SplittingTrace)
                    m_LogWriter.WriteLine(Environment.NewLine + "LogStop from: " + Environment.NewLine + SPIBase.StackTrace(true, 2));

                CloseLogFile();        // stops logging but allows restart
            }               // end try
            catch (Exception ex)
            {
                m_cSPI.SPI_LogEvent("SPILog.LogStop error: " + Environment.NewLine + ex.ToString(), false);
                CloseLogFile();
                m_WrapTrace = new string[0];
                m_WrapTraceStart = 0;
                m_WrapTraceNext = -1;
            }               // end catch
            finally
            {
                m_LogFileSize = 0;
                m_LogLock.ReleaseMutex();
            }               // end finally
        }                   // end LogStop

        public void InsertMsgString(string Message)
        {
            InsertMsg(Message, true, true);
        }

        //The Message param may not be NULL, but AllowWrap should be preferably true
        public void InsertMsg(string Message, bool AutoIndent = true, bool AllowWrap = true)
        {
            // This check runs without the lock, so a concurrent stop may still let one call
            // proceed. That call then finds the log closed inside.
            if (!LogIsActive)
                return;             // Cheap test if logging is off

            // A per-thread opt-out applies only while a file is open. While caching into the wrap
            // ring, lines from every thread are kept.
            if (LogIsOpen() && !WriteLogForThread)
                return;

            try
            {   // Log is on, want all logged messages to be in chrono order, so lock all threads out
                // The static queue gate is waited on before the instance mutex, and it is never
                // released here. How many calls it admits depends on LogWriter.
                LogWriter.s_MsgsCanBeQueued.WaitOne();
                m_LogLock.WaitOne();  // Block the other threads when this is active

                ThreadOptions MyOptions = null;
                // Each thread gets its options entry on its first message. The entry holds the
                // stopwatch that measures time between that thread's lines.
                if (!m_ThreadOptionList.TryGetValue(SPIBase.SPIThreadId, out MyOptions))
                {   // Id not in thread hash, so add now
                    MyOptions = new ThreadOptions();
                    MyOptions.ManagedThreadId = Environment.CurrentManagedThreadId;
                    m_ThreadOptionList.Add(SPIBase.SPIThreadId, MyOptions);
                }           // end if thread not already known

                // Splitting is skipped while buffers are being flushed, because the flush itself
                // writes through this path and would recurse into another split.
                if (m_LogFileSize > m_MaxLogFileSize && !m_FlushingBuffers)
                {   // Time to split log
                    FlushBufferedLinesAllThreads();
                    // LogStop sets BufferedLinesMax to 0 and clears nothing during a split. The
                    // caller's limit is saved and put back after the restart.
                    int BufferLinesSave = MyOptions.ThreadBufferedLinesMax;     // CloseLogFile zaps buffer lines settings
                    BufferedLinesMax = 0;     // makes sure each write gets to disk
                    m_SplittingTrace = true;
                    m_LogWriter.WriteLine(string.Format("{0:HH:mm:ss.fff} {0:yyyy-MM-dd} === Splitting log due to large size ===",
                                    DateTime.Now));
                    LogStop();
                    m_LastDateDisplayed = SPIBase.DBDateZero;  // Initialize last date displayed

                    // Close the old log and start the new one with same info lines option as before
                    bool SaveInfoLines = m_GenerateInfoLines;
                    bool SaveDurations = m_IncludeDurations;
                    // The split reopens with the same timestamp, duration and info-line settings,
                    // and with no wrap trace, so the new file begins writing immediately.
                    LogStart(m_IncludeTimeStamp, SaveDurations, SaveInfoLines, 0);
                    m_SplittingTrace = false;
                    MyOptions.ThreadBufferedLinesMax = BufferLinesSave;    // restore after CloseLogFile zapped the values
                }           // end time to split   log

                InsertMsg_OutputLine.Clear();   //using class level read line cache to avoide excessive garbage collection
                if (m_TraceMemory)
                {
                    long CurMemory = GC.GetTotalMemory(false);
                    // Differences are in KB, since a right shift by 10 divides by 1024. For
                    // example, a rise of 40,000 bytes gives 39, which is at least the 32 KB
                    // threshold and so is reported.
                    long MemDif = (CurMemory - InsertMsg_LastMemorySize) >> 10;
                    long WrkSet = Environment.WorkingSet;
                    long WrkDif = (WrkSet - InsertMsg_LastWrkSetSize) >> 10;
                    // A change of at least 32 KB of managed memory or 64 KB of working set gets a
                    // full stats line. A change of 256 KB or more also gets a blank line before
                    // it.
                    if (Math.Abs(MemDif) >= 32 || Math.Abs(WrkDif) >= 64)
                    {   // More than 32K of memory change, show on a separate lin
                        if (Math.Abs(MemDif) >= 256)    //small changes logged on same line
                            InsertMsg_OutputLine.Append(Environment.NewLine);
                        InsertMsg_OutputLine.AppendFormat("---- Managed Memory Change={0:+#,##0;-#,##0}K, Managed Memory={1:n0}K, " +
                                        "WorkingSet Change={2:+#,##0;-#,##0}K, WorkingSet={3:n0}K", MemDif, CurMemory >> 10, WrkDif, WrkSet >> 10);
                        InsertMsg_OutputLine.Append(Environment.NewLine);
                        InsertMsg_LastMemorySize = CurMemory;
                        InsertMsg_LastWrkSetSize = WrkSet;
                    }           // done writing
                    else
                        if (CurMemory != InsertMsg_LastMemorySize)
                    {   // The memory has changed, just not enough to log a line
                        if (MemDif > 8)
                        {
                            InsertMsg_OutputLine.AppendFormat("---- Managed Memory Change={0:+#,##0;-#,##0}K, Managed Memory={1:n0}K",
                                                MemDif, CurMemory >> 10);
                            InsertMsg_OutputLine.Append(Environment.NewLine);
                        }           // end f increasing ever so slowly
                        InsertMsg_LastMemorySize = CurMemory;
                        InsertMsg_LastWrkSetSize = WrkSet;
                    }           // end if memory has changed
                }           // end if tracing memory

                if (LogHandleCount)
                {
                    Process MyProcess = Process.GetCurrentProcess();
                    // A handle line is written only when the count differs from the count seen on
                    // the previous message, across all threads of this log.
                    if (MyProcess.HandleCount != InsertMsg_LastHandleCount)
                    {   // Log a line since the count of handles changed
                        InsertMsg_LastHandleCount = MyProcess.HandleCount;
                        InsertMsg_OutputLine.AppendFormat("---- HandleCount={0:n0}, Threads.Count={1:n0}", MyProcess.HandleCount, MyProcess.Threads.Count);
                        InsertMsg_OutputLine.Append(Environment.NewLine);
                    }           // end if changed
                }           // end if logging handle count

                // This section determines the amount of stuff to display at start of formatted line.
                int SpaceBeforeMsg = 2;                 // 2 spaces are always written before the message
                // SpaceBeforeType is the width of the timestamp prefix. Continuation lines of a
                // multi-line message are indented by this width plus the message indent, so they
                // line up under the first line's text.
                int SpaceBeforeType = 0;                // TimeStamp with duration has 21, timestamp without has 8
                if (AutoIndent)                      // Automatically indent message by stack depth
                    SpaceBeforeMsg = (m_cSPI.SPI_StackEntries * 4) + 2;

                if (m_IncludeTimeStamp)
                {
                    if (m_IncludeDurations)
                    {
                        // "HH:mm:ss.fff" is 12 characters and " {0,8:0.000}" is 9, which totals
                        // 21.
                        SpaceBeforeType = 12 + 9;       //after the date
                        if (MyOptions.LastLineStopwatch == null)
                        {   // first line
                            InsertMsg_OutputLine.AppendFormat("{0:HH:mm:ss.fff}", DateTime.Now);
                            InsertMsg_OutputLine.AppendFormat(" {0,8:0.000}", 0.0);
                        }       // end if first line
                        else
                        {   // after the first line
                            double ElapsedMs = MyOptions.LastLineStopwatch.Elapsed.TotalMilliseconds;
                            InsertMsg_OutputLine.AppendFormat("{0:HH:mm:ss.fff}", DateTime.Now);
                            // Up to 9000 ms, the duration is printed in milliseconds with three
                            // decimals in an 8-wide field. Beyond that, it becomes a TimeSpan. For
                            // example, 12,345.6 ms becomes "00:00:12" once the 345 ms and the
                            // sub-millisecond part are trimmed.
                            if (ElapsedMs <= 9000)
                                InsertMsg_OutputLine.AppendFormat(" {0,8:0.000}", ElapsedMs);
                            else
                            {   // More than 9 seconds, write out as time span instead
                                TimeSpan ElapsedTime = TimeSpan.FromMilliseconds(ElapsedMs);
                                // Subtracting the whole milliseconds leaves the fractional ticks.
                                // These are carried by FromMilliseconds, so the result may still
                                // show a sub-second fraction.
                                ElapsedTime -= TimeSpan.FromMilliseconds(ElapsedTime.Milliseconds);   //truncate but no nanoseconds
                                InsertMsg_OutputLine.AppendFormat(" {0,8}", ElapsedTime.ToString());    // default = same as 10 but loses leading 0
                            }       // end else writing long elapsed time
                        }       // end else not first line
                    }       // end if writing duration time
                    else
                    {   // not duration, just timestamp
                        SpaceBeforeType = 8;       //after the date
                        InsertMsg_OutputLine.AppendFormat("{0:HH:mm:ss} ", DateTime.Now);  // hh:mm:ss
                    }
                }           // end if should be a timestamp

                // The stopwatch restarts after the prefix is built, so each duration measures the
                // time since this thread's previous line, not since the previous line of any
                // thread.
                if (MyOptions.LastLineStopwatch == null)
                {   // first time thru, start the stopwatch
                    MyOptions.LastLineStopwatch = new Stopwatch();
                    MyOptions.LastLineStopwatch.Start();
                }
                else
                    MyOptions.LastLineStopwatch.Restart();  // restart for next line

                // Without info lines, the message is written exactly as given, with no indent or
                // continuation alignment.
                if (m_GenerateInfoLines)
                {   // want to format with timestamp and right justified stuff
                    InsertMsg_OutputLine.Append(new string(' ', SpaceBeforeMsg));
                    InsertMsg_OutputLine.Append(Message.Replace(Environment.NewLine, Environment.NewLine + new string(' ', SpaceBeforeMsg + SpaceBeforeType)));
                }           // end if sprintfing the line
                else
                    InsertMsg_OutputLine.Append(Message);          // Straight message, not sprintf'd

                string WriteString = InsertMsg_OutputLine.ToString();
                int ThreadId = SPIBase.SPIThreadId;
                int ManagedThreadId = Environment.CurrentManagedThreadId;
                string TaskId = m_cSPI.LogTaskId;
                string SessionId = m_cSPI.ThreadSessionId;

                // May be buffering lines for each thread to decrease time to format and write the log
                WriteLineToOutput(WriteString, AllowWrap, MyOptions, ThreadId, ManagedThreadId, TaskId, SessionId);

                // This is inside the m_LogLock, so we can say only one thread at a time
                if (MyOptions.ThreadBufferedLines != null && MyOptions.ThreadBufferedLines.Count >= MyOptions.ThreadBufferedLinesMax)
                    FlushBufferedLines();       // Too many lines accumulated, write them all out
            }               // end try
            catch (ObjectDisposedException)
            {
                // A disposed writer only closes the file. Any other error also stops logging and
                // clears the wrap ring.
                CloseLogFile();
            }               // end catch - html form causing troubles
            catch (Exception ex)
            {
                m_cSPI.SPI_LogEvent("SPILog.InsertMsg error: " + Environment.NewLine + ex.ToString(), false);
                LogStop();
            }
            finally
            {
                m_LogLock.ReleaseMutex();
            }               // end finally
        }                   // end InsertMsg

        /// <summary> When on memory used and read bytes read/written are automatically written at start of every InsertMsg.</summary>
        public void MemoryStatsStart()
        {
            m_LogLock.WaitOne();
            m_TraceMemory = true;
            m_LogLock.ReleaseMutex();
        }                   // end MemoryStatsStart

        /// <summary> When off memory used and read bytes read/written are not written at start of every InsertMsg.</summary>
        public void MemoryStatsStop()
        {
            m_LogLock.WaitOne();
            m_TraceMemory = false;
            m_LogLock.ReleaseMutex();
        }                   // end MemoryStatsStop

        /// <summary>Returns true when a log file is currently open for writing.</summary>
        public bool LogIsOpen()
        {
            return m_LogWriter != null;
        }                   // end LogIsOpen

        /// <summary> Returns true when memory stats are being automatically written when inserting a log line.</summary>
        public bool MemoryStatsActive
        {
            get
            {
                bool mStateNow;
                m_LogLock.WaitOne();
                mStateNow = m_TraceMemory;
                m_LogLock.ReleaseMutex();

                return mStateNow;
            }           // end get
        }               // end MemoryStatsActive

        /// <summary>Enables or disables logging on this thread, does not disable logging from other threads.
        /// The WriteLogForThread property is reset to true when the thread that created this ends.
        /// Underlying dictionary shrinks as false entries are removed and replaced with true</summary>
        public bool WriteLogForThread
        {
            get
            {
                bool LogOn = false;

                lock (m_ThreadLoggingLock)
                {
                    // Threads with no entry default to logging on. Only false entries are ever
                    // stored.
                    LogOn = true;   // if not in the list, then role is YES
                    if (m_ThreadLogging == null)
                        return LogOn;   // OK, no threads with logging off

                    if (m_ThreadLogging.TryGetValue(SPIBase.SPIThreadId, out bool CurValue))
                        LogOn = CurValue;
                }       // end lock
                return LogOn;
            }       // end get

            set
            {
                lock (m_ThreadLoggingLock)
                {
                    // The dictionary is created only the first time some thread turns logging off,
                    // so the common case allocates nothing.
                    if (m_ThreadLogging == null && !value)    //Dictionary often doesn't get used
                        m_ThreadLogging = new Dictionary<int, bool>();

                    if (m_ThreadLogging != null)
                    {
                        int ThreadId = SPIBase.SPIThreadId;
                        if (m_ThreadLogging.ContainsKey(ThreadId))   // Remove it to keeo list at minimum
                            m_ThreadLogging.Remove(ThreadId);

                        if (!value)     //set false entry
                            m_ThreadLogging.Add(ThreadId, value);
                    }       // end if dictionary allocated
                }       // end lock
            }       // end set
        }       // end WriteLogForThread

        /// <summary>AllowBufferedLines controls whether log requests are even written to the tread specific buffer of lines.
        /// Allows calling BufferedLinesMax without worrying about the buffer causing memory problems
        /// When AllowBufferedLines is false, lines are not buffered even when BufferedLinesMax is nonzero
        /// This is an application choice to avoid the complexity of buffering when memory is tight</summary>
        public static bool AllowBufferedLines { get; set; } = true;

        /// <summary>BufferedLinesMax sets the max number of lines the logging system will cache for any thread before trying to write some out.
        ///     It uses LogFlush to write out a subset of the lines. Many lines will be written during logging as the buffer fills and clears in small chunks.
        ///     If BufferedLinesMax is too small, the chunks get written out too quick and too slow.
        ///     When near memory limit, response time matters more than total CPU time to writen out the cached lines.
        ///     At box exit, writing log files may need to be adjusted to 2000000.
        ///     Softkeyboard has memory limits to 50Meg for all apps and logging of bitmaps is running out of memory.</summary>
        /// Set to 50 and free memory to 50 meg or so to clear buffer faster.  But cache is also used for list of lines written
        public int BufferedLinesMax
        {
            get
            {
                int BufferLines = 0;

                try
                {
                    m_LogLock.WaitOne();
                    ThreadOptions MyOptions = null;
                    if (m_ThreadOptionList.TryGetValue(SPIBase.SPIThreadId, out MyOptions))
                        BufferLines = MyOptions.ThreadBufferedLinesMax;
                }       // end trye
                catch (Exception) { throw; }
                finally
                {
                    m_LogLock.ReleaseMutex();
                }       // end finally

                return BufferLines;
            }         // end get

            set
            {
                try
                {
                    m_LogLock.WaitOne();

                    // When buffering is globally disallowed, any requested limit becomes 0, and
                    // lines are then written straight through.
                    if (!AllowBufferedLines)
                        value = 0;            // no buffering allowed

                    ThreadOptions MyOptions = null;
                    if (m_ThreadOptionList.TryGetValue(SPIBase.SPIThreadId, out MyOptions))
                    {   // Already exists
                        if (MyOptions.ThreadBufferedLines == null)
                            MyOptions.ThreadBufferedLines = new Queue<SavedLine>(value);

                        MyOptions.ThreadBufferedLinesMax = value;
                        // Lowering the limit to or below the current queue length flushes this
                        // thread's queue at once. A limit of 0 therefore always flushes.
                        if (value <= MyOptions.ThreadBufferedLines.Count)
                            FlushBufferedLines();  // flush one thread to limits
                    }       // end if thread not already known
                    else if (value > 0)
                    {   // Id not in threads hash, add an entry to the hash
                        MyOptions = new ThreadOptions();
                        MyOptions.ManagedThreadId = Environment.CurrentManagedThreadId;
                        MyOptions.ThreadBufferedLines = new Queue<SavedLine>(value);
                        MyOptions.ThreadBufferedLinesMax = value;
                        m_ThreadOptionList.Add(SPIBase.SPIThreadId, MyOptions);   //Pre-initialize this thead's queue
                    }       // end if Thread not already there
                }       // end try
                catch (Exception) { throw; }
                finally
                {
                    m_LogLock.ReleaseMutex();
                }       // end finally
            }           // end set
        }               // end BufferedLinesMax

        /// <summary>Writes out all buffered lines for all threads</summary>
        public void FlushBufferedLinesAllThreads()
        {
            FlushBufferedLinesSince(0);
        }   // end FlushBufferedLinesAllThreads

        internal void FlushBufferedLinesSince(double OldestWrite)
        {
            // Flushes buffered lines written to each thread queue since OldestWrite seconds ago
            try
            {
                m_LogLock.WaitOne();
                m_FlushingBuffers = true;
                foreach (KeyValuePair<int, ThreadOptions> kvp in m_ThreadOptionList)
                {   // Loop across all the threds to see which ones have queues of bufferred lines that are pending
                    if (kvp.Value.ThreadBufferedLines != null && kvp.Value.ThreadBufferedLines.Count != 0)
                    {   // function may flush when list is empty, but keep this check here
                        // A thread is flushed only when its last line is at least OldestWrite
                        // seconds old. A stopwatch never reads less than 0, so the all-threads
                        // call (0) never takes this skip path, and a thread without a
                        // stopwatch is always flushed.
                        if (kvp.Value.LastLineStopwatch != null &&
                            kvp.Value.LastLineStopwatch.Elapsed.TotalSeconds < OldestWrite)
                            continue;           // Have not waited long enough, try again with next thread

                        string ThreadIdString = "";
                        // Negative keys are shown as "T" followed by the key with its sign bit
                        // masked off. Non-negative keys are shown as "key(managed id)".
                        if (kvp.Key < 0)
                            ThreadIdString = string.Format("T{0}", (kvp.Key & 0x7fffffff));
                        else
                            ThreadIdString = string.Format("{0}({1})", kvp.Key, kvp.Value.ManagedThreadId);
                        int ThreadFlushCount = 0;
                        string FlushedLogTaskId = "";
                        string FlushedSessionId = "";
                        while (kvp.Value.ThreadBufferedLines.Count > 0)
                        {   // Clean out all buffered lines for this thhread
                            SavedLine LineToWrite = kvp.Value.ThreadBufferedLines.Dequeue();
                            BufferedLineCount -= 1;
                            ThreadFlushCount += 1;
                            // Lines are dequeued and counted even when logging has stopped, so a
                            // stopped log still empties its queues.
                            if (LogIsActive)
                            {
                                FlushedLogTaskId = LineToWrite.LogTaskId;
                                FlushedSessionId = LineToWrite.SessionId;
                                // A null options argument forces a direct write. Flushed lines
                                // must never be re-queued into the buffer they came from.
                                WriteLineToOutput(LineToWrite.LogLine, true, null, kvp.Key, LineToWrite.ManagedThreadId,
                                                LineToWrite.LogTaskId, LineToWrite.SessionId);
                            }   // end if log active to output
                        }       // end WHILE a key for this thread
                        if (ThreadFlushCount > 0 && LogIsActive && m_GenerateInfoLines)
                            WriteLineToOutput(string.Format("{0:HH:mm:ss} FlushBufferedLinesSince flushed {1:n0} lines for ThreadId={2}",
                                            DateTime.Now, ThreadFlushCount, ThreadIdString), true, null, kvp.Key, kvp.Value.ManagedThreadId, FlushedLogTaskId, FlushedSessionId);
                    }           // end if list is not already cleaned out
                }               // end for each thread in threadoptions
            }                   // end try
            catch (Exception ex)
            {
                m_cSPI.SPI_LogEvent("SPILog.FlushBufferedLinceSince error: " + Environment.NewLine + ex.ToString(), false);
                CloseLogFile();
            }                   // end catch
            finally
            {
                m_FlushingBuffers = false;
                m_LogLock.ReleaseMutex();
            }                   // end finally
        }   // end FlushBufferedLinesSince

        /// <summary>FlushBufferedLines writes out all queued lines for the calling thread only.</summary>
        public void FlushBufferedLines()
        {
            FlushBufferedLines(SPIBase.SPIThreadId);
        }           // end FlushBufferedLines

        /// <summary>Private version with ThreadId parameter, allows flush other lines for debug</summary>
        /// <param name="ThreadId">internal thread unique id</param>
        private void FlushBufferedLines(int ThreadId)
        {
            if (m_LogLock == null)
                return;
            try
            {
                m_LogLock.WaitOne();

                ThreadOptions ReadLineOptions = null;
                if (!m_ThreadOptionList.TryGetValue(ThreadId, out ReadLineOptions))
                    return; // Id not in threads hash

                if (ReadLineOptions.ThreadBufferedLines == null || ReadLineOptions.ThreadBufferedLines.Count == 0)
                    return;

                while (ReadLineOptions.ThreadBufferedLines.Count > 0)
                {
                    SavedLine LineToWrite = ReadLineOptions.ThreadBufferedLines.Dequeue();
                    // The counter is shared by all threads and changes only under m_LogLock.
                    BufferedLineCount -= 1;     // may be from another thread
                    if (LogIsActive)
                        WriteLineToOutput(LineToWrite.LogLine, true, null, LineToWrite.ThreadId, LineToWrite.ManagedThreadId,
                                        LineToWrite.LogTaskId, LineToWrite.SessionId);
                }           // end WHILE a key for this thread
            }               // end try
            catch (Exception ex)
            {
                m_cSPI.SPI_LogEvent("SPILog.FlushBufferedLines error: " + Environment.NewLine + ex.ToString(), false);
                CloseLogFile();
            }               // end catch
            finally
            {
                if (m_LogLock != null)
                    m_LogLock.ReleaseMutex();
            }               // end finally
        }                   // end FlushBufferedLines

        private void WriteLineToOutput(string OutputString, bool AllowWrap, ThreadOptions ThreadOptions, int ThreadId, int ManagedThreadId, string LogTaskId /*jira38*/, string SessionId)
        {   // The meat of writing lines to the file, caches lines as specified by ThreadOtions settings
            // The log must be locked with m_LogLock when entering this
            try
            {   // Main try for the sub
                // Zero means the caller did not supply an id, so the current thread's ids are
                // used.
                if (ThreadId == 0)
                    ThreadId = SPIBase.SPIThreadId;
                if (ManagedThreadId == 0)
                    ManagedThreadId = Environment.CurrentManagedThreadId;

                // Buffered lines return before any header logic. Their headers are decided when
                // the lines are flushed, using each saved line's own thread, task and session.
                if (ThreadOptions != null && ThreadOptions.ThreadBufferedLines != null && ThreadOptions.ThreadBufferedLinesMax > 0)
                {   // this thread is logging with buffering, add it to the list (after lock is fetched)
                    SavedLine LineToSave = new SavedLine()
                    {
                        LogLine = OutputString,
                        LogTaskId = LogTaskId,
                        SessionId = SessionId,
                        ThreadId = ThreadId,
                        ManagedThreadId = ManagedThreadId
                    };
                    ThreadOptions.ThreadBufferedLines.Enqueue(LineToSave);

                    BufferedLineCount += 1;
                    return;
                }           // end if we should be buffering

                // May want to justifiy the lines with stuff printed before each line
                bool FirstWriteOfNewThread = false;       //this thread & this date not have a complete line around
                // The first line of each new calendar day forces a header that shows the date. The
                // date change also resets the dump counter that DumpWrapTrace compares against
                // 100.
                if (DateTime.Today != m_LastDateDisplayed)
                {   // Date has landed on a new date since last time, display it
                    m_LastDateDisplayed = DateTime.Today;   //jira13 - use Today instead of Now, to avoid skew when at midnight
                    FirstWriteOfNewThread = true;           // Need a new header
                    m_NumWrapTraces = 0;                    //reset the number of times dump wrap trace has been called
                }           // end if need a new time

                // A session id of exactly one space suppresses the line while a file is open. The
                // same line is still kept in the wrap ring.
                if (SessionId == " " && LogIsOpen())
                    return;  // Diable tracing for this session DLPER00690856//jira38

                // Without a session, a change of thread starts a new header. With a session, only
                // a change of session id does.
                if ((string.IsNullOrWhiteSpace(SessionId) && ThreadId != WriteLineToOutput_LastThreadId) || SessionId != WriteLineToOutput_LastSessionId)
                {   // This write is on a new thread, dump out a new header
                    FirstWriteOfNewThread = true;
                    WriteLineToOutput_LastThreadId = ThreadId;
                    WriteLineToOutput_LastManagedThreadId = ManagedThreadId;
                    WriteLineToOutput_LastSessionId = SessionId;
                }           // end if first time thru on a different thread

                // A blank task id never triggers a header or replaces the last one shown.
                if (!string.IsNullOrWhiteSpace(LogTaskId) && LogTaskId != WriteLineToOutput_LastLogTaskId)
                {   // This write is on a new task id, dump out a new header //jira38
                    FirstWriteOfNewThread = true;
                    WriteLineToOutput_LastLogTaskId = LogTaskId;
                }           //end if this write has a nonempty task

                if (FirstWriteOfNewThread && m_GenerateInfoLines)
                {   // One line header presentation of what is after each line
                    WriteLineToOutput_OutputLine.Clear();   //using member level variable to avoid excessive garbage collection
                    if (m_IncludeDurations)
                        WriteLineToOutput_OutputLine.AppendFormat(Environment.NewLine + "-- Time --     ms dur  --- {0:yyyy-MM-dd} ", m_LastDateDisplayed);
                    else
                        if (m_IncludeTimeStamp)
                        WriteLineToOutput_OutputLine.AppendFormat(Environment.NewLine + "-- Time --     {0:yyyy-MM-dd} ", m_LastDateDisplayed);

                    WriteLineToOutput_OutputLine.AppendFormat("UTC {0} ", TimeZoneInfo.Local.GetUtcOffset(DateTime.Now));

                    if (!string.IsNullOrWhiteSpace(LogTaskId))    //jira38
                        WriteLineToOutput_OutputLine.AppendFormat("LogTaskId={0} ", LogTaskId);

                    if (string.IsNullOrWhiteSpace(SessionId))
                    {   // Point where await or system thread pool has moved to a different thread (TcpServer device has a lot of these)
                        Thread CurrentThread = Thread.CurrentThread;
                        if (WriteLineToOutput_LastThreadId < 0)
                            WriteLineToOutput_OutputLine.AppendFormat("ThreadId=T{0}", (WriteLineToOutput_LastThreadId & 0x7fffffff));
                        else
                            WriteLineToOutput_OutputLine.AppendFormat("ThreadId={0}({1})", WriteLineToOutput_LastThreadId, WriteLineToOutput_LastManagedThreadId);

                        if (!string.IsNullOrWhiteSpace(CurrentThread.Name))  //jira37
                            WriteLineToOutput_OutputLine.AppendFormat(", {0}", CurrentThread.Name);

                        if (CurrentThread.IsThreadPoolThread)
                            WriteLineToOutput_OutputLine.Append(", IsThreadPoolThread");
                        WriteLineToOutput_OutputLine.Append(" ");
                    }           // end if writing ThreadId
                    else
                        WriteLineToOutput_OutputLine.AppendFormat("Session={0} ", WriteLineToOutput_LastSessionId);    //jira38

                    WriteLineToOutput_OutputLine.Append(new string('-', 30) + Environment.NewLine);

                    // Write out the header to file or wraptrace
                    if (LogIsOpen())
                    {
                        m_LogWriter.WriteLine(WriteLineToOutput_OutputLine.ToString());
                        // Two is added for the line ending written by WriteLine, so this size
                        // approximates characters, not bytes.
                        m_LogFileSize += WriteLineToOutput_OutputLine.ToString().Length + 2;
                    }           // end if writing out the time header
                    else
                        if (m_WrapTraceNext > -1)       // Caching lines until log are started
                    {
                        m_WrapTrace[m_WrapTraceNext] = WriteLineToOutput_OutputLine.ToString();
                        m_WrapTraceNext = CalcNextWrapIndex(m_WrapTraceNext);
                        // When the write index catches up with the start, the oldest entry is
                        // dropped by moving the start forward. The ring therefore holds at most
                        // its size minus one lines.
                        if (m_WrapTraceNext == m_WrapTraceStart)
                            m_WrapTraceStart = CalcNextWrapIndex(m_WrapTraceStart);
                    }           // end if -------- cached    2014-07-07 16:24:49.29157
                    WriteLineToOutput_OutputLine.Length = 0;          

                    
                }           // end if firsttime with header

                if (LogIsOpen())
                {
                    m_LogWriter.WriteLine(OutputString);
                    m_LogFileSize += OutputString.Length + 2;
                }           // end if logging active
                else
                    if (m_WrapTraceNext > -1 & AllowWrap)
                {
                    m_WrapTrace[m_WrapTraceNext] = OutputString;
                    m_WrapTraceNext = CalcNextWrapIndex(m_WrapTraceNext);
                    if (m_WrapTraceNext == m_WrapTraceStart)
                        m_WrapTraceStart = CalcNextWrapIndex(m_WrapTraceStart);
                }           // end if -------- cached    2014-07-07 16:24:49.29157
            }               // end try
            catch (Exception ex)
            {
                m_cSPI.SPI_LogEvent("SPILog.WriteLineToOutput error: " + Environment.NewLine + ex.ToString(), false);
                LogStop();
            }               // end catch
        }   // end WriteLineToOutput

        /// <summary>Flushes the calling thread's buffered lines and forgets its options</summary>
        internal void ThreadRelease()
        {
            try
            {
                m_LogLock.WaitOne();
                ThreadOptions MyOptions = null;
                // Flushing happens before removal, so the thread's pending lines are written
                // before its options, and its queue, are discarded.
                if (m_ThreadOptionList.TryGetValue(SPIBase.SPIThreadId, out MyOptions))
                {   // thread is known, write out its lines and drop it
                    FlushBufferedLines();
                    m_ThreadOptionList.Remove(SPIBase.SPIThreadId);
                }       // end if thread known
            }           // end try
            catch (Exception)
            {
            }           // end catch
            finally
            {
                m_LogLock.ReleaseMutex();
            }           // end finally
        }               // end ThreadRelease

        /// <summary>Flushes the given thread's buffered lines and forgets its options</summary>
        /// <param name="ThreadId">internal thread unique id</param>
        internal void ThreadRelease(int ThreadId)
        {
            if (m_LogLock == null)
                return;
            try
            {
                m_LogLock.WaitOne();
                ThreadOptions MyOptions = null;
                if (m_ThreadOptionList.TryGetValue(ThreadId, out MyOptions))
                {   // thread is known, write out its lines and drop it
                    FlushBufferedLines(ThreadId);
                    m_ThreadOptionList.Remove(ThreadId);
                }       // end if thread known
            }           // end try
            catch (Exception)
            {
            }           // end catch
            finally
            {
                m_LogLock.ReleaseMutex();
            }           // end finally
        }               // end ThreadRelease

        /// <summary>Checks if the log is open, if not opens hte log, write out a header line and then dumps all the saved lines.
        /// This can continue to trace all lines logged, or can reset back to DumpWrapTrace mode in which case buffered data goes away.
        /// If DumpWrapTrace is called when trace is on, just write out any cached values in the queue and do not reset the trace mode.
        /// This is thread safe since it loads all indexes into local variables before accessing them (and resets only if ContinueTrace is false).
        /// This should be used in the event that a trace is detected while logging is not actually running.</summary>
        /// <param name="ContinueTrace">true means that the Wrap trace should continue to cache lines while logging.</param>
        public void DumpWrapTrace(bool ContinueTrace = false)
        {
            // Every thread's buffered lines are flushed first. While only the ring is active, they
            // go into the ring, so they are included in the dump below.
            FlushBufferedLinesAllThreads();
            if (LogIsOpen())
                return;     // logging is actually running, not just caching in the wrap trace array
            if (m_LogLock == null)
                return;     // Log dispose may have occured during shut down when object is finalized

            try
            {
                m_LogLock.WaitOne();

                // The opt-out is cleared only for the calling thread. Other threads' false entries
                // remain.
                WriteLogForThread = true;     // Write all threads to log, not just this thread
                if (m_WrapTraceNext == -1)
                    return;  // Trace not active anyway

                // No more exceptions after this, OpenLogFile calls InsertMsg which must not get into multiple lock waits
                m_NumWrapTraces += 1;
                // From the hundredth dump on the same day, the file stays open, which stops
                // repeated dumps from creating a new file each time. The counter resets when the
                // date changes.
                if (m_NumWrapTraces >= 100)
                    ContinueTrace = true;       //jira53
                OpenLogFile();

                // File open completely sets up time stamps, event logs, title etc.
                if (m_GenerateInfoLines && !ContinueTrace)
                {
                    m_LogWriter.WriteLine("--Wrap trace of saved events--");
                    m_LogWriter.WriteLine("DumpWrapTrace celled from: " + SPIBase.StackTrace(true, 1));
                }      // end if lots of header and trailer stuff                

                int LocalCurrentStart = m_WrapTraceStart;
                int Index;
                // The ring is read from the oldest entry up to the write index. Equal indexes mean
                // it is empty, and then only the blank line is written.
                for (Index = LocalCurrentStart; Index != m_WrapTraceNext; Index = CalcNextWrapIndex(Index))
                    m_LogWriter.WriteLine(m_WrapTrace[Index]);

                m_LogWriter.WriteLine("");
                // With ContinueTrace false, the ring is emptied and the file is closed again, so
                // caching resumes and each later dump opens a new file.
                m_WrapTraceStart = 0;
                m_WrapTraceNext = 0;      // Start collecting again after the lines are written
                if (ContinueTrace)
                {   // Will continue tracing to file as requested, don't need no stinking buffer
                    m_WrapTrace = new string[0];             // deallocate array will be smaller on next start
                    m_WrapTraceStart = 0;
                    m_WrapTraceNext = -1;                    // LogIsActive will be false now
                }               // end if ContinueTrace
                else
                    CloseLogFile();     // go back to wrap trace mode   

            }       // end try
            catch (Exception ex)
            {
                m_cSPI.SPI_LogEvent("SPILog.DumpWrapTrace error: " + Environment.NewLine + ex.ToString(), false);
                CloseLogFile();
                m_WrapTraceNext = -1;
                m_LogFileSize = 0;
                m_WrapTrace = new string[0];
            }           // end catch

            finally
            {
                if (m_LogLock != null)
                    m_LogLock.ReleaseMutex();
            }           // end finally
        }       // end DumpWrapTrace

        /// <summary>
        /// The index wraps to zero past the last slot. For a ring of 5, slot 4 is followed by slot
        /// 0.
        /// </summary>
        private int CalcNextWrapIndex(int CurIndex)
        {
            int NewIndex = CurIndex + 1;                    // index should automatically wrap end
            if (NewIndex > m_WrapTrace.GetUpperBound(0))
                NewIndex = 0;
            return NewIndex;
        }       // end CalcNextWrapIndex

        private readonly StringBuilder InsertMsg_OutputLine = new StringBuilder(8192);
        private string WriteLineToOutput_LastSessionId = "";
        private string WriteLineToOutput_LastLogTaskId = "";
        private readonly StringBuilder WriteLineToOutput_OutputLine = new StringBuilder(2048);

        private long InsertMsg_LastMemorySize = 0;
        private long InsertMsg_LastWrkSetSize = 0;
        private int InsertMsg_LastHandleCount = 0;
        private int WriteLineToOutput_LastThreadId = 0;
        private int WriteLineToOutput_LastManagedThreadId = 0;

        /// <summary>
        /// The split threshold is 104,857,600, counted in characters plus two for each line.
        /// </summary>
        private const decimal m_MaxLogFileSize = 100 * 1024 * 1024;  // Maximum log file size before starting a new one
        private bool m_GenerateInfoLines = true;   // Set by LogStart

        private string _Title;               // arbitrary title defined by app, written in log too
        public bool StartFileNameWithDate { get; set; } = true;

        public void Dispose()
        {
            // Dispose runs the full cleanup path, since the flag means "from finalizer" and false
            // selects cleanup.
            Dispose(false);
        }       // end Dispose

        protected virtual void Dispose(bool FromFinalize)
        {
            try
            {
                // Only non-finalizer disposal touches the mutex and collections. During
                // finalization, those objects may already have been collected.
                if (!FromFinalize && m_LogLock != null)
                { // If called from dispose, not finalize, disposing target can be referenced
                    LogStop();
                    if (m_LogLock != null)
                    {
                        // The mutex is acquired before disposal and never released, so the handle
                        // closes while it is still owned by this thread.
                        m_LogLock.WaitOne();
                        m_LogLock.Dispose();
                        m_LogLock = null;
                    }           // end if lock not already disposed
                    m_ThreadLogging = null;
                    m_ThreadOptionList = null;
                    // Do not try to dispose the threadlogging class or it's captured here
                }               // end if called from dispose and not finalize
            }               // end try
            catch (Exception ex)
            {
                m_cSPI.SPI_LogEvent("SPILog.Dispose error: " + Environment.NewLine + ex.ToString(), false);
            }               // end catch
        }                   // end Dispose protected virtual

        /// <summary>
        /// Assigning LogFolder runs the setter's validation. An empty Folder takes the static
        /// default, which may itself be empty, and the folder is then derived when the file opens.
        /// </summary>
        public SPILog(SPIBase cSPI, string Folder = "", string FileNamePrefix = "AppLog", string FileNameExtension = ".SPI_Log")
        {
            m_cSPI = cSPI;
            if (string.IsNullOrWhiteSpace(Folder))
                LogFolder = s_DefaultLogFolder;     // if provided leave it as empty to use all other default settings
            else
                LogFolder = Folder;
 
            LogFileNamePrefix = FileNamePrefix;
            LogFileNameExtension = FileNameExtension;
        }       // end constructor 1

        public SPILog(SPIBase cSPI, string Folder, string FileNamePrefix, string FileNameExtension, bool StartFileNameWithDate)
        {
            m_cSPI = cSPI;
            LogFolder = Folder;
            LogFileNamePrefix = FileNamePrefix;
            LogFileNameExtension = FileNameExtension;
            this.StartFileNameWithDate = StartFileNameWithDate;
        }       // end constructor 2
    }           // end class SPILog
}               // end namespace LandaRia
