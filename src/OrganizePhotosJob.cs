using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;

namespace RalveLix
{
    class OrganizePhotosJob : ParentJobClass, ICronJobWorker
    {
        public bool IsReadyToStart(object parameter)
        {
            return true;
        }
        /// <summary>
        /// This hides the base property rather than overriding it. Only a reference typed as
        /// OrganizePhotosJob passes the stop flag on to Index; setting it through ParentJobClass
        /// reaches the base field alone.
        /// </summary>
        public new bool ShouldIStop
        {
            get { return shouldIStop; }
            set
            {
                shouldIStop = value;
                Index.ShouldIStop = value;
            }
        }
        int clearCounter = 0;
        public FolderIndex Index = new FolderIndex();
        Dictionary<string, string> blockedFolders = new Dictionary<string, string>();
        public OrganizePhotosJob(string name, int frequencyInSeconds, int occurrence, bool executeImmediately, string mutexToWaitOn)
            : base(name, frequencyInSeconds, occurrence, mutexToWaitOn)
        {
            this.executeImmediately = executeImmediately;
        }
        public void Arrange(InMemoryData data)
        {
            try
            {
                if (ShouldIStop)
                {
                    return;
                }
                Thread.Sleep(250);
                clearCounter++;
                // Every 720th Arrange call empties the blocked list, so folders blocked earlier
                // are scanned again.
                if (clearCounter == 720)
                {
                    StaticUtil.SendDebugLog("Cleaning blocked folder cache.");
                    blockedFolders.Clear();
                    clearCounter = 0;
                }
                using (var bar = new StatusBarMsg(false))
                {
                    // Each watched folder gets its own batch of up to 100 files per run.
                    int batchSize = 100;
                    foreach (string dir in data.userSettings.folderList)
                    {
                        if (ShouldIStop)
                        {
                            return;
                        }
                        //Ignore output folder and it's child, even if it's in folder list, which can happen in older version..
                        if (Window1.IsFirstParentOfSecond(data.userSettings.folderFinal, dir))
                        {
                            StaticUtil.SendLog(string.Format("Skipping folder: {0}. It is child of output folder: {1}", dir, data.userSettings.folderFinal));
                            continue;
                        }
                        //Also if selected folder is parent of output folder - then skip
                        if (Window1.IsFirstParentOfSecond(dir, data.userSettings.folderFinal))
                        {
                            StaticUtil.SendLog(string.Format("Skipping folder: {0}. It is parent of output folder: {1}", dir, data.userSettings.folderFinal));
                            continue;
                        }
                        List<string> batchToProcess = new List<string>();
                        bar.Message("Scanning.");
                        PickBatchToProcess(data, dir, ref batchToProcess, batchSize);
                        if (batchToProcess.Count > 0)
                        {
                            string message = string.Format("Organizing batch of {0} files... & cleaning up folder", batchToProcess.Count);
                            StaticUtil.SendLog(message);
                        }
                        int i = 1;
                        foreach (var filename in batchToProcess)
                        {
                            if (ShouldIStop)
                            {
                                return;
                            }
                            bar.Message(string.Format("Organizing batch of {0} files.. {1}", batchToProcess.Count, (i++)));
                            bool dateIsFromDigitizedField = false;
                            DateTime when;
                            DateToPathHelper dateToPath = null;
                            try
                            {
                                // A file with no usable date is left where it is and never moved.
                                when = StaticUtil.GetEligibleDateTime(filename, ref dateIsFromDigitizedField);
                                dateToPath = new DateToPathHelper(when, data);
                            }
                            catch (Exception)
                            {
                                //Decided to not organize files if date wasn't found.. ignore the file
                                continue;
                            }
                            string hashOfFileContents = StaticUtil.HashOfFile(filename);
                            // The duplicate check comes before the move. A known hash sends the
                            // file to the duplicates area and skips the rest.
                            if (MoveToDuplicateIfAlreadyFound(data, dateToPath, filename, hashOfFileContents))
                            {
                                continue;
                            }
                            try
                            {
                                string folder = data.userSettings.folderFinal + "\\" + dateToPath.GetFolderPath();
                                string suggestedTag = StaticUtil.GetSuggestedTagsFromFolderName(Path.GetDirectoryName(filename), data.userSettings.folderList, true);
                                string movedFilePath = string.Empty;
                                if (!string.IsNullOrEmpty(suggestedTag))
                                {
                                    // The tag goes onto the day folder as "<folder>- <tag>", which
                                    // RemoveHint later strips back to the plain date folder.
                                    movedFilePath = folder.TrimEnd(new char[] { '\\' }) + "- " + suggestedTag + "\\" + Path.GetFileName(filename);
                                }
                                else
                                {
                                    movedFilePath = folder.TrimEnd(new char[] { '\\' }) + "\\" + Path.GetFileName(filename);
                                }
                                StaticUtil.EnsureMove(filename, movedFilePath, "Shelf-Move");

                                try
                                {
                                    Index.AddPictureToIndex(hashOfFileContents, when, movedFilePath);
                                }
                                catch (Exception e)
                                {
                                    StaticUtil.SendLog(string.Format("File moved but not recorded to index, error: {0}", e.Message));
                                    StaticUtil.LogException("More details", e);
                                }

                                // Auto tagging applies only to .jpg files whose date came from the
                                // digitized field, and only when the user has enabled it.
                                if (Path.GetExtension(movedFilePath).ToLower() == ".jpg" && dateIsFromDigitizedField != false
                                    && data.userSettings.ShouldAutoTAG)
                                {
                                    string autoTag = StaticUtil.DetermineAutoTAGs(when);
                                    autoTag = autoTag + ", " + StaticUtil.GetSuggestedTagsFromFolderName(Path.GetDirectoryName(filename), data.userSettings.folderList, false);
                                    StaticUtil.SetTagsWrapper(movedFilePath, string.Empty, autoTag, false);
                                }
                            }
                            catch (Exception e)
                            {
                                // Only this exact message is logged at debug level. Any other
                                // failure is logged as an exception and the batch carries on.
                                if (e.Message == "The process cannot access the file because it is being used by another process")
                                {
                                    StaticUtil.SendDebugLog(string.Format("Can not move file: {0}. Error: {1}", filename, e.Message));
                                }
                                else
                                {
                                    StaticUtil.LogException("One of the three failed - Moving or adding to Index or auto tagging", e);
                                }
                            }
                        }
                        // i is raised before any skip, so this holds whenever at least one file
                        // was reached, even if none moved.
                        if (i > 1)
                        {
                            //We have moved some files
                            bar.Message("Cleaning up empty folders..");
                            var workerThatCleansUpEmptyFolder = new Thread(DeleteEmptyFolders);
                            workerThatCleansUpEmptyFolder.Start(dir);
                            // Join makes the cleanup finish before the next watched folder is
                            // scanned.
                            workerThatCleansUpEmptyFolder.Join();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                StaticUtil.LogException("Arrange", e);
            }
        }

        /// <summary>
        /// Children are handled before their parent, so a folder emptied by deleting its subfolders
        /// is removed too. The start folder itself is never deleted.
        /// </summary>
        void processDirectory(string startLocation)
        {
            foreach (var directory in Directory.GetDirectories(startLocation))
            {
                if (ShouldIStop)
                {
                    return;
                }
                processDirectory(directory);
                if (Directory.GetFiles(directory).Length == 0 &&
                    Directory.GetDirectories(directory).Length == 0)
                {
                    // A non-recursive delete throws if something appeared in between. The throw
                    // ends the whole cleanup in DeleteEmptyFolders.
                    Directory.Delete(directory, false);
                }
            }
        }
        public void DeleteEmptyFolders(object folder)
        {
            try
            {
                string folderName = folder.ToString();
                processDirectory(folderName);
            }
            catch
            {
                StaticUtil.SendLog("Ignorable issue - can't delete empty folder.");
            }
        }
        /// <summary>
        /// Returns true whenever the hash is already indexed, even if the move failed, so the
        /// caller never reorganizes a known file.
        /// </summary>
        public bool MoveToDuplicateIfAlreadyFound(InMemoryData data, DateToPathHelper dateToPath, string filename, string hashOfFileContents)
        {
            string existingFilePath = string.Empty;
            DateTime indexedDateTime = DateTime.Now;
            if (Index.IsPictureAlreadyExist(dateToPath, hashOfFileContents, ref existingFilePath, ref indexedDateTime))
            {
                try
                {
                    //Make a duplicate entry, instead of deleting it
                    string[] tokens = existingFilePath.Split('\\');
                    // The last three folders of the existing copy (year, month, day folder) are
                    // reused under the duplicates area. A path with fewer than four segments
                    // throws and is only logged.
                    string destinationForDuplicatePath = data.userSettings.folderFinal + "\\Junk Yard\\\\Duplicates\\" +
                            tokens[tokens.Length - 4] + "\\" + tokens[tokens.Length - 3] + "\\" +
                            tokens[tokens.Length - 2] + "\\" + Path.GetFileName(filename);

                    StaticUtil.EnsureMove(filename, destinationForDuplicatePath, "Duplicate-Move");
                }
                catch (Exception e)
                {
                    StaticUtil.LogException("MoveToDuplicateIfAlreadyFound", e);
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Fills files depth-first until batchSize is reached. Only files whose date can be
        /// resolved are added, and blocked folders are skipped along with their subtrees.
        /// </summary>
        void PickBatchToProcess(InMemoryData data, string dir, ref List<string> files, int batchSize)
        {
            if (ShouldIStop)
            {
                return;
            }
            try
            {
                if (blockedFolders.ContainsKey(dir))
                {
                    return;
                }
                // This count is taken before scanning, to see whether this folder or its
                // subfolders added anything.
                int count = files.Count();
                if (files.Count() < batchSize)
                {
                    string[] unOrganizedFiles = StaticUtil.GetSupportedFiles(dir, SearchOption.TopDirectoryOnly);
                    foreach (string filename in unOrganizedFiles)
                    {
                        if (ShouldIStop)
                        {
                            return;
                        }
                        if (files.Count() >= batchSize)
                        {
                            break;
                        }
                        //First see evene if date can be found or date is eligible to consider
                        try
                        {
                            bool dateIsFromDigitizedField = false;
                            DateTime when = StaticUtil.GetEligibleDateTime(filename, ref dateIsFromDigitizedField);
                            //No need to add file, if date can't be found..
                            files.Add(filename);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    var directories = Directory.GetDirectories(dir);
                    foreach (string directory in directories)
                    {
                        PickBatchToProcess(data, directory, ref files, batchSize);
                    }
                }
                int newCount = files.Count();
                // A folder that added nothing while there was still room is blocked, so files
                // without dates are not rescanned on every run. Watched roots are never blocked.
                if (count == newCount && files.Count() < batchSize)
                {
                    if (!data.userSettings.folderList.Contains(dir))
                    {
                        //It is not a watched folder, make sure it does not get into infinite loop, if all files within has issues (like files without date)
                        //We'll keep track of files it does not pick, and keep those folders ignored in a blocked folder list..
                        //First find all blocked sub folders that are within this folder, remove those, then add the latest one, this is to avoid having to check sub folders in it
                        List<string> keysToRemove = new List<string>();
                        // Blocked subfolders are dropped first because the parent entry already
                        // covers them. This also prevents a duplicate key in Add.
                        foreach (var keyValue in blockedFolders)
                        {
                            if (keyValue.Key.ToLower().StartsWith(dir.ToLower()))
                            {
                                keysToRemove.Add(keyValue.Key);
                            }
                        }
                        foreach (var key in keysToRemove)
                        {
                            blockedFolders.Remove(key);
                        }
                        blockedFolders.Add(dir, dir);
                    }
                }
            }
            catch (Exception e)
            {
                StaticUtil.SendLog(string.Format("PickBatchToProcess Error: {0}", e.Message));
            }
        }

        void ICronJobWorker.DoStuff(object parameters)
        {
            var data = (InMemoryData)parameters;
            // Index gets the current data before each run, ahead of any lookup.
            Index.Data = data;
            Arrange(data);
        }
    }
}
