/*
 * Reads the current process's memory use in two ways: private bytes after a forced garbage
 * collection, or the Process category's private working set counter, read by process name.
 */
using System.Diagnostics;

namespace RalveLix
{
    public class MemorySnapShot
    {
        string name = string.Empty;
        long startMemUsage = 0;

        public MemorySnapShot(string name)
        {
            this.name = name;
            startMemUsage = CaptureWorkingssetNonPaged_TaskManager();
            
        }

        public static long CaptureWorkingssetIncludingPaged()
        {
            // Collecting and waiting for finalizers first keeps freed managed memory that is
            // awaiting collection out of the figure.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            Process proc = Process.GetCurrentProcess();
            proc.Refresh();
            long mem = Process.GetCurrentProcess().PrivateMemorySize64;
            return mem;
        }

        public static long CaptureWorkingssetNonPaged_TaskManager()
        {
            using (Process proc = Process.GetCurrentProcess())
            using (var procName = Process.GetCurrentProcess())
            {
                proc.Refresh();
                using (PerformanceCounter pc = new PerformanceCounter
                {
                    CategoryName = "Process",
                    CounterName = @"Working Set - Private",
                    InstanceName = procName.ProcessName
                })
                {
                    // The counter value arrives as a float and is truncated to long.
                    long mem = (long)(pc.NextValue());
                    return mem;
                }
            }
        }

        public static long DumpCurrentStat(long baseline=0)
        {
            long mem = CaptureWorkingssetNonPaged_TaskManager();
            return mem;
        }
    }
}
