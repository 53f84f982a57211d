/*
 * Tests the rewarded video ad path and the analytics event strings by capturing what the game
 * logs. One test boots to the menu against a local game server, plays an ad once for each show
 * result and checks the energy gain and the logged design event. The other test calls
 * ProjectAnalytics directly and checks the colon-joined event names.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;
using ZenriRo.MPShooter;

public class AdsTests
{
    /// <summary>
    /// Collects every message logged while act runs. The callback is removed in finally, so a
    /// failing assertion inside act does not leave it attached for later tests.
    /// </summary>
    static List<string> CaptureLog(Action act)
    {
        var log = new List<string>();
        Application.LogCallback cb = (text, stack, type) => log.Add(text);
        Application.logMessageReceived += cb;
        try { act(); } finally { Application.logMessageReceived -= cb; }
        return log;
    }

    [Fact]
    public void OnlyAFinishedVideoGivesTheUserOneEnergy()
    {
        TestSetup.FreshEngine();
        using (var server = ServerStandIn.GameServerStandIn.Start())
        {
            TestSetup.BootToMenu(server); // Env.Init: AdsController.Init, its prefab initialises Unity Ads
            int before = Env.localUser.energy;
            var log = CaptureLog(() =>
            {
                // Skipped and Failed run before Finished, so if either of them granted energy, the
                // total would come out above one.
                foreach (var result in new[] { ShowResult.Skipped, ShowResult.Failed, ShowResult.Finished })
                {
                    Advertisement.testResult = result;
                    Assert.True(IAPController.ShowVideoAd());
                }
            });
            // Three ads are shown and only one reward is given, because only the Finished result
            // counts.
            Assert.Equal(before + 1, Env.localUser.energy);
            Assert.Single(log, "GA design ad:UntiyAds:energy 1");
            WWW.proxy = null;
        }
    }

    [Fact]
    public void AnalyticsEventNamesAreColonJoined()
    {
        var log = CaptureLog(() =>
        {
            ProjectAnalytics.BuyItem("Pistol_1", 300, 5);
            ProjectAnalytics.IAPBought("coins_pack_1", "USD", 0.999f);
        });
        Assert.Contains("GA design sc:spend:buy:Pistol_1 300", log);
        // 0.999 dollars is 99.9 cents; the logged value is 99.
        Assert.Contains("GA business iap:coins_pack_1 99 USD", log); // cents, cut off
    }
}
