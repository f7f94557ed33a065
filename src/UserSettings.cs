/*
 * Holds the user's preferences: mail recipients, watched folders, feature switches and the backup
 * source, destinations and interval.
 */
using System.Collections.Generic;

namespace RalveLix
{
    public class UserSettings
    {
        public string emailsToSend = string.Empty;
        public List<string> folderList = new List<string>();
        public string folderFinal = string.Empty;
        public bool ShouldAutoTAG = false;
        public bool AutoUpdate = true;
        public bool LaunchOnStartup = true;
        public bool EnableBackup = false;            

        public string SourcePath = string.Empty;
        public string DestinationPathOne = string.Empty;
        public string DestinationPathTwo = string.Empty;
        /// <summary>
        /// ONE_HOUR_SECONDS is 720, so the default is 720 × 24 = 17280.
        /// </summary>
        public int BackupFrequencyInSeconds = GlobalCache.ONE_HOUR_SECONDS * 24;     // every 24 hours

    }
}
