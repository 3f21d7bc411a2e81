/*
 * Finds the chromedriver zip URL for an installed Chrome version by reading the latest driver
 * version for its build from the storage server, whose address CHROMEDRIVER_URL can override.
 */
using System;
using System.Net;

namespace JaneFreeRider {
    public static class Chrome {
        public const string DriverZipFileName = "chromedriver_win32.zip";
        public const string DriverExeFileName = "chromedriver.exe";

        public static string GetDriverZipPath(string chromeVersion) {
            var baseUrl = Environment.GetEnvironmentVariable("CHROMEDRIVER_URL") ?? "https://chromedriver.storage.googleapis.com";
            // 79.0.3945.130 -> 79.0.3945
            var build = chromeVersion.Substring(0, chromeVersion.LastIndexOf('.'));
            using (var wc = new WebClient()) {
                // Trim removes surrounding whitespace, such as a trailing newline, which would
                // otherwise end up inside the returned URL.
                var driverVersion = wc.DownloadString($"{baseUrl}/LATEST_RELEASE_{build}").Trim();
                return $"{baseUrl}/{driverVersion}/{DriverZipFileName}";
            }
        }
    }
}
