using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using MimeKit;
using Xunit;

namespace RalveLix.Tests
{
    /// <summary>
    /// Starts the stand-in mail server on the ports the program names, and points the program at it.
    /// </summary>
    public class MailServerFixture : IDisposable
    {
        public readonly MailServer.MailServer Server;

        public MailServerFixture()
        {
            // GlobalCache is static, so every mail job in this process now talks to the local
            // server.
            GlobalCache.smtpServer = "127.0.0.1";
            GlobalCache.popServer = "127.0.0.1";
            // Any certificate is accepted, for the whole process, so connections to the local
            // server succeed.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            Server = new MailServer.MailServer(TestFolders.New());
            Server.Start();
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    /// <summary>
    /// All tests here share one server, so each uses fresh addresses.
    /// </summary>
    public class EmailJobTests : IClassFixture<MailServerFixture>
    {
        readonly MailServer.MailServer server;

        public EmailJobTests(MailServerFixture fixture)
        {
            server = fixture.Server;
        }

        /// <summary>
        /// On Linux a backslash is an ordinary file-name character. Links named with backslashes
        /// let the Windows-style paths the program builds open real folders.
        /// </summary>
        [DllImport("libc")]
        static extern int symlink(string target, string linkPath);

        /// <summary>
        /// An output folder, named the Windows way as Window1 gives it, holding as organizing
        /// leaves it an album dated this day and month of an earlier year, with its index.
        /// libgdiplus opens images by itself, past MONO_IOMAP, so links let it reach the album by
        /// the backslash path the program builds and by the lower-cased path that
        /// ParseCommandParam gives back.
        /// </summary>
        static string MakeAlbum(InMemoryData data, DateTime date, params string[] photos)
        {
            string output = Path.Combine(TestFolders.New(), "out");
            DateToPathHelper helper = new DateToPathHelper(date, data);
            string album = Path.Combine(output, helper.GetFolderPath().Replace('\\', '/'));
            Directory.CreateDirectory(album);
            // This names one entry beside the fresh folder, not a folder inside it.
            string windowsOutput = Path.GetDirectoryName(output) + "\\out";
            // The album's full backslash path, without its trailing backslash, now opens the real
            // album.
            symlink(album.TrimEnd('/'), windowsOutput + "\\" + helper.GetFolderPath().TrimEnd('\\'));
            // The whole path is lower-cased to match the lower-cased paths ParseCommandParam
            // returns.
            string lowerMonth = Path.GetDirectoryName(album.TrimEnd('/')).ToLowerInvariant();
            Directory.CreateDirectory(lowerMonth);
            symlink(album.TrimEnd('/'), Path.Combine(lowerMonth, helper.GetFolderName().ToLowerInvariant()));

            // An index left here by an earlier test for the same day would carry its photos into
            // this album.
            File.Delete(helper.GetIndexFileWithFullPath());
            FolderIndex index = new FolderIndex();
            index.Data = data;
            foreach (string photo in photos)
            {
                // album ends with "/", as GetFolderPath ends with a backslash.
                string path = album + photo;
                TestFolders.Photo(path);
                index.AddPictureToIndex(StaticUtil.HashOfFile(path), date, path);
            }
            // The backslash name, not the real folder, becomes folderFinal.
            return windowsOutput;
        }

        static string NewAddress()
        {
            return "u" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@test.example";
        }

        List<MimeMessage> Mailbox(string address)
        {
            // Sorted by file name. The positions the tests read, welcome first, rest on that
            // order, and no mail at all gives an empty list.
            string folder = server.MailboxFolder(address);
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.eml").OrderBy(file => file).Select(file => MimeMessage.Load(file)).ToList()
                : new List<MimeMessage>();
        }

        /// <summary>
        /// Data as Window1's LoadUsersInput sets it, with one SendPhotosJob pass made for each
        /// address.
        /// </summary>
        InMemoryData SendFirstPass(string[] addresses)
        {
            InMemoryData data = TestFolders.Data();
            data.userSettings.emailsToSend = string.Join(";", addresses);
            // Exactly four years back, so this album feeds the "From 4 years ago" surprise.
            data.userSettings.folderFinal = MakeAlbum(data, DateTime.Today.AddYears(-4), "a.jpg", "b.jpg", "c.jpg");
            // A newer album, already tagged: its name holds a hint.
            DateToPathHelper tagged = new DateToPathHelper(DateTime.Today.AddYears(-3).AddDays(-1), data);
            string taggedWindowsPath = data.userSettings.folderFinal + "\\" + tagged.GetFolderPath().TrimEnd('\\') + "- Paris";
            string taggedAlbum = taggedWindowsPath.Replace('\\', '/');
            Directory.CreateDirectory(taggedAlbum);
            symlink(taggedAlbum, taggedWindowsPath);
            TestFolders.Photo(taggedAlbum + "/d.jpg");
            // The newest album of all stands outside its year and month folders, where the
            // program does not look for it.
            DateToPathHelper moved = new DateToPathHelper(DateTime.Today.AddYears(-2).AddDays(-2), data);
            Directory.CreateDirectory(data.userSettings.folderFinal.Replace('\\', '/') + "/" + moved.GetFolderName());
            ICronJobWorker job = new SendPhotosJob("SendPhotosJob", GlobalCache.ONE_MINUTE, 1, GlobalCache.ALLTHREAD_MUTEX);
            Assert.True(job.IsReadyToStart(data));
            job.DoStuff(data);
            return data;
        }

        [Fact]
        public void SendPhotosJobSendsWelcomeSurpriseAndAlbumOncePerDay()
        {
            string[] addresses = { NewAddress(), NewAddress() };
            // This mailbox collects welcomes from every test, so only the growth is checked.
            int welcomesBefore = Mailbox("hello@photomail.example").Count;
            InMemoryData data = SendFirstPass(addresses);

            foreach (string address in addresses)
            {
                List<MimeMessage> mails = Mailbox(address);
                // Per address: welcome, surprise, then one tagging request for each of the two
                // albums found.
                Assert.Equal(4, mails.Count);
                Assert.All(mails, mail => Assert.Contains("(" + GlobalCache.SendersKey + ")", mail.Subject));
                Assert.StartsWith(Messages.SubjectWelcomeMessage, mails[0].Subject);

                Assert.StartsWith("Surprise! From 4 years ago", mails[1].Subject);
                MimePart photo = mails[1].Attachments.OfType<MimePart>().Single();
                using (MemoryStream content = new MemoryStream())
                {
                    photo.Content.DecodeTo(content);
                    content.Position = 0;
                    using (Image resized = Image.FromStream(content))
                    {
                        Assert.Equal((int)SendPhotosJob.width, resized.Width);
                    }
                }

                Assert.StartsWith(Messages.SubjectPleaseTagFolder, mails[2].Subject);
                Assert.Equal(3, mails[2].Attachments.Count());
                // The album without a hint is offered first, then the newer hinted one.
                Assert.Contains(new DateToPathHelper(DateTime.Today.AddYears(-4), data).GetFolderName(), mails[2].HtmlBody);
                Assert.Contains("- Paris", mails[3].HtmlBody);

                FileBasedDB settings = new FileBasedDB(data.globalCache.rootSettingFolder + address + ".txt");
                Assert.Equal(SendPhotosJob.DefaultIntervalInMinutes.Key, settings.ReadInt("IntervalInMinutes"));
                // The sent photo is recorded by its real path.
                Assert.Contains(data.userSettings.folderFinal.Replace('\\', '/'), File.ReadAllText(data.globalCache.rootHistoryFolder + address + ".FrameHistory.txt"));
            }
            Assert.Equal(welcomesBefore + 2, Mailbox("hello@photomail.example").Count);

            // A second pass the same day sends nothing more.
            ICronJobWorker job = new SendPhotosJob("SendPhotosJob", GlobalCache.ONE_MINUTE, 1, GlobalCache.ALLTHREAD_MUTEX);
            job.DoStuff(data);
            Assert.All(addresses, address => Assert.Equal(4, Mailbox(address).Count));
        }

        [Fact]
        public async Task AnAlbumOfPhotosThatFailToResizeGivesWhatItCan()
        {
            string album = TestFolders.New();
            string[] files = Enumerable.Range(0, 10).Select(n => Path.Combine(album, "p" + n + ".jpg")).ToArray();
            TestFolders.Photo(files[0]);
            TestFolders.Photo(files[1]);
            foreach (string broken in files.Skip(2))
                File.WriteAllText(broken, "not a photo");

            SendPhotosJob job = new SendPhotosJob("SendPhotosJob", GlobalCache.ONE_MINUTE, 1, GlobalCache.ALLTHREAD_MUTEX);
            // The pick runs under a 60 second limit, so a hang fails the test instead of blocking
            // it.
            Task<Dictionary<string, string>> picking = Task.Run(() => job.RandomPicsFromFolder(files, GlobalCache.DefaultAlbumPictureCount, "folder"));
            bool done = await Task.WhenAny(picking, Task.Delay(60000)) == picking;
            // Set whether or not it finished, so a still-running loop ends.
            job.ShouldIStop = true;
            Assert.True(done);
            // Only the two readable photos come back, although DefaultAlbumPictureCount were asked
            // for.
            Assert.Equal(2, (await picking).Count);
        }

        /// <summary>
        /// A raw message. The default tail imitates the quoted mail a real reply carries.
        /// </summary>
        static string Reply(string from, string subject, string body, string quote = "\r\n\r\n> the e-mail answered\r\n")
        {
            return "From: " + from + "\r\nTo: " + GlobalCache.popEmail + "\r\nSubject: " + subject +
                   "\r\nContent-Type: text/plain; charset=us-ascii\r\n\r\n" + body + quote;
        }

        [Fact]
        public void ReceiveCommandsJobAppliesTheUsersReplies()
        {
            string[] addresses = { NewAddress(), NewAddress() };
            InMemoryData data = SendFirstPass(addresses);
            string surprise = Mailbox(addresses[0])[1].Subject;
            string album = Mailbox(addresses[1])[2].Subject;
            // The last FrameHistory entry holds the path of the surprise photo.
            string photo = File.ReadAllText(data.globalCache.rootHistoryFolder + addresses[0] + ".FrameHistory.txt").Split('=').Last();
            // Mono's Path.GetDirectoryName does not split the backslash path EnsureMove is given,
            // so the folder that a first deletion makes on Windows is made here.
            string deleted = Path.Combine(data.userSettings.folderFinal.Replace('\\', '/'), "Junk Yard", "Deleted");
            Directory.CreateDirectory(deleted);

            string mailbox = server.MailboxFolder(GlobalCache.popEmail);
            Directory.CreateDirectory(mailbox);
            // Newest first: the rotation is applied before the deletion. An empty reply, read
            // first, is dropped, and a reply of one paragraph is a command.
            File.WriteAllText(Path.Combine(mailbox, "1.eml"), Reply(addresses[0], "Re: " + surprise, "!delete"));
            File.WriteAllText(Path.Combine(mailbox, "2.eml"), Reply(addresses[0], "Re: " + surprise, "!rotate90"));
            File.WriteAllText(Path.Combine(mailbox, "3.eml"), Reply(addresses[1], "Re: " + album, "!slower\r\n", ""));
            File.WriteAllText(Path.Combine(mailbox, "4.eml"), Reply("stranger@test.example", "Re: " + surprise, "!delete"));
            File.WriteAllText(Path.Combine(mailbox, "5.eml"), Reply(addresses[1], "Re: Surprise!", "!faster"));
            File.WriteAllText(Path.Combine(mailbox, "6.eml"), Reply(addresses[1], "Re: " + album, "", ""));

            ICronJobWorker job = new ReceiveCommandsJob("ReceiveCommandsJob", GlobalCache.ONE_MINUTE, 1, GlobalCache.ALLTHREAD_MUTEX);
            Assert.True(job.IsReadyToStart(data));
            job.DoStuff(data);

            // Handled replies are removed. The stranger's and the one whose subject lacks the
            // senders key stay.
            Assert.Equal(new[] { "4.eml", "5.eml" }, Directory.GetFiles(mailbox).Select(Path.GetFileName).OrderBy(name => name));
            // The photo was turned before it moved, so it sits in the junk yard 600 by 800.
            Assert.False(File.Exists(photo));
            using (Image turned = Image.FromFile(Path.Combine(deleted, Path.GetFileName(photo))))
            {
                Assert.Equal(600, turned.Width);
                Assert.Equal(800, turned.Height);
            }

            string settingFile = data.globalCache.rootSettingFolder + addresses[1] + ".txt";
            // 1440 * 7 = 10080 minutes, one week, set by !slower.
            Assert.Equal(1440 * 7, new FileBasedDB(settingFile).ReadInt("IntervalInMinutes"));
            Assert.StartsWith(Messages.SubjectSpeedAdjusted, Mailbox(addresses[1]).Last().Subject);
            ICronJobWorker send = new SendPhotosJob("SendPhotosJob", GlobalCache.ONE_MINUTE, 1, GlobalCache.ALLTHREAD_MUTEX);
            send.DoStuff(data);
            // A send pass keeps the user's interval rather than restoring the default.
            Assert.Equal(1440 * 7, new FileBasedDB(settingFile).ReadInt("IntervalInMinutes"));
        }
    }
}
