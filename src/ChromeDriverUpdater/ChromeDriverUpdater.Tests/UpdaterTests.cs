/*
 * Runs the updater executable end to end against a local HTTP server that serves the stub driver
 * storage, and also checks the driver lookup directly. StorageServer starts that server once per
 * test class through IClassFixture. It exports the server's address in CHROMEDRIVER_URL, which
 * Chrome.GetDriverZipPath reads in this process and which child processes inherit. Dispose kills
 * the server after the class's tests finish.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using JaneFreeRider;
using Xunit;

namespace ChromeDriverUpdater.Tests {
    // Serves stubs/chromedriver-storage on loopback and points CHROMEDRIVER_URL at it.
    public class StorageServer : IDisposable {
        private readonly Process server;

        public StorageServer() {
            // Binding to port 0 lets the OS pick a free port, and the listener stops at once so
            // the Python server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Climbs six directories from the test output folder to reach the repository's stubs
            // folder.
            var storage = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../../stubs/chromedriver-storage");
            server = Process.Start("python3", $"-m http.server --bind 127.0.0.1 {port} --directory \"{storage}\"");
            var url = $"http://127.0.0.1:{port}";
            Environment.SetEnvironmentVariable("CHROMEDRIVER_URL", url);
            // Polls until the server answers: the filter lets a WebException through once i
            // reaches 50, so startup fails after 51 tries, about five seconds of sleeps.
            for (var i = 0; ; i++) {
                try {
                    new WebClient().DownloadString(url);
                    break;
                }
                catch (WebException) when (i < 50) {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose() {
            server.Kill();
        }
    }

    public class UpdaterTests : IClassFixture<StorageServer> {
        [Fact]
        public void UpdateReplacesDriverAndStartsJaneFreeRider() {
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            foreach (var exe in new[] { "ChromeDriverUpdater.exe", "JaneFreeRider.exe" }) {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe), Path.Combine(dir, exe));
            }
            File.WriteAllText(Path.Combine(dir, Chrome.DriverExeFileName), "old driver");

            var info = new ProcessStartInfo(Path.Combine(dir, "ChromeDriverUpdater.exe"), "79.0.3945.130") {
                UseShellExecute = false, RedirectStandardOutput = true
            };
            // ReadToEnd returns only when the child closes its output, so the assertions run after
            // it has finished.
            var output = Process.Start(info).StandardOutput.ReadToEnd();

            Assert.Contains("79.0.3945.36", File.ReadAllText(Path.Combine(dir, Chrome.DriverExeFileName)));
            Assert.False(File.Exists(Path.Combine(dir, Chrome.DriverZipFileName)));
            Assert.Contains("JaneFreeRider stand-in started", output);
        }

        [Fact]
        public void LookupOfUnknownChromeVersionThrows() {
            // Build 1.2.3 has no LATEST_RELEASE file on the server, so the download fails with a
            // WebException.
            Assert.Throws<WebException>(() => Chrome.GetDriverZipPath("1.2.3.4"));
        }
    }
}
