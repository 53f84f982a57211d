using System;
using System.Collections.Generic;
using System.Linq;
using ServerStandIn;
using Unibill;
using UnityEngine;
using Xunit;
using ZenriRo.MPShooter;
using ZenriRo.MPShooter.Server;

/// <summary>IAPController against the billing stand-in and the server stand-in started in process.</summary>
public class IAPTests : IDisposable
{
    static bool? _initResult; // IAPController.Init subscribes to the biller for good: once per process, as the game does
    readonly GameServerStandIn _server = GameServerStandIn.Start();
    readonly List<string> _credits = new List<string>(), _failures = new List<string>();
    readonly Action<IAPEntry, string, int> _onSuccess;
    readonly Action<IAPEntry, string> _onFail;

    public IAPTests()
    {
        TestSetup.FreshEngine();
        WWW.proxy = _server.url;
        if (_initResult == null)
            IAPController.Init(ok => _initResult = ok, 10f);
        _onSuccess = (iap, currency, amount) => _credits.Add(iap.iapID + " " + currency + " " + amount);
        _onFail = (iap, error) => _failures.Add((iap == null ? "?" : iap.iapID) + " " + error);
        IAPController.onItemBuySuccess += _onSuccess;
        IAPController.onItemBuyFail += _onFail;
    }

    public void Dispose()
    {
        IAPController.onItemBuySuccess -= _onSuccess;
        IAPController.onItemBuyFail -= _onFail;
        Unibiller.testPays = false;
        WWW.proxy = null;
        _server.Dispose();
    }

    static List<IAPEntry> Packs(Action<Action<List<IAPEntry>>, Action<string>> get)
    {
        List<IAPEntry> list = null;
        get(l => list = l, e => Assert.Fail(e));
        Assert.True(Engine.RunUntil(() => list != null, 10));
        return list;
    }

    static void SignUp()
    {
        string id = null;
        GameServer.SignUp("Ann", "login", "pass", "RU", r => id = r.user.id, e => Assert.Fail(e));
        Assert.True(Engine.RunUntil(() => id != null, 10));
    }

    [Fact]
    public void StartUpReportsReadyAndListsEachKindWithBillingPrices()
    {
        Assert.True(_initResult);
        var coins = Packs(IAPController.GetCoinsIAPs);
        var energy = Packs(IAPController.GetEnergyIAPs);
        Assert.Equal(new[] { "coins_pack_1 $0.99 1000 COINS", "coins_pack_2 $4.99 6000 COINS" },
            coins.Select(p => p.iapID + " " + p.localizedPrice + " " + p.totalCurrencyValue + " " + p.currencyNameKey));
        Assert.Equal(new[] { "energy_pack_1 5 ENERGY", "energy_pack_2 20 ENERGY" },
            energy.Select(p => p.iapID + " " + p.totalCurrencyValue + " " + p.currencyNameKey));
    }

    [Fact]
    public void UnpaidPurchaseFailsAndLeavesNothingPending()
    {
        Packs(IAPController.GetCoinsIAPs);
        Assert.True(IAPController.BuyItem("coins_pack_1"));
        Assert.False(IAPController.BuyItem("gems_pack")); // not on sale
        Assert.Equal(new[] { "coins_pack_1 Failed" }, _failures);
        Assert.False(IAPController.hasPendingPurchases);
        Assert.Empty(_credits);
    }

    [Fact]
    public void PaidPurchaseIsKeptPendingUntilTheServerValidatesIt()
    {
        Packs(IAPController.GetEnergyIAPs);
        SignUp();
        Unibiller.testPays = true;
        IAPController.BuyItem("energy_pack_2");
        Assert.True(IAPController.hasPendingPurchases);
        Assert.True(Engine.RunUntil(() => _credits.Count > 0, 10));
        Assert.Equal(new[] { "energy_pack_2 energy 20" }, _credits);
        Assert.False(IAPController.hasPendingPurchases);
    }

    [Fact]
    public void ForgedPendingReceiptIsDroppedWithoutCreditAndSaysSo()
    {
        Packs(IAPController.GetCoinsIAPs);
        SignUp();
        // a purchase left pending by an earlier run, its receipt not the store's
        PlayerPrefs.SetInt("pendingIAPArrayIds", 1);
        PlayerPrefs.SetString("pendingIap.0.id", "coins_pack_2");
        PlayerPrefs.SetString("pendingIap.0.reciept", "forged");
        IAPController.SendPendingResponses();
        Assert.True(Engine.RunUntil(() => !IAPController.hasPendingPurchases, 10));
        Assert.Empty(_credits);
        Assert.Empty(_failures);
        Assert.Equal(new[] { "Purchase validation failed" }, PopupTexts());
    }

    static string[] PopupTexts()
    {
        return UnityEngine.Object.FindObjectsOfType<ZenriRo.PopupWindow>().Select(p => p.messageLabel.Text).ToArray();
    }

    [Fact]
    public void ServerErrorKeepsPurchasePendingAndValidationResendsItEvery120s()
    {
        Packs(IAPController.GetCoinsIAPs);
        SignUp();
        Unibiller.testPays = true;
        void BuyWhileServerDown()
        {
            WWW.proxy = "http://127.0.0.1:1"; // nothing listens there
            IAPController.BuyItem("coins_pack_1");
            Assert.True(Engine.RunUntil(() => _failures.Count > 0, 10));
            Assert.Equal(new[] { "coins_pack_1 Validation server error" }, _failures);
            Assert.True(IAPController.hasPendingPurchases);
            _failures.Clear();
            WWW.proxy = _server.url;
        }

        BuyWhileServerDown();
        IAPController.StartIAPsValidation();
        Engine.Run(119, 0.5f);
        Assert.Empty(_credits);
        Engine.Run(2, 0.5f);
        Assert.Equal(new[] { "coins_pack_1 coins 1000" }, _credits);
        Assert.False(IAPController.hasPendingPurchases);

        IAPController.StopIAPsValidation();
        BuyWhileServerDown();
        Engine.Run(121, 0.5f);
        Assert.True(IAPController.hasPendingPurchases);
        Assert.Single(_credits);
    }
}
