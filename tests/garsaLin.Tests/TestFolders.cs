using System;
using System.IO;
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
