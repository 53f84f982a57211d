using System;
using System.Linq;
using ServerStandIn;
using UnityEngine;
using Xunit;
using ZenriRo.MPShooter;
using ZenriRo.MPShooter.Server;

/// <summary>The player's profile as Env holds it: inventory, money, xp, energy, saves.</summary>
public class UserDataTests
{
    /// <summary>A fresh engine, the bundled configs and a profile as Env.Init makes a new one.</summary>
    static LocalUserData NewUser()
    {
        // Each profile starts in a fresh engine with an empty data folder, so no earlier save is
        // found.
        TestSetup.FreshEngine();
        Env.configs.Load(string.Empty);
        var user = new LocalUserData();
        user.name = "Tester";
        user.inventory.money.AddSC(1000);
        user.inventory.AddItem("Pistol_1", 1, true);
        user.inventory.AddItem("Bomb", 10, true);
        user.EquipItem("Pistol_1");
        user.EquipItem("Bomb");
        return user;
    }

    /// <summary>The game server stand-in in this process, reached through the proxy setting.</summary>
    static GameServerStandIn StartServer()
    {
        var server = GameServerStandIn.Start();
        WWW.proxy = server.url;
        return server;
    }

    static void SignUp()
    {
        GameServer.SignUp("Tester", "login", "pass", "XX", null, null);
        // Sign-up is asynchronous; the engine runs up to 5 seconds for it.
        Assert.True(Engine.RunUntil(() => GameServer.isSignedIn, 5));
    }

    [Fact]
    public void LocalSaveLoadsBackAndBadSignatureIsNotLoaded()
    {
        var user = NewUser();
        user.AddXP(30);
        user.LocalSave();

        var loaded = new LocalUserData();
        // The reloaded name, xp, coins, Bomb count and both equipped items match what was saved.
        Assert.True(loaded.LocalLoad());
        Assert.Equal(new object[] { "Tester", 30, 1000, 10, "Pistol_1", "Bomb" }, new object[] { loaded.name, loaded.xp,
            loaded.inventory.money.softCurrency, loaded.inventory.ItemCount(Env.configs.GetConfig<InventoryItemCfg>("Bomb")),
            loaded.selectedWeapon.id, loaded.selectedConsumeable.id });

        // Raising the coin count inside the saved string, with its signature unchanged, must make
        // the next load fail.
        PlayerPrefs.SetString("userData", PlayerPrefs.GetString("userData").Replace("sc=\"1000\"", "sc=\"99999\""));
        Assert.False(new LocalUserData().LocalLoad());
    }

    [Fact]
    public void BuyingPaysCoinsUpToStockAndMoney()
    {
        var user = NewUser();
        var inventory = user.inventory;
        // Picks an item that costs coins, stocks more than one and is not owned yet.
        var item = Env.configs.GetAllConfigs<InventoryItemCfg>(i => i.scCost > 0 && i.maxStock > 1 && inventory.ItemCount(i) == 0).First();

        Assert.Equal(UserInventory.ItemActionsResult.Success, inventory.BuyItem(item));
        Assert.Equal(1000 - item.scCost, inventory.money.softCurrency);
        Assert.Equal(1, inventory.ItemCount(item));

        // Sets the balance to one coin short: adding cost − 1 − balance leaves cost − 1.
        inventory.money.AddSC(-inventory.money.softCurrency + item.scCost - 1);
        Assert.Equal(UserInventory.ItemActionsResult.NotEnoughMoney, inventory.BuyItem(item));
        Assert.Equal(1, inventory.ItemCount(item));

        // Enough coins are added that money is not the limit, then the stock is filled to its
        // maximum.
        inventory.money.AddSC(item.scCost * item.maxStock);
        inventory.AddItem(item.id, item.maxStock, true);
        int coins = inventory.money.softCurrency;
        // A full stock refuses the purchase and charges nothing.
        Assert.Equal(UserInventory.ItemActionsResult.StockFull, inventory.BuyItem(item));
        Assert.Equal(coins, inventory.money.softCurrency);
    }

    [Fact]
    public void ConsumingUsesOneItemUntilNoneLeft()
    {
        var user = NewUser();
        var pistol = Env.configs.GetConfig<InventoryItemCfg>("Pistol_1");
        // The profile owns one pistol, so one consume uses it up.
        Assert.Equal(ErrorCode.OK, user.inventory.ConsumeItem(pistol));
        Assert.Equal(0, user.inventory.ItemCount(pistol));
        // With none left, consuming fails and the count stays at 0.
        Assert.NotEqual(ErrorCode.OK, user.inventory.ConsumeItem(pistol));
        Assert.Equal(0, user.inventory.ItemCount(pistol));
    }

    [Fact]
    public void EquippingReturnsTheReplacedItem()
    {
        var user = NewUser();
        var other = Env.configs.GetAllConfigs<WeaponCfg>(w => w.id != "Pistol_1").First();
        int changes = 0;
        user.onUserDataChaged += () => changes++;

        // Equipping an item the user does not own changes nothing and returns null.
        Assert.Null(user.EquipItem(other));                 // the user has none of it
        user.inventory.AddItem(other.id, 1, true);
        Assert.Equal("Pistol_1", user.EquipItem(other).id);
        Assert.Null(user.EquipItem(other));                 // already equipped
        Assert.Equal(other.id, user.selectedWeapon.id);
        Assert.True(user.IsItemSelected(other));
        Assert.Equal("Bomb", user.selectedConsumeable.id);  // other slots keep theirs
        // Only the real swap raised the change event, so it fired once.
        Assert.Equal(1, changes);
    }

    [Fact]
    public void XPCrossesLevelsByUserLevelCfg()
    {
        var user = NewUser();
        // Levels sorted by their xp thresholds; the test needs at least three.
        var levels = Env.configs.GetAllConfigs<UserLevelCfg>().OrderBy(l => l.xp).ToArray();
        var second = levels[1];
        int start, end;

        // One xp short of the second threshold keeps the first level, and the next-level target is
        // that threshold.
        user.AddXP(second.xp - 1);
        Assert.Equal(levels[0].level, user.level);
        Assert.Equal(second.xp, user.xpForNextLevel);
        user.AddXP(1);
        Assert.Equal(second.level, user.level);

        Assert.Equal(second.level, user.GetLevelByXP(second.xp + 1, out start, out end));
        Assert.Equal(new[] { second.xp, levels[2].xp }, new[] { start, end });
        var last = levels.Last();
        // Past the last threshold, both range ends are the last level's xp.
        Assert.Equal(last.level, user.GetLevelByXP(last.xp + 1000, out start, out end));
        Assert.Equal(new[] { last.xp, last.xp }, new[] { start, end });
    }

    [Fact]
    public void EnergyIsSpentOnTheServerAndRefillsOverTime()
    {
        using (var server = StartServer())
        {
            var user = NewUser();
            SignUp();
            int changes = 0;
            user.onEnergyChanged += () => changes++;
            bool? spent = null;

            // From the starting 5 energy, spending 2 on the server leaves 3.
            user.ConsumeEnergy(2, ok => spent = ok);
            Assert.True(Engine.RunUntil(() => spent != null, 5));
            Assert.True(spent.Value);
            Assert.Equal(3, user.energy);
            Assert.True(user.IsEnoughEnergy(3));
            Assert.False(user.IsEnoughEnergy(4));
            // A refill is pending, due within one refill interval.
            Assert.InRange(user.updateEnergyRemainSec, 1, server.state.energyRefillSeconds);

            // Moves the server's clock on by one refill interval, so the update gets one energy
            // back.
            server.state.clockOffset = TimeSpan.FromSeconds(server.state.energyRefillSeconds);
            user.UpdateEnergy();
            Assert.True(Engine.RunUntil(() => user.energy == 4, 5));
            // One change event for the spend and one for the refill.
            Assert.Equal(2, changes);

            spent = null;
            // Asks for 5 while 4 remain; the server refuses and the local energy stays at 4.
            user.ConsumeEnergy(5, ok => spent = ok);        // more than the server holds
            Assert.True(Engine.RunUntil(() => spent != null, 5));
            Assert.False(spent.Value);
            Assert.Equal(4, user.energy);
        }
    }

    [Fact]
    public void ServerSaveComesBackOnAFreshProfileOnlyAfterSignUp()
    {
        using (var server = StartServer())
        {
            var user = NewUser();
            bool? loaded = null;
            user.ServerLoad(ok => loaded = ok);             // no sign-up yet
            // Without a sign-up the callback answers false at once, before any frame runs.
            Assert.False(loaded);

            SignUp();
            user.AddXP(40);
            user.ServerSave();
            // A frame lets the save request go out.
            Engine.Step(0.05f);

            // The local save is removed, so the fresh profile can only come from the server.
            PlayerPrefs.DeleteKey("userData");
            var fresh = new LocalUserData();
            loaded = null;
            fresh.ServerLoad(ok => loaded = ok);
            Assert.True(Engine.RunUntil(() => loaded != null, 5));
            Assert.True(loaded.Value);
            Assert.Equal(new object[] { "Tester", 40, 1000, "Pistol_1" },
                new object[] { fresh.name, fresh.xp, fresh.inventory.money.softCurrency, fresh.selectedWeapon.id });
            Assert.True(new LocalUserData().LocalLoad());  // and it was saved locally
        }
    }
}
