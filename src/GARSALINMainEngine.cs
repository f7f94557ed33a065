using System;
using System.Collections.Generic;
using System.Linq;

namespace RalveLix
{
    /// <summary>
    /// Runs every job on a JobWorkFlow of its own. Init must be called on a thread that runs a
    /// Dispatcher, because each JobWorkFlow makes its DispatcherTimer on the calling thread.
    /// </summary>
    class GARSALINMainEngine : IDisposable
    {
        List<JobWorkFlow> workFlows = new List<JobWorkFlow>();
        bool isSwitchOn = false;

        public InMemoryData Data { get; set; }
        public bool IsSwitchOn { get { return isSwitchOn; } }

        public void Init()
        {
            // The jobs that read or move files in the watched and output folders share one mutex,
            // so they never run at once.
            workFlows.Add(new JobWorkFlow(new OrganizePhotosJob("OrganizePhotosJob", GlobalCache.TEN_SECONDS, 1, true, GlobalCache.ALLTHREAD_MUTEX)));
            workFlows.Add(new JobWorkFlow(new SendPhotosJob("SendPhotosJob", GlobalCache.ONE_MINUTE, 1, GlobalCache.ALLTHREAD_MUTEX)));
            workFlows.Add(new JobWorkFlow(new ReceiveCommandsJob("ReceiveCommandsJob", GlobalCache.ONE_MINUTE, 1, GlobalCache.ALLTHREAD_MUTEX)));
            workFlows.Add(new JobWorkFlow(new BackupToFileSystemJob("BackupToFileSystemJob1", GlobalCache.ONE_MINUTE, 1, 1, GlobalCache.ALLTHREAD_MUTEX)));
            workFlows.Add(new JobWorkFlow(new BackupToFileSystemJob("BackupToFileSystemJob2", GlobalCache.ONE_MINUTE, 1, 2, GlobalCache.ALLTHREAD_MUTEX)));
            workFlows.Add(new JobWorkFlow(new AutoUpdateJob("AutoUpdateJob", GlobalCache.TWO_HOURS, 1, string.Empty)));
            workFlows.Add(new JobWorkFlow(new HealthCheckJob("HealthCheckJob", GlobalCache.ONE_HOUR_SECONDS, 1, string.Empty)));
        }

        public void Start(InMemoryData data)
        {
            Data = data;
            foreach (JobWorkFlow workFlow in workFlows)
            {
                workFlow.Start(data);
            }
            isSwitchOn = true;
        }

        public void Stop()
        {
            foreach (JobWorkFlow workFlow in workFlows)
            {
                workFlow.Stop();
            }
            isSwitchOn = false;
        }

        public bool IsAlive()
        {
            return workFlows.Any(workFlow => workFlow.IsAlive());
        }

        public void Dispose()
        {
            foreach (JobWorkFlow workFlow in workFlows)
            {
                workFlow.Dispose();
            }
        }
    }
}
