/*
 * Emails photos from an indexed photo shelf to each configured address on a schedule, as a cron
 * job worker. DoStuff splits the address list and, for each valid address, runs the welcome step,
 * the daily anniversary-photo step and the album step in that order. Each step keeps its
 * timestamps in a per-address setting file read through FileBasedDB. Album and photo picks are
 * recorded in per-address history files so the same album or photo is not picked twice.
 * EmailSurprise builds and sends the mail, then deletes the resized copies. Many loops poll
 * ShouldIStop so a cancelled job ends early.
 */
using RalveLix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace RalveLix
{
    public class SendPhotosJob : ParentJobClass, ICronJobWorker
    {
        /// <summary>
        /// Key is the default interval in minutes, written to new setting files and used for album
        /// eligibility; Value is shown in the welcome text.
        /// </summary>
        public static KeyValuePair<int, string> DefaultIntervalInMinutes = StaticUtil.ConvertNobToInterval(GlobalCache.DefaultSpeed);
        /// <summary>
        /// Target width passed to ResizeImage for every photo sent.
        /// </summary>
        public static double width = 640.0;
        /// <summary>
        /// Captured when the type is initialized; serves as the last-sent time when a setting file
        /// has no LastSent value.
        /// </summary>
        public static DateTime TimeOfLastSurprise = DateTime.Now;
        public static int DefaultPictureCount = 1;

        public SendPhotosJob(string name, int frequencyInSeconds, int occurrence,
                             string mutexToWaitOn)
            : base(name, frequencyInSeconds, occurrence, mutexToWaitOn)
        {
        }
        /// <summary>
        /// Ready only when at least one destination address is configured; the parameter must be an
        /// InMemoryData.
        /// </summary>
        public bool IsReadyToStart(object parameter)
        {
            InMemoryData data = (InMemoryData)parameter;

            if (!string.IsNullOrEmpty(data.userSettings.emailsToSend))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        void ICronJobWorker.DoStuff(object parameters)
        {
            InMemoryData data = (InMemoryData)parameters;

            string list = data.userSettings.emailsToSend;

            // Addresses are separated by ';'; after NormalizeArray, empty or invalid entries are
            // skipped.
            string[] emiaList = list.Split(';');
            emiaList = StaticUtil.NormalizeArray(emiaList);
            foreach (string email in emiaList)
            {
                if (!string.IsNullOrEmpty(email) && StaticUtil.IsValidEmail(email))
                {
                    // Welcome runs first because it creates the setting file that the next two
                    // steps read.
                    SendWelcomeEmailIfEligible(data, email);
                    SendDailySurpriseIfEligible(data, email);
                    SendAlbumIfEligible(data, email);
                }
            }
        }
        /// <summary>
        /// Creates or overwrites the per-address settings. Backdating both timestamps by one day
        /// makes the anniversary step due at once (1 day &gt;= 1.0) and gives the album step a full
        /// day of elapsed time to count intervals over.
        /// </summary>
        private void InitSettings(InMemoryData data, string emailToSendTo)
        {
            string settingfile = data.globalCache.rootSettingFolder + emailToSendTo + ".txt";

            FileBasedDB runningDb = new FileBasedDB(settingfile);

            runningDb.Write("IntervalInMinutes", SendPhotosJob.DefaultIntervalInMinutes.Key.ToString());
            runningDb.Write("LastSent", DateTime.Now.AddDays(-1.0).ToString());
            runningDb.Write("LastSurpriseSent", DateTime.Now.AddDays(-1.0).ToString());
        }
        /// <summary>
        /// An existing setting file marks the address as already welcomed. Otherwise the welcome
        /// goes to the address plus one fixed extra address, and InitSettings then creates the file
        /// so the welcome is not sent again.
        /// </summary>
        private void SendWelcomeEmailIfEligible(InMemoryData data, string emailToSendTo)
        {
            string settingfile = data.globalCache.rootSettingFolder + emailToSendTo + ".txt";
            if (File.Exists(settingfile))
                return;

            StaticUtil.EmailToUser(emailToSendTo + ";hello@photomail.example",
                        Messages.SubjectWelcomeMessage,
                        string.Format(Messages.WelcomeMessage, GlobalCache.DefaultSpeed, StaticUtil.ConvertNobToInterval(GlobalCache.DefaultSpeed).Value), new StaticUtil.IfShouldIStop(IfShouldIStopLocal));
            InitSettings(data, emailToSendTo);
        }
        /// <summary>
        /// Counts how many whole per-address intervals fit in the time since LastSent; the caller
        /// sends that many albums to catch up on missed runs. Logs and returns 0 when the interval
        /// or LastSent is missing.
        /// </summary>
        private int HowManyTimesForLaptopUsers(InMemoryData data, string emailToSendto)
        {
            string settingfile = data.globalCache.rootSettingFolder + emailToSendto + ".txt";
            FileBasedDB runningDb = new FileBasedDB(settingfile);

            int howManyTimesForLaptops = 0;

            int running = runningDb.ReadInt("IntervalInMinutes");
            if (running == 0)
            {
                StaticUtil.SendLog("Setting file messed up. Please delete setting file and re-run.");
                return 0;
            }

            DateTime? lastSent = runningDb.ReadDateTime("LastSent");

            if (!lastSent.HasValue)
            {
                StaticUtil.SendLog("Setting file messed up. Please delete setting file and re-run.");
                return 0;
            }

            TimeSpan elapsed = DateTime.Now - lastSent.Value;

            // The cast applies to TotalMinutes before the integer division, so partial intervals
            // are dropped: 1439.9 minutes over an interval of 360 becomes 1439 / 360 = 3.
            howManyTimesForLaptops = (int)elapsed.TotalMinutes / running;

            return howManyTimesForLaptops;
        }
        /// <summary>
        /// Sends at most one anniversary photo per day per address.
        /// </summary>
        private void SendDailySurpriseIfEligible(InMemoryData data, string emailToSendTo)
        {
            string settingfile = data.globalCache.rootSettingFolder + emailToSendTo + ".txt";
            FileBasedDB runningDb = new FileBasedDB(settingfile);

            // A missing LastSurpriseSent rebuilds the settings and skips this run; the rebuilt
            // value is one day back, so the next run is due.
            if (!runningDb.ReadDateTime("LastSurpriseSent").HasValue)
            {
                StaticUtil.SendLog("Setting file messed up. Please delete setting file and re-run.");
                InitSettings(data, emailToSendTo);
                return;
            }

            TimeSpan lastSurpriseAgo = DateTime.Now - runningDb.ReadDateTime("LastSurpriseSent").Value;
            // Due once a full day has passed since the last anniversary photo; for example, 23.5
            // hours gives 0.98 and waits.
            if (lastSurpriseAgo.TotalDays >= 1.0)
            {
                string albumLocation = string.Empty;
                int yearsOld = -1;
                Dictionary<string, string> fileList = SelectASurprisePhoto(data, emailToSendTo, ref yearsOld, ref albumLocation);
                if (fileList.Count() > 0)
                {
                    // The subject template receives yearsOld, the age in years of the matched
                    // album date.
                    bool success = EmailSurprise(data, emailToSendTo, fileList, string.Format(Messages.SubjectPleaseTagPicture, yearsOld), albumLocation, 1, false);
                    // The timestamp moves only after a successful send, so a failed send or an
                    // empty pick is retried on the next run.
                    if (success)
                    {
                        runningDb.Write("LastSurpriseSent", DateTime.Now.ToString());
                    }
                }
                else
                {
                }
            }
        }
        /// <summary>
        /// Decides whether albums are due for this address and, if so, sends one album per whole
        /// interval missed.
        /// </summary>
        public void SendAlbumIfEligible(InMemoryData data, string emailToSendTo)
        {
            // Eligibility uses the static default interval, while the number of albums uses the
            // per-address IntervalInMinutes read in HowManyTimesForLaptopUsers.
            int minuteInterval = DefaultIntervalInMinutes.Key;
            DateTime lastSurpriseAgo = TimeOfLastSurprise;
            string settingfile = data.globalCache.rootSettingFolder + emailToSendTo + ".txt";
            FileBasedDB runningDb = new FileBasedDB(settingfile);

            int running = runningDb.ReadInt("IntervalInMinutes");
            // Without LastSent the settings are rebuilt, and the fallback TimeOfLastSurprise is
            // used for this run's eligibility check.
            if (runningDb.ReadDateTime("LastSent").HasValue)
            {
                lastSurpriseAgo = runningDb.ReadDateTime("LastSent").Value;
            }
            else
            {
                InitSettings(data, emailToSendTo);
            }
            // On success the helper sets lastSurpriseAgo to now, and that value is stored as
            // LastSent after the sends below.
            if (!IfEligibleToSendSurprise(data, emailToSendTo, minuteInterval, ref lastSurpriseAgo))
            {
                return;
            }

            // LastSent is read from the file before it is overwritten, so the count covers the
            // whole gap. The count can be 0, in which case nothing is sent but LastSent still
            // moves to now.
            int howManyTimes = HowManyTimesForLaptopUsers(data, emailToSendTo);
            for (int i = 0; i < howManyTimes; i++)
            {
                SendAlbum(data, emailToSendTo);
            }
            runningDb.Write("LastSent", lastSurpriseAgo.ToString());
        }
        /// <summary>
        /// Prefers albums that pass the hint filter, then falls back to any unvisited album. When
        /// neither is left, it deletes the album history so the next call starts over, and returns
        /// false for this call.
        /// </summary>
        private bool SendAlbum(InMemoryData data, string emailToSendTo)
        {
            bool success = false;
            string folderID = string.Empty;
            string[] fileList = PickMostRecentQualifiedAlbum(data, emailToSendTo, data.userSettings.folderFinal, ref folderID, true);

            if (fileList.Count() > 0)
            {
                // Up to DefaultAlbumPictureCount photos are resized and mailed; fileList.Length is
                // reported as the album size.
                Dictionary<string, string> fileToSend = RandomPicsFromFolder(fileList, GlobalCache.DefaultAlbumPictureCount, folderID);
                if (fileToSend.Count() > 0)
                {
                    success = EmailSurprise(data, emailToSendTo, fileToSend,
                                Messages.SubjectPleaseTagFolder, folderID, fileList.Length, true);
                }
            }
            else
            {
                fileList = PickMostRecentQualifiedAlbum(data, emailToSendTo, data.userSettings.folderFinal, ref folderID, false);
                if (fileList.Count() > 0)
                {
                    Dictionary<string, string> fileToSend = RandomPicsFromFolder(fileList, GlobalCache.DefaultAlbumPictureCount, folderID);
                    if (fileToSend.Count() > 0)
                    {
                        success = EmailSurprise(data, emailToSendTo, fileToSend,
                                    Messages.SubjectPleaseTagFolder, folderID, fileList.Length, true);
                    }
                }
                else
                {
                    StaticUtil.SendLog(Messages.SubjectWowAllFoldersDonw);
                    try
                    {
                        StaticUtil.SendLog("All indexed albums are visited, restarting from the top again.");

                        string historyFile = data.globalCache.rootHistoryFolder + emailToSendTo + ".History.txt";
                        // Removing this file also affects IsFirstTime, which then depends only on
                        // whether the anniversary history exists.
                        File.Delete(historyFile);
                        success = false;
                    }
                    catch (Exception)
                    {
                        StaticUtil.SendLog("Error - Can not delete history file.");
                    }
                }
            }

            return success;
        }
        /// <summary>
        /// Adapter that hands the job's ShouldIStop flag to StaticUtil methods taking an
        /// IfShouldIStop delegate.
        /// </summary>
        public bool IfShouldIStopLocal()
        {
            return ShouldIStop;
        }
        /// <summary>
        /// Returns resized copies keyed by their new path, each mapped to "folderHash=pathHash",
        /// the value format EmailSurprise splits on '='.
        /// </summary>
        public Dictionary<string, string> RandomPicsFromFolder(string[] fileList, int picCount, string hashOfFolderPath)
        {
            Dictionary<string, string> retList = new Dictionary<string, string>();
            if (fileList.Length == 0)
            {
                return retList;
            }

            // Small folders (at most picCount + 3 files) send their first picCount files in order
            // rather than random ones; for example, with picCount 5, a folder of 8 files sends
            // files 0 to 4, while a folder of 9 goes to the random branch.
            if (fileList.Length <= picCount + 3)
            {
                int filesToCopy = fileList.Length < picCount ? fileList.Length : picCount;
                for (int i = 0; i < filesToCopy; i++)
                {
                    string hashOfPath = string.Empty;
                    string newFileWithPath = StaticUtil.ResizeImage(SendPhotosJob.width, fileList[i], ref hashOfPath);
                    if (!string.IsNullOrEmpty(newFileWithPath))
                    {
                        if (!retList.ContainsKey(newFileWithPath))
                            retList.Add(newFileWithPath, hashOfFolderPath + "=" + hashOfPath);
                        else
                        {
                        }
                    }
                }
            }
            else
            {
                // Seeded from a new Guid so runs started close together get different sequences.
                Random randomizer = new Random(Guid.NewGuid().GetHashCode());


                int filesToPick = fileList.Length > picCount ? picCount : fileList.Length;
                HashSet<int> drawnIndexes = new HashSet<int>();
                // Draws until enough distinct resized files exist; a file that fails to resize or
                // repeats costs another draw. Once every file has been drawn, what was resized is
                // all there is, and cancellation also ends the draws.
                while (retList.Count() < filesToPick && drawnIndexes.Count < fileList.Length)
                {
                    if (ShouldIStop)
                        return new Dictionary<string, string>();

                    int randomIndex = randomizer.Next(0, fileList.Length);
                    drawnIndexes.Add(randomIndex);
                    string hashOfPath = string.Empty;
                    string newFileWithPath = StaticUtil.ResizeImage(SendPhotosJob.width, fileList[randomIndex], ref hashOfPath);
                    if (!string.IsNullOrEmpty(newFileWithPath))
                    {
                        if (!retList.ContainsKey(newFileWithPath))
                            retList.Add(newFileWithPath, hashOfFolderPath + "=" + hashOfPath);
                        else
                        {
                        }
                    }
                }
            }
            return retList;
        }
        /// <summary>
        /// Walks the shelf index from its last entry backward and returns the .jpg files of the
        /// first album that is not in this address's history, exists with at least one .jpg, and is
        /// not a special folder. When ignoreThoseWithoutHints is true, the album must also be one
        /// for which DoesFolderContainsHint returns false. Returns an empty array when no album
        /// qualifies.
        /// </summary>
        private string[] PickMostRecentQualifiedAlbum(InMemoryData data, string email, string folder, ref string folderID, bool ignoreThoseWithoutHints)

        {
            var list = FolderIndex.LoadShelfIndex(data.userSettings.folderFinal);

            if (list.Count() <= 0)
            {
                return new string[0];
            }

            string historyText = string.Empty;
            string[] historyList = new string[3000];
            Dictionary<string, string> dictHistoryList = new Dictionary<string, string>();

            string historyFile = data.globalCache.rootHistoryFolder + email + ".History.txt";

            if (File.Exists(historyFile))
            {
                historyText = File.ReadAllText(historyFile);
                historyList = historyText.Split(';');
                historyList = (from x in historyList
                               where !string.IsNullOrEmpty(x)
                               select x).ToArray();
                dictHistoryList = historyList.ToDictionary(key => key.ToLower(), value => value.ToLower());
            }

            foreach (KeyValuePair<DateTime, FolderDetails> pair in list.Reverse())
            {
                DateToPathHelper helper = new DateToPathHelper(pair.Key, data);
                string fileWithPath = helper.GetFolderParentPath() + pair.Value.ActualFolderName;
                folderID = pair.Value.ActualFolderName;
                string keyForHistory = folderID.ToLower() + "=" + fileWithPath.ToLower();

                if (dictHistoryList.ContainsKey(keyForHistory))
                    continue;

                if (!Directory.Exists(fileWithPath) || Directory.GetFiles(fileWithPath, "*.jpg").Length == 0)
                {
                    continue;
                }
                if (StaticUtil.IsSpecialFolder(data.userSettings.folderFinal, fileWithPath))
                {
                    continue;
                }
                if (ignoreThoseWithoutHints)
                {
                    if (DateToPathHelper.DoesFolderContainsHint(pair.Value.ActualFolderName))
                    {
                        StaticUtil.SendDebugLog(string.Format("Ignoring album: {0}", fileWithPath));
                        continue;
                    }
                }

                // The album is recorded before its files are returned, so it counts as visited
                // even if a later resize or send fails.
                File.AppendAllText(historyFile, ";" + keyForHistory);

                return Directory.GetFiles(fileWithPath, "*.jpg");
            }

            return new string[0];
        }
        /// <summary>
        /// Sends one HTML mail with the given resized files attached, then deletes those files.
        /// Returns false when cancelled before the send or when sending throws, and in those cases
        /// the files stay in place.
        /// </summary>
        public bool EmailSurprise(InMemoryData data, string emailToSendTo, Dictionary<string, string> flieList,
                                  string emailSubject, string albumName, int picCountInAlbum, bool isAlbum)
        {
            using (SmtpClient SmtpServer = new SmtpClient())
            {
                StatusBarMsg msgs = new StatusBarMsg(false);

                if (flieList.Count() > 1)
                {
                    msgs.Message(string.Format("Sending photos to tag"));
                }
                else
                {
                    msgs.Message(string.Format("Sending surprise photo."));
                }

                string mailBody;

                // Port 587 with EnableSsl uses STARTTLS; Timeout is in milliseconds, so 120 * 1000
                // is 2 minutes.
                SmtpServer.Port = 587;
                SmtpServer.Host = GlobalCache.smtpServer;
                SmtpServer.EnableSsl = true;
                SmtpServer.Timeout = 120 * 1000;

                SmtpServer.DeliveryMethod = SmtpDeliveryMethod.Network;
                SmtpServer.UseDefaultCredentials = false;
                SmtpServer.Credentials = new NetworkCredential(GlobalCache.smtpUser, GlobalCache.smtpPassword);

                // The part before '=' in the first entry's value, the folder hash, is appended to
                // the subject later.
                string[] tmpToken = flieList[flieList.ElementAt(0).Key].Split('=');

                string allTags = string.Empty;
                foreach (KeyValuePair<string, string> pair in flieList)
                {
                    if (this.ShouldIStop)
                        return false;
                    // Each value is "folderHash=pathHash", and the path hashes are joined with ';'
                    // before NormalizeForTags; for example, "a1=p1" and "a1=p2" give ";p1;p2".
                    string[] token = pair.Value.Split('=');

                    allTags += ";" + token[1];
                }

                allTags = StaticUtil.NormalizeForTags(allTags);

                if (isAlbum)
                {
                    string subjectLabel = string.Empty;

                    subjectLabel = Messages.MessageTAGAlbum;
                    // When any tags remain they are bolded and prefixed with
                    // MessageAlreadyFoundTagsAlbum; the album template takes the album name, the
                    // album size, the attached count and this text.
                    if (!string.IsNullOrEmpty(allTags))
                    {
                        allTags = "<b>" + allTags + "</b></p>";
                        allTags = Messages.MessageAlreadyFoundTagsAlbum + allTags;
                        mailBody = string.Format(subjectLabel, albumName, picCountInAlbum, flieList.Count(), allTags);
                    }
                    else
                    {
                        allTags = string.Empty;
                        mailBody = string.Format(subjectLabel, albumName, picCountInAlbum, flieList.Count(), allTags);
                    }
                }
                else
                {
                    // Single photos use MessageTAGPhoto with the album location and the same tag
                    // text.
                    if (!string.IsNullOrEmpty(allTags))
                    {
                        allTags = "<b>" + allTags + "</b></p>";
                        allTags = Messages.MessageAlreadyFoundTagsAlbum + allTags;
                        mailBody = string.Format(Messages.MessageTAGPhoto, albumName, allTags);
                    }
                    else
                    {
                        allTags = string.Empty;
                        mailBody = string.Format(Messages.MessageTAGPhoto, albumName, allTags);
                    }
                }

                // The first address is added unconditionally; later ones are added when non-empty,
                // and the index check keeps the first from being added twice.
                string[] sendToList = emailToSendTo.Split(';');
                string tempEmailSubject = emailSubject;

                emailSubject += string.Format(" {0} ({1})", tmpToken[0], GlobalCache.SendersKey);
                try
                {
                    using (MailMessage mail = new MailMessage())
                    {
                        mailBody += "<br>" + Messages.MessageSignature;
                        mail.From = new MailAddress(GlobalCache.FromEmail);

                        mail.To.Add(sendToList[0]);

                        mail.IsBodyHtml = true;
                        int index = 0;

                        foreach (string email in sendToList)
                        {
                            if (this.ShouldIStop)
                            {
                                base.JobLog("Email attachment operation cancelled.");
                                return false;
                            }
                            if (index == 0)
                            {
                                index++;
                            }
                            else if (!string.IsNullOrEmpty(email))
                            {
                                mail.To.Add(email);
                            }
                        }
                        mail.Subject = emailSubject;
                        mail.Body = mailBody;

                        foreach (KeyValuePair<string, string> pair in flieList)
                        {
                            if (ShouldIStop)
                                return false;
                            System.Net.Mail.Attachment attachment;
                            // Each attachment opens a resized file; disposing the MailMessage
                            // releases them, and that happens before the deletion loop below.
                            attachment = new System.Net.Mail.Attachment(pair.Key);
                            mail.Attachments.Add(attachment);
                        }

                        mail.BodyEncoding = System.Text.Encoding.UTF8;
                        // Asks the server for a delivery status notice only on failure.
                        mail.DeliveryNotificationOptions = System.Net.Mail.DeliveryNotificationOptions.OnFailure;
                        SmtpServer.Send(mail);

                        StaticUtil.SendLog(string.Format("Emailed to: {0},  {1} pictures. Subject: {2}", emailToSendTo, flieList.Count(), tempEmailSubject));
                    }
                }
                catch (SmtpFailedRecipientException ex)
                {
                    StaticUtil.SendLog(string.Format("Couldn't send emailed to: {0},  {1} pictures. Error {2}", emailToSendTo, flieList.Count(), ex.Message));
                    return false;
                }
                catch (SmtpException ex)
                {
                    StaticUtil.SendLog(string.Format("Couldn't send emailed to: {0},  {1} pictures. Error {2}", emailToSendTo, flieList.Count(), ex.Message));
                    return false;
                }
                catch (Exception ex)
                {
                    StaticUtil.SendLog(string.Format("Couldn't send emailed to: {0},  {1} pictures. Error {2}", emailToSendTo, flieList.Count(), ex.Message));
                    return false;
                }
                finally
                {
                }
            }
            // Runs only after a successful send. A stop request here returns true because the mail
            // already went out; a missing directory is ignored, while other delete errors are
            // logged.
            foreach (KeyValuePair<string, string> pair in flieList)
            {
                if (this.ShouldIStop)
                    return true;
                try
                {
                    File.Delete(pair.Key);
                }
                catch (DirectoryNotFoundException)
                {
                }
                catch (Exception ex)
                {
                    StaticUtil.SendLog(string.Format("Can not delete resized file: {0} after sending email.", pair));
                    StaticUtil.LogException("Can not delete temp file", ex);
                }
            }

            return true;
        }
        /// <summary>
        /// Finds an album whose date shares its month and day with today or a later day this month.
        /// It then tries random photo lines from that album's index file until an unsent .jpg
        /// resizes, and returns it as a one-entry dictionary. Returns an empty dictionary when
        /// nothing qualifies or the job is stopped.
        /// </summary>
        public Dictionary<string, string> SelectASurprisePhoto(InMemoryData data, string email,
                                        ref int yearsOld, ref string albumLocation)
        {
            var list = FolderIndex.LoadShelfIndex(data.userSettings.folderFinal);

            if (list.Count() <= 0)
            {
                return new Dictionary<string, string>();
            }


            string historyText = string.Empty;
            string[] historyList = new string[3000];
            Dictionary<string, string> dictHistoryList = new Dictionary<string, string>();

            // Photo history is kept apart from the album history and, unlike it, is matched
            // case-sensitively.
            string historyFile = data.globalCache.rootHistoryFolder + email + ".FrameHistory.txt";

            if (File.Exists(historyFile))
            {
                historyText = File.ReadAllText(historyFile);
                historyList = historyText.Split(';');
                historyList = (from x in historyList
                               where !string.IsNullOrEmpty(x)
                               select x).ToArray();
                dictHistoryList = historyList.ToDictionary(key => key, value => value);
            }

            DateTime currentDate = DateTime.Now;

            int daysInCurrentMonth = DateTime.DaysInMonth(currentDate.Year, currentDate.Month);
            // For example, on the 29th of a 30-day month daysLeft is 1 and the loop checks the
            // 29th and 30th; the bound keeps the same time of day, so the last day is included.
            int daysLeftInCurrentMonth = daysInCurrentMonth - currentDate.Day;

            for (DateTime loopDate = currentDate; loopDate <= currentDate.AddDays(daysLeftInCurrentMonth); loopDate = loopDate.AddDays(1))
            {
                if (ShouldIStop)
                    return new Dictionary<string, string>();

                foreach (KeyValuePair<DateTime, FolderDetails> pair in list)
                {
                    if (ShouldIStop)
                        return new Dictionary<string, string>();
                    if (pair.Key.Month == loopDate.Month && pair.Key.Day == loopDate.Day)
                    {
                        // yearsOld and albumLocation are set before any photo is found, so after a
                        // failed search they hold the last matched entry's values.
                        yearsOld = currentDate.Year - pair.Key.Year;

                        var helper = new DateToPathHelper(pair.Key, data);

                        albumLocation = helper.GetFolderName();

                        var tmpHelper = new DateToPathHelper(pair.Key, data);
                        string indexFileWithPath = tmpHelper.GetIndexFileWithFullPath();

                        var indexFileInfo = new FileInfo(indexFileWithPath);

                        // Missing or empty index files are skipped; the short-circuit means
                        // FileInfo.Length is read only when the file exists.
                        if (!File.Exists(indexFileWithPath) || indexFileInfo.Length == 0)
                        {
                            StaticUtil.SendDebugLog(string.Format("Can not pick surprise photo. Bad or missing index: {0}, for: {1}", indexFileWithPath, pair.Key));
                            continue;
                        }

                        int totalLines = File.ReadAllLines(indexFileWithPath).Count();

                        string[] myList = null;
                        // One Random for all attempts, so attempts made in quick succession do not
                        // all draw the same line.
                        Random randomizer = new Random();

                        // Makes totalLines + 1 draws with replacement, so some lines may never be
                        // tried; for example, an index of 4 lines gets 5 draws, each from 1 to 4.
                        for (int i = 0; i <= totalLines; i++)
                        {
                            if (ShouldIStop)
                                return new Dictionary<string, string>();

                            int randomLineNumber = randomizer.Next(1, totalLines + 1);

                            // Each draw rereads the file and takes the 1-based line
                            // randomLineNumber. Fields are tab-separated: field 0 is hashed as the
                            // folder key and field 2 is the photo path.
                            string firstLine = File.ReadLines(indexFileWithPath).Skip(randomLineNumber - 1).Take(1).First();
                            myList = firstLine.Split('\t');

                            if (Path.GetExtension(myList[2].ToString().ToLower()) != ".jpg")
                                continue;

                            string hashOfFolderPath = StaticUtil.GetHashCode(myList[0].ToString().Trim());
                            string keyForHistory = hashOfFolderPath + "=" + myList[2].ToString().Trim();
                            //let us see if we have already sent this picture once. If so, skip it and get the next one.
                            if (dictHistoryList.ContainsKey(keyForHistory))
                            {
                                continue;
                            }

                            string hashOfPath = string.Empty;

                            string newFileWithPath = StaticUtil.ResizeImage(SendPhotosJob.width, myList[2].ToString(), ref hashOfPath);
                            if (!string.IsNullOrEmpty(newFileWithPath))   //resize fails sometimes
                            {
                                // Recorded only after a successful resize, so a photo that fails
                                // to resize can be drawn again later.
                                File.AppendAllText(historyFile, ";" + keyForHistory);
                                return new Dictionary<string, string> { { newFileWithPath, hashOfFolderPath + "=" + hashOfPath } };
                            }
                        }
                    }
                }
            }
            return new Dictionary<string, string>();
        }
        /// <summary>
        /// Returns true when albums are due, then sets lastSent to now for the caller to store. An
        /// interval of 0 never passes, and one below GlobalCache.MinimumInterval never passes and
        /// also triggers AdjustSpeed for the address.
        /// </summary>
        private bool IfEligibleToSendSurprise(InMemoryData data, string email, int intervalInMinutes,
                                              ref DateTime lastSent)
        {
            if (ShouldIStop)
                return false;
            if (intervalInMinutes == 0)
                return false;
            else if (intervalInMinutes < GlobalCache.MinimumInterval)
            {
                StaticUtil.SendLog("Sorry can't manually set interval less than 360. Which is four times a day.");
                StaticUtil.AdjustSpeed(data, email, "faster", new StaticUtil.IfShouldIStop(IfShouldIStopLocal));

                return false;
            }

            TimeSpan spanSinceLastSent = DateTime.Now - lastSent;

            // A first-time address skips the interval check, so its first album goes out on the
            // first eligible run.
            if (!IsFirstTime(data, email))
            {
                if (spanSinceLastSent.TotalMinutes < intervalInMinutes)
                {
                    return false;
                }
            }
            else
            {
                StaticUtil.SendLog("Sending first TAG-email");
            }

            lastSent = DateTime.Now;
            return true;
        }
        /// <summary>
        /// True only while neither the album history nor the anniversary history exists for the
        /// address.
        /// </summary>
        private bool IsFirstTime(InMemoryData data, string email)
        {
            string settingfile = data.globalCache.rootHistoryFolder + email + ".History.txt";
            string historyFile = data.globalCache.rootHistoryFolder + email + ".FrameHistory.txt";

            return (!File.Exists(settingfile) && !File.Exists(historyFile));
        }
    }
}
