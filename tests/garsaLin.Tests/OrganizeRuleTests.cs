using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace RalveLix.Tests
{
    /// <summary>
    /// The rules organizing photos rests on. The job itself reads photo dates through WPF, which
    /// Mono lacks.
    /// </summary>
    public class OrganizeRuleTests
    {
        /// <summary>
        /// A fixed date, so the album is "June 15th @ 2015".
        /// </summary>
        static readonly DateTime AlbumDate = new DateTime(2015, 6, 15);

        /// <summary>
        /// An output folder with an indexed album of the given photos, paths as organizing writes
        /// them; the album's old index is removed first.
        /// </summary>
        static InMemoryData OutputWithAlbum(FolderIndex index, params string[] photos)
        {
            InMemoryData data = TestFolders.Data();
            data.userSettings.folderFinal = Path.Combine(TestFolders.New(), "out");
            index.Data = data;
            DateToPathHelper helper = new DateToPathHelper(AlbumDate, data);
            File.Delete(helper.GetIndexFileWithFullPath());
            // The real album folder gets none of these photos. The test below adds a file here to
            // make the index dirty.
            Directory.CreateDirectory(Path.Combine(data.userSettings.folderFinal, "2015", "June", "June 15th @ 2015"));
            foreach (string photo in photos)
            {
                // On Linux this names one file beside the output folder, its backslashes part of
                // the name. The index keeps the path as written.
                string path = data.userSettings.folderFinal + "\\" + helper.GetFolderPath() + photo;
                File.WriteAllText(path, photo);
                index.AddPictureToIndex("hash-of-" + photo, AlbumDate, path);
            }
            return data;
        }

        [Fact]
        public void FolderIndexFindsIndexedPhotosByHashAndDropsADirtyIndex()
        {
            FolderIndex index = new FolderIndex();
            InMemoryData data = OutputWithAlbum(index, "a.jpg", "b.jpg");
            DateToPathHelper helper = new DateToPathHelper(AlbumDate, data);
            string path = string.Empty;
            DateTime date = DateTime.MinValue;

            // The hash lookup ignores case.
            Assert.True(index.IsPictureAlreadyExist(helper, "HASH-OF-B.JPG", ref path, ref date));
            Assert.Equal(data.userSettings.folderFinal + "\\" + helper.GetFolderPath() + "b.jpg", path);
            Assert.Equal(AlbumDate, date);
            Assert.False(index.IsPictureAlreadyExist(helper, "unknown-hash", ref path, ref date));

            File.WriteAllText(Path.Combine(data.userSettings.folderFinal, "2015", "June", "June 15th @ 2015", "c.jpg"), "c");
            // A file in the album that the index does not list makes it dirty: the lookup fails
            // and the index file is deleted.
            Assert.False(index.IsPictureAlreadyExist(helper, "hash-of-b.jpg", ref path, ref date));
            Assert.False(File.Exists(helper.GetIndexFileWithFullPath()));
        }

        [Fact]
        public void DuplicatesMoveToTheJunkYardUnderFreeNames()
        {
            OrganizePhotosJob job = new OrganizePhotosJob("OrganizePhotosJob", GlobalCache.TEN_SECONDS, 1, true, GlobalCache.ALLTHREAD_MUTEX);
            // Indexing into job.Index is what lets the job find the album's photo.
            InMemoryData data = OutputWithAlbum(job.Index, "a.jpg");
            DateToPathHelper helper = new DateToPathHelper(AlbumDate, data);
            string watched = TestFolders.New();
            // Duplicates mirror the album's path under "Junk Yard\Duplicates".
            string duplicates = Path.Combine(data.userSettings.folderFinal, "Junk Yard", "Duplicates", "2015", "June", "June 15th @ 2015");
            // Mono's Path.GetDirectoryName does not split the backslash path EnsureMove is given,
            // so the folder that a first duplicate makes on Windows is made here.
            Directory.CreateDirectory(duplicates);

            foreach (string copy in new[] { "first", "second" })
            {
                string incoming = Path.Combine(watched, copy, "a.jpg");
                Directory.CreateDirectory(Path.GetDirectoryName(incoming));
                File.WriteAllText(incoming, copy);
                Assert.True(job.MoveToDuplicateIfAlreadyFound(data, helper, incoming, "hash-of-a.jpg"));
                Assert.False(File.Exists(incoming));
            }
            Assert.Equal("first", File.ReadAllText(Path.Combine(duplicates, "a.jpg")));
            // The name "a.jpg" was taken, so the second copy gets "__dup__0" before its extension.
            Assert.Equal("second", File.ReadAllText(Path.Combine(duplicates, "a__dup__0.jpg")));

            string unknown = Path.Combine(watched, "new.jpg");
            File.WriteAllText(unknown, "new");
            // An unknown hash returns false and leaves the file in place.
            Assert.False(job.MoveToDuplicateIfAlreadyFound(data, helper, unknown, "hash-of-new.jpg"));
            Assert.True(File.Exists(unknown));
        }

        [Fact]
        public void LoadShelfIndexFindsDatedAlbums()
        {
            string root = TestFolders.New("out/2015/June/June 15th @ 2015", "out/2016/March/March 2nd @ 2016- Beach Trip",
                                          "out/2016/March/March notes", "out/misc");
            // The output folder named the Windows way, as Window1 gives it.
            SortedList<DateTime, FolderDetails> shelf = FolderIndex.LoadShelfIndex(root + "\\out");

            // Keys ascend by date. Undated folders are skipped, and a hint stays in
            // ActualFolderName.
            Assert.Equal(new[] { new DateTime(2015, 6, 15), new DateTime(2016, 3, 2) }, shelf.Keys);
            Assert.Equal(new[] { "June 15th @ 2015", "March 2nd @ 2016- Beach Trip" }, shelf.Values.Select(album => album.ActualFolderName));

            // Album names are English, with Gregorian years, whatever the machine's culture.
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // th-TH defaults to the Thai Buddhist calendar, whose years run 543 ahead.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("th-TH");
            try
            {
                Assert.Equal(shelf.Keys, FolderIndex.LoadShelfIndex(root + "\\out").Keys);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// 11 takes "th", while 1, 2, 3 and 22 take "st", "nd", "rd" and "nd".
        /// </summary>
        [Theory]
        [InlineData(2015, 6, 1, "June 1st @ 2015")]
        [InlineData(2015, 6, 2, "June 2nd @ 2015")]
        [InlineData(2015, 6, 3, "June 3rd @ 2015")]
        [InlineData(2015, 6, 11, "June 11th @ 2015")]
        [InlineData(2015, 6, 22, "June 22nd @ 2015")]
        public void DateToPathHelperNamesTheAlbumOfADate(int year, int month, int day, string album)
        {
            DateToPathHelper helper = new DateToPathHelper(new DateTime(year, month, day), TestFolders.Data());
            Assert.Equal(album, helper.GetFolderName());
            // Backslashes throughout, with a trailing one.
            Assert.Equal("2015\\June\\" + album + "\\", helper.GetFolderPath());
            Assert.Equal(new DateTime(year, month, day), DateToPathHelper.DateFromFolderName(album));
        }

        [Fact]
        public void DateFromFolderNameIgnoresTheHint()
        {
            // Text after "- " is a hint and does not affect the date.
            Assert.Equal(new DateTime(2016, 3, 22), DateToPathHelper.DateFromFolderName("March 22nd @ 2016- Beach Trip"));
            Assert.True(DateToPathHelper.DoesFolderContainsHint("March 22nd @ 2016- Beach Trip"));
            Assert.False(DateToPathHelper.DoesFolderContainsHint("March 22nd @ 2016"));
        }

        [Fact]
        public void FolderHintsBecomeTagsAndPathNames()
        {
            List<string> watched = new List<string> { @"E:\garsalin" };
            string folder = @"E:\garsalin\Cancun Anniversary 2015\with family\-Cancun -day 3 -Anniversary -Beach -Family -Friends -2015 Sept\Mexico 2015 Playa Delfines";

            // With true: words marked by "-", capitalized, in folder order, space-separated,
            // without numbers.
            Assert.Equal("Cancun Day Anniversary Beach Family Friends Sept", StaticUtil.GetSuggestedTagsFromFolderName(folder, watched, true));
            // With false: sorted and comma-separated, and "2015" is kept.
            Assert.Equal("2015, Anniversary, Beach, Cancun, Day, Family, Friends, Sept", StaticUtil.GetSuggestedTagsFromFolderName(folder, watched, false));
            // A folder with no "-" marked words gives nothing.
            Assert.Equal(string.Empty, StaticUtil.GetSuggestedTagsFromFolderName(@"E:\garsalin\Cancun Beach Blue Ocean\Playa Delfines Day 3", watched, true));
            // "and" and "of" are dropped, "the" is kept, and "sea" appears once.
            Assert.Equal("Beach, Blue, Ocean, Sea, The", StaticUtil.NormalizeForTags("the sea and the beach, blue ocean; sea of"));
            // The month and year are dropped from a path name.
            Assert.Equal("Beach Kids", StaticUtil.NormalizeForPath("beach kids June 2015", true));
            // "FY" alone leaves nothing.
            Assert.Equal(string.Empty, StaticUtil.NormalizeForPath("FY", true));
        }

        [Fact]
        public void DeleteEmptyFoldersKeepsTheWatchedFolder()
        {
            string watched = TestFolders.New("a/b", "c", "d");
            File.WriteAllText(Path.Combine(watched, "c", "photo.jpg"), "photo");
            OrganizePhotosJob job = new OrganizePhotosJob("OrganizePhotosJob", GlobalCache.TEN_SECONDS, 1, true, GlobalCache.ALLTHREAD_MUTEX);

            // "a" goes too once "b" is removed. Only "c", which holds a photo, stays.
            job.DeleteEmptyFolders(watched);
            Assert.Equal(new[] { Path.Combine(watched, "c") }, Directory.GetDirectories(watched));

            File.Delete(Path.Combine(watched, "c", "photo.jpg"));
            job.DeleteEmptyFolders(watched);
            // The watched folder itself stays, even when empty.
            Assert.True(Directory.Exists(watched));
            Assert.Empty(Directory.GetDirectories(watched));
        }
    }
}
