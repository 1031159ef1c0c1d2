using System;

namespace LandaRia
{
    /// <summary>Holds the mutex from construction until Dispose: using (new SPIMutexWait(Lock)) { ... }</summary>
    public sealed class SPIMutexWait : IDisposable
    {
        private SPIMutexTraced m_Mutex;

        public SPIMutexWait(SPIMutexTraced Mutex)
        {
            Mutex.WaitOne();
            m_Mutex = Mutex;
        }

        public void Dispose()
        {
            m_Mutex?.ReleaseMutex();
            m_Mutex = null;
        }
    }
}
