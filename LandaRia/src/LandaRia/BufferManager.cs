using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Threading;

namespace LandaRia
{
    /// <summary>
    /// Contains static methods to manage a shared pool of byte arrays.
    /// </summary>
    public class BufferManager
    {

        /// <summary>
        /// Requests below 16 KB are never pooled, and released buffers below this size are dropped.
        /// </summary>
        static int m_MinBuffsizeToPool = 16384;

        static LinkedList<BufferDefn> m_BufferList = new LinkedList<BufferDefn>();
        static System.DateTime m_NextExpire = SPIBase.DBDateMax;
        static long m_BytesInPool;

        /// <summary>
        /// Get a buffer from the pool of byte arrays. Buffer is created if a suitable one is not found. 
        /// </summary>
        /// <param name="BytesNeeded">Size of byte array to return</param>
        /// <param name="ExactSize">If true, a block is not rounded up to the next 64K boundary</param>
        public static byte[] GetBuffer(int BytesNeeded, bool ExactSize = false)
        {
            byte[] RetBuffer = null;
            // Zero or negative sizes get an empty array and never touch the pool.
            if (BytesNeeded <= 0)
            {
                RetBuffer = new byte[0];
                return RetBuffer;
            }

            // Do not bother to store small buffers in the pool
            if (BytesNeeded < m_MinBuffsizeToPool)
            {
                RetBuffer = new byte[BytesNeeded];
                if (SPIBaseSource.IsSPICommonInitialized && SPIBaseSource.cSPI.cSPILog.LogIsActive)
                {
                    SPIBaseSource.cSPI.cSPILog.InsertMsg(string.Format("GetBuffer created non-pooled buffer with Bytes={0:n0}", BytesNeeded));
                }
                return RetBuffer;
            }

            // Find the smallest buffer available no bigger than BytesNeeded + 64K
            // e.g the assumption is that often the 64K buffer will be re-requested. Asking for a 64K buffer 
            // is often for serializing objects. A serialized object nearly always is followed by more serialization.
            int BytesNeeded64K = BytesNeeded + 65536;
            lock (m_BufferList)
            {
                BufferDefn BestBuffer = null;
                foreach (BufferDefn BufferDefn in m_BufferList)
                {
                    // An exact match ends the search at once. Otherwise the smallest fitting
                    // buffer within the 64K slack wins. With ExactSize, only an exact length is
                    // taken.
                    if (BufferDefn.Bytes.Length >= BytesNeeded)
                    {
                        if (BufferDefn.Bytes.Length == BytesNeeded)
                        {
                            BestBuffer = BufferDefn;
                            break; // Exact size Buffer found!
                        }
                        else if (!ExactSize && BufferDefn.Bytes.Length <= BytesNeeded64K)
                        {
                            if (BestBuffer is null || BufferDefn.Bytes.Length < BestBuffer.Bytes.Length)
                            {
                                // Best so far
                                BestBuffer = BufferDefn;
                            }
                        }
                    }
                }

                if (BestBuffer is not null)
                {
                    // An available buffer was found in the pool
                    m_BufferList.Remove(BestBuffer);
                    RetBuffer = BestBuffer.Bytes;
                    m_BytesInPool -= RetBuffer.Length;

                    if (SPIBaseSource.IsSPICommonInitialized && SPIBaseSource.cSPI.cSPILog.LogIsActive)
                    {
                        SPIBaseSource.cSPI.cSPILog.InsertMsg(string.Format("GetBuffer re-using buffer with Bytes={0:n0}, BytesNeeded={1:n0}, Pool Count={2:n0}, Pool Bytes={3:n0}", BestBuffer.Bytes.Length, BytesNeeded, m_BufferList.Count, m_BytesInPool));
                    }
                }
                else
                {
                    // New buffer is needed
                    if (ExactSize)
                    {
                        RetBuffer = new byte[BytesNeeded];
                    }
                    else
                    {
                        // Size in 64K rounded buffers
                        RetBuffer = new byte[(BytesNeeded + 65535) >> 16 << 16];
                    }

                    if (SPIBaseSource.IsSPICommonInitialized && SPIBaseSource.cSPI.cSPILog.LogIsActive)
                    {
                        SPIBaseSource.cSPI.cSPILog.InsertMsg(string.Format("GetBuffer created new buffer. Bytes={0:n0}, BytesNeeded={1:n0}, Pool Count={2:n0}, Pool Bytes={3:n0}", RetBuffer.Length, BytesNeeded, m_BufferList.Count, m_BytesInPool));
                    }
                }

                // Remove expired items while we have the lock
                PurgeExpiredBuffers();
            }
            return RetBuffer;
        }

        /// <summary>
        /// Returns the caller's Buffer to the pool automatically setting the underlying value of Buffer to nothing. 
        /// If too many Buffers or Buffers that are too big are sent, the underlying Buffer value will be released immediately.
        /// </summary>
        /// <param name="Buffer">A byte array. Passed ByRef</param>
        public static void ReleaseBuffer(ref byte[] Buffer)
        {
            if (Buffer is null)
            {
                // Nothing to do
                return;
            }

            lock (m_BufferList)
            {
                // Do destroy buffers that are too small or if there are too many buffers in the pool
                if (Buffer.Length < m_MinBuffsizeToPool ||
                   (m_BufferList.Count >= 50 && Buffer.Length < 262144))
                {
                    if (SPIBaseSource.IsSPICommonInitialized && SPIBaseSource.cSPI.cSPILog.LogIsActive)
                    {
                        SPIBaseSource.cSPI.cSPILog.InsertMsg(string.Format("ReleaseBuffer released non-pooled buffer with Bytes={0:n0}", Buffer.Length));
                    }
                    Buffer = null;
                    return;
                }

                // Add the new incoming buffer to the pool
                var BufferDefn = new BufferDefn();
                BufferDefn.Bytes = Buffer;
                BufferDefn.Expiration = DateTime.UtcNow.AddMinutes(1);
                // The array length is added, the same amount subtracted when the buffer leaves
                // the pool, which keeps m_BytesInPool balanced.
                m_BytesInPool += BufferDefn.Bytes.Length;

                if (SPIBaseSource.IsSPICommonInitialized && SPIBaseSource.cSPI.cSPILog.LogIsActive)
                {
                    SPIBaseSource.cSPI.cSPILog.InsertMsg(string.Format("ReleaseBuffer Bytes={0:n0}, Pool Count={1:n0}, Pool Bytes={2:n0}", BufferDefn.Bytes.Length, m_BufferList.Count + 1, m_BytesInPool));
                }

                // m_NextExpire holds the earliest expiry in the pool, so the purge can return at
                // once until that time.
                if (BufferDefn.Expiration < m_NextExpire)
                {
                    // This is now the next one expired  
                    m_NextExpire = BufferDefn.Expiration;
                }
                m_BufferList.AddFirst(BufferDefn);
                if (m_BufferList.Count > 50)
                {
                    // Remove an old one
                    var OldestNode = m_BufferList.Last;
                    m_BufferList.Remove(OldestNode);
                    m_BytesInPool -= OldestNode.Value.Bytes.Length;
                    if (SPIBaseSource.IsSPICommonInitialized && SPIBaseSource.cSPI.cSPILog.LogIsActive)
                    {
                        SPIBaseSource.cSPI.cSPILog.InsertMsg(string.Format("Released old buffer. Bytes={0:n0}, Pool Count={1:n0}, Pool Bytes={2:n0}", OldestNode.Value.Bytes.Length, m_BufferList.Count, m_BytesInPool));
                    }
                    // We will assume the GC knows when to return the memory to the system.
                    OldestNode.Value.Bytes = null;
                }
                Buffer = null;

                // Remove expired items while we have the lock
                PurgeExpiredBuffers();
            }
        }

        /// <summary>
        /// Removes every buffer whose expiry is at or before the earliest-expiry mark and
        /// recomputes the mark from the rest. When the pool empties, the mark becomes DBDateMax.
        /// Callers may already hold the lock; the lock re-enters on the same thread.
        /// </summary>
        public static void PurgeExpiredBuffers()
        {
            lock (m_BufferList)
            {
                if (DateTime.UtcNow >= m_NextExpire)
                {
                    var CutOffTime = m_NextExpire;
                    m_NextExpire = SPIBase.DBDateMax;
                    if (m_BufferList.Count > 0)
                    {
                        LinkedListNode<BufferDefn> Node;
                        Node = m_BufferList.First;
                        do
                        {
                            // Compared with CutOffTime rather than the current time. Entries that
                            // expired after the mark was taken stay until the next pass, which
                            // they set as the new mark.
                            if (Node.Value.Expiration <= CutOffTime)
                            {
                                // Advance before removing, because a removed node no longer links
                                // to the next one.
                                var PrevBufferListNode = Node;
                                Node = Node.Next;
                                m_BufferList.Remove(PrevBufferListNode);
                                m_BytesInPool -= PrevBufferListNode.Value.Bytes.Length;
                                if (SPIBaseSource.IsSPICommonInitialized && SPIBaseSource.cSPI.cSPILog.LogIsActive)
                                {
                                    SPIBaseSource.cSPI.cSPILog.InsertMsg(string.Format("PurgeExpiredBuffers released old buffer. Bytes={0:n0}, Pool Count={1:n0}, Pool Bytes={2:n0}", PrevBufferListNode.Value.Bytes.Length, m_BufferList.Count, m_BytesInPool));
                                }
                                // We will assume the GC knows when to return the memory to the system.
                                PrevBufferListNode.Value.Bytes = null;
                            }
                            else
                            {
                                // Remember when this buffer expires to avoid coming back and forth to consume the CPU
                                if (Node.Value.Expiration < m_NextExpire)
                                {
                                    // This is now the next one expired  
                                    m_NextExpire = Node.Value.Expiration;
                                }
                                Node = Node.Next;
                            }
                        } while (Node is not null);
                    }
                }
            }
        }

        private class BufferDefn
        {
            public DateTime Expiration;
            public byte[] Bytes;
        }
    }


    /// <summary>
    /// One open log file. Every LogWriter shares a single background thread, which writes queued
    /// lines and closes files. The thread starts with the first writer and stops when the last one
    /// is disposed.
    /// </summary>
    internal class LogWriter : IDisposable
    {
        static LinkedList<LogWriter> s_WriterList = new LinkedList<LogWriter>();
        static LinkedList<LogWriter> s_LogsWithWork = new LinkedList<LogWriter>();
        LinkedListNode<LogWriter> m_WriterListNode;
        static ManualResetEvent s_WorkToProcess = new ManualResetEvent(false);
        LinkedListNode<LogWriter> m_LogsWithWorkNode;
        readonly SPILog m_SPILog;

        internal System.Guid ClassGuid
        {
            get { return _ClassGuid; }
        }

        static int s_MsgQueueCapacity = 400;
        /// <summary>
        /// Reset once 400 or more lines are queued across all writers, and set again when the
        /// worker drains below that. Code that waits on it is throttled, but WriteLine itself never
        /// blocks.
        /// </summary>
        internal static ManualResetEvent s_MsgsCanBeQueued = new ManualResetEvent(true);

        Queue<string> m_MsgQueue = new Queue<string>(s_MsgQueueCapacity);
        System.IO.StreamWriter m_LogStream;
        bool m_TerminateWriter;
        static int s_MsgCount = 0;

        static System.Threading.Thread s_WorkerThread = null;
        readonly System.Guid _ClassGuid = Guid.NewGuid();

        // To detect redundant calls
        private bool disposedValue;
        internal LogWriter(string LogFullPath, SPILog SPILog)
        {
            m_SPILog = SPILog;
            // The file is overwritten, written as UTF-8 with a BOM, and buffered in 128 KB.
            // Flushing is left to the worker after each batch.
            m_LogStream = new System.IO.StreamWriter(LogFullPath, false, new System.Text.UTF8Encoding(true), 1024 * 128); // 128K buffers
            m_LogStream.AutoFlush = false;
            lock (s_WriterList)
            {
                m_WriterListNode = s_WriterList.AddLast(this);
                if (s_WorkerThread is null)
                {
                    s_WorkerThread = new System.Threading.Thread(new System.Threading.ThreadStart(() => LogWriterWorker()));
                    s_WorkerThread.IsBackground = true;
                    s_WorkerThread.Start();
                }
            }
        }

        /// <summary>
        /// Queues Msg for the worker and returns without waiting for disk I/O. Lines written after
        /// the stream has been closed are dropped.
        /// </summary>
        internal void WriteLine(string Msg)
        {
            if (m_LogStream is null)
            {
                return;
            }

            lock (s_LogsWithWork)
            {
                // Prepare to queue the message
                s_MsgCount += 1;
                if (s_MsgCount >= s_MsgQueueCapacity)
                {
                    // Throttle any new messages
                    s_MsgsCanBeQueued.Reset();
                }
                m_MsgQueue.Enqueue(Msg);
                // A writer appears in s_LogsWithWork at most once. The node field marks whether it
                // is already queued.
                if (m_LogsWithWorkNode is null)
                {
                    // This LogWriter needs to be take off the wait list since it has something to write
                    m_LogsWithWorkNode = s_LogsWithWork.AddLast(this);
                }
                // Tell the LogWriterWorker we have a message to write to the log
                s_WorkToProcess.Set();
            }
        }

        /// <summary>
        /// Loops until s_WorkerThread is set to null. About every 15 seconds it flushes the SPILog
        /// buffered lines of open writers. It takes one writer with work at a time, swaps out its
        /// queue under the lock, and writes it outside the lock so producers are never blocked by
        /// file I/O.
        /// </summary>
        private static void LogWriterWorker()
        {
            try
            {
                // Initially set the next "periodic flush" time to 15 seconds from now
                var FlushMsgsTime = DateTime.UtcNow.AddSeconds(15);
                while (s_WorkerThread is not null)
                {
                    // Wait for work until 8 seconds has expired. 8 Seconds is arbitrary.
                    s_WorkToProcess.WaitOne(8000);
                    if (DateTime.UtcNow >= FlushMsgsTime && s_WorkerThread is not null)
                    {
                        // Do a periodic log Buffered Lines Flush of any new thread that has not logged recently
                        FlushMsgsTime = DateTime.UtcNow.AddSeconds(15);
                        lock (s_WriterList)
                        {
                            foreach (var Writer in s_WriterList)
                            {
                                if (!Writer.m_TerminateWriter && Writer.m_SPILog.BufferedLineCount > 0)
                                {
                                    try
                                    {
                                        // Writes all since 6 seconds ago. 
                                        Writer.m_SPILog.FlushBufferedLinesSince(6);
                                    }
                                    catch (Exception ex)
                                    {
                                        SPIBaseSource.cSPI.SPI_LogEvent("LogWriter.LogWriterWorker error from FlushBufferedLinesSince: " + Environment.NewLine + ex.ToString(), false, EventLogEntryType.Warning);
                                    }
                                }
                            }
                        }
                    }

                    // Are there any messages waiting to be written on the list
                    LogWriter WriterWithWork = null;
                    Queue<string> MsgQueue = null;
                    lock (s_LogsWithWork)
                    {
                        if (s_LogsWithWork.Count > 0)
                        {
                            WriterWithWork = s_LogsWithWork.First();
                            s_LogsWithWork.RemoveFirst();
                            WriterWithWork.m_LogsWithWorkNode = null;
                            // A writer with nothing to write and no close request is skipped. A
                            // close request is still handled with an empty queue so the file gets
                            // closed.
                            if (WriterWithWork.m_MsgQueue.Count == 0 && !WriterWithWork.m_TerminateWriter)
                            {
                                // Nothing to do for this log 
                                s_MsgsCanBeQueued.Set();
                                continue;
                            }

                            // Request mutual exclusive access to the queue on this Writer
                            // Swap the queue so the blocking period is short.
                            // *** NOTE: A Queue has no capacity limit. It can grow beyond its original capacity.
                            MsgQueue = WriterWithWork.m_MsgQueue;
                            // Swap the queue so WriteLine can keep adding to a fresh queue while
                            // the old one is written without the lock.
                            WriterWithWork.m_MsgQueue = new Queue<string>(50);
                            // Adjust Total msg account and message queue capacity event
                            bool TestMsgCanBeQueued = s_MsgCount >= s_MsgQueueCapacity;
                            s_MsgCount -= MsgQueue.Count;
                            // Lines still counted while no other writer is queued means the shared
                            // count and the queues disagree. The throw is caught by the outer
                            // handler, which logs the error, and the worker stops.
                            if (s_MsgCount > 0 && s_LogsWithWork.Count == 0)
                            {
                                throw new ApplicationException(string.Format("s_LogsWithWork.Count=0 and s_MsgCount={0:n0}", s_MsgCount));
                            }
                            if (TestMsgCanBeQueued && s_MsgCount < s_MsgQueueCapacity)
                            {
                                // No longer throttled
                                s_MsgsCanBeQueued.Set();
                            }
                        }

                        // The event is reset only when every writer has been taken, so remaining
                        // writers are handled on the next pass without waiting.
                        if (s_LogsWithWork.Count == 0)
                        {
                            // No messages so long as log queue capacities are not reached
                            s_MsgsCanBeQueued.Set();
                            s_WorkToProcess.Reset();
                        }

                        // This releases the lock on s_LogsWithWork
                        if (WriterWithWork is null || WriterWithWork.m_LogStream is null)
                        {
                            continue;
                        }
                    }

                    // Outside s_LogsWithWork lock
                    try
                    {
                        // Write all messages in the queue to the log
                        while (MsgQueue.Count > 0)
                        {
                            WriterWithWork.m_LogStream.WriteLine(MsgQueue.Dequeue());
                        }
                        WriterWithWork.m_LogStream.Flush();

                        // The worker closes the stream here rather than Dispose doing it. Dispose
                        // polls for m_LogStream to become null under the same lock.
                        if (WriterWithWork.m_TerminateWriter)
                        {
                            // Close the log file now instead of within the Dispose method
                            // Some antivirus products trigger an exception if you dispose/close the stream the instant the file
                            // is written to.
                            WriterWithWork.m_LogStream.Close();
                            WriterWithWork.m_LogStream.Dispose();
                            WriterWithWork.m_LogStream = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        SPIBaseSource.cSPI.SPI_LogEvent("LogWriter.LogWriterWorker error writing or closing log: " + Environment.NewLine + ex.ToString(), false, EventLogEntryType.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                SPIBaseSource.cSPI.SPI_LogEvent("Exception from LogWriter.LogWriterWorker: " + Environment.NewLine + ex.ToString(), false, EventLogEntryType.Error);
            }
        }
        #region "IDisposable Support"

        /// <summary>
        /// When the worker is running, this asks it to write the remaining lines and close the
        /// file, then waits up to 5 seconds. Removing the last writer stops the worker and joins it
        /// for up to 5 seconds. Queued lines still held are uncounted from the shared total so
        /// throttling is not left set. Errors are logged, not thrown.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
                try
                {
                    if (disposing)
                    {
                        // Allow some time for the log to be written to
                        if (s_WorkerThread is null)
                        {
                            // There is no worker thread alive. The log has been shutdown
                            if (m_LogStream is not null)
                            {
                                // Immediate load of the log file. Don't defer it
                                try
                                {
                                    m_LogStream.Flush();
                                    m_LogStream.Close();
                                    m_LogStream.Dispose();
                                }
                                catch (Exception)
                                {
                                }
                                m_LogStream = null;
                            }
                        }
                        else
                        {
                            // Tell the worker thread that we want to terminate this log
                            lock (s_LogsWithWork)
                            {
                                m_TerminateWriter = true;
                                if (m_LogsWithWorkNode is null)
                                {
                                    // This LogWriter needs to be take off the wait list since it has something to write
                                    m_LogsWithWorkNode = s_LogsWithWork.AddLast(this);
                                }
                                // Tell the LogWriterWorker we have a message to write to the log
                                s_WorkToProcess.Set();
                            }

                            // Wait 5 seconds for the log to be closed by the worker thread
                            var TerminateWait = System.DateTime.UtcNow.AddSeconds(5);
                            while (System.DateTime.UtcNow < TerminateWait)
                            {
                                lock (s_LogsWithWork)
                                {
                                    if (m_LogStream is null)
                                    {
                                        // Terminated
                                        break;
                                    }
                                }

                                System.Threading.Thread.Sleep(15);
                            }
                        }

                        if (m_WriterListNode is not null)
                        {
                            lock (s_WriterList)
                            {
                                s_WriterList.Remove(m_WriterListNode);
                                m_WriterListNode = null;
                                if (s_WriterList.Count == 0)
                                {
                                    // Shut everything down
                                    System.Threading.Thread SaveWorkerThread = s_WorkerThread;
                                    s_WorkerThread = null;
                                    s_WorkToProcess.Set(); // Causes the worker thread to stop
                                    if (!SaveWorkerThread.Join(TimeSpan.FromSeconds(5)))
                                    {
                                        SPIBaseSource.cSPI.SPI_LogEvent("LogWriter.s_WorkerThread failed to terminate. ", false, EventLogEntryType.Error);
                                    }
                                }
                            }
                        }
                    }

                    lock (s_LogsWithWork)
                    {
                        s_MsgCount -= m_MsgQueue.Count;
                        m_MsgQueue.Clear();
                    }
                }
                catch (Exception ex)
                {
                    SPIBaseSource.cSPI.SPI_LogEvent("LogWriter.Dispose error. " + Environment.NewLine + ex.ToString(), false, EventLogEntryType.Warning);
                }
            }
        }


        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
