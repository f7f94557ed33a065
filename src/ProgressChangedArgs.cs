using System;

namespace RalveLix
{
    /// <summary>
    /// Carries the status text of StatusBarMsg.StatusChanged.
    /// </summary>
    public class ProgressChangedArgs : EventArgs
    {
        public string Progress { get { return progress; } }
        string progress = string.Empty;

        public ProgressChangedArgs(string progress)
        {
            this.progress = progress;
        }
    }
}
