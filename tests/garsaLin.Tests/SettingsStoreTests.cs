using System;
using System.IO;
using System.Linq;
using Xunit;

namespace RalveLix.Tests
{
    /// <summary>
    /// The stores the program keeps its settings in: the registry through CRegistry, and the
    /// key=value files of FileBasedDB and DictionaryOnFile.
    /// </summary>
    public class SettingsStoreTests
    {
        [Fact]
        public void RegistryValuesReadBackAsWindow1ParsesThem()
        {
            CRegistry registry = new CRegistry();
            registry.BaseRegistryKey = Microsoft.Win32.Registry.CurrentUser;
            // A fresh subkey per run keeps earlier values out; the trailing backslash is trimmed
            // before the tree is deleted.
            registry.SubKey = "Software\\garsaLinTests" + Guid.NewGuid().ToString("N") + "\\";
            // An absent value reads as an empty string, not null.
            Assert.Equal(string.Empty, registry.Read("ScanPaths"));

            bool? isChecked = true;
            registry.Write("AutoTAG", isChecked);
            registry.Write("EnableBackup", false);
            // A list is kept as one comma-joined string and split again on read.
            registry.Write("ScanPaths", string.Join(",", new[] { "c:\\one", "c:\\two" }));

            Assert.True(bool.Parse(registry.Read("AutoTAG")));
            Assert.False(bool.Parse(registry.Read("EnableBackup")));
            Assert.Equal(new[] { "c:\\one", "c:\\two" }, registry.Read("ScanPaths").Split(','));
            Assert.Equal(string.Empty, registry.Read("OutputPath"));
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(registry.SubKey.TrimEnd('\\'));
        }

        [Fact]
        public void FileBasedDBMatchesWholeKeysAndUpdatesInPlace()
        {
            string file = Path.Combine(TestFolders.New(), "settings.txt");
            FileBasedDB db = new FileBasedDB(file);
            Assert.Null(db.Read("LastSent"));
            // A missing key reads as 0.
            Assert.Equal(0, db.ReadInt("IntervalInMinutes"));

            db.Write("IntervalInMinutes", "720");
            db.Write("LastSent", "x");
            // Rewriting a key replaces its line where it stands; it is not appended again.
            db.Write("IntervalInMinutes", "360");

            Assert.Equal(new[] { "IntervalInMinutes=360", "LastSent=x" }, File.ReadAllLines(file));
            // Keys match without regard to case.
            Assert.Equal(360, db.ReadInt("intervalinminutes"));
            Assert.Null(db.Read("Last"));
            // A value that is not a date reads as null.
            Assert.Null(db.ReadDateTime("LastSent"));

            // A key that begins another is a key of its own, and a value may hold '='.
            db.Write("Last", "a=b");
            db.Write("Last", "c=d");
            Assert.Equal(new[] { "IntervalInMinutes=360", "LastSent=x", "Last=c=d" }, File.ReadAllLines(file));
            Assert.Equal("c=d", db.Read("last"));

            // The older copy of the class keeps the same rules.
            _DEL_RalveLix.FileBasedDB older = new _DEL_RalveLix.FileBasedDB(Path.Combine(TestFolders.New(), "older.txt"));
            older.Write("ab", "1=2");
            older.Write("a", "3");
            older.Write("ab", "4=5");
            Assert.Equal("4=5", older.Read("AB"));
            Assert.Equal("3", older.Read("a"));
        }

        [Fact]
        public void DictionaryOnFileMergesOnFlushAndKeepsItsOwnValuesAndDeletions()
        {
            string file = Path.Combine(TestFolders.New(), "replica.txt");
            // The spaces around '=' are dropped on load.
            File.WriteAllLines(file, new[] { "shared = old", "kept=1" });
            DictionaryOnFile first = new DictionaryOnFile(file);
            // This goes to the file behind first's back, so first sees it only after Flush merges
            // the file in.
            DictionaryOnFile.SetAndFlush(file, "other", "2");

            first.Set("shared", "new");
            Assert.Equal("new", first.Get("shared"));
            Assert.Equal("1", first.Get("kept"));
            Assert.Equal("none", first.Get("other", "none"));
            Assert.Throws<Exception>(() => first.Get("missing"));
            // The deletion must survive the merge on Flush.
            first.Delete("kept");
            first.Set("url", "a=b");
            first.Flush();

            Assert.Equal(new[] { "other=2", "shared=new", "url=a=b" }, File.ReadAllLines(file).OrderBy(line => line));
            Assert.Equal("a=b", new DictionaryOnFile(file).Get("url"));
        }
    }
}
