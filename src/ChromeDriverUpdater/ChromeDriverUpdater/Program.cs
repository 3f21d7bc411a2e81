/*
 * Replaces the ChromeDriver executable beside this program and then relaunches JaneFreeRider.exe.
 * Main takes the Chrome version as its first argument and uses a named mutex so that only one
 * updater runs. It waits up to 30 seconds for JaneFreeRider's mutex to come free, downloads the
 * zip from the URL Chrome.GetDriverZipPath returns for that version, deletes the old driver,
 * extracts the archive into the program's directory, deletes the zip and starts JaneFreeRider. Any
 * exception along the way is shown in a dialog that asks for a manual update.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using JaneFreeRider;

namespace ChromeDriverUpdater {
    internal class Program {
        private static void Main(string[] args) {
            // The version comes from args[0], so with no arguments the updater exits without doing
            // anything.
            if (args.Length == 0) {
                return;
            }

            // ミューテックスチェック
            var mutexName = "_ChromeDriverUpdaterMutex_";
            bool createdNew;
            // When createdNew is false, another updater already created the mutex and this
            // instance does not own it, so it only closes the handle before quitting.
            var mutex = new Mutex(true, mutexName, out createdNew);
            if (!createdNew) {
                fomMessageDlg.Show("すでに起動しています。", MessageBoxIcon.Information);
                mutex.Close();
                return;
            }

            try {
                // This runs first so the driver file is replaced only after JaneFreeRider has
                // exited. A timeout throws, and the catch below reports it.
                WaitForJaneFreeRiderFinish();
                var chromeVersion = args[0];
                Console.WriteLine("Chromeバージョン: " + chromeVersion);
                var driverUrl = Chrome.GetDriverZipPath(chromeVersion);

                var currentExeDir = Path.GetDirectoryName(Application.ExecutablePath);
                var driverZipPath = Path.Combine(currentExeDir, Chrome.DriverZipFileName);

                // ドライバーダウンロード
                DownloadDriverZip(driverUrl, driverZipPath);

                // The finally block deletes the downloaded zip even when extraction throws.
                try {
                    // ドライバー解凍
                    ExtractDriver(driverZipPath, currentExeDir);
                }
                finally {
                    // アーカイブ削除
                    File.Delete(driverZipPath);
                }

                // JaneFreeRider.exe起動
                StartJaneFreeRider();
            }
            catch (Exception e) {
                Console.WriteLine("例外発生");
                Console.WriteLine(e.GetType());
                Console.WriteLine(e.Message);
                MessageBox.Show(
                    $"ChromeDriver更新中にエラーが発生しました。お手数ですが手動で更新してください。\r\n--\r\nException: {e.GetType()}\r\nMessage: {e.Message}",
                    "ChromeDriverUpdater", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            finally {
                // Releasing is valid here because this instance created the mutex with initial
                // ownership.
                mutex.ReleaseMutex();
                mutex.Close();
            }
        }

        private static void DownloadDriverZip(string url, string destPath) {
            using (var wc = new WebClient()) {
                Console.WriteLine("ダウンロード開始: " + url);
                Console.WriteLine("ダウンロード先: " + destPath);
                wc.DownloadFile(url, destPath);
            }
        }

        private static void ExtractDriver(string zipFile, string destPath) {
            var existDriverPath = Path.Combine(destPath, Chrome.DriverExeFileName);
            Console.WriteLine("既存ドライバー存在チェック: " + existDriverPath);
            // ZipFile.ExtractToDirectory throws if an extracted file already exists, so the old
            // driver must be deleted first.
            if (File.Exists(existDriverPath)) {
                Console.WriteLine("既存ドライバー削除: " + existDriverPath);
                File.Delete(existDriverPath);
            }

            Console.WriteLine("アーカイブ解凍: " + destPath);
            ZipFile.ExtractToDirectory(zipFile, destPath);
        }

        private static void WaitForJaneFreeRiderFinish() {
            var mutexName = "_JaneFreeRiderMutex_";
            var mutex = new Mutex(false, mutexName);
            var hasHandle = false;
            try {
                try {
                    Console.WriteLine("JaneFreeRider終了待機");
                    // Getting the mutex means JaneFreeRider no longer holds it. The wait limit is
                    // 30 * 1000 ms, which is 30 seconds.
                    hasHandle = mutex.WaitOne(30 * 1000, false);
                }
                catch (AbandonedMutexException) {
                    // Abandonedは起動したときには終了扱い
                    hasHandle = true;
                }

                if (!hasHandle) {
                    throw new ApplicationException("JaneFreeRider終了待機タイムアウト");
                }
            } finally {
                // Ownership is given back at once, because the wait only checks that the mutex is
                // free.
                if (hasHandle) {
                    mutex.ReleaseMutex();
                    mutex.Close();
                }
            }
        }

        private static void StartJaneFreeRider() {
            var path = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "JaneFreeRider.exe");
            var proc = Process.Start(path);
            // A zero handle is treated as a failed launch, and the exception goes to Main's error
            // dialog.
            if (proc.Handle == IntPtr.Zero) {
                throw new ApplicationException("JaneFreeRiderの起動に失敗しました。");
            }
        }
    }
}
