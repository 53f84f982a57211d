using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;
using ZenriRo;
using ZenriRo.MPShooter;

public class AdsTests
{
    static List<string> CaptureLog(Action act)
    {
        var log = new List<string>();
        Application.LogCallback cb = (text, stack, type) => log.Add(text);
        Application.logMessageReceived += cb;
        try { act(); } finally { Application.logMessageReceived -= cb; }
        return log;
    }

    [Fact]
    public void OnlyAFinishedVideoRewardsOneEnergy()
    {
        TestSetup.FreshEngine();
        var rewards = new List<string>();
        Action<string, string, int> onReward = (network, item, amount) => rewards.Add(item + " " + amount);
        AdsController.onAdsReward += onReward;
        try
        {
            AdsController.Init(); // the Ads/InitUnityAds prefab initialises Unity Ads on its Start
            Engine.Step(0.05f);
            foreach (var result in new[] { ShowResult.Skipped, ShowResult.Failed, ShowResult.Finished })
            {
                Advertisement.testResult = result;
                Assert.True(AdsController.ShowVideoAd());
            }
        }
        finally
        {
            AdsController.onAdsReward -= onReward;
            Advertisement.testResult = ShowResult.Finished;
        }
        Assert.Equal(new[] { "energy 1" }, rewards);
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
        Assert.Contains("GA business iap:coins_pack_1 99 USD", log); // cents, cut off
    }
}
