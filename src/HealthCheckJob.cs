/*
 * Periodically logs process uptime plus current and peak memory figures, as a cron job worker that
 * is always ready to run. The first run stores the DumpCurrentStat reading as a baseline. Later
 * runs pass that baseline back in, and the largest reading seen is kept across runs.
 */
using RalveLix;

namespace RalveLix
{
    class HealthCheckJob : ParentJobClass, ICronJobWorker
    {
        private long previousMemoryConsumption = 0;
        private long peakMemorySofar = 0;
        public HealthCheckJob(string name, int frequencyInSeconds, int occurrence,
                     string mutexToWaitOn)
            : base(name, frequencyInSeconds, occurrence, mutexToWaitOn)
        {

        }
        public bool IsReadyToStart(object parameter)
        {
            return (true);

        }
        void ICronJobWorker.DoStuff(object parameters)
        {
            long memoryNow = 0;
            
            // The baseline is written only here, so it stays fixed after the first nonzero
            // reading; a reading of 0 makes the next run take a new baseline.
            if (0 == previousMemoryConsumption)
            {
                previousMemoryConsumption = MemorySnapShot.DumpCurrentStat(0);
                memoryNow = previousMemoryConsumption;
            }
            else
            {
                memoryNow = MemorySnapShot.DumpCurrentStat(previousMemoryConsumption);
            }

            if (memoryNow > peakMemorySofar)
            {
                peakMemorySofar = memoryNow;
            }

            StaticUtil.SendLog(string.Format("Routine health check - Alive & kicking since: {0}. Current private bytes: {1}. Peak private bytes: {2}", 
                                   StaticUtil.ToHumanTimeString(GlobalCache.stopWatch.Elapsed,3), 
                                     StaticUtil.BytesToString(memoryNow), StaticUtil.BytesToString(peakMemorySofar)));            

           
        }

    }
}
