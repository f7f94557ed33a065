/*
 * Holds process-wide values as statics: display strings, timing counts, settings keys, supported
 * extensions and mail settings. It also holds per-instance root folders under the user's roaming
 * application data, which the constructor builds. Creating any instance also sets the static
 * ReplicaDB and GlobalSettingDB paths, so they stay null until the first GlobalCache is
 * constructed and then hold the values of the latest one.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;


namespace RalveLix
{
    public class GlobalCache
    {
        #region Data Members
        public static string MessageBoxTitle = "garsaLin - Message";
        public static DateTime StartingTime = DateTime.Now;
        public static Stopwatch stopWatch = new Stopwatch();
        public static string ALLTHREAD_MUTEX = "ALLTHREAD_MUTEX";
        /// <summary>
        /// Computed once at type initialization from StaticUtil's MAC address lookup, passed
        /// through HashOfString and then GetHashCode.
        /// </summary>
        public static string SendersKey = StaticUtil.GetHashCode(StaticUtil.HashOfString(StaticUtil.GetMacAddress()));
        public static string GlobalSettingKeyName_LastBackupOneDone = "LastBackupOneDone";
        public static string GlobalSettingKeyName_LastBackupTwoDone = "LastBackupTwoDone";
        public static string DefaultSpeed = "fast";
        public static int DefaultAlbumPictureCount = 6;
        public static string smtpUser = "smtp-user";
        public static string smtpPassword = "<SMTP_PASSWORD>";
        public static string smtpServer = "smtp.sendgrid.net";

        public static string popEmail = "tags@mail.example";
        public static string popPassword = "<POP_PASSWORD>";
        public static string popServer = "mail.example";



        public static string FromEmail = "GarsaLin <" + popEmail + ">";
        /// <summary>
        /// These counts are in five-second steps: 10/5 = 2, 60/5 = 12 and 3600/5 = 720.
        /// </summary>
        public static int TEN_SECONDS = 2;
        public static int ONE_MINUTE = 12;
        public static int ONE_HOUR_SECONDS = (60 * 60) / 5;
        /// <summary>
        /// 720 * 2 = 1440.
        /// </summary>
        public static int TWO_HOURS = ONE_HOUR_SECONDS * 2;
        public static int HALF_SECOND = 500;
        public static string ImageComment = "www.photos.example - Take control of your photos";

        public string rootDataFolder;
        public string rootIndexingFolder;
        public string rootHistoryFolder;
        public string rootSettingFolder;

        public static string ReplicaDB;
        public static string GlobalSettingDB;

        public static string[] needParamCommands = new string[]
        {
            "TAG:",
            "ROTATE:",
            "DELETE:"
        };

        /// <summary>
        /// A new array is returned on every read, so a caller that changes it affects no one else.
        /// </summary>
        public static string[] SupportedFileTypes
        {
            get
            {
                return new string[]{       ".jpg", ".jpeg",       ".png", ".cr2",
                    ".nef"};
            }
        }

        public static int MinimumInterval = 2; 
        #endregion
        public long currentMemoryConsumption = 0;


        public bool TestMode = false;

        public GlobalCache()
        {
            // Each root path ends with a backslash, so names are appended directly, as in
            // Settings\ plus ReplicaDB.txt.
            rootDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\garsaLin\";
            rootIndexingFolder = rootDataFolder + @"Indexes\";
            rootHistoryFolder = rootDataFolder + @"History\";
            rootSettingFolder = rootDataFolder + @"Settings\";
            ReplicaDB = rootSettingFolder + "ReplicaDB.txt";
            GlobalSettingDB = rootSettingFolder + "GlobalSettingDB.txt";
            
        }
    }

}
