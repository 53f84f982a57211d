/*
 * Runs in-app purchases through the game's controller and bank UI against its own game server and
 * the Unibill billing API. The constructor resets the engine, collects every log message and boots
 * to the menu; Dispose removes the log hook, clears the proxy and stops the server. The tests
 * watch purchases through IAPController.hasPendingPurchases, the popup texts and the local user's
 * soft currency. xUnit creates a new instance for each test, so every test gets its own server and
 * boot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServerStandIn;
using Unibill;
using UnityEngine;
using Xunit;
using ZenriRo.MPShooter;

/// <summary>Purchases through the game started as the start does, on the billing stand-in and the server stand-in.</summary>
public class IAPTests : IDisposable
{
    readonly GameServerStandIn _server = GameServerStandIn.Start();
    readonly List<string> _log = new List<string>();
    readonly Application.LogCallback _onLog;

    public IAPTests()
    {
        TestSetup.FreshEngine();
        // The handler is kept in a field so Dispose can remove the same delegate.
        _onLog = (text, stack, type) => _log.Add(text);
        Application.logMessageReceived += _onLog;
        TestSetup.BootToMenu(_server);
    }

    public void Dispose()
    {
        Application.logMessageReceived -= _onLog;
        // Clears the proxy that the server-error test redirects.
        WWW.proxy = null;
        _server.Dispose();
    }

    static int coins { get { return Env.localUser.inventory.money.softCurrency; } }

    /// <summary>
    /// Returns the texts of all popups in the scene; tests wait for either a popup count or a given
    /// text.
    /// </summary>
    static string[] PopupTexts()
    {
        return UnityEngine.Object.FindObjectsOfType<ZenriRo.PopupWindow>().Select(p => p.messageLabel.Text).ToArray();
    }

    [Fact]
    public void StartUpReportsReadyAndListsEachKindWithBillingPrices()
    {
        // The billing must have logged a successful start during boot.
        Assert.Contains("Unibill initialized: True", _log);
        List<IAPEntry> coinPacks = null, energyPacks = null;
        IAPController.GetCoinsIAPs(l => coinPacks = l, null);
        IAPController.GetEnergyIAPs(l => energyPacks = l, null);
        // Coin packs carry the billing's localized price; energy packs are checked only for id,
        // amount and currency name.
        Assert.Equal(new[] { "coins_pack_1 $0.99 1000 COINS", "coins_pack_2 $4.99 6000 COINS" },
            coinPacks.Select(p => p.iapID + " " + p.localizedPrice + " " + p.totalCurrencyValue + " " + p.currencyNameKey));
        Assert.Equal(new[] { "energy_pack_1 5 ENERGY", "energy_pack_2 20 ENERGY" },
            energyPacks.Select(p => p.iapID + " " + p.totalCurrencyValue + " " + p.currencyNameKey));
    }

    [Fact]
    public void PaidBankPurchaseIsKeptPendingUntilValidatedThenCredited()
    {
        int before = coins;
        Unibiller.testPays = true;
        Assert.True(dfHost.Click("BankButton"));
        Assert.True(Engine.RunUntil(() => dfHost.Find("BankListElement") != null, 10));
        dfHost.Find("BankTabstrip").GetComponent<dfTabstrip>().SelectedIndex = 1;
        Assert.True(dfHost.Click("BankListElement"));   // the coins tab's last row, coins_pack_2
        // Right after the click the purchase is pending. Only when the popup arrives is it cleared
        // and the 6000 coins credited.
        Assert.True(IAPController.hasPendingPurchases);
        Assert.True(Engine.RunUntil(() => PopupTexts().Length == 1, 10));
        Assert.Equal(new[] { "Purchase complete: 6000 COINS" }, PopupTexts());
        Assert.False(IAPController.hasPendingPurchases);
        Assert.Equal(before + 6000, coins);
    }

    [Fact]
    public void ForgedPendingReceiptIsDroppedWithoutCreditAndSaysSo()
    {
        int before = coins;
        // a purchase left pending by an earlier run, its receipt not the store's
        PlayerPrefs.SetInt("pendingIAPArrayIds", 1);
        PlayerPrefs.SetString("pendingIap.0.id", "coins_pack_2");
        PlayerPrefs.SetString("pendingIap.0.reciept", "forged");
        // The pending record was written straight into PlayerPrefs under these keys. Sending it
        // must drop the purchase, show the failure popup and add no coins.
        IAPController.SendPendingResponses();
        Assert.True(Engine.RunUntil(() => !IAPController.hasPendingPurchases, 10));
        Assert.Equal(new[] { "Purchase validation failed" }, PopupTexts());
        Assert.Equal(before, coins);
    }

    [Fact]
    public void ServerErrorKeepsPurchasePendingAndValidationResendsItEvery120s()
    {
        int before = coins;
        Unibiller.testPays = true;
        // Buys while requests cannot reach the server: the purchase fails but stays pending, the
        // popups are closed and the proxy is pointed back at the server.
        void BuyWhileServerDown()
        {
            WWW.proxy = "http://127.0.0.1:1"; // nothing listens there
            IAPController.BuyItem("coins_pack_1");
            Assert.True(Engine.RunUntil(() => PopupTexts().Contains("Purchase failed"), 10));
            Assert.True(IAPController.hasPendingPurchases);
            ZenriRo.PopUps.CloseAllPopups();
            WWW.proxy = _server.url;
        }

        IAPController.StopIAPsValidation(); // the main menu started it at boot
        BuyWhileServerDown();
        IAPController.StartIAPsValidation();
        // Nothing is credited within 119 s, and by 121 s the 1000 coins have arrived, so the
        // resend comes at 120 s.
        Engine.Run(119, 0.5f);
        Assert.Equal(before, coins);
        Engine.Run(2, 0.5f);
        Assert.Equal(before + 1000, coins);
        Assert.False(IAPController.hasPendingPurchases);

        // With validation stopped, the same failed purchase is still pending 121 s later and no
        // more coins arrive.
        IAPController.StopIAPsValidation();
        BuyWhileServerDown();
        Engine.Run(121, 0.5f);
        Assert.True(IAPController.hasPendingPurchases);
        Assert.Equal(before + 1000, coins);
    }
}
