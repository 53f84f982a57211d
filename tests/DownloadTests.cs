using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using ServerStandIn;
using UnityEngine;
using Xunit;
using ZenriRo;

public class DownloadTests
{
    const string Configs = "http://dev.gameserver.example/configs/";

    static List<string> Run(float appVersion, params string[] files) { return Run(null, appVersion, files); }

    /// <summary>A loader as a scene would hold it (with the given meta page, if any), started, run until it reports; its reports and the files it asked for.</summary>
    static List<string> Run(string meta, float appVersion, string[] files)
    {
        var said = new List<string>();
        Application.LogCallback log = (text, stack, type) => { if (text.StartsWith("Load file from")) said.Add(text); };
        Application.logMessageReceived += log;
        var loader = new GameObject("Loader").AddComponent<WWWFileLoaderToCache>();
        // A null meta URL keeps the URL the component already holds.
        loader.urlForDownloadReleaseMeta = meta ?? loader.urlForDownloadReleaseMeta;
        loader.appVersion = appVersion;
        loader.downloadOnStart = true;
        loader.filesForDownloadRelease = files.Select(f => new WWWFileLoaderToCache.FileData { name = f, URL = Configs + f + ".bytes" }).ToArray();
        loader.onDownloadFinished += () => said.Add("finished");
        loader.onNeedUpdate += () => said.Add("update");
        loader.onDownloadError += e => said.Add("error " + e);
        // After the loader is disabled, another half second lets late events arrive before the log
        // callback is removed.
        Engine.RunUntil(() => !loader.enabled, 10);
        Engine.Run(0.5f);
        Application.logMessageReceived -= log;
        return said;
    }

    [Fact]
    public void NewRevisionIsCachedWithHashesUnchangedOneIsNotTooOldAppUpdatesFailedFileReports()
    {
        string dir = TestSetup.FreshEngine();
        using (var server = GameServerStandIn.Start())
        {
            WWW.proxy = server.url;
            // On the first run no revision is stored, so the file is downloaded. It is cached
            // under Cache/Configs without its .bytes suffix, and the revision and hash are stored.
            Assert.Equal(new[] { "Load file from " + Configs + "GameCfg.xls.bytes", "finished" }, Run(1, "GameCfg.xls"));
            var bytes = File.ReadAllBytes(Path.Combine(server.configsFolder, "GameCfg.xls.bytes"));
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(dir, "Cache", "Configs", "GameCfg.xls")));
            // The stored hash is the lowercase hex SHA-256 of the downloaded bytes.
            Assert.Equal(System.Convert.ToHexString(SHA256.HashData(bytes)).ToLower(), PlayerPrefs.GetString("Hash_GameCfg.xls"));
            Assert.Equal(1, PlayerPrefs.GetInt("Configs_Revision"));

            // With the same revision as before, nothing is downloaded.
            Assert.Equal(new[] { "finished" }, Run(1, "GameCfg.xls"));

            server.state.minAppVersion = 1.5f;
            // App version 1.2 is below the minimum of 1.5, so the loader reports only update and
            // downloads nothing.
            Assert.Equal(new[] { "update" }, Run(1.2f, "GameCfg.xls"));

            server.state.configsRevision = 2;
            // With revision 2 and a file the server lacks, the loader logs one Load line and then
            // a 404 error.
            var said = Run(1.5f, "Missing.xls");
            Assert.Equal(2, said.Count);
            Assert.StartsWith("error File download error: " + Configs + ": 404", said[1]);
            // The failed round does not store revision 2.
            Assert.Equal(1, PlayerPrefs.GetInt("Configs_Revision"));
        }
    }

    [Fact]
    public void TheMetaPageReadsAlikeUnderACommaLocaleAndAKeyWithoutAValueCountsAsAbsent()
    {
        string dir = TestSetup.FreshEngine();
        var culture = CultureInfo.CurrentCulture;
        using (var server = GameServerStandIn.Start())
        {
            try
            {
                WWW.proxy = server.url;
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                server.state.minAppVersion = 1.5f;                                          // not 15
                // Version 2 meets the minimum and no revision is cached yet, so the file
                // downloads.
                Assert.Equal(new[] { "Load file from " + Configs + "GameCfg.xls.bytes", "finished" }, Run(2, "GameCfg.xls"));

                // The server now serves files from the test's own folder, so Meta.txt is served
                // from there.
                server.configsFolder = dir;
                // Both keys have no value. The loader treats them as absent and reports finished
                // without downloading or asking for an update.
                File.WriteAllText(Path.Combine(dir, "Meta.txt"), "Revision\nMinVersion");
                Assert.Equal(new[] { "finished" }, Run(Configs + "Meta.txt", 2, new[] { "GameCfg.xls" }));
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }
    }

    // Boot's config downloader, given one list after another: what it reports for each round
    [Fact]
    public void EachRoundOfTheConfigDownloaderCountsItsOwnFilesAndErrors()
    {
        TestSetup.FreshEngine();
        using (var server = GameServerStandIn.Start())
        {
            WWW.proxy = server.url;
            // One downloader is reused for every round, and the list is cleared before each one.
            var downloader = new DownloadFilesToCache();
            var said = new List<string>();
            downloader.onDownloadFinished += () => said.Add("finished");
            downloader.onDownloadError += e => said.Add("error");
            Func<string[], string> round = names =>
            {
                said.Clear();
                downloader.DownloadAllFilesInList(names.Select(n => new DownloadFilesToCache.FileData { name = n, URL = "http://configs.example/cfgs/uploads/" + n }).ToArray());
                Engine.Run(1);
                return string.Join(" ", said);
            };
            Assert.Equal("finished", round(new[] { "GameCfg.xls.bytes" }));
            // A round containing one missing file reports only error, not finished.
            Assert.Equal("error", round(new[] { "GameCfg.xls.bytes", "Missing.xls" }));
            // The previous round's error does not carry over: this round is clean again.
            Assert.Equal("finished", round(new[] { "GameCfg.xls.bytes" }));
        }
    }
}
