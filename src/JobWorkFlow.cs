/*
 * Runs an ICronJobWorker periodically: a DispatcherTimer fires at the worker's frequency, and each
 * tick starts DoStuff on a new thread unless the previous run is still alive. Start checks
 * IsReadyToStart and stores the parameters passed to every run. Stop halts the timer, raises the
 * worker's ShouldIStop and waits off the calling thread for the run to end before lowering the
 * flag again. Each run holds the worker's named mutex for its whole length.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace RalveLix
{
    class JobWorkFlow : IDisposable
    {
        public string Name { get { return name; } }
        string name = string.Empty;

        DispatcherTimer timer = null;
        Thread internalThread = null;
        object parameters = null;

        ICronJobWorker worker;
        public JobWorkFlow(ICronJobWorker worker)
        {
            this.name = worker.Name;
            this.worker = worker;
            // A DispatcherTimer raises Tick on the dispatcher of the thread that creates it, so
            // Timer_Tick runs there.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(worker.FrequencyInSeconds);
            timer.Tick += Timer_Tick;
            worker.JobLog(string.Format("Initialized with frequency: {0}", worker.FrequencyInSeconds));
        }

        public bool IsAlive()
        {
            if (null != internalThread)
            {
                return internalThread.IsAlive;
            }
            return false;
        }

        public void Start(object parameters)
        {
            if (!worker.IsReadyToStart(parameters))
            {
                return; ;
            }
            this.parameters = parameters;   // store for later use
            timer.Start();

            // Runs the first tick synchronously instead of waiting a full interval.
            if (worker.ExecuteImmediately)
            {
                Timer_Tick(null, null);
            }
            worker.JobLog(string.Format("Switch ON"));
        }

        private void WaitWithoutBlock()
        {
            Thread stoppingThread = internalThread;
            if (null != stoppingThread)
            {
                stoppingThread.Join();
                // A tick may have started a new run meanwhile; only the joined thread is cleared.
                Interlocked.CompareExchange(ref internalThread, null, stoppingThread);
                worker.JobLog(string.Format("Stopped."));
            }
        }

        /// <summary>
        /// Being async void, Stop returns to its caller at the await; the flag is reset and the
        /// status message disposed only after the run ends.
        /// </summary>
        public async void Stop()
        {
            if (null != timer && timer.IsEnabled)
            {
                timer.Stop();
            }

            if (null != internalThread && internalThread.IsAlive)
            {
                using (StatusBarMsg msg = new StatusBarMsg(true))
                {
                    msg.Message(string.Format("Stopping."));
                    // The worker is expected to poll this flag; the Join below runs on a pool
                    // thread so the calling thread keeps running.
                    worker.ShouldIStop = true;
                    // wait for actual task to complete
                    await System.Threading.Tasks.Task.Run(() => WaitWithoutBlock());
                    worker.ShouldIStop = false;
                }
            }
            worker.JobLog(string.Format("Switch OFF"));
        }

        private void DoStuffWrapper(object parameters)
        {
            // The mutex is held until DoStuff and the dispatcher loop finish, so jobs naming the
            // same mutex run one at a time; an empty name takes no lock.
            using (MyMutex myMutex = new MyMutex(worker.MutexToWaitOn))
            {
                try
                {
                    
                    worker.DoStuff(parameters);
                    // CurrentDispatcher creates a dispatcher for this worker thread; queuing
                    // shutdown and then calling Run pumps its queue until the shutdown runs, so
                    // the thread can end.
                    Dispatcher dispatch = System.Windows.Threading.Dispatcher.CurrentDispatcher;
                    dispatch.BeginInvokeShutdown(DispatcherPriority.Normal);
                    System.Windows.Threading.Dispatcher.Run();
                }
                catch (ThreadAbortException ex)
                {
                    StaticUtil.LogException(string.Format("{0}: Failed", worker.Name), ex);
                }
                catch (Exception ex)
                {
                    StaticUtil.LogException(string.Format("{0}: Failed", worker.Name), ex);
                }
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (null != this.internalThread && this.internalThread.IsAlive)
            {
                worker.JobLog(string.Format("Already running."));
                return;
            }
            if (null != internalThread)
            {
                // The previous thread has already ended here, so Join returns at once.
                internalThread.Join();
                internalThread = null;
            }
            internalThread = new Thread(this.DoStuffWrapper);
            internalThread.Start(this.parameters);
        }

        public void Dispose()
        {
            // Stop is not awaited, so Disposed. may be logged while a run is still stopping.
            this.Stop();
            worker.JobLog(string.Format("Disposed."));
        }
    }
}
