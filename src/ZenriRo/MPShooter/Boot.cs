/*
 * Startup component that sets server values and then starts the game, optionally after refreshing
 * the game config file. In a debug build, unless dontDownloadConfigs is set, it builds a one-file
 * DownloadFilesToCache list, subscribes to its events and starts the download. When the download
 * finishes the game starts with the cached file path, and on an error it starts with an empty
 * path. Otherwise the game starts at once with an empty path.
 */
using UnityEngine;
using ZenriRo;

namespace ZenriRo.MPShooter
{
    public class Boot : MonoBehaviour
    {
        public TextMesh configsStatusTextMesh;
        public bool dontDownloadConfigs;

        private DownloadFilesToCache.FileData[] _files;
        private DownloadFilesToCache _configDownloader;

        public float minServerVersion = 1;
        public string androidStorePath = string.Empty;
        public string iosStorePath = string.Empty;

        void Start()
        {
            InitServerCheck();

            if (Debug.isDebugBuild && !dontDownloadConfigs)
            {
                SetupConfigDownloader();

                // Handlers are attached before the download starts, so no event of the round is
                // missed.
                SubscribeToEvents();
                StartConfigDownload();
            }
            else
            {
                StartGame(string.Empty);
            }
        }

        void InitServerCheck()
        {
            Env.serverVersion = minServerVersion;
            Env.storePath = androidStorePath;
        }

        void OnDestroy()
        {
            UnsubscribeFromEvents();
        }

        /// <summary>
        /// Saved GameOptions are restored before Env.Init receives the config path, which is empty
        /// when no downloaded file is used.
        /// </summary>
        void StartGame(string cfgFile)
        {
            GameOptions.SetupSavedOptions();
            Env.Init(cfgFile);
        }

        void SetupConfigDownloader()
        {
            _configDownloader = new DownloadFilesToCache();
            _configDownloader.cacheFolder = "Cache";

            _files = new DownloadFilesToCache.FileData[1];
            _files[0] = new DownloadFilesToCache.FileData();
            _files[0].name = "Configs.xls";
            _files[0].URL = "http://configs.example/cfgs/uploads/GameCfg.xls.bytes";
        }

        void StartConfigDownload()
        {
            _configDownloader.DownloadAllFilesInList(_files);
        }

        #region Event handling

        void SubscribeToEvents()
        {
            _configDownloader.onDownloadError += OnDownloadError;
            _configDownloader.onDownloadFinished += OnDownloadFinished;
            _configDownloader.onStatusTextChanged += OnStatusTextChanged;
        }

        void UnsubscribeFromEvents()
        {
            // The downloader exists only when the download branch ran, so otherwise there is
            // nothing to detach.
            if (_configDownloader == null)
                return;

            _configDownloader.onDownloadError -= OnDownloadError;
            _configDownloader.onDownloadFinished -= OnDownloadFinished;
            _configDownloader.onStatusTextChanged -= OnStatusTextChanged;
        }

        void OnStatusTextChanged(string text)
        {
            if (configsStatusTextMesh != null)
                configsStatusTextMesh.text = text;
        }

        void OnDownloadFinished()
        {
            // Rebuilds the path the downloader wrote to: the cache folder path plus the file's
            // cache name.
            var gameCfgPath = _configDownloader.folderPath + _files[0].name;

            StartGame(gameCfgPath);
        }

        void OnDownloadError(string obj)
        {
            StartGame(string.Empty);
        }

        #endregion
    }
}
