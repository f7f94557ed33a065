namespace RalveLix
{
    /// <summary>
    /// Base for scheduled jobs, holding their schedule settings. executeImmediately is not a
    /// constructor parameter, so only subclasses can set it.
    /// </summary>
    public class ParentJobClass
    {
        public int Occurrence { get { return occurrence; } }
        public int FrequencyInSeconds { get { return frequencyInSeconds; } }
        public bool ExecuteImmediately { get { return executeImmediately; } }
        /// <summary>
        /// A plain flag here. OrganizePhotosJob hides it with its own property that also stops its
        /// index.
        /// </summary>
        public bool ShouldIStop { get { return shouldIStop; } set { shouldIStop = value;
        } }
        protected string name;
        public string Name { get { return name; } }
        protected bool shouldIStop = false;
        protected int frequencyInSeconds = 60;
        protected int occurrence = 1;
        protected bool executeImmediately = false;
        public string MutexToWaitOn { get { return mutexToWaitOn; } }
        protected string mutexToWaitOn = string.Empty;
        
        public ParentJobClass(string name, int frequencyInSeconds, int occurrence, string mutexToWaitOn)
        {
            this.name = name;
            this.frequencyInSeconds = frequencyInSeconds;
            this.occurrence = occurrence;
            this.mutexToWaitOn = mutexToWaitOn;
        }

        public void JobLog(string message)
        {
            // Messages are prefixed with the job name and sent only to the debug log.
            string newMessage = string.Format("{0}: {1}", name, message);
            StaticUtil.SendDebugLog(newMessage);
        }
    }
}
