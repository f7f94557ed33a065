// Stand-in for Microsoft Sync Framework 2.1 (not served by any package registry here): only the
// members that BackupToFileSystemJob calls. It synchronizes two folders for real: each provider
// compares its replica with the metadata file the last synchronization left, and the
// orchestrator applies the local replica's changes to the remote one and, unless the direction is
// Upload, the remote's to the local.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Synchronization.Files;

namespace Microsoft.Synchronization
{
    public enum SyncDirectionOrder
    {
        Upload,
        Download,
        UploadAndDownload,
        DownloadAndUpload
    }

    public enum SyncOrchestratorState
    {
        Ready,
        Uploading,
        Downloading,
        Canceling,
        Canceled
    }

    public class SyncAbortedException : Exception
    {
        public SyncAbortedException(string message) : base(message)
        {
        }
    }

    public abstract class SyncProvider
    {
    }

    public class SyncOrchestrator
    {
        volatile bool cancelRequested;

        public SyncProvider LocalProvider { get; set; }
        public SyncProvider RemoteProvider { get; set; }
        public SyncDirectionOrder Direction { get; set; }
        public SyncOrchestratorState State { get; private set; }

        public void Cancel()
        {
            cancelRequested = true;
            State = SyncOrchestratorState.Canceling;
        }

        public void Synchronize()
        {
            FileSyncProvider local = (FileSyncProvider)LocalProvider;
            FileSyncProvider remote = (FileSyncProvider)RemoteProvider;
            cancelRequested = false;
            try
            {
                bool upload = Direction != SyncDirectionOrder.Download;
                bool download = Direction != SyncDirectionOrder.Upload;
                bool uploadFirst = Direction != SyncDirectionOrder.DownloadAndUpload;
                // A path changed on both sides takes the change of the side applied first.
                HashSet<string> applied = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                if (upload && uploadFirst)
                    Apply(SyncOrchestratorState.Uploading, local, remote, applied);
                if (download)
                    Apply(SyncOrchestratorState.Downloading, remote, local, applied);
                if (upload && !uploadFirst)
                    Apply(SyncOrchestratorState.Uploading, local, remote, applied);
                local.SaveMetadata();
                remote.SaveMetadata();
                State = SyncOrchestratorState.Ready;
            }
            catch (SyncAbortedException)
            {
                State = SyncOrchestratorState.Canceled;
                throw;
            }
        }

        void Apply(SyncOrchestratorState state, FileSyncProvider source, FileSyncProvider destination, HashSet<string> applied)
        {
            State = state;
            foreach (KeyValuePair<string, bool> change in source.Changes)
            {
                if (cancelRequested)
                    throw new SyncAbortedException("The synchronization was cancelled.");
                if (!applied.Add(change.Key))
                    continue;
                string from = Path.Combine(source.RootDirectoryPath, change.Key);
                string to = Path.Combine(destination.RootDirectoryPath, change.Key);
                if (change.Value)
                {
                    if (File.Exists(to))
                        File.Delete(to);
                }
                else if (!File.Exists(to) || !FileSyncProvider.SameContent(source, destination, from, to))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(to));
                    File.Copy(from, to, true);
                }
            }
        }
    }
}

namespace Microsoft.Synchronization.Files
{
    [Flags]
    public enum FileSyncOptions
    {
        None = 0,
        ExplicitDetectChanges = 1,
        RecycleDeletedFiles = 2,
        RecyclePreviousFileOnUpdates = 4,
        RecycleConflictLoserFiles = 8,
        CompareFileStreams = 16
    }

    public class FileSyncScopeFilter
    {
        public List<string> FileNameIncludes { get; private set; }

        public FileSyncScopeFilter()
        {
            FileNameIncludes = new List<string>();
        }

        internal bool Includes(string fileName)
        {
            if (FileNameIncludes.Count == 0)
                return true;
            return FileNameIncludes.Any(pattern => pattern == "*.*" || Regex.IsMatch(fileName,
                "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase));
        }
    }

    /// <summary>
    /// One folder replica. The metadata file records each file's size and write time at the last
    /// synchronization; metadata files are recognised by their first line and never synchronized.
    /// </summary>
    public class FileSyncProvider : SyncProvider, IDisposable
    {
        const string MetadataHeader = "#FileSyncMetadata";
        const string DefaultMetadataFileName = "filesync.metadata";

        readonly Guid replicaId;
        readonly FileSyncScopeFilter filter;
        readonly FileSyncOptions options;
        readonly string metadataPath;
        Dictionary<string, string> current = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal string RootDirectoryPath { get; private set; }

        /// <summary>
        /// Relative path of each file that is new or changed (false) or deleted (true) since the
        /// last synchronization, in path order.
        /// </summary>
        internal List<KeyValuePair<string, bool>> Changes { get; private set; }

        public FileSyncProvider(Guid replicaId, string rootDirectoryPath)
            : this(replicaId, rootDirectoryPath, new FileSyncScopeFilter(), FileSyncOptions.None,
                   rootDirectoryPath, DefaultMetadataFileName, null, null)
        {
        }

        public FileSyncProvider(Guid replicaId, string rootDirectoryPath, FileSyncScopeFilter scopeFilter,
                                FileSyncOptions fileSyncOptions, string metadataDirectoryPath, string metadataFileName,
                                string tempDirectoryPath, string pathToSaveConflictLoserFiles)
        {
            this.replicaId = replicaId;
            RootDirectoryPath = Path.GetFullPath(rootDirectoryPath);
            filter = scopeFilter;
            options = fileSyncOptions;
            metadataPath = Path.Combine(Path.GetFullPath(metadataDirectoryPath), metadataFileName);
            Changes = new List<KeyValuePair<string, bool>>();
        }

        public void DetectChanges()
        {
            Dictionary<string, string> previous = ReadMetadata();
            current = Snapshot();
            Changes = current.Where(file => !previous.ContainsKey(file.Key) || previous[file.Key] != file.Value)
                .Select(file => new KeyValuePair<string, bool>(file.Key, false))
                .Concat(previous.Keys.Where(path => !current.ContainsKey(path)).Select(path => new KeyValuePair<string, bool>(path, true)))
                .OrderBy(change => change.Key, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Compared by content when either provider asks for CompareFileStreams, else by write
        /// time and size.
        /// </summary>
        internal static bool SameContent(FileSyncProvider source, FileSyncProvider destination, string first, string second)
        {
            if (((source.options | destination.options) & FileSyncOptions.CompareFileStreams) == 0)
                return File.GetLastWriteTimeUtc(first) == File.GetLastWriteTimeUtc(second) && new FileInfo(first).Length == new FileInfo(second).Length;
            return File.ReadAllBytes(first).SequenceEqual(File.ReadAllBytes(second));
        }

        internal void SaveMetadata()
        {
            current = Snapshot();
            List<string> lines = new List<string> { MetadataHeader + "\t" + replicaId };
            lines.AddRange(current.Select(file => file.Key + "\t" + file.Value));
            Directory.CreateDirectory(Path.GetDirectoryName(metadataPath));
            File.WriteAllLines(metadataPath, lines);
        }

        Dictionary<string, string> ReadMetadata()
        {
            Dictionary<string, string> entries = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (!File.Exists(metadataPath))
                return entries;
            foreach (string line in File.ReadLines(metadataPath).Skip(1))
            {
                int tab = line.IndexOf('\t');
                if (tab > 0)
                    entries[line.Substring(0, tab)] = line.Substring(tab + 1);
            }
            return entries;
        }

        Dictionary<string, string> Snapshot()
        {
            Dictionary<string, string> files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (!Directory.Exists(RootDirectoryPath))
                return files;
            foreach (string file in Directory.GetFiles(RootDirectoryPath, "*", SearchOption.AllDirectories))
            {
                if (!filter.Includes(Path.GetFileName(file)) || IsMetadataFile(file))
                    continue;
                FileInfo info = new FileInfo(file);
                string relative = file.Substring(RootDirectoryPath.TrimEnd(Path.DirectorySeparatorChar).Length + 1);
                files[relative] = info.Length + "\t" + info.LastWriteTimeUtc.Ticks;
            }
            return files;
        }

        static bool IsMetadataFile(string file)
        {
            if (!file.EndsWith(".metadata", StringComparison.OrdinalIgnoreCase))
                return false;
            using (StreamReader reader = new StreamReader(file))
            {
                string first = reader.ReadLine();
                return first != null && first.StartsWith(MetadataHeader);
            }
        }

        public void Dispose()
        {
        }
    }
}
