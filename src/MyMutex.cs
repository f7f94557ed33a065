/*
 * Acquires a named system mutex on construction, blocking until it is free, and releases it on
 * Dispose. A null or empty name skips locking, and errors while creating or waiting are only
 * logged.
 */
using System;
using System.Threading;

namespace RalveLix
{
    public class MyMutex : IDisposable
    {
        private Mutex MutexToken = null;

        public MyMutex(string mutexName)
        {
            try
            {
                if (false == string.IsNullOrEmpty(mutexName))
                {
                    MutexToken = new Mutex(false, mutexName);
                    MutexToken.WaitOne();
                }
            }
            catch (Exception ex)
            {
                StaticUtil.SendLog(string.Format("Ingorable error * * * - {0}", ex.Message));
            }
        }

        public void Dispose()
        {
            if (null != MutexToken)
            {
                // ReleaseMutex must run on the thread that acquired the mutex, so Dispose belongs
                // on the constructing thread.
                MutexToken.ReleaseMutex();
                MutexToken.Dispose();
                MutexToken = null;
            }            
        }
    }
}
