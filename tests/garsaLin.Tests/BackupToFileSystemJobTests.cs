using System;
using System.IO;
using Xunit;

namespace RalveLix.Tests
{
    public class BackupToFileSystemJobTests
    {
        [Fact]
        public void BackupCopiesTheTreeThenAppliesChangesAndDeletions()
        {
            string root = TestFolders.New("source/2015/june", "destination");
            string source = Path.Combine(root, "source");
            string destination = Path.Combine(root, "destination");
            File.WriteAllText(Path.Combine(source, "top.txt"), "top");
            File.WriteAllText(Path.Combine(source, "2015/june/a.jpg"), "first photo");
            File.WriteAllText(Path.Combine(source, "2015/june/b.jpg"), "second photo");

            InMemoryData data = TestFolders.BackupData(source, destination);
            ICronJobWorker job = new BackupToFileSystemJob("BackupToFileSystemJob1", GlobalCache.ONE_MINUTE, 1, 1, GlobalCache.ALLTHREAD_MUTEX);
            Assert.True(job.IsReadyToStart(data));

            DateTime started = DateTime.Now.AddSeconds(-1);
            job.DoStuff(data);
            Assert.Equal("top", File.ReadAllText(Path.Combine(destination, "top.txt")));
            Assert.Equal("first photo", File.ReadAllText(Path.Combine(destination, "2015/june/a.jpg")));
            Assert.Equal("second photo", File.ReadAllText(Path.Combine(destination, "2015/june/b.jpg")));
            DateTime? lastDone = new FileBasedDB(GlobalCache.GlobalSettingDB).ReadDateTime(GlobalCache.GlobalSettingKeyName_LastBackupOneDone);
            Assert.True(lastDone >= started);

            File.WriteAllText(Path.Combine(source, "2015/june/a.jpg"), "first photo, retouched");
            File.Delete(Path.Combine(source, "2015/june/b.jpg"));
            job.DoStuff(data);
            Assert.Equal("first photo, retouched", File.ReadAllText(Path.Combine(destination, "2015/june/a.jpg")));
            Assert.False(File.Exists(Path.Combine(destination, "2015/june/b.jpg")));
            Assert.False(File.Exists(Path.Combine(source, "2015/june/b.jpg")));

            // The backup is one-way: what is changed by hand at the destination never reaches the
            // source, and a photo missing there is copied again.
            File.Delete(Path.Combine(destination, "2015/june/a.jpg"));
            job.DoStuff(data);
            Assert.Equal("first photo, retouched", File.ReadAllText(Path.Combine(source, "2015/june/a.jpg")));
            Assert.Equal("first photo, retouched", File.ReadAllText(Path.Combine(destination, "2015/june/a.jpg")));
            File.WriteAllText(Path.Combine(destination, "added.txt"), "added by hand");
            job.DoStuff(data);
            Assert.False(File.Exists(Path.Combine(source, "added.txt")));

            string[] before = Directory.GetFiles(root, "*", SearchOption.AllDirectories);
            string lastTwo = new FileBasedDB(GlobalCache.GlobalSettingDB).Read(GlobalCache.GlobalSettingKeyName_LastBackupTwoDone);
            ICronJobWorker jobTwo = new BackupToFileSystemJob("BackupToFileSystemJob2", GlobalCache.ONE_MINUTE, 1, 2, GlobalCache.ALLTHREAD_MUTEX);
            jobTwo.DoStuff(data);
            Assert.Equal(before, Directory.GetFiles(root, "*", SearchOption.AllDirectories));
            Assert.Equal(lastTwo, new FileBasedDB(GlobalCache.GlobalSettingDB).Read(GlobalCache.GlobalSettingKeyName_LastBackupTwoDone));
        }

        [Fact]
        public void BackupRunsAgainAfterAFailedPass()
        {
            string root = TestFolders.New("source/2015", "destination");
            string source = Path.Combine(root, "source");
            string destination = Path.Combine(root, "destination");
            File.WriteAllText(Path.Combine(source, "2015/a.jpg"), "first photo");
            File.WriteAllText(Path.Combine(destination, "2015"), "in the way");
            File.WriteAllText(Path.Combine(source, "b.jpg"), "second photo");
            InMemoryData data = TestFolders.BackupData(source, destination);
            ICronJobWorker job = new BackupToFileSystemJob("BackupToFileSystemJob1", GlobalCache.ONE_MINUTE, 1, 1, GlobalCache.ALLTHREAD_MUTEX);

            // A file stands where the folder 2015 must be made, so this pass fails.
            job.DoStuff(data);
            Assert.False(File.Exists(Path.Combine(destination, "b.jpg")));

            File.Delete(Path.Combine(destination, "2015"));
            DateTime started = DateTime.Now.AddSeconds(-1);
            job.DoStuff(data);
            Assert.Equal("first photo", File.ReadAllText(Path.Combine(destination, "2015/a.jpg")));
            Assert.Equal("second photo", File.ReadAllText(Path.Combine(destination, "b.jpg")));
            Assert.True(new FileBasedDB(GlobalCache.GlobalSettingDB).ReadDateTime(GlobalCache.GlobalSettingKeyName_LastBackupOneDone) >= started);
        }
    }
}
