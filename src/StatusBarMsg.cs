using System;

namespace RalveLix
{
    /// <summary>
    /// Each Message raises StatusChanged with its text, which Window1 shows in its Status label.
    /// Created with true, disposing it clears the status; with false the last message stays.
    /// </summary>
    public class StatusBarMsg : IDisposable
    {
        public static event EventHandler<ProgressChangedArgs> StatusChanged;

        bool clearOnDispose = false;

        public StatusBarMsg(bool clearOnDispose)
        {
            this.clearOnDispose = clearOnDispose;
        }

        public void Message(string message)
        {
            EventHandler<ProgressChangedArgs> handler = StatusChanged;
            if (null != handler)
            {
                handler(this, new ProgressChangedArgs(message));
            }
        }

        public void Dispose()
        {
            if (clearOnDispose)
            {
                Message(string.Empty);
            }
        }
    }
}
