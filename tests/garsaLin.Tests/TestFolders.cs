using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalveLix.Tests
{
    /// <summary>
    /// Fresh, lower-case temporary folders for one test, and a wait for a condition.
    /// </summary>
    static class TestFolders
    {
        public static string New(params string[] subFolders)
        {
            string root = Path.Combine(Path.GetTempPath(), "garsalin-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            foreach (string subFolder in subFolders)
            {
                Directory.CreateDirectory(Path.Combine(root, subFolder));
            }
            return root;
        }

        /// <summary>
        /// An InMemoryData with the application folders made, as LoadUsersInput leaves it.
        /// </summary>
        public static InMemoryData Data()
        {
            InMemoryData data = new InMemoryData();
            Directory.CreateDirectory(data.globalCache.rootDataFolder);
            Directory.CreateDirectory(data.globalCache.rootHistoryFolder);
            Directory.CreateDirectory(data.globalCache.rootSettingFolder);
            Directory.CreateDirectory(data.globalCache.rootIndexingFolder);
            return data;
        }

        /// <summary>
        /// Data() with backup one on, from source to destination, due at every pass.
        /// </summary>
        public static InMemoryData BackupData(string source, string destination)
        {
            InMemoryData data = Data();
            data.userSettings.EnableBackup = true;
            data.userSettings.SourcePath = source;
            data.userSettings.DestinationPathOne = destination;
            data.userSettings.BackupFrequencyInSeconds = 0;
            return data;
        }

        /// <summary>
        /// An 800x600 JPEG as a camera leaves it, once tagged on Windows: 72 dots per inch in its
        /// JFIF header and, in an EXIF segment, the comment (0x9c9c) and keywords (0x9c9e) that
        /// HelperFunctions reads. libgdiplus writes neither, and fails to set an empty tag.
        /// </summary>
        public static void Photo(string path)
        {
            using (Bitmap bitmap = new Bitmap(800, 600))
            {
                bitmap.Save(path, ImageFormat.Jpeg);
            }
            byte[] jpeg = File.ReadAllBytes(path);
            jpeg[13] = 1;
            jpeg[15] = jpeg[17] = 72;
            byte[] comment = Encoding.Unicode.GetBytes(GlobalCache.ImageComment);
            byte[] keywords = Encoding.Unicode.GetBytes("Family;Summer");
            MemoryStream tiff = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(tiff);
            writer.Write(new byte[] { (byte)'I', (byte)'I', 42, 0 });
            writer.Write(8);
            writer.Write((short)2);
            writer.Write((ushort)0x9c9c); writer.Write((short)1); writer.Write(comment.Length); writer.Write(38);
            writer.Write((ushort)0x9c9e); writer.Write((short)1); writer.Write(keywords.Length); writer.Write(38 + comment.Length);
            writer.Write(0);
            writer.Write(comment);
            writer.Write(keywords);
            int length = 8 + (int)tiff.Length;
            int afterJfif = 4 + (jpeg[4] << 8 | jpeg[5]);
            File.WriteAllBytes(path, jpeg.Take(afterJfif)
                .Concat(new byte[] { 0xFF, 0xE1, (byte)(length >> 8), (byte)length })
                .Concat(Encoding.ASCII.GetBytes("Exif\0\0")).Concat(tiff.ToArray())
                .Concat(jpeg.Skip(afterJfif)).ToArray());
        }

        public static bool WaitUntil(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (condition())
                    return true;
                System.Threading.Thread.Sleep(200);
            }
            return condition();
        }
    }
}
