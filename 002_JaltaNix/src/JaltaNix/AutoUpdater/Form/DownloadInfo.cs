using System;
using System.Collections.Generic;

namespace JaltaNix.AutoUpdater.Form
{
    /// <summary>
    /// What a finished download left behind: the temp folder, the downloaded files and their version.
    /// </summary>
    public class DownloadInfo
    {
        public DownloadInfo(int downloadedCount, string tempFolderPath, List<Uri> listUri, string productVersion)
        {
            DownloadedCount = downloadedCount;
            TempFolderPath = tempFolderPath;
            ListUri = listUri;
            ProductVersion = productVersion;
        }

        public int DownloadedCount { get; private set; }
        public string TempFolderPath { get; private set; }
        public List<Uri> ListUri { get; private set; }
        public string ProductVersion { get; private set; }
    }
}
