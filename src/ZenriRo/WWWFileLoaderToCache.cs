/*
 * Keeps a set of files cached under persistentDataPath and refreshes them when a remote text page
 * reports a newer revision. Start picks the debug or release settings, then either checks the
 * revision or downloads at once. The coroutines only start each WWW; Update polls it, parses the
 * page, walks the file list one file at a time, and saves each file with its SHA-256 hash in
 * PlayerPrefs. FinishDownload stores the revision and page URL, raises onDownloadFinished and
 * disables the component; errors or an appVersion below MinVersion also disable it.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.IO;

namespace ZenriRo
{
		public class WWWFileLoaderToCache : MonoBehaviour
		{
				public float appVersion;
				/// <summary>
				/// In release mode, this page is read for the Revision and MinVersion values; each
				/// FileData entry supplies its own full file URL.
				/// </summary>
				public string urlForDownloadReleaseMeta = "http://dev.gameserver.example/configs/";
				public FileData[] filesForDownloadRelease;
				public string urlForDownloadDebugMeta = "http://dev.gameserver.example/configs/Revision.txt";
				public FileData[] filesForDownloadDebug;
				public string dataName = "Configs";
				public string cacheFolder = "Cache";
				public bool downloadOnStart;
				public TextMesh progressText;
				public bool useDebugPathOnDevelopBuild;
				/// <summary>
				/// When false, Start downloads every file without reading the revision page.
				/// </summary>
				public bool loadOnlyOnNewRevision = true;
				public bool downloadOnlyOnDebug;


				/// <summary>
				/// The share of total progress that one file represents; StartDownload sets it to 1
				/// divided by the file count.
				/// </summary>
				private float _progresChanks = 1;
				private float _currentProgress;
				private int _currentFileIndex;
				private WWW _downloader;

				private string _dataRevisionKey = "_Revision";
				private string _urlForDownloadMeta = "http://whatether.com";

				private string _previousURLKey = "previousURL";
				private string _previousURL = "http://whatether.com";

				private bool _revisionChecked = false;
				private WWW _revisionDownloader;
				/// <summary>
				/// -1 means there is no usable cached revision, so any page revision of 0 or more
				/// triggers a download.
				/// </summary>
				private int _currentRevision = 0;
				/// <summary>
				/// PlayerPrefs key prefix for each file's stored hash; the rest of the key is the
				/// file name alone.
				/// </summary>
				private string _hashPrefix = "Hash_";
				private FileData[] _filesForDownload;

				[Serializable]
				public class FileData
				{
						public string name;
						public string URL;
				}

				public event Action onDownloadFinished;
				public event Action onNeedUpdate; // вызывается в том случае, если версия больше не поддерживается
				public event Action<string> onDownloadError;

				/// <summary>
				/// Ends with a slash, so file names are appended directly.
				/// </summary>
				public string folderPath { 
						get { 
								return Application.persistentDataPath + "/" + cacheFolder + "/" + dataName + "/";		
						}

				}


				void Start() // app start
				{
			// When the flag is set on a non-debug build, all work is skipped and the skip is
			// reported through onDownloadError.
			if (downloadOnlyOnDebug==true && Debug.isDebugBuild==false)
				{
						if (onDownloadError!=null)
								onDownloadError("downloadOnlyOnDebug: downloading skipped");
						return;
				}

			// Prefixing with dataName gives each loader its own keys, for example
			// "Configs_Revision" and "Configs_PreviousURL" with the default name.
			_dataRevisionKey = dataName + _dataRevisionKey;
			_previousURLKey = dataName + "_PreviousURL";

			if (progressText!=null)
						progressText.text = "checking updates";


			SelectDownloadURL();
						

			// No request is made without a network, and disabling the component also stops the
			// Update polling.
			if (Application.internetReachability == NetworkReachability.NotReachable)
				{				
						Debug.LogWarning("No active connections on the device");
						if (onDownloadError != null)
								onDownloadError("No Connection");
						enabled = false;
						UpdateText("Network error");
						return;
				}

			if (downloadOnStart)
				{
						if (loadOnlyOnNewRevision)
							{				
									CheckRevision();
							}			
						else
							{
									StartDownload();
							}
				}
				}

				/// <summary>
				/// The debug URL and file list apply only when the flag is set and the build is a
				/// development build; every other case uses the release ones.
				/// </summary>
				void SelectDownloadURL()
				{
				
						if (useDebugPathOnDevelopBuild)
				{
						if (Debug.isDebugBuild)
					{
								_urlForDownloadMeta = urlForDownloadDebugMeta;
								Debug.Log("Use debug path: " + _urlForDownloadMeta);
								_filesForDownload = filesForDownloadDebug;
						}
						else
					{
								_urlForDownloadMeta = urlForDownloadReleaseMeta;
								Debug.Log("Use release path: " + _urlForDownloadMeta);
								_filesForDownload = filesForDownloadRelease;
						}
				}
						else
				{
					_urlForDownloadMeta = urlForDownloadReleaseMeta;
						Debug.Log("Use release path: " + _urlForDownloadMeta);
						_filesForDownload = filesForDownloadRelease;
				}
				}
				

				string GetFilePath(int index)//return file path by index in files list
				{
						string path = folderPath + _filesForDownload[index].name;
						Debug.Log(path);
						return path;
				}

				/// <summary>
				/// Reads the cached revision and forces -1 when none is stored or when it was
				/// stored for a different page URL, so a switch between sources never reuses the
				/// other source's revision number.
				/// </summary>
				void CheckRevision()
				{
						if (PlayerPrefs.HasKey(_dataRevisionKey))
								_currentRevision = PlayerPrefs.GetInt(_dataRevisionKey);
						else
								_currentRevision = -1;
						
						if (PlayerPrefs.HasKey(_previousURLKey))
								_previousURL = PlayerPrefs.GetString(_previousURLKey);
						if (_urlForDownloadMeta != _previousURL)
								_currentRevision = -1;			
						
						StartCoroutine(StartRevisionCheck());
				}

				/// <summary>
				/// Only starts the request; nothing runs after the yield, so Update picks up the
				/// finished text.
				/// </summary>
				System.Collections.IEnumerator StartRevisionCheck()
				{
						Debug.Log("checking page for new revision: " + _urlForDownloadMeta);
						_revisionDownloader = new WWW(_urlForDownloadMeta);
						yield return _revisionDownloader;
				}

				/// <summary>
				/// With no new revision, the cached files are still checked against their saved
				/// hashes and are downloaded again if any is missing or changed. Setting the flag
				/// stops Update from handling the same page again on the next frame.
				/// </summary>
				void OnRevisionChecked(bool isNewRevision)
				{
						if (isNewRevision)
						{
								Debug.Log("Downloading revision " + _currentRevision);
								StartDownload();
						}
						else
						{
								if (CheckFilesIntegrity())
										FinishDownload();
								else
								{
										Debug.Log("Current file is broken");
										StartDownload();
								}
						}
						_revisionChecked = true;
				}

				void OnForceUpdateNeeded()
				{
						_revisionChecked = true;
						if (onNeedUpdate != null)
								onNeedUpdate();
						Debug.LogWarning("WWW: Force update required");
						enabled = false;
						UpdateText("Update required");
				}

				/// <summary>
				/// Splits the text on spaces, punctuation and markup characters, then returns the
				/// number right after the first matching word, parsed with the invariant culture.
				/// For "Revision:12" the next word is "12", giving 12. When the key is absent, or
				/// no parsable number directly follows it, the result is -1.
				/// </summary>
				float ParseTextForKeyValue(string keyWord, string text) //  returns first value if finds word
				{
			float value = -1;
			float parsed;
			char[] separators = new char[]{ ' ', ',', '\"', ':', '\t','\n','\\','/','<','>'};
						
						var words = text.Split (separators);
						for (var i = 0; i < words.Length; i++)
						{
								if (words [i] == keyWord && i + 1 < words.Length && float.TryParse(words [i + 1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out parsed))
								{
										Debug.Log("Found key word " + words[i] + "  " + words [i + 1]);
										return parsed;
								}
						}
						return value;
				}

				string GenerateFullURLByIndex(int index)
				{
						return _filesForDownload[index].URL;
				}

				/// <summary>
				/// Returns false at the first file that is missing, has no stored hash, or has a
				/// hash mismatch.
				/// </summary>
				bool CheckFilesIntegrity()
				{
						Debug.Log("Checking files integrity...");
						foreach (var file in _filesForDownload)
						{
								if (!IsFileOk(folderPath,file.name))
										return false;
						}
						Debug.Log("Files are ok");
						return true;
				}

				bool IsFileOk(string path, string name)
				{
						var filePath = path + name;
						var prefKey = _hashPrefix + name;
						var savedHash = string.Empty;
						if (File.Exists(filePath))
						{
								if (PlayerPrefs.HasKey(prefKey))
								{
										savedHash = PlayerPrefs.GetString(prefKey);
										var fileHash = GetHashForFile(filePath);
										if (fileHash != savedHash)
										{
												Debug.LogWarning("Wrong hash for " + filePath);
												return false;
										}
								} else
								{
										Debug.LogWarning("No saved hash for " + filePath);
										return false;
								}
								return true;

						}
						else
						{
								Debug.LogWarning("File doesn't exist " + filePath);
								return false;
						}
				}

				void SaveHashForFile(string path, string name)
				{
						var filePath = path + name;
						var prefKey = _hashPrefix + name;
						PlayerPrefs.SetString(prefKey,GetHashForFile(filePath));
				}

				/// <summary>
				/// Returns the file's SHA-256 as 64 lowercase hex characters without dashes, the
				/// same form that SaveHashForFile stores.
				/// </summary>
				string GetHashForFile(string filename)
				{
						using (SHA256 sha256 = SHA256.Create())
						{
								using (FileStream fileStream = File.OpenRead(filename))
								{
										return BitConverter.ToString(sha256.ComputeHash(fileStream)).Replace("-", string.Empty).ToLower();
								}
						}
				}
				

				/// <summary>
				/// CreateDirectory does nothing for folders that already exist, so repeating this
				/// on every download is harmless.
				/// </summary>
				void CreateCacheDirectory()
				{			
						Directory.CreateDirectory(Application.persistentDataPath + "/" + cacheFolder);
						Directory.CreateDirectory(Application.persistentDataPath + "/" + cacheFolder + "/" + dataName);

				}

				System.Collections.IEnumerator LoadFileToBytes(int index)//download file to bytes with WWW
				{
						_downloader = new WWW(GenerateFullURLByIndex(index));
						Debug.Log("Load file from " + _downloader.url);
						yield return _downloader;
				}

				void UpdateText(string text)// refreshes progress text
				{
						if (progressText != null)
								progressText.text = text;
				}

				void Update()
				{
						// Errors are checked first, so a failed request disables the component
						// before its result is used in this frame.
						ExitOnError();
						if (!enabled) return; // stopped on an error: the failed file is not saved as the revision's

						if (_revisionDownloader != null)
						if (string.IsNullOrEmpty(_revisionDownloader.error) && _revisionDownloader.isDone && !_revisionChecked)
						{				
									Debug.Log("Loaded text " + _revisionDownloader.text);
									// The revision is truncated to an int. A page without
									// MinVersion yields -1, which is below any non-negative
									// appVersion, so no update is forced.
									var newRevision = (int) ParseTextForKeyValue("Revision",_revisionDownloader.text);
									var minVersion = ParseTextForKeyValue("MinVersion",_revisionDownloader.text);
									if (minVersion > appVersion)
										{
													OnForceUpdateNeeded();
													return;
										}

									// For example, with cached revision 3, a page saying
									// Revision:4 starts a download; a page saying 3, or one
									// without the key (-1), falls back to the integrity check.
									if (newRevision > _currentRevision)
										{
												_currentRevision = newRevision;
												OnRevisionChecked(true);
										}
									else
												OnRevisionChecked(false);			
						}

						if (_downloader == null)
				return;

						// With 4 files, each file is a quarter of the bar: on file index 1 at half
						// progress, (1 + 0.5) * 0.25 = 0.375, shown as 38%.
						_currentProgress = ((_currentFileIndex + _downloader.progress) * _progresChanks);
						UpdateText(string.Format("{0}  {1:0}{2}", "download: ", _currentProgress * 100, "%"));

						// The index bound stops further saving once LoadNextFile has moved past
						// the last file.
						if (_downloader.isDone && _currentFileIndex < _filesForDownload.Length)
						{
				SaveBytesToRespectedFile();
								LoadNextFile();

						}

				}

				void ExitOnError()
				{
						if (_revisionDownloader != null && !string.IsNullOrEmpty(_revisionDownloader.error))
						{				
								Debug.LogWarning("Revision download error: " + _urlForDownloadMeta + ": " +  _revisionDownloader.error);
								if (onDownloadError != null)
										onDownloadError(_revisionDownloader.error);
								enabled = false;
								UpdateText("Download error");
						}

						// A file error stops the sequence; files already saved keep their new
						// hashes, but the revision is not stored.
						if (_downloader != null && !string.IsNullOrEmpty(_downloader.error))
				{
								Debug.LogWarning(_downloader.error);
								if (onDownloadError != null)
										onDownloadError("File download error: " + _urlForDownloadMeta + ": " + _downloader.error);
								enabled = false;
								UpdateText("Download error");
				}
				}

				void SaveBytesToRespectedFile()
				{
						if (!string.IsNullOrEmpty(_downloader.error))
				{
								Debug.LogError(_downloader.url + " \n" + _downloader.error);
								return;
						}

						// Overwrites the cached file at the current index, then stores its hash so
						// the next integrity check accepts it.
						File.WriteAllBytes(GetFilePath(_currentFileIndex),_downloader.bytes);

						SaveHashForFile(folderPath, _filesForDownload[_currentFileIndex].name);


				}

				void LoadNextFile()
				{			
						// Advancing the index before starting the next file keeps Update's bound
						// check and the progress formula in step.
						_currentFileIndex++;
						if (_currentFileIndex < _filesForDownload.Length)
						{			
								StartCoroutine(LoadFileToBytes(_currentFileIndex));
						}
						else
						{
								FinishDownload();
						}

				}

				void FinishDownload()
				{
						UpdateText("download complete");
						Debug.Log("Recent version downloaded");
						// Storing both the revision and the page URL lets the next CheckRevision
						// skip the download for the same source and revision.
						PlayerPrefs.SetInt(_dataRevisionKey, _currentRevision);
						PlayerPrefs.SetString(_previousURLKey, _urlForDownloadMeta);
						if (onDownloadFinished != null)
								onDownloadFinished();
						enabled = false;
				}

				public void StartDownload()
				{
						Debug.Log("Download files for: " + _urlForDownloadMeta);						
						CreateCacheDirectory();
						// Restarts from the first file; each later file starts only after the
						// previous one has been saved in Update.
						_progresChanks = 1.0f / _filesForDownload.Length;
						_currentFileIndex = 0;
						StartCoroutine(LoadFileToBytes(_currentFileIndex));

				}
		}
}
