/*
 * Keeps a local cache folder in sync with a list of remote files. For each file it first fetches a
 * companion hash file, which is the file URL plus ".sha", and compares that text with the SHA-1 of
 * the local copy. It downloads and overwrites the cached copy only on a mismatch, a missing local
 * file or a failed hash request. Every per-file outcome goes to UpdateDowloadStatus, which counts
 * successes and errors, reports progress text, and raises onDownloadFinished once all files
 * succeed or onDownloadError after a failure. The counters are shared by all files of a round and
 * are reset only by UpdateAllFilesInList.
 */
using UnityEngine;
using System.IO;
using System;
using System.Security.Cryptography;

namespace ZenriRo
{
    public class DownloadFilesToCache
    {
        /// <summary>
        /// One entry of a download list: the file name used inside the cache folder and the remote
        /// URL the file is fetched from.
        /// </summary>
        [Serializable]
        public class FileData
        {
            public string name;
            public string URL;
        }

        public event Action onDownloadFinished;
        public event Action<string> onDownloadError;
        public event Action<string> onStatusTextChanged;

        /// <summary>
        /// SelectDownloadURL picks one of these two lists by build type, and DownloadAllFilesInList
        /// replaces that choice with an explicit list.
        /// </summary>
        public FileData[] filesForDownloadRelease;
        public FileData[] filesForDownloadDebug;
        

        public String cacheFolder = "Cache";
        public TextMesh statustTextMesh;

        /// <summary>
        /// Appended to each file URL to form the address of its hash file, so a file at .../a.bytes
        /// is checked against .../a.bytes.sha.
        /// </summary>
        private String _hashFileExt = ".sha";

        /// <summary>
        /// Per-round counters; a round counts as finished when the success count reaches the list
        /// length.
        /// </summary>
        private int _updatedFilesCount;
        private int _errorsDuringUpdate;
        private FileData[] _filesForDownload;

        void Start()
        {
            SelectDownloadURL();
            UpdateAllFilesInList();
        }

        void SelectDownloadURL()
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("Use debug path");
                _filesForDownload = filesForDownloadDebug;
            }
            else
            {
                Debug.Log("Use release path");
                _filesForDownload = filesForDownloadRelease;
            }
        }

        /// <summary>
        /// Full path to cache dir.
        /// </summary>
        public string folderPath
        {
            // Ends with a slash so a file name can be appended directly, giving
            // persistentDataPath/Cache/<name> with the default folder.
            get { return string.Format("{0}/{1}/", Application.persistentDataPath, cacheFolder); }
        }

        string GetFilePath(int index)
        {
            return folderPath + _filesForDownload[index].name;
        }

        string GetFilePath(string filename)
        {
            return folderPath + filename;
        }

        void CreateCacheDirectory()
        {
            Directory.CreateDirectory(folderPath);
        }

        void UpdateStatusText(String text)
        {
            Debug.Log(text);

            if (statustTextMesh != null)
            {
                statustTextMesh.text = text;
            }

            if (onStatusTextChanged != null)
            {
                onStatusTextChanged(text);
            }
        }

        void UpdateDowloadStatus(bool isUpdatedOK)
        {
            // With three files, the second success shows "Updated 2/3".
            var filesCount = _filesForDownload.Length;

            if (isUpdatedOK)
            {
                ++_updatedFilesCount;
                UpdateStatusText(string.Format("Updated {0}/{1}", _updatedFilesCount, filesCount));
            }
            else
            {
                ++_errorsDuringUpdate;
                UpdateStatusText("Update error");
            }

            // "Done" and onDownloadFinished need every file to succeed, because a single error
            // keeps the success count below the list length. Both the "Done" text and the event
            // also need a subscriber to be present.
            if(_updatedFilesCount >= filesCount && onDownloadFinished != null)
            {
                UpdateStatusText("Done");
                onDownloadFinished();
            }

            // Once one error occurs, onDownloadError fires on every later status update of that
            // round, including successes.
            if (_errorsDuringUpdate > 0 && onDownloadError != null)
            {
                onDownloadError("File update eror");
            }
        }

        /// <summary>
        /// Replaces the current list and starts a new round immediately.
        /// </summary>
        public void DownloadAllFilesInList(FileData[] filesToDownload)
        {
            _filesForDownload = filesToDownload;
            UpdateAllFilesInList();
        }

        public void UpdateAllFilesInList()
        {
            UpdateStatusText("Starting update...");
            // Counters are cleared before any request starts, so this round's results are counted
            // from zero.
            _updatedFilesCount = 0;
            _errorsDuringUpdate = 0;

            // Falls back to the debug list when no list was selected or passed in.
            if (_filesForDownload == null)
            {
                _filesForDownload = filesForDownloadDebug;
            }

            // The folder must exist before any download writes into it; CreateDirectory does
            // nothing when it already exists.
            CreateCacheDirectory();

            // An empty list issues no requests and never reaches UpdateDowloadStatus, so neither
            // the finished event nor the error event fires for it.
            foreach (var f in _filesForDownload)
            {
                UpdateFile(f.URL, GetFilePath(f.name), UpdateDowloadStatus);
            }
        }

        void UpdateFile(string url, string filePath, Action<bool> isUpdatedOK)
        {
            // Chains the hash check and the download: an unchanged file counts as a success
            // without being downloaded.
            CheckIsFileDifferent(url, filePath, (bool isDifferent) =>
            {
                if (isDifferent)
                {
                    DownloadFileFromUrl(url, filePath, isUpdatedOK);
                }
                else
                {
                    if(isUpdatedOK != null)
                    {
                        isUpdatedOK(true);
                    }
                }
            });
        }

        void DownloadFileFromUrl(string url, string filePath, Action<bool> isDownloadedOK)
        {
            var req = ServerHTTPRequest.CreateNewRequest();
            req.GetBytesRequest(url,
            (byte[] resultBytes) =>
            {
                // Overwrites any existing cached copy with the downloaded bytes before reporting
                // success.
                System.IO.File.WriteAllBytes(filePath, resultBytes);
                if (isDownloadedOK != null)
                {
                    isDownloadedOK(true);
                }
                Debug.Log("Downloaded file from  " + url);
            },
            (string errorText) =>
            {
                Debug.LogError("CheckIsFileDifferent " + errorText);
                if (isDownloadedOK != null)
                {
                    isDownloadedOK(false);
                }
            });
        }
        
        void CheckIsFileDifferent(string url, string filePath, Action<bool> isFileDifferent)
        {
            var req = ServerHTTPRequest.CreateNewRequest();
            var hashUrl = url + _hashFileExt;
            
            req.StartTextRequest(hashUrl,
                (string resultText) =>
                {
                    // Starts as different so that a missing local file, whose hash is the empty
                    // string, triggers a download.
                    var fileDifferent = true;
                    var localFileHash = GetHashForFile(filePath);
                    // This is an exact string comparison. Unless the remote text is the lowercase
                    // hex digest with nothing around it, the file is downloaded again.
                    if (resultText == localFileHash)
                    {
                        Debug.Log("File is up to date " + filePath);
                        fileDifferent = false;
                    }

                    if(isFileDifferent != null)
                    {
                        isFileDifferent(fileDifferent);
                    }
                },
                (string errorText) =>
                {
                    Debug.LogError("CheckIsFileDifferent " + errorText);
                    // A failed hash request is treated as a changed file, so the download is still
                    // attempted.
                    if (isFileDifferent != null)
                    {
                        isFileDifferent(true);
                    }
                }); 
        }

        string GetHashForFile(string filename)
        {
            if (!File.Exists(filename))
                return string.Empty;
          
            using (SHA1 sha1 = SHA1.Create())
            {
                using (FileStream fileStream = File.OpenRead(filename))
                {
                    // BitConverter yields dash-separated uppercase pairs; removing the dashes and
                    // lowercasing gives the 40-character hex form compared with the remote hash.
                    return BitConverter.ToString(sha1.ComputeHash(fileStream)).Replace("-", string.Empty).ToLower();
                }
            }
        }
    }
}
