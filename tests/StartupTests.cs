using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using ServerStandIn;
using UnityEngine;
using Xunit;
using ZenriRo.MPShooter;
using ZenriRo.MPShooter.Server;

public class StartupTests
{
    [Fact]
    public void FirstRunMakesTheDefaultUserSignsUpAndReachesTheMenu()
    {
        TestSetup.FreshEngine();
        using (var server = GameServerStandIn.Start())
        {
            TestSetup.BootToMenu(server);
            // A first run names the player after the device.
            Assert.Equal(SystemInfo.deviceName, UI.Text("NameLabel"));
            var user = Env.localUser;
            // Expected first-run profile: 5 energy, 1000 coins, one Pistol_1 and 10 Bomb, with
            // both equipped.
            Assert.Equal(new object[] { 5, 1000, 1, 10, "Pistol_1", "Bomb" }, new object[] { user.energy, user.inventory.money.softCurrency,
                user.inventory.ItemCount(user.selectedWeapon), user.inventory.ItemCount(user.selectedConsumeable), user.selectedWeapon.id, user.selectedConsumeable.id });
            // A new profile object can load from local storage, which shows the start saved the
            // profile.
            Assert.True(new LocalUserData().LocalLoad());                                     // saved
            Assert.True(Engine.RunUntil(() => GameServer.isSignedIn, 5));                      // SignUpOnStart, with the region looked up
            Assert.Contains("region=\"XX\"", server.state.Handle("RenameUser", k => k == "userId" ? GameServer.userId : null).ToString());
        }
    }

    /// <summary>The password that a fresh install's start posts to CreateUser, to a server that only records it.</summary>
    static string SignUpPassword()
    {
        // Each call starts a fresh engine with a new data folder, so each call acts as a separate
        // install.
        TestSetup.FreshEngine();
        string password = null;
        // Port 0 lets the operating system pick a free port; the bound address is read back from
        // app.Urls.
        var app = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:0" });
        // Keeps the password field of the CreateUser.php form and answers 404 to every request, so
        // no sign-up succeeds.
        app.Run(async c => { if (c.Request.Path.Value.EndsWith("CreateUser.php")) password = (await c.Request.ReadFormAsync())["password"]; c.Response.StatusCode = 404; });
        app.StartAsync().Wait();
        WWW.proxy = app.Urls.First();
        Engine.LoadLevelNow("Boot");
        // Gives the start up to 20 seconds of run time to post the sign-up.
        Assert.True(Engine.RunUntil(() => password != null, 20), "no sign-up");
        app.StopAsync().Wait();
        return password;
    }

    [Fact]
    public void EachInstallSignsUpWithAPasswordOfItsOwn()
    {
        // Two fresh installs must post different passwords.
        Assert.NotEqual(SignUpPassword(), SignUpPassword());
    }

    [Fact]
    public void ABillingStoreThatNeverAnswersHoldsTheStartForItsTimeoutOnly()
    {
        TestSetup.FreshEngine();
        // The next FreshEngine sets this static back, because ResetGameStatics covers the billing
        // assembly.
        Unibill.Unibiller.testSilent = true;
        using (var server = GameServerStandIn.Start())
        {
            WWW.proxy = server.url;
            Engine.LoadLevelNow("Boot");
            Engine.Run(9.5f);
            Assert.Null(dfHost.Find("MainUI"));
            // The menu must be absent after 9.5 seconds but shown within 5 more, which bounds the
            // wait on the silent store.
            Assert.True(Engine.RunUntil(() => dfHost.Find("MainUI") != null, 5));
        }
    }

    [Fact]
    public void WithTheServerDownTheMenuStillShowsAndALaterRunLoadsTheSavedUser()
    {
        // The folder is kept so the second start below reuses the same saved data.
        string dir = TestSetup.FreshEngine();
        // Null sends requests to a local address with no game server, so the start runs offline.
        TestSetup.BootToMenu(null);
        Assert.Equal(SystemInfo.deviceName, UI.Text("NameLabel"));
        Assert.False(GameServer.isSignedIn);
        Env.localUser.name = "Ann";
        Env.localUser.inventory.money.AddSC(500);
        // The name and coins are saved locally before the restart.
        Env.localUser.LocalSave();

        TestSetup.FreshEngine(dir);                                                           // the next start
        using (var server = GameServerStandIn.Start())
        {
            TestSetup.BootToMenu(server);
            Assert.Equal("Ann", UI.Text("NameLabel"));
            // 1000 starting coins plus the 500 added come back as 1500 after the restart.
            Assert.Equal(1500, Env.localUser.inventory.money.softCurrency);
            Assert.True(Engine.RunUntil(() => GameServer.isSignedIn, 5));                      // signed up now
        }
    }

    [Fact]
    public void DebugStartDownloadsTheConfigsOnceAndChecksThemByTheirHash()
    {
        // The cache file that a debug start fills from the server's configs.
        string dir = TestSetup.FreshEngine(), cached = Path.Combine(dir, "Cache", "Configs.xls");
        var log = new List<string>();
        Application.LogCallback onLog = (text, stack, type) => log.Add(text);
        Application.logMessageReceived += onLog;
        // Turned on so the start takes the debug path that downloads configs.
        Debug.isDebugBuild = true;
        try
        {
            using (var server = GameServerStandIn.Start())
            {
                TestSetup.BootToMenu(server);
                var served = File.ReadAllBytes(Path.Combine(server.configsFolder, "GameCfg.xls.bytes"));
                Assert.Equal(served, File.ReadAllBytes(cached));
                Assert.Contains("Using configs from file: " + cached, log);

                // An unchanged write time after the next start shows the file was not fetched
                // again.
                var written = File.GetLastWriteTimeUtc(cached);
                log.Clear();
                TestSetup.FreshEngine(dir);
                TestSetup.BootToMenu(server);                                                 // unchanged: not fetched again
                Assert.Equal(written, File.GetLastWriteTimeUtc(cached));
                Assert.Contains("Using configs from file: " + cached, log);

                // Changing the contents makes the hash differ, so the next start must download the
                // configs again.
                File.WriteAllText(cached, "spoilt");
                TestSetup.FreshEngine(dir);
                TestSetup.BootToMenu(server);                                                 // the hash differs: fetched anew
                Assert.Equal(served, File.ReadAllBytes(cached));
            }
        }
        finally
        {
            // Restored even when an assertion fails, so later tests start with a release setting
            // and no stray log handler.
            Debug.isDebugBuild = false;
            Application.logMessageReceived -= onLog;
        }
    }
}
