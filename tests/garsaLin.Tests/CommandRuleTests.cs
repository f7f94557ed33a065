using System;
using System.IO;
using Xunit;

namespace RalveLix.Tests
{
    /// <summary>
    /// The rules ReceiveCommandsJob reads the user's replies by.
    /// </summary>
    public class CommandRuleTests
    {
        /// <summary>
        /// One job serves every case below. Its parse methods are called directly, and
        /// IsReadyToStart and DoStuff are never run on it.
        /// </summary>
        readonly ReceiveCommandsJob job = new ReceiveCommandsJob("ReceiveCommandsJob", GlobalCache.ONE_MINUTE, 1, GlobalCache.ALLTHREAD_MUTEX);

        /// <summary>
        /// An angle after !rotate sets the turn, and a bare !rotate turns by 90. A command counts
        /// anywhere in the reply, and an unknown one yields "". Other words become tags in reply
        /// order with their case kept, "beach" and "Beach" both stay, and "=20" is cut from
        /// "Beach=20".
        /// </summary>
        [Theory]
        [InlineData("!rotate180", "ROTATE:180;;")]
        [InlineData("!rotate", "ROTATE:90;;")]
        [InlineData("!faster", "SPEED:faster;")]
        [InlineData("please !delete this", "DELETE:")]
        [InlineData("Beach=20 sunset !slow beach", "SPEED:slow;TAG: Beach sunset beach")]
        [InlineData("!rotate270 Hawaii", "ROTATE:270;;TAG: Hawaii")]
        [InlineData("!unknown", "")]
        public void ParseCommandReadsTheReply(string reply, string command)
        {
            Assert.Equal(command, job.ParseCommand(reply));
        }

        [Fact]
        public void RotatingAJpegFileKeepsItsCommentAndKeywords()
        {
            string photo = Path.Combine(TestFolders.New(), "a.jpeg");
            TestFolders.Photo(photo);
            // A quarter turn swaps width and height, so 600 wide shows the photo really turned.
            using (System.Drawing.Bitmap rotated = HelperFunctions.HelperFunctions.RotateFlip(photo, System.Drawing.RotateFlipType.Rotate90FlipNone))
            {
                Assert.Equal(600, rotated.Width);
                // 0x9c9c and 0x9c9e are the Windows XPComment and XPKeywords EXIF tags, stored as
                // UTF-16 little-endian, hence Encoding.Unicode. Both must survive the rotation.
                Assert.Equal(GlobalCache.ImageComment, System.Text.Encoding.Unicode.GetString(rotated.GetPropertyItem(0x9c9c).Value));
                Assert.Equal("Family;Summer", System.Text.Encoding.Unicode.GetString(rotated.GetPropertyItem(0x9c9e).Value));
            }
        }

        [Fact]
        public void ParseCommandParamFindsTheSentPhotoOrFolder()
        {
            InMemoryData data = TestFolders.Data();
            // The address is fresh each run, so history files left by other runs are never read
            // here.
            string email = "p" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@test.example";
            // Both history files hold ";key=path" entries: a photo hash in FrameHistory, an album
            // name in History.
            File.WriteAllText(data.globalCache.rootHistoryFolder + email + ".FrameHistory.txt", @";1A2B3C4D=C:\Photos\A.jpg;5E6F7A8B=C:\Photos\B.jpg");
            File.WriteAllText(data.globalCache.rootHistoryFolder + email + ".History.txt", @";june 15th @ 2015=c:\out\2015\june\june 15th @ 2015");
            // Sent subjects end with the senders key in brackets, and the replies quote it back.
            string key = " (" + GlobalCache.SendersKey + ")";

            // The hash in the subject picks the FrameHistory entry, and the path comes back
            // lower-cased after "FILE:".
            Assert.Equal(@"FILE:c:\photos\b.jpg", job.ParseCommandParam(data, email, "Re: Surprise! From 4 years ago 5E6F7A8B" + key));
            // The album name matches whatever its case in the subject.
            Assert.Equal(@"FOLDER:c:\out\2015\june\june 15th @ 2015", job.ParseCommandParam(data, email, "RE: TAG this folder June 15th @ 2015" + key));
            // An unknown hash gives "" rather than failing.
            Assert.Equal(string.Empty, job.ParseCommandParam(data, email, "Re: Surprise! From 4 years ago 99999999" + key));
            // An address with no history files also gives "".
            Assert.Equal(string.Empty, job.ParseCommandParam(data, "nobody@test.example", "Re: TAG this folder June 15th @ 2015" + key));
        }

        [Fact]
        public void PrefixTagToAlbumNameNamesTheAlbumAfterTheTags()
        {
            // Tags are capitalized, commas dropped, and joined to the album name after "- ".
            Assert.Equal(@"c:\out\2015\June\June 15th @ 2015- Beach Sunset",
                ReceiveCommandsJob.PrefixTagToAlbumName(@"c:\out\2015\June\June 15th @ 2015", "beach, sunset"));
            // An existing " - " hint is replaced by the new tags, and its separator stays as it
            // was.
            Assert.Equal(@"c:\out\2015\June\June 15th @ 2015 - Beach Sunset",
                ReceiveCommandsJob.PrefixTagToAlbumName(@"c:\out\2015\June\June 15th @ 2015 - Old Hint", "beach sunset"));
        }

        [Fact]
        public void NormalizeEmailForPOP3DropsThePlusPart()
        {
            // The "+photos" part is dropped, and an address without one is unchanged.
            Assert.Equal("john@mail.example", ReceiveCommandsJob.NormalizeEmailForPOP3("john+photos@mail.example"));
            Assert.Equal("john@mail.example", ReceiveCommandsJob.NormalizeEmailForPOP3("john@mail.example"));
        }
    }
}
