using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using System.IO;

//Windows Sync Framework
using Microsoft.Synchronization;
using Microsoft.Synchronization.Files;
namespace RalveLix
{
    /// <summary>
    /// Cron job that backs up the user's source folder to destination 1 or 2, chosen by
    /// backupCount. It runs only when backup is enabled and the frequency interval has passed since
    /// the last successful run.
    /// </summary>
    public class BackupToFileSystemJob : ParentJobClass, ICronJobWorker
    {
        SyncOrchestrator Agent;

        // backupCount ==> 1 for backup one and 2 for backup two
        private int backupCount = -1;// Must be greater than zero which is used auto populate
        public BackupToFileSystemJob(string name, int frequencyInSeconds, int occurrence, int backupCount, string mutexToWait)
            : base(name, frequencyInSeconds, occurrence, mutexToWait)
        {
            this.backupCount = backupCount;
        }
        /// <summary>
        /// True only for the first DoStuff call on this instance. That run wipes the sync metadata
        /// at the destination.
        /// </summary>
        bool ifFirstTime = true;
        #region ICronJobWorker Members

        public bool IsReadyToStart(object parameter)
        {
            InMemoryData data = (InMemoryData)parameter;
            UserSettings settings = data.userSettings;

            // Course 1: Check, Is backup Feature enabled.
            if (settings.EnableBackup == false)
            {
                StaticUtil.SendDebugLog("Backup option not enabled by user.");
                return false;
            }

            return true;
        }
        void ICronJobWorker.DoStuff(object parameters)
        {
            InMemoryData data = (InMemoryData)parameters;
            #region Code...
            UserSettings settings = data.userSettings;

            // Course 2: Check, is duration completed yet. Check from GlobalSetting.DB
            string key = string.Empty;
            // backupCount picks both the destination path and the last-done key. Any other value
            // leaves the key empty here and then throws further down.
            if (backupCount == 1)
            {
                if (string.IsNullOrEmpty(settings.DestinationPathOne))
                {
                    StaticUtil.SendDebugLog("Backup 1 Not selected, by user.");
                    return;
                }

                key = GlobalCache.GlobalSettingKeyName_LastBackupOneDone;
            }
            else if (backupCount == 2)
            {
                if (string.IsNullOrEmpty(settings.DestinationPathTwo))
                {
                    StaticUtil.SendDebugLog("Backup 2 Not selected, by user.");
                    return;
                }
                key = GlobalCache.GlobalSettingKeyName_LastBackupTwoDone;
            }
            else
            {
                StaticUtil.SendLog("Unknown backup count.");
            }
            // The key holds the finish time of the last run. SyncOneWay writes it only after
            // Synchronize returns without an exception.
            if (StaticUtil.IsDurationPassedYet(GlobalCache.GlobalSettingDB, key, settings.BackupFrequencyInSeconds) == false)
            {
                StaticUtil.SendDebugLog(string.Format("Not eligible for backup yet - {0}", backupCount));
                return;
            }

            // Course 3: Is duration passed, Process backup

            StaticUtil.SendLog(string.Format("Starting backup - {0}", backupCount));
            string dst = string.Empty;
            string sourceMeta = string.Empty;
            if (backupCount == 1)
            {
                dst = settings.DestinationPathOne;
                // Each backup slot uses its own metadata file name, so the two destinations keep
                // separate sync knowledge.
                sourceMeta = "source1.metadata";
            }
            else if (backupCount == 2)
            {
                dst = settings.DestinationPathTwo;
                sourceMeta = "source2.metadata"; ;
            }
            else
            {
                throw new Exception("Unsupported back up count..");
            }
            // Delete filesync.metadata removing the following error
            //ex message is - The given path's format is not supported.
            //Parameter name: path
            if (ifFirstTime)
            {
                // Deleting the metadata makes the first sync after start-up rebuild its knowledge
                // from scratch, not reuse state from a previous process.
                if (File.Exists(dst + "\\filesync.metadata"))
                    File.Delete(dst + "\\filesync.metadata");

                if (File.Exists(dst + "\\" + sourceMeta))
                    File.Delete(dst + "\\" + sourceMeta);
                ifFirstTime = false;
            }
            // if the destination folder is not exist, make it.
            if (Directory.Exists(dst) == false)
                Directory.CreateDirectory(dst);

            OneWaySynchronize(settings.SourcePath, dst, sourceMeta);

            #endregion

        }
        /// <summary>
        /// Setting this to true cancels a running synchronize only while the orchestrator is in the
        /// Uploading state. At any other point the flag is picked up by the checks in
        /// OneWaySynchronize and SyncOneWay.
        /// </summary>
        public bool ShouldIStop
        {
            get
            {
                return shouldIStop;
            }
            set
            {
                shouldIStop = value;
                if (Agent != null)
                {
                    if (Agent.State == SyncOrchestratorState.Uploading)
                    {
                        StaticUtil.SendDebugLog(string.Format("Cancelling backup {0} operation..", backupCount));
                        Agent.Cancel();
                    }
                }
            }
        }

        #endregion

        #region Private methods...

        private void OneWaySynchronize(string src, string dst, string sourceMetaFileName)
        {

            SyncOneWay(src, dst, sourceMetaFileName);

            // After a cancel, the file-count check is skipped, because a partial destination would
            // otherwise trigger a second full sync.
            if (ShouldIStop)
            {
                return;
            }
            // Verification:
            // Why this code is required? - During OneWaySync thread may be cancelled int middle, 
            // Then it is required to check FILE MetaData is updated uptill SOURCE.
            // Check is source and destination is all updated, if not, Delete all metadata and call this function again.

            // Count the files in destination and source
            DirectoryInfo dir_Src = new DirectoryInfo(src);
            int full_File_Count_Src = dir_Src.GetFiles("*.*", SearchOption.AllDirectories).Length;

            // Now count destination
            DirectoryInfo dir_Dst = new DirectoryInfo(dst);
            // The destination count includes the sync metadata files. They are subtracted below so
            // that only user files are compared, for example 12 found minus 2 metadata equals 10
            // against a source of 10.
            int full_File_Count_Dst = dir_Dst.GetFiles("*.*", SearchOption.AllDirectories).Length;
            // reduce these two meta file from above count.
            // do no sync these two files, They are freequently getting updated.
            if (File.Exists(dst + @"\\" + sourceMetaFileName))
                full_File_Count_Dst--;
            if (File.Exists(dst + @"\\" + "filesync.metadata"))
                full_File_Count_Dst--;

            // Only a shortfall triggers the redo. Extra files at the destination do not. The
            // second sync starts from fresh metadata, so it compares every file again and is not
            // trusted to skip them.
            if (full_File_Count_Dst < full_File_Count_Src)
            {
                // Delete metadata files, And recall the function to recreate it.
                if (File.Exists(dst + @"\" + "filesync.metadata"))
                    File.Delete(dst + @"\" + "filesync.metadata");

                if (File.Exists(dst + @"\" + sourceMetaFileName))
                    File.Delete(dst + @"\" + sourceMetaFileName);

                // reDo
                SyncOneWay(src, dst, sourceMetaFileName);
            }
        }

        /// <summary>
        /// Each folder path keeps a stable replica GUID in ReplicaDB, created the first time the
        /// path is seen. Sync knowledge is tied to this id, so changing it makes the provider treat
        /// the folder as a new replica.
        /// </summary>
        private Guid GetReplicaID(string path)
        {
            string replicaID;
            Guid actualReplicaID;
            using (var ReplicaIdDictionary = new DictionaryOnFile(GlobalCache.ReplicaDB))
            {
                replicaID = Convert.ToString(ReplicaIdDictionary.Get(path, string.Empty));
                // if replica-id is not in the cache then create new ID and use it.
                if (string.IsNullOrEmpty(replicaID))
                {
                    replicaID = Guid.NewGuid().ToString();
                    // Dispose at the end of the using block flushes the new id to the file.
                    ReplicaIdDictionary.Set(path, replicaID);
                }

                actualReplicaID = new Guid(replicaID);
            }
            return actualReplicaID;
        }

        private void SyncOneWay(string src, string dst, string metaFileName)
        {
            if (ShouldIStop)
            {
                return;
            }
            var filter = new FileSyncScopeFilter();
            filter.FileNameIncludes.Add("*.*");

            FileSyncOptions options =
                FileSyncOptions.RecycleDeletedFiles |
                FileSyncOptions.RecyclePreviousFileOnUpdates |
                FileSyncOptions.CompareFileStreams;

            // The source provider keeps its metadata file in dst under metaFileName, which is why
            // those files are present in the destination count.
            FileSyncProvider agent1 = new FileSyncProvider(
                GetReplicaID(src), src, filter, options, dst,
            metaFileName, Path.GetTempPath(), Path.GetTempPath());

            FileSyncProvider agent2 = new FileSyncProvider(
                GetReplicaID(dst), dst);

            try
            {

                agent1.DetectChanges();
                agent2.DetectChanges();

                // Apply changes
                if (Agent == null)
                {
                    Agent = new SyncOrchestrator();
                    Agent.LocalProvider = agent1;
                    Agent.RemoteProvider = agent2;
                    Agent.Direction = SyncDirectionOrder.Upload;

                    StaticUtil.SendDebugLog("Starting Synchronizer..");
                    Agent.Synchronize();
                    StaticUtil.SendDebugLog("Done or cancelled Synchronizer..");

                    // Save Finish time, for fRrequency check.
                    string key = string.Empty;
                    if (backupCount == 1)
                    {
                        key = GlobalCache.GlobalSettingKeyName_LastBackupOneDone;
                    }
                    else if (backupCount == 2)
                    {
                        key = GlobalCache.GlobalSettingKeyName_LastBackupTwoDone;
                    }
                    else
                    {
                        StaticUtil.SendLog("Unknown backup count.");
                    }
                    // The timestamp is written with the local culture's format.
                    // IsDurationPassedYet reads it back.
                    DictionaryOnFile.SetAndFlush(GlobalCache.GlobalSettingDB, key, DateTime.Now.ToString());


                    StaticUtil.SendLog(string.Format("Backup {0} successful", backupCount));
                }

            }
            catch (SyncAbortedException ex)
            {
                StaticUtil.SendLog(string.Format("Backup {0} was cancelled", backupCount));
                StaticUtil.SendDebugLog(string.Format("SyncOneWay - Operation aborted {0}", ex.Message));
            }
            catch (Exception ex)
            {
                StaticUtil.LogException(string.Format("Error in processing backup {0}", backupCount), ex);
            }
            finally
            {
                // Release resources.
                Agent = null;
                agent1.Dispose();
                agent2.Dispose();
            }
        }

        /// <summary>
        /// Recursive copy that skips any file that already exists at the destination. It never
        /// overwrites, so changed files are not updated.
        /// </summary>
        private static void _Del_DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            DirectoryInfo[] dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            string tempPath;
            foreach (FileInfo file in files)
            {
                tempPath = Path.Combine(destDirName, file.Name);
                if (File.Exists(tempPath) == false)
                    file.CopyTo(tempPath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            string temppath;
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    temppath = Path.Combine(destDirName, subdir.Name);
                    _Del_DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }
        #endregion
    }
}
