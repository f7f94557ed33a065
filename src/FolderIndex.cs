/*
 * Keeps one text index per dated folder, where each line holds a file hash, its date and its path
 * separated by tabs, and answers whether a hash is already indexed. IsPictureAlreadyExist first
 * has IsClean compare the index line count with the supported files found in folders matching the
 * date folder name. On a mismatch the index is deleted and the files are re-hashed on a separate
 * thread that the caller joins, with each entry appended through AddPictureToIndex. All index
 * reads and writes share one static lock, Data must be set before any append, and ShouldIStop
 * cancels a rebuild between files.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Globalization;


namespace RalveLix
{
    public class FolderIndex
    {
        /// <summary>
        /// Static, so index appends, counts and lookups are serialized across every FolderIndex
        /// instance and thread, including the rebuild thread.
        /// </summary>
        static object lockObject = new object();
        /// <summary>
        /// Thread entry for a rebuild; it takes the string[] as object because
        /// ParameterizedThreadStart passes a single object. Each file is filed under its own
        /// eligible date, so its entry lands in whichever index AddPictureToIndex derives from that
        /// date.
        /// </summary>
        void RebuildIndexInPart(object fileList1)
        {
            
            string[] files = (string[])fileList1;
            System.Threading.Thread.Sleep(10);
            foreach (var currentPic in files)
            {
                // Checked before every file; entries appended before the stop stay in the index
                // files.
                if (ShouldIStop)
                {
                    StaticUtil.SendLog(string.Format("Rebuilding cancelled."));
                    return;
                }
                if (string.IsNullOrEmpty(currentPic))
                {
                    continue;
                }
                // Hashing sits outside the try, so only failures of the date lookup or the append
                // are logged and skipped.
                string hash = StaticUtil.HashOfFile(currentPic);
                try
                {
                    // The flag is only needed for the ref parameter; its result is not read here.
                    bool isRandom = false;
                    DateTime eligibleDateTime = StaticUtil.GetEligibleDateTime(currentPic, ref isRandom);
                    this.AddPictureToIndex(hash, eligibleDateTime, currentPic);    // no generation
                }                
                catch (Exception)
                {                   
                    StaticUtil.SendDebugLog(string.Format("Photo with no date during indexing in clean folder. Skipping: {0}", currentPic));
                    continue;
                }
            }
        }

        /// <summary>
        /// return true when the hash is found in the index, with the stored path and date.
        /// return false, when hash not found
        /// </summary>
        public bool IsPictureAlreadyExist(DateToPathHelper dateToPath, string hash, ref string path, ref DateTime dateTime)
        {

            // IsClean deletes a mismatched index before returning false, so the rebuild below
            // appends into an empty file. When neither the index nor the file is found, or no line
            // matches, false is returned and path and dateTime are left untouched.
            if (false == IsClean(dateToPath))
            {
                string[] AllFiles = this.GetAllFilesFromThisIndex(dateToPath);

                string msg = string.Empty;
                // Messages appear only when there is something to hash; an empty list still goes
                // through the thread and finishes at once.
                if(AllFiles.Length>0)
                {
                    msg = string.Format("Rebuilding index: {0} for : {1}", dateToPath.GetIndexFileName(), dateToPath.GetFolderName());
                    StatusBarMsg statusbarmsg = new StatusBarMsg(false);
                    statusbarmsg.Message(string.Format("Rebuilding index."));
                    StaticUtil.SendLog(msg);
                }                
                // The rebuild runs on its own thread, but Join makes this call wait for it, so the
                // lookup below sees the rebuilt index.
                Thread thread = new Thread(new ParameterizedThreadStart(this.RebuildIndexInPart));
                thread.Start(AllFiles);
                thread.Join();   // waiting for thread  to complete
                thread = null;
                if (AllFiles.Length > 0)
                {
                    StaticUtil.SendLog("Rebuilding done..");
                }
            }

            // Reading under the shared lock keeps the lookup from seeing a half-written append.
            lock (lockObject)
            {
                // If index is null, that means we don't have the folder with the date. This is anyway the first copy
                // Just return false here
                if (false == File.Exists(dateToPath.GetIndexFileWithFullPath()))
                {
                   return false;
                }

                // This is a case-insensitive prefix test on the whole line, and only the first
                // matching line is used. For example, the line ab12<TAB>date<TAB>C:\pics\p.jpg
                // matches hash AB12 and yields the date from column 1 and the path from column 2.
                IEnumerable<string> matching = File.ReadLines(dateToPath.GetIndexFileWithFullPath()).Where(line => line.ToLower().StartsWith(hash.ToLower()));
                if (matching.Count() > 0)
                {
                    path = matching.First();
                    string[] parts = path.Split('\t');
                    // The date was written with its default string form in AddPictureToIndex and
                    // is parsed back with the current culture, so both steps rely on the same
                    // culture.
                    dateTime = DateTime.Parse(parts[1]);
                    path = parts[2];
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Appends one tab-separated line to the index file that DateToPathHelper derives from date
        /// and Data, so Data must be set first. The file is created when missing, and all of this
        /// happens under the shared lock.
        /// </summary>
        public void AddPictureToIndex(string hash, DateTime date, string path)
        {
            lock (lockObject)
            {
                string line = string.Format("{0}\t{1}\t{2}", hash, date, path);
                string[] allLines = new string[] { line };
                DateToPathHelper dateToPath = new DateToPathHelper(date, data);
                string dateIndexFileWithFullPath = dateToPath.GetIndexFileWithFullPath();
                if (false == File.Exists(dateIndexFileWithFullPath))
                {
                    var myfile = File.Create(dateIndexFileWithFullPath);
                    myfile.Dispose();
                }
                File.AppendAllLines(dateIndexFileWithFullPath, allLines);
            }
        }
        bool shouldIStop = false;


        /// <summary>
        /// key: date of the folder, value: details of the dated folder
        /// </summary>
        public static SortedList<DateTime, FolderDetails> LoadShelfIndex(string shelfFolder)
        {
           
            
            IEnumerable<string> subFolders;
            // Directories at every depth are scanned, so date folders nested below year folders
            // are found.
            subFolders = Directory.GetDirectories(shelfFolder, "*.*", SearchOption.AllDirectories);
            
            SortedList<DateTime, FolderDetails> folderList = new SortedList<DateTime, FolderDetails>();
            foreach (var folder in subFolders)
            {
                // The path after the shelf prefix is tested, so everything under Junk Yard is
                // skipped at any depth.
                string relativeFolder = folder.Substring(shelfFolder.Length);
                if(relativeFolder.StartsWith(@"\Junk Yard")){
                    continue;
                }
                // Folders named exactly like a month in any letter case are dropped, so MARCH is
                // skipped here. The Contains test below is case-sensitive, so a name like march
                // trip fails it.
                if (IsFolderNameIsMonthName(folder))
                {
                    continue;
                }                
                string folderName = Path.GetFileName(folder);
                bool monthExists = false;
                // A folder is kept only if its name contains a full month name as DateToPathHelper
                // writes it, in the invariant culture.
                for (int i = 1; i<=12; i++)
                {
                    string  monthFullName = CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(i);
                    if (true == folderName.Contains(monthFullName))
                    {
                        monthExists = true;
                        break;                            
                    }
                }
                if (false == monthExists)
                {
                    continue;
                }

             
                var parts = folder.Split('\\');
                string year = parts[parts.Length - 2];
                DateTime date;
                try
                {
                    // A folder whose name does not parse as a date is skipped.
                    date = DateToPathHelper.DateFromFolderName(folderName);
                }
                catch
                {
                    continue;                    
                }
                // When two folders yield the same date, the first one enumerated is kept.
                if (false == folderList.ContainsKey(date))
                {                   
                    folderList.Add(date, new FolderDetails(date, 0, folderName));
                }
            }
            return folderList;
        }

        
        /// <summary>
        /// check if the folder name is exactly a month name
        /// </summary>
        static bool IsFolderNameIsMonthName(string folderName)
        {
            // Accepts a full path and compares only its last segment.
            folderName = Path.GetFileName(folderName);
            for (int i = 1; i <= 12; i++)
            {
                string monthFullName = CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(i);                
                if (monthFullName.ToUpper() == folderName.ToUpper())
                {
                    return true;
                }                
            }
            return false;            
        }

        public InMemoryData Data
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
            }
        }
        InMemoryData data = null;

        /// <summary>
        /// Read by RebuildIndexInPart before each file; setting it true ends a running rebuild
        /// early.
        /// </summary>
        public bool ShouldIStop
        {
            get { return shouldIStop; }
            set { shouldIStop = value; }
        }

        /// <summary>
        /// returns the supported files of every folder whose name starts with the date folder name. Returns empty if the directory doesn't exists
        /// </summary>
        private string[] GetAllFilesFromThisIndex(DateToPathHelper dateToPath)
        {
            // Starts empty and grows per folder, so an enumeration error returns the files
            // collected before it.
            string[] allFiles = new string[0];

            // if year folder don't exist, then the date index don't exist
            if (false == Directory.Exists(Path.GetDirectoryName(dateToPath.GetFolderParentPath())))
            {                
                return allFiles;
            }            
            try
            {
                // The trailing wildcard also picks sibling folders whose names merely begin with
                // the date folder name, and their top-level supported files count toward the same
                // index.
                var searchedFolders = Directory.GetDirectories(dateToPath.GetFolderParentPath(), dateToPath.GetFolderName() + "*");
                foreach (var stor in searchedFolders)
                {
                    allFiles = allFiles.Concat(StaticUtil.GetSupportedFiles(stor, SearchOption.TopDirectoryOnly)).ToArray();
                }   
            }
            catch
            {
                // something went wrong while enumerating.  Ignore
            }
            return allFiles;
        }        

        /// <summary>
        /// returns whether the index is clean or not
        /// </summary>
        bool IsClean(DateToPathHelper dateToPath)
        {
            // Clean means the index line count equals the number of supported files found. For
            // example, 5 files against a 4-line index deletes the index and returns false, while 0
            // files with an existing empty index count as clean.
            string indexFile = dateToPath.GetIndexFileWithFullPath();
            var allFiles = this.GetAllFilesFromThisIndex(dateToPath);

            // both index and file folder does not exists
            if (false == File.Exists(indexFile) && 0 == allFiles.Length)
            {
                return true;
            }

            int indexCount = 0;
            // A missing index counts as 0 lines, so files with no index always force a rebuild.
            if (false == File.Exists(indexFile))
            {
                indexCount = 0;
            }
            else
            {
                indexCount = GetCount(indexFile);                
            }

            if (allFiles.Length != indexCount)
            {
                if (0 == allFiles.Length)
                {
                    StaticUtil.SendDebugLog(string.Format("Resetting index for: {0}", dateToPath.GetFolderName()));
                }
                else
                {
                    StaticUtil.SendLog(string.Format("Index dirty for {2}, count mismatched. Files: {0}, index: {1}", allFiles.Length, indexCount, dateToPath.GetFolderName()));
                }
                // Deleting lets the rebuild start from an empty index instead of appending onto
                // stale lines.
                File.Delete(indexFile);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Counts lines under the shared lock so that an append in progress is not counted halfway.
        /// </summary>
        int GetCount(string indexFile)
        {
            int indexCount = 0;
            lock (lockObject)
            {
                indexCount = File.ReadLines(indexFile).Count();
            }
            return indexCount;
        }

        #region Helper methods
        /// <summary>
        /// These helpers read the column layout AddPictureToIndex writes: 0 is the hash, 1 the date
        /// and 2 the path.
        /// </summary>
        private string ParseHash(string line)
        {
            string[] parts = line.Split('\t');
            return parts[0];
        }

        private string ParsePath(string line)
        {
            string[] parts = line.Split('\t');
            return parts[2];
        }

        private DateTime ParseDateTime(string line)
        {
            string[] parts = line.Split('\t');
            return DateTime.Parse(parts[1]);
        }
        #endregion
    }
}
