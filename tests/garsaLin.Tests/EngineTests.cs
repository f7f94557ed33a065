using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using Xunit;

namespace RalveLix.Tests
{
    /// <summary>
    /// Runs the engine and the update check against real folders, a real dispatcher thread and a
    /// loopback HTTP server.
    /// </summary>
    public class EngineTests
    {
        [Fact]
        public void EngineRunsTheJobsOnTheirTimersUntilStopped()
        {
            string root = TestFolders.New("source", "destination");
            string source = Path.Combine(root, "source");
            string destination = Path.Combine(root, "destination");
            File.WriteAllText(Path.Combine(source, "a.jpg"), "photo");
            InMemoryData data = TestFolders.BackupData(source, destination);
            data.userSettings.folderList.Add(TestFolders.New());
            data.userSettings.folderFinal = root;

            // A thread that runs a Dispatcher, as the window's does.
            Dispatcher dispatcher = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            // A background thread: Mono's Dispatcher does not shut down.
            new Thread(() => { dispatcher = Dispatcher.CurrentDispatcher; ready.Set(); Dispatcher.Run(); }) { IsBackground = true }.Start();
            // dispatcher is only set once the thread has started, so it is waited for.
            ready.WaitOne();
            // Mono's Dispatcher.Invoke does not return, so each call is queued and waited for.
            Action<Action> onWindowThread = action =>
            {
                ManualResetEvent done = new ManualResetEvent(false);
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { action(); done.Set(); }));
                // A 10 second limit turns a stuck dispatcher into a failure instead of a hang.
                Assert.True(done.WaitOne(10000));
            };
            GARSALINMainEngine engine = new GARSALINMainEngine();
            // Init, Start, Stop and Dispose all run on the dispatcher thread, as in the window.
            onWindowThread(() => engine.Init());
            // One timer period plus a margin, so a due job has its chance inside each wait.
            int interval = GlobalCache.ONE_MINUTE + 5;
            try
            {
                onWindowThread(() => engine.Start(data));
                Assert.True(engine.IsSwitchOn);
                Assert.True(TestFolders.WaitUntil(() => File.Exists(Path.Combine(destination, "a.jpg")), interval));

                onWindowThread(() => engine.Stop());
                Assert.False(engine.IsSwitchOn);
                // The threads must end before b.jpg is written, or a last run could still copy it.
                Assert.True(TestFolders.WaitUntil(() => !engine.IsAlive(), interval));
                File.WriteAllText(Path.Combine(source, "b.jpg"), "later photo");
                // This waits the full interval: nothing may be copied while stopped.
                Assert.False(TestFolders.WaitUntil(() => File.Exists(Path.Combine(destination, "b.jpg")), interval));

                onWindowThread(() => engine.Start(data));
                Assert.True(TestFolders.WaitUntil(() => File.Exists(Path.Combine(destination, "b.jpg")), interval));
            }
            finally
            {
                // Runs even after a failed assertion, so engine threads do not outlive the test.
                onWindowThread(() => { engine.Stop(); engine.Dispose(); });
                TestFolders.WaitUntil(() => !engine.IsAlive(), interval);
            }
        }

        [Fact]
        public void HealthCheckLogsItsLine()
        {
            ICronJobWorker job = new HealthCheckJob("HealthCheckJob", GlobalCache.ONE_HOUR_SECONDS, 1, string.Empty);
            // The log is shared and grows, so only what this run adds is read. No log counts as 0.
            long before = File.Exists(StaticUtil.COMMON_LOG_FILE) ? new FileInfo(StaticUtil.COMMON_LOG_FILE).Length : 0;
            job.DoStuff(TestFolders.Data());
            string added;
            using (FileStream log = File.OpenRead(StaticUtil.COMMON_LOG_FILE))
            {
                // Math.Min keeps the seek inside the file if it shrank meanwhile.
                log.Seek(Math.Min(before, log.Length), SeekOrigin.Begin);
                added = new StreamReader(log).ReadToEnd();
            }
            Assert.Contains("Routine health check", added);
        }

        /// <summary>
        /// Serves the given update answer on 127.0.0.1 and records the paths asked for.
        /// </summary>
        class UpdateServer : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free port. Url reads it only after Start.
            /// </summary>
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            public readonly List<string> Requests = new List<string>();
            public string Url { get { return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/chk.php?v=1"; } }

            public UpdateServer(string answer)
            {
                listener.Start();
                new Thread(() =>
                {
                    try
                    {
                        // One request per connection. The loop ends only when Accept throws after
                        // Stop.
                        while (true)
                        {
                            using (TcpClient client = listener.AcceptTcpClient())
                            using (NetworkStream stream = client.GetStream())
                            {
                                StreamReader reader = new StreamReader(stream);
                                string requestLine = reader.ReadLine();
                                // Tests read Requests from another thread.
                                lock (Requests) Requests.Add(requestLine);
                                // Headers are skipped up to the blank line before answering.
                                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                                byte[] body = Encoding.ASCII.GetBytes(answer);
                                // Content-Length and Connection: close let the client read the
                                // whole body and end the exchange.
                                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nConnection: close\r\nContent-Length: " + body.Length + "\r\n\r\n");
                                stream.Write(head, 0, head.Length);
                                stream.Write(body, 0, body.Length);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // The listener was stopped.
                    }
                }) { IsBackground = true }.Start();
            }

            public void Dispose()
            {
                listener.Stop();
            }
        }

        [Fact]
        public void AutoUpdateComparesTheServedVersionWithItsOwn()
        {
            InMemoryData data = TestFolders.Data();
            bool autoUpdatePossible = false;
            using (UpdateServer server = new UpdateServer("Version=5.0.2.0;http://127.0.0.1/garsaLin.exe"))
            {
                Assert.True(AutoUpdateJob.IfUpdateAvailable(data, server.Url, ref autoUpdatePossible));
                Assert.True(autoUpdatePossible);
            }
            using (UpdateServer server = new UpdateServer("Version=" + garsaLinVersion.CurrentVersion + ";http://127.0.0.1/garsaLin.exe"))
            {
                // The program's own version is not an update.
                Assert.False(AutoUpdateJob.IfUpdateAvailable(data, server.Url, ref autoUpdatePossible));
            }
            // The flag was true from the first case, so false here shows the method resets it.
            using (UpdateServer server = new UpdateServer("Version=6.0.0.0;http://127.0.0.1/garsaLin.exe"))
            {
                Assert.True(AutoUpdateJob.IfUpdateAvailable(data, server.Url, ref autoUpdatePossible));
                Assert.False(autoUpdatePossible);
            }
        }

        [Fact]
        public void AutoUpdateOnlyShowsTheUpdateWhenTheUserDidNotChooseAutoUpdate()
        {
            InMemoryData data = TestFolders.Data();
            // With AutoUpdate off, an update is only announced.
            data.userSettings.AutoUpdate = false;
            AutoUpdateJob job = new AutoUpdateJob("AutoUpdateJob", GlobalCache.TWO_HOURS, 1, string.Empty);
            int shown = 0;
            EventHandler<EventArgs> onShow = (sender, e) => shown++;
            // The event is static and is unhooked in finally, so other tests do not raise this
            // count.
            AutoUpdateJob.ShowUpdateAvailableEvent += onShow;
            try
            {
                using (UpdateServer server = new UpdateServer("Version=5.0.2.0;http://127.0.0.1/garsaLin.exe"))
                {
                    string app = server.Url.Replace("chk.php", "garsaLin.exe");
                    string module = server.Url.Replace("chk.php", "UpdateModule.exe");
                    job.UpdateIfAvailable(data, server.Url, app, module);
                    Assert.Equal(1, shown);
                    // One request, the check only, so neither the program nor UpdateModule was
                    // downloaded.
                    Assert.Single(server.Requests);
                    Assert.Contains("/chk.php", server.Requests[0]);
                }
            }
            finally
            {
                AutoUpdateJob.ShowUpdateAvailableEvent -= onShow;
            }
        }
    }
}
