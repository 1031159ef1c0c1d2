/*
 * Tests the LandaRia library directly, without the site. Covered are the SPILog trace writer (file
 * naming, the wrap ring, lines buffered on other threads, enter/exit indentation), error attaching
 * on SPIBase, the reentrant SPIMutexWait lock and the static BufferManager pool. Each test that
 * writes traces gets a fresh temporary folder from NewBase, and Dispose removes those folders. The
 * pool tests read the pool's private static fields by reflection, to count buffers and to age them
 * past expiry so a purge empties the pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using LandaRia;
using Xunit;

namespace StatusWeb.Tests
{
    public class LandaRiaTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test and disposes it afterwards, so each test's
        /// folders are deleted when that test ends.
        /// </summary>
        readonly List<string> Dirs = new List<string>();
        public void Dispose() => Dirs.ForEach(d => Directory.Delete(d, true));

        SPIBase NewBase(out string Dir)
        {
            // A "N"-formatted Guid gives 32 hex digits, making a folder no other test shares.
            Dir = Path.Combine(Path.GetTempPath(), "landaria-" + Guid.NewGuid().ToString("N")) + "/";
            Dirs.Add(Directory.CreateDirectory(Dir).FullName);
            var cSPI = new SPIBase("LRTest", SPIBase.ProductIds.Test, "9.0.1", "1.0.0.0", false, SPIBase.SPIProgramIds.Unknown);
            cSPI.cSPILog.LogFolder = Dir;
            return cSPI;
        }

        static string[] LogFiles(string Dir) => Directory.GetFiles(Dir);
        static string ReadLogs(string Dir) => string.Join("\n", LogFiles(Dir).Select(File.ReadAllText));
        /// <summary>
        /// Trailing \r is trimmed, so expected lines compare the same whether the file uses CRLF or
        /// LF.
        /// </summary>
        static string[] Lines(string Dir) => ReadLogs(Dir).Split('\n').Select(l => l.TrimEnd('\r')).ToArray();

        /// <summary>
        /// BufferManager's list is private and static, so it is read by reflection. It is cast to
        /// ICollection only to use Count and enumeration.
        /// </summary>
        static ICollection Pool => (ICollection)typeof(BufferManager).GetField("m_BufferList", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        /// <summary>
        /// Sets each pooled buffer's Expiration, and the next-purge time, two minutes back, then
        /// purges, so every pooled buffer is dropped.
        /// </summary>
        static void AgePool()
        {   // as if a minute had passed since every pooled buffer was released
            foreach (var d in Pool)
                d.GetType().GetField("Expiration").SetValue(d, DateTime.UtcNow.AddMinutes(-2));
            typeof(BufferManager).GetField("m_NextExpire", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, DateTime.UtcNow.AddMinutes(-2));
            BufferManager.PurgeExpiredBuffers();
        }

        // ---- the jobs ----

        [Fact]
        public void TraceLogStartWriteStopWritesItsFile()
        {
            var cSPI = NewBase(out string Dir);
            // LogStart returns true once the trace file is open.
            Assert.True(cSPI.cSPILog.LogStart());
            cSPI.cSPILog.InsertMsg("hello trace");
            cSPI.cSPILog.LogStop();
            string Text = ReadLogs(Dir);
            Assert.Single(LogFiles(Dir));
            Assert.Contains("TraceLog for LRTest", Text);
            Assert.Contains("hello trace", Text);
        }

        [Fact]
        public void LinesBufferedOnAnotherThreadReachTheFileAtLogStop()
        {
            var cSPI = NewBase(out string Dir);
            cSPI.cSPILog.LogStart();
            // The buffered-lines limit is set on the new thread before its InsertMsg, so the line
            // stays buffered there. LogStop on the first thread is expected to write it out.
            var t = new Thread(() => { cSPI.cSPILog.BufferedLinesMax = 100; cSPI.cSPILog.InsertMsg("buffered elsewhere"); });
            t.Start(); t.Join();
            cSPI.cSPILog.LogStop();
            Assert.Contains("buffered elsewhere", ReadLogs(Dir));
        }

        [Fact]
        public void WrapTraceKeepsLinesInMemoryUntilLogStartFlushesThemToTheFile()
        {
            var cSPI = NewBase(out string Dir);
            // With a ring of 1000, the trace is cached in memory and no file is created yet.
            cSPI.cSPILog.LogStart(true, true, 1000);
            cSPI.cSPILog.InsertMsg("cached line");
            Assert.False(cSPI.cSPILog.LogIsOpen());
            Assert.Empty(LogFiles(Dir));
            cSPI.cSPILog.LogStart(true, true);      // dumps the ring and goes on writing to the file
            Assert.True(cSPI.cSPILog.LogIsOpen());
            cSPI.cSPILog.InsertMsg("after start");
            cSPI.cSPILog.LogStop();
            string Text = ReadLogs(Dir);
            // The ring's lines come before the lines written afterwards in the same file.
            Assert.True(Text.IndexOf("cached line") < Text.IndexOf("after start"));
        }

        [Fact]
        public void EnterAndExitAreTracedAndIndentTheLinesBetween()
        {
            var cSPI = NewBase(out string Dir);
            cSPI.cSPILog.LogStart(false, false);
            int Token = cSPI.SPIEnter("Outer.Routine");
            cSPI.cSPILog.InsertMsg("inside");
            cSPI.SPIExit(Token);
            cSPI.cSPILog.LogStop();
            var Text = string.Join("|", Lines(Dir));
            // Lines are joined with "|" so the three lines must be consecutive: Enter at two
            // spaces, the message at six, Exit at two.
            Assert.Contains("|  Enter Outer.Routine|      inside|  Exit Outer.Routine|", Text);
        }

        [Fact]
        public void ErrorAttachRecordsTheErrorOnTheThreadAndLogsIt()
        {
            var cSPI = NewBase(out string Dir);
            cSPI.cSPILog.LogStart();
            var Cause = new IOException("disk gone");
            // The cause's message is appended to the given text, giving "Copy failed. disk gone".
            cSPI.SPI_ErrAttach(0, "Copy failed. ", false, -1, false, SPIBase.EventSeverity.Error, SPIBase.EventCategory.Application, Cause);
            SPIException Ex = cSPI.SPI_ThreadException;
            Assert.Equal("Copy failed. disk gone", Ex.Message);
            Assert.Equal(SPIBase.EventSeverity.Error, Ex.EventSeverity);
            // The original exception object is kept as the last exception, not a copy.
            Assert.Same(Cause, cSPI.SPIErr_LastException);
            SPIException Other = Ex;
            var t = new Thread(() => Other = cSPI.SPI_ThreadException);
            t.Start(); t.Join();
            Assert.Null(Other);     // recorded on this thread only
            cSPI.cSPILog.LogStop();
            Assert.Contains("Error attached: Severity=Error, Category=Application, Copy failed. disk gone", ReadLogs(Dir));
        }

        [Fact]
        public void ReleasedBufferIsHandedOutAgainRoundedTo64K()
        {
            byte[] Buffer = BufferManager.GetBuffer(700000);
            // 700000 is rounded up to a multiple of 65536: 700000 / 65536 ≈ 10.7, so the buffer is
            // 11 × 65536 = 720896 bytes.
            Assert.Equal(720896, Buffer.Length);    // 11 x 64K
            byte[] Kept = Buffer;
            // ReleaseBuffer takes the variable by ref and nulls it; Kept still holds the array for
            // the identity check.
            BufferManager.ReleaseBuffer(ref Buffer);
            Assert.Null(Buffer);
            // A request of the same size gets the released array back.
            Assert.Same(Kept, BufferManager.GetBuffer(700000));
        }

        // ---- the rules ----

        [Fact]
        public void TraceFileNamesCarryPrefixMachineAndTimeAndNeverClash()
        {
            var cSPI = NewBase(out string Dir);
            // The machine name is upper-cased and regex-escaped before it goes into the expected
            // file-name pattern.
            string Machine = Regex.Escape(Environment.MachineName.ToUpperInvariant());
            cSPI.cSPILog.LogFileNamePrefix = "SWeb";
            cSPI.cSPILog.StartFileNameWithDate = false;
            for (int i = 0; i < 2; i++)
            {
                cSPI.cSPILog.LogStart();
                cSPI.cSPILog.LogStop();
            }
            Assert.Equal(2, LogFiles(Dir).Length);
            // Two starts within the same second would give the same name, so the second file is
            // allowed a "-1" suffix.
            Assert.All(LogFiles(Dir), f => Assert.Matches("^SWeb " + Machine + @" \d{6} \d{6}(-1)?\.SPI_Log$", Path.GetFileName(f)));

            cSPI.cSPILog.StartFileNameWithDate = true;
            cSPI.cSPILog.LogFileNamePrefix = "a/b";     // not a valid file name character here
            cSPI.cSPILog.LogStart();
            cSPI.cSPILog.LogStop();
            // With StartFileNameWithDate, the two digit groups come first and the prefix follows,
            // with its '/' replaced by '_'.
            Assert.Contains(LogFiles(Dir), f => Regex.IsMatch(Path.GetFileName(f), @"^\d{6} \d{6} a_b " + Machine + @"\.SPI_Log$"));
        }

        [Fact]
        public void WithoutAFolderTheTraceGoesToTheProductsWritableSharedDataFolder()
        {
            // Clears the cached default folder by reflection, so this SPIBase computes its own.
            typeof(SPILog).GetField("s_DefaultLogFolder", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            var cSPI = new SPIBase("LRTestShared", SPIBase.ProductIds.Test, "7.1", "1.0", false, SPIBase.SPIProgramIds.Unknown);
            string Folder = cSPI.SharedDataFolderForProductVersion;
            // The folder ends in the product name plus the major version only: "7.1" gives
            // LRTestShared7.
            Assert.EndsWith("LRTestShared7" + Path.DirectorySeparatorChar, Folder);
            cSPI.cSPILog.LogStart();
            cSPI.cSPILog.LogStop();
            // The trace goes to the Traces subfolder, and exactly one file is written there.
            Assert.Single(Directory.GetFiles(Folder + "Traces"));
            Directory.Delete(Folder, true);
        }

        [Fact]
        public void WrapRingKeepsOnlyTheNewestLinesAndADumpThenReturnsToCaching()
        {
            var cSPI = NewBase(out string Dir);
            // After line-1 to line-6, only line-4, line-5 and line-6 remain in the ring.
            cSPI.cSPILog.LogStart(true, true, 4);     // a ring of 4 keeps the 3 newest entries
            for (int i = 1; i <= 6; i++)
                cSPI.cSPILog.InsertMsg("line-" + i);
            cSPI.cSPILog.DumpWrapTrace();
            Assert.False(cSPI.cSPILog.LogIsOpen());
            // After a dump, no file stays open, but the trace stays active and goes on caching.
            Assert.True(cSPI.cSPILog.LogIsActive);
            string Text = ReadLogs(Dir);
            Assert.Contains("line-4", Text);
            Assert.Contains("line-6", Text);
            Assert.DoesNotContain("line-3", Text);
            cSPI.cSPILog.InsertMsg("line-7");
            cSPI.cSPILog.DumpWrapTrace();
            Assert.Equal(2, LogFiles(Dir).Length);
            // The second dump makes a second file holding line-7 but not line-6, so each dump
            // empties the ring.
            Assert.DoesNotContain("line-6", LogFiles(Dir).Select(File.ReadAllText).Single(t => t.Contains("line-7")));
            cSPI.cSPILog.LogStop();
        }

        [Fact]
        public void EnterExitNestsPerThreadAndAnOuterExitUnwindsOpenEntries()
        {
            var cSPI = NewBase(out string Dir);
            cSPI.cSPILog.DetailLevel = (int)SPIBase.EnterExitTraceLevels.Routines;
            cSPI.cSPILog.LogStart(false, false);
            int A = cSPI.SPIEnter("A", SPIBase.EnterExitTraceLevels.basic);
            // B still adds a nesting level, which is why C is indented deeper than its depth among
            // traced entries.
            int B = cSPI.SPIEnter("B", SPIBase.EnterExitTraceLevels.Debug);     // above the level: counted, not traced
            int C = cSPI.SPIEnter("C", SPIBase.EnterExitTraceLevels.Routines);
            Assert.Equal(3, cSPI.SPI_StackEntries);
            Assert.NotEqual(0, A);
            int Other = -1;
            var t = new Thread(() => Other = cSPI.SPI_StackEntries);
            t.Start(); t.Join();
            // Another thread has its own stack, which starts empty.
            Assert.Equal(0, Other);
            cSPI.SPIExit(0);                    // a token of 0 is accepted and does nothing
            Assert.Equal(3, cSPI.SPI_StackEntries);
            // Exiting A unwinds everything above it. The traced C gets its Exit line first, and B
            // writes nothing.
            cSPI.SPIExit(A);                    // B and C were never exited
            Assert.Equal(0, cSPI.SPI_StackEntries);
            // C is no longer on the stack, so this exit is ignored and writes no second "Exit C".
            cSPI.SPIExit(C);                    // already gone
            cSPI.cSPILog.LogStop();
            // C is at depth 3, so its indent is 2 + 4 × 2 = 10 spaces, against 2 for A.
            Assert.Equal(new[] { "  Enter A", "          Enter C", "          Exit C", "  Exit A" }, Lines(Dir).Where(l => l.Contains("Enter ") || l.Contains("Exit ")));
        }

        [Fact]
        public void ErrorsFromNativeCodesAndSPIExceptionsKeepTheirCause()
        {
            var cSPI = NewBase(out string Dir);
            cSPI.SPI_ErrAttach(0, "Login failed. ", false, 13);
            // A non-zero native code with no exception becomes a Win32Exception carrying that
            // code.
            Assert.Equal(13, ((Win32Exception)cSPI.SPIErr_LastException).NativeErrorCode);
            var Built = new SPIException(cSPI, null, 7, "Not valid. ", SPIBase.EventSeverity.Fatal, SPIBase.EventCategory.Application);
            Assert.Same(Built, cSPI.SPI_ThreadException);      // building one records it
            Assert.Same(Built, cSPI.SPI_AssertErrAttach(Built));
            var Wrapped = new SPIException(cSPI, new InvalidOperationException("inner"), 0, "Outer. ");
            // The wrapped exception's message is appended to the outer text.
            Assert.Equal("Outer. inner", SPIException.SPI_ExceptionMessage(Wrapped));
        }

        [Fact]
        public void MutexIsReentrantForItsOwnerAndBlocksOtherThreads()
        {
            var Lock = new SPIMutexTraced("TestLock");
            bool OtherGotIt = false;
            var t = new Thread(() => { using (new SPIMutexWait(Lock)) OtherGotIt = true; });
            using (new SPIMutexWait(Lock))
            {
                // The same thread enters again without blocking.
                using (new SPIMutexWait(Lock)) { }      // same thread enters twice
                t.Start();
                // The other thread is still blocked, which shows that leaving the inner using did
                // not release the lock while the outer one is still held.
                Assert.False(t.Join(300));
            }
            // Once the outer using ends, the other thread gets the lock within 5 seconds.
            Assert.True(t.Join(5000));
            Assert.True(OtherGotIt);
        }

        [Fact]
        public void PoolPicksTheSmallestFitSkipsSmallBuffersAndExpiresAfterAMinute()
        {
            // Empties the pool first, so buffers left by other tests do not change the counts.
            AgePool();
            byte[] Small = new byte[1000], Big = new byte[400000], Bigger = new byte[450000];
            byte[] s = Small, b = Big, g = Bigger;
            BufferManager.ReleaseBuffer(ref s);
            BufferManager.ReleaseBuffer(ref g);
            BufferManager.ReleaseBuffer(ref b);
            Assert.Equal(2, Pool.Count);                                 // under 16 KB is never pooled
            // 400001 matches neither 400000 nor 450000 exactly, so a new array is returned and the
            // pool keeps both.
            BufferManager.GetBuffer(400001, true);                       // exact size only: neither is taken
            Assert.Equal(2, Pool.Count);
            // Both buffers are within 64K of 390000 (10000 and 60000 over), and the smaller one,
            // Big, is taken.
            Assert.Same(Big, BufferManager.GetBuffer(390000));           // smallest within 64K
            // 450000 is 50000 over 400000, which is within 65536.
            Assert.Same(Bigger, BufferManager.GetBuffer(400000));        // the only one left within 64K
            b = Big;
            BufferManager.ReleaseBuffer(ref b);
            AgePool();
            Assert.Empty(Pool);
            // Once the pooled buffer has expired, an exact request gets a new array.
            Assert.NotSame(Big, BufferManager.GetBuffer(400000, true));

            for (int i = 0; i < 51; i++)
            {
                byte[] x = new byte[20000];
                BufferManager.ReleaseBuffer(ref x);
            }
            Assert.Equal(50, Pool.Count);                               // the 51st small one is dropped
            byte[] Large = new byte[262144], l = Large;
            BufferManager.ReleaseBuffer(ref l);
            Assert.Equal(50, Pool.Count);                               // a large one replaces the oldest
            Assert.Same(Large, BufferManager.GetBuffer(262144, true));
            // Leaves the pool empty for the other tests.
            AgePool();
        }
    }
}
