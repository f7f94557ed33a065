using System;
using System.Linq;
using System.Net;
using System.IO;
using System.Diagnostics;
namespace RalveLix
{
    class AutoUpdateJob : ParentJobClass, ICronJobWorker
    {
        static string checkForUpdateURL;
        /// <summary>
        /// Each read builds a new URL with a fresh random query value so that caches never return
        /// an old answer. It also overwrites the static field, which only ever holds the last URL
        /// built.
        /// </summary>
        public static string CheckForUpdateURL { get {
                //We are doing it to bypass cache
                var random = new Random();
                int nextRandomNumber = random.Next();
                checkForUpdateURL = "http://downloads.example/builds/chk.php?v=" + nextRandomNumber.ToString();
                return checkForUpdateURL;
            } }
        public static event EventHandler<EventArgs> ShutdownEvent;
        public static event EventHandler<EventArgs> ShowUpdateAvailableEvent;
        public bool IsReadyToStart(object parameter)
        {
            return true;
        }

        public AutoUpdateJob(string name, int frequencyInSeconds, int occurrence, string mutexToWaitOn)
            : base(name, frequencyInSeconds, occurrence, mutexToWaitOn)
        {
        }
        /// <summary>
        /// One random value is shared by both download URLs of a run. TestMode chooses which
        /// application build is fetched; the update module URL is the same in both modes.
        /// </summary>
        void ICronJobWorker.DoStuff(object parameter)
        {
            //We are doing it to bypass cache
            var random = new Random();
            int nextRandomNumber = random.Next();
            InMemoryData data = (InMemoryData)parameter;
            if (data.globalCache.TestMode)
            {
                UpdateIfAvailable(data, CheckForUpdateURL, "https://downloads.example/builds/garsaLinTest.exe?v=" + nextRandomNumber.ToString(),
                                         "https://downloads.example/builds/UpdateModule.exe?v=" + nextRandomNumber.ToString());
            }
            else
            {
                UpdateIfAvailable(data, CheckForUpdateURL, "https://downloads.example/builds/garsaLin.exe?v=" + nextRandomNumber.ToString(),
                                          "https://downloads.example/builds/UpdateModule.exe?v=" + nextRandomNumber.ToString());
            }
        }
        /// <summary>
        /// The steps run in a fixed order: check the version, refuse a major upgrade, honour the
        /// user setting, download, ask the module whether it is ready, start it, then shut down.
        /// Every early exit except "not available" raises ShowUpdateAvailableEvent, so the user is
        /// still told a newer version exists.
        /// </summary>
        public void UpdateIfAvailable(InMemoryData data, string url, string appUrl, string updateModuleUrl)
        {
            using (var bar = new StatusBarMsg(false))
            {
                string downloadedApplicationExeName = "garsaLinDownloaded.exe";
                string downloadedUpdateModuleExeName = "UpdateModule.exe";
                JobLog("Checking for updates.");
                bool autoUpdatePossible=true;
                if (!IfUpdateAvailable(data, url, ref autoUpdatePossible))
                {
                    StaticUtil.SendDebugLog(@"Checked for update, not available...");
                    return;
                }
                //Check for if auto update is possible
                if (!autoUpdatePossible)
                {
                    StaticUtil.SendLog(@"Auto update not possible as it's a major upgrade. Please download new version manually from www.downloads.example");
                    if (null != ShowUpdateAvailableEvent)
                    {
                        ShowUpdateAvailableEvent(this, new EventArgs());
                    }
                    return;
                }
                if (!data.userSettings.AutoUpdate)
                {
                    StaticUtil.SendLog(@"Auto update not selected by user.");
                    //Force auto update is on user setting
                    if (null != ShowUpdateAvailableEvent)
                    {
                        ShowUpdateAvailableEvent(this, new EventArgs());
                    }
                    return;
                }
                using (var client = new WebClient())
                {
                    try
                    {
                        // Both files go to relative paths, so they land in the process working
                        // directory and replace any earlier download. Any failure of either
                        // download ends here.
                        client.DownloadFile(appUrl, @".\" + downloadedApplicationExeName);
                        client.DownloadFile(updateModuleUrl, @".\" + downloadedUpdateModuleExeName);
                    }
                    catch
                    {
                        StaticUtil.SendLog(@"Can not auto update at 'Program Files' folder. If you want auto update to work - Either run garsaLin as administrator, or install garsaLin outside of Program File folder. Or manually upgrade garsaLin by downloading from www.downloads.example");
                        if (null != ShowUpdateAvailableEvent)
                        {
                            ShowUpdateAvailableEvent(this, new EventArgs());
                        }
                        return;
                    }
                }
                bar.Message("Updates available.");
                //If update module says ready - then only start updater and shutdown current running application
                var startInfo = new ProcessStartInfo();
                // Set the file name of the external program.
                startInfo.FileName = @".\" + downloadedUpdateModuleExeName;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.Arguments = "Ready?";
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                startInfo.RedirectStandardOutput = true;
                // Start the process.
                using (var process = Process.Start(startInfo))
                {
                    // The module is given at most 3000 ms to answer "Ready?". It is killed if it
                    // is still running, and whatever it wrote before that is read.
                    process.WaitForExit(3000);
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }
                    var result = process.StandardOutput.ReadToEnd();
                    // The match is exact, with no trimming. Output with a trailing newline or
                    // other extra text counts as not ready.
                    if (result == "Yes ready :)")
                    {
                        StaticUtil.SendLog(@"Auto update possible.");
                        // The same start info is reused with no arguments, to run the module for
                        // real. It is not waited on; disposing it only releases the Process
                        // object.
                        startInfo.Arguments = string.Empty;
                        using (var anotherProcess = Process.Start(startInfo))
                        {
                        }
                    }
                    else
                    {
                        StaticUtil.SendLog(@"Auto update not possible.");
                        if (null != ShowUpdateAvailableEvent)
                        {
                            ShowUpdateAvailableEvent(this, new EventArgs());
                        }
                        return;
                    }
                }
                StaticUtil.SendLog(@"Installing newer version, then will auto start.");
                // Shutdown is raised only after the updater has started, so the running
                // application steps aside for it.
                if (null != ShutdownEvent)
                {
                    ShutdownEvent(this, new EventArgs());
                }
            }
        }
        public static bool IfUpdateAvailable(InMemoryData data, string url, ref bool autoUpdatePossible)
        {
            int cmp = 0;
            string versionString = string.Empty;
            string downloadLink = string.Empty;
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(@url);
                string line;
                using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                using (Stream stream = webResponse.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream))
                {
                    line = reader.ReadToEnd();
                }
                var versionResult = line.Split(';');
                string versionStringPair = versionResult[0];
                string[] versionPair = versionStringPair.Split('=');
                versionString = versionPair[1];
                // The running version is this literal, not the assembly version.
                Version current = new Version("5.0.1.0");
                Version publicVersion = new Version(versionString);
                cmp = publicVersion.CompareTo(current);
                // If the response has no ';' part, this throws after cmp is already set. A newer
                // version is then still reported, and the major-version check below is skipped.
                downloadLink = versionResult[1];
                autoUpdatePossible = true;
                if (publicVersion.Major > current.Major)
                {
                    autoUpdatePossible = false;
                    //No way to update if major upgrade happens
                }
            }
            catch (Exception e)
            {
                StaticUtil.SendLog(string.Format("Couldn't check for update. Error: {0}", e.Message));
            }
            if (cmp > 0)
            {
                StaticUtil.SendLog(string.Format("Newer version available: {0}, {1}", versionString, downloadLink));
            }
            if (data != null && data.globalCache.TestMode)
            {
                // TestMode reports an update even when the check failed or found nothing newer.
                cmp = 1;
            }
            return (cmp > 0) ? true : false;
        }
    }
}
