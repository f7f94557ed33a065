namespace RalveLix
{
    /// <summary>
    /// To have a CronJob
    /// </summary>
    interface ICronJobWorker
    {

        /// <summary>
        /// Name identifies the worker. Stopping is cooperative through ShouldIStop, so DoStuff
        /// should return promptly for a set flag to be seen on the next iteration.
        /// </summary>
        string Name { get;}
        
        /// <summary>
        /// A thread that should be stopped should set this to true. Doing this to give chance for thread to exit gracefully
        /// </summary>
        bool ShouldIStop { get; set; }

        /// <summary>
        /// Used to assist job being run at specific time like 5 o'clock
        /// </summary>
        int Occurrence { get; }

        /// <summary>
        /// Used to run something immediately. Just sets the wait time to spin a bit immediately after being instantiated. If true that means job is run as soon as it is born.
        /// </summary>
        bool ExecuteImmediately { get; }


        /// <summary>
        /// Determined by this setting. The seconds that should pass after every iteration before it will be asked to DoStuff.
        /// </summary>
        int FrequencyInSeconds { get; }

        /// <summary>
        /// Used to determine if another thread has setup a mutex for this job
        /// </summary>
        string MutexToWaitOn { get; }

        /// <summary>
        /// Called everytime to determine, Am I ready to proceed. Allowing thread to do some checking itself
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        bool IsReadyToStart(object parameter);

        /// <summary>
        /// Called when Work to be done. This is called but should sped minimal time when called
        /// </summary>
        /// <param name="parameter"></param>
        void DoStuff(object parameter);

        /// <summary>
        /// Each Worker thread can choose whather to log or not, we kept it where each worker can make a choice. If called logging should be minimal
        /// </summary>
        /// <param name="msg"></param>
        void JobLog(string msg);
    }
}
