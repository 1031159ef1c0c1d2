using System;
using System.Diagnostics;
using System.Threading;

namespace LandaRia
{
    /// <summary>
    /// An in-process mutex that the owning thread may take again (each WaitOne paired with a
    /// ReleaseMutex) and only the owning thread may release. A wait that has to block is traced.
    /// </summary>
    public class SPIMutexTraced
    {
        private readonly Mutex m_Mutex;
        private readonly string Name;

        public SPIMutexTraced(string Name, bool InitiallyOwned = false)
        {
            this.Name = Name;
            m_Mutex = new Mutex(InitiallyOwned);
        }

        public bool WaitOne()
        {
            try
            {
                if (m_Mutex.WaitOne(0))
                    return true;
                SPILog Log = SPIBaseSource.IsSPICommonInitialized ? SPIBaseSource.cSPI.cSPILog : null;
                if (Log is not null && Log.LogIsActive)
                    Log.InsertMsg("Waiting for mutex " + Name);
                Stopwatch Waited = Stopwatch.StartNew();
                m_Mutex.WaitOne();
                if (Log is not null && Log.LogIsActive)
                    Log.InsertMsg(string.Format("Mutex {0} acquired after {1:n0} ms", Name, Waited.ElapsedMilliseconds));
            }
            catch (AbandonedMutexException)
            {   // The owner ended without releasing: this thread owns it now
                if (SPIBaseSource.IsSPICommonInitialized && SPIBaseSource.cSPI.cSPILog.LogIsActive)
                    SPIBaseSource.cSPI.cSPILog.InsertMsg("Mutex " + Name + " was abandoned by its owner");
            }
            return true;
        }

        public void ReleaseMutex()
        {
            m_Mutex.ReleaseMutex();
        }
    }
}
