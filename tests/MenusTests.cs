using System;
using System.Linq;
using System.Text.RegularExpressions;
using ServerStandIn;
using UnityEngine;
using Xunit;
using ZenriRo;
using ZenriRo.MPShooter;
using ZenriRo.MPShooter.Server;
using static UI;

/// <summary>The main menu and its screens, from level Boot, clicked and typed into as the host does.</summary>
public class MenusTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets a fresh engine. The returned
    /// directory is kept so the options test can restart over the same saved data.
    /// </summary>
    readonly string _dir = TestSetup.FreshEngine();
    readonly GameServerStandIn _server = GameServerStandIn.Start();

    public void Dispose() { _server.Dispose(); }

    void Boot()
    {
        TestSetup.BootToMenu(_server);
        // Gives sign-in five seconds of engine time, so a hung sign-in fails the test instead of
        // stalling it.
        Assert.True(Engine.RunUntil(() => GameServer.isSignedIn, 5));
    }

    /// <summary>
    /// Asserting the result makes a missing text box fail at once, instead of the later text checks
    /// failing with a less clear message.
    /// </summary>
    static void Type(string box, string text) { Assert.True(dfHost.Type(box, text)); }

    /// <summary>The shown labels of the list row holding a label with that text.</summary>
    static string Row(string text)
    {
        // Goes from the label holding the text up to its parent row and joins the text of every
        // visible label in that row with "|". Hidden labels are dropped, so the 5-energy bank row
        // gives two fields, " 5 ENERGY|$0.99", while the 15-energy row gives four.
        return string.Join("|", dfHost.Find(text).transform.parent.GetComponentsInChildren<dfLabel>().Where(l => l.IsVisible).Select(l => l.Text));
    }

    [Fact]
    public void EachMenuButtonOpensItsScreenBehindLoadingAndBackReturns()
    {
        Boot();
        // Each entry is a menu button name and the screen it must open, separated by one space.
        foreach (var pair in new[] { "PlayButton GameModeSelectUI", "RatingsButton RatingsUI", "EquipButton EquipCharacterUI",
                                     "BankButton BankUI", "OptionsButton OptionsUI", "AboutButton AboutUI", "ClanButton ClanUI" })
        {
            var names = pair.Split(' ');
            Assert.True(dfHost.Click(names[0]));
            // This is read straight after the click, before any frame runs, so the loading message
            // must already be set by the click itself.
            Assert.Equal("Loading...", Text("MessageLabel"));
            Engine.Run(0.2f);
            Assert.True(Shown(names[1]) && !Shown("MainUI"), names[1]);
            Assert.Equal(names[1] == "ClanUI", Shown("WaitingPopup"));                  // the Clan screen leaves it open
            Assert.False(Shown("LootPopup"), names[1]);
            Click("BackButton");
            // Back must restore the main menu and close the waiting popup, including the one the
            // Clan screen left open.
            Assert.True(Shown("MainUI") && !Shown(names[1]) && !Shown("WaitingPopup"), names[1]);
        }
    }

    [Fact]
    public void RenameFromTheNameOrTheOptionsKeepsTheServersNameOrTheTypedOneWhenItIsDown()
    {
        Boot();
        Click("NameLabel");
        Type("InputTextbox", "Bob Smith from the north");
        Assert.Equal("Bob Smith from the n", Text("InputTextbox"));                 // 20 characters
        Type("InputTextbox", "Bob Smith");
        Click("OkButton");
        // The typed "Bob Smith" comes back with its space replaced, which shows that the label
        // takes the server's answer rather than the typed text.
        Assert.Equal("Bob_Smith", Text("NameLabel"));                                       // as the server answered
        Assert.Contains("name=\"Bob_Smith\"", _server.state.Handle("RenameUser", k => k == "userId" ? GameServer.userId : null).ToString());

        Click("OptionsButton");
        Click("ChangeNameButton");
        Type("InputTextbox", "98765432109876");
        Assert.Equal("9876543210", Text("InputTextbox"));                                   // 10 here
        Type("InputTextbox", "");
        Click("OkButton");
        Click("BackButton");
        // An empty name leaves the choice to the server, which answers with Player_ and three
        // digits.
        Assert.Matches("^Player_[0-9]{3}$", Text("NameLabel"));

        WWW.proxy = "http://127.0.0.1:9";                                                   // the server is down
        Click("NameLabel");
        Type("InputTextbox", "Off Line");
        Click("OkButton");
        // With the request failing, the typed name is kept as it is, and a newly created
        // LocalUserData loads it back from local storage.
        Assert.Equal("Off Line", Text("NameLabel"));
        var saved = new LocalUserData();
        Assert.True(saved.LocalLoad() && saved.name == "Off Line");
    }

    [Fact]
    public void OptionsChangeAndSurviveARestartAndPickTheHUD()
    {
        Boot();
        Click("OptionsButton");
        Assert.Equal("MODE 1", Text("ControlsValLabel"));
        Assert.False(Shown("PrevControlOptionButton"));
        Click("MusicCheckbox");
        Click("SoundCheckbox");
        Click("NextControlOptionButton");
        Assert.Equal("MODE 2", Text("ControlsValLabel"));
        // At MODE 2 the Next button hides, so two modes are reachable from here, just as Prev was
        // hidden at MODE 1.
        Assert.True(Shown("PrevControlOptionButton") && !Shown("NextControlOptionButton"));
        // Both checkboxes started checked and are now off, and MODE 2 is stored as index 1.
        Assert.Equal(new object[] { false, false, 1 }, new object[] { GameOptions.musicEnable, GameOptions.soundEnable, GameOptions.controlsOptionIndex });

        // Restarts the engine over the same directory, so the values below can only come from what
        // was saved.
        TestSetup.FreshEngine(_dir);
        Boot();
        Click("OptionsButton");
        Assert.Equal("MODE 2", Text("ControlsValLabel"));
        Assert.False(((dfCheckbox)Find("MusicCheckbox")).IsChecked || ((dfCheckbox)Find("SoundCheckbox")).IsChecked);
        new GameObject("Chat").AddComponent<SimplePhotonChat>();
        new GameObject("HUD").AddComponent<HUDSpawner>();
        Engine.Step(0.05f);
        // The spawner picks the HUD by the saved controls mode: HUD_2 for MODE 2.
        Assert.True(Shown("HUD_2"));
    }

    [Fact]
    public void RatingsShowTheTopListWithTheUsersRowAndPositionAndReturnOnAServerError()
    {
        Boot();
        Click("RatingsButton");
        // No one has scores yet, so the board shows its empty-state label.
        Assert.True(Shown("NoOnePlayedLabel"));                                             // an empty board

        var rival = _server.state.Handle("CreateUser", k => k == "name" ? "Rival" : "x").Element("user").Attribute("id").Value;
        // The lookup returns the rival's id for userId and "50" for every other key, so the rival
        // scores 50.
        _server.state.Handle("SubmitScores", k => k == "userId" ? rival : "50");
        GameServer.SubmitScores(20);
        Engine.Step(0.05f);
        Click("BackButton");
        // Leaving and reopening the screen reloads the board with both scores.
        Click("RatingsButton");
        // Rows read position|name|score: the rival is first with 50 and the local user second with
        // 20.
        Assert.Equal(new[] { "1|Rival|50", "2|" + Env.localUser.name + "|20" }, new[] { Row("Rival"), Row(Env.localUser.name) });
        Assert.Equal(Color.green, Find(Env.localUser.name).Color);
        Assert.NotEqual(Color.green, Find("Rival").Color);
        Assert.Equal("POSITION: 2 SCORES: 20", Text("YourPositionLabel"));
        Assert.False(Shown("NoOnePlayedLabel") || Shown("WaitingPopup"));
        // The monthly tab shows the same top entry, because both submissions fall inside every
        // period.
        Click("MonthlyTab");
        Assert.Equal("MONTHLY RATINGS TOP 10", Text("CaptionLabel"));
        Assert.Equal("1|Rival|50", Row("Rival"));

        // With the server unreachable, loading the next tab fails, and OK on the error closes the
        // ratings screen.
        WWW.proxy = "http://127.0.0.1:9";
        Click("WeeklyTab");
        Assert.Equal("Server error", Text("MessageLabel"));
        Click("OkButton");
        Assert.True(Shown("MainUI") && !Shown("RatingsUI"));
    }

    [Fact]
    public void EquipShopListsBuysEquipsShowsTheSoldierAndSavesOnBack()
    {
        Boot();
        var modelPos = GameObject.Find("playerModelPos").transform;
        // The anchor is moved so the check further down can see that the shown soldier is placed
        // on it.
        modelPos.position = new Vector3(3, 1, 0);
        Click("EquipButton");
        // Row fields are name, amount or owned state, price, then the equipped mark or a level
        // lock.
        Assert.Equal(new[] { "Bomb|10/20|50|EQUIPPED", "Medkit|0/5|200|REQUIRE LEVEL 2" }, new[] { Row("Bomb"), Row("Medkit") });
        Assert.StartsWith("Bomb\n", Text("ItemInfoRichTextLabel"));                        // the equipped row is selected

        Click("WeaponsTab");
        Click("Rifle");
        // The weapon shows no amount; its price is 800.
        Assert.Equal(new[] { "Rifle\nFires fast, hits harder.", "", "800" }, new[] { Text("ItemInfoRichTextLabel"), Text("ItemAmountLabel"), Text("ItemPriceLabel") });
        Click("BuyButton");
        // The starting 1000 coins less 800 for the rifle leaves 200.
        Assert.Equal("200", Text("SCLabel"));
        // On the shop screen this button equips the selected rifle.
        Click("EquipButton");
        Assert.Equal(new[] { "Pistol|BOUGHT|100", "Rifle|BOUGHT|800|EQUIPPED" }, new[] { Row("Pistol"), Row("Rifle") });
        var soldier = UnityEngine.Object.FindObjectsOfType<PlayerMovementController>().Single();
        Assert.False(soldier.enabled);
        // Exactly one soldier is shown; its movement is switched off and its root sits on the
        // moved anchor.
        Assert.Equal(modelPos.position, soldier.transform.root.position);
        Assert.Equal("Rifle_1", Env.localUser.selectedWeapon.id);

        Click("BackButton");
        Assert.True(Engine.RunUntil(() => _server.state.Handle("GetSaveFile", k => GameServer.userId).Attribute("error") == null, 5));
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<PlayerMovementController>());

        Click("EquipButton");
        Click("HatsTab");
        Click("Helmet");
        Click("BuyButton");                                                                 // 1500 coins, 200 left
        Assert.Equal("Not enough coins. Buy more?", Text("MessageLabel"));
        Click("YesButton");
        Assert.True(Shown("BankUI") && !Shown("EquipCharacterUI"));
        // Going to the bank from the prompt spends nothing, so the coins stay at 200.
        Assert.Equal(200, Env.localUser.inventory.money.softCurrency);
    }

    [Fact]
    public void BankListsThePacksWithBillingPricesOpensOnEnergyAndATapAnswersUnpaid()
    {
        Boot();
        Click("BankButton");
        Assert.Equal(new[] { " 5 ENERGY|$0.99", " 15 ENERGY|+5 BONUS|$2.99|HIT!" }, new[] { Row(" 5 ENERGY"), Row(" 15 ENERGY") });
        Click("CoinsTab");
        Assert.Equal(new[] { " 1 000 COINS|$0.99", " 5 000 COINS|+1 000 BONUS|$4.99|HIT!" }, new[] { Row(" 1 000 COINS"), Row(" 5 000 COINS") });
        // The coins tab replaces the energy rows instead of adding to them.
        Assert.False(Shown(" 5 ENERGY"));

        Engine.Step(0.05f);
        Assert.True(dfHost.Click(" 1 000 COINS"));
        // Reads the popup's own message label, since the menu has another label with the same
        // name.
        Assert.Equal("Processing...", Find("WaitingPopup").transform.Find("MessageLabel").GetComponent<dfLabel>().Text);
        Engine.Step(0.05f);
        // The tap is answered as unpaid after one step: the popup closes, no purchase is left
        // pending and the 1000 coins stay unchanged.
        Assert.Equal("Purchase failed", Text("MessageLabel"));
        Assert.False(Shown("WaitingPopup"));
        Assert.False(IAPController.hasPendingPurchases);
        Assert.Equal(1000, Env.localUser.inventory.money.softCurrency);

        Click("OkButton");
        Click("BackButton");
        Click("BankButton");                                                                // a later visit opens on Energy again
        Assert.True(Shown(" 5 ENERGY") && !Shown(" 1 000 COINS"));
    }

    [Fact]
    public void ModeSelectStartsRoomsWithEnergyCountsDownAndOffersBankOrAdWithout()
    {
        _server.state.energyRefillSeconds = 20;                                             // long enough for a slow machine
        Boot();
        Click("PlayButton");
        // A full supply is shown with a trailing space and no countdown.
        Assert.Equal("5/5 ", Text("AvaiableEnergyLabel"));

        Click("JoinRoomButton");
        Type("InputTextbox", "12a");
        Click("OkButton");
        // "12a" is rejected because it has only two digits and contains a letter.
        Assert.Equal("The room number must be 4 digits", Text("MessageLabel"));
        Click("OkButton");
        Type("InputTextbox", "0420");                                                      // asked again
        Click("OkButton");
        Assert.Equal("Matchmaking", Engine.loadedLevel);
        var s = Matchmaker.settings;
        // The room is named pwf_ plus the typed number, joined by name, and the number doubles as
        // the team mark.
        Assert.Equal("pwf_0420 0420 Join ByName", s.roomName + " " + s.teamMark + " " + s.connectionType + " " + s.searchType);

        Engine.LoadLevelNow("IntermissionUI");                                             // back to the menu
        Click("PlayButton");
        Click("CreateRoomButton");
        // The create prompt shows the new room's number, which is taken out of the message to
        // check the settings.
        var number = Regex.Match(Text("MessageLabel"), "[0-9]{4}").Value;
        Click("YesButton");
        Assert.Equal("Matchmaking", Engine.loadedLevel);
        s = Matchmaker.settings;
        Assert.Equal("pwf_" + number + " " + number + " Create TeamVsWorld", s.roomName + " " + s.teamMark + " " + s.connectionType + " " + s.teamSetupRules);

        Engine.LoadLevelNow("IntermissionUI");
        Env.localUser.ConsumeEnergy(5);
        Click("PlayButton");
        // Spending all five starts a 20-second refill; the label shows two spaces and then 0:19 or
        // 0:20, because a frame may already have passed.
        Assert.Matches(@"^0/5  \(0:(19|20)\)$", Text("AvaiableEnergyLabel"));
        // An empty supply is drawn in red.
        Assert.Equal(Color.red, Find("AvaiableEnergyLabel").Color);
        _server.state.clockOffset = TimeSpan.FromSeconds(20);                              // the server's clock runs on in real time
        Assert.True(Engine.RunUntil(() => Text("AvaiableEnergyLabel").StartsWith("1/5"), 25)); // counted down, asked: one refilled

        // A long refill keeps energy from coming back during the rest of the test.
        _server.state.energyRefillSeconds = 300;
        // One energy was refilled, so spending one leaves none and quick play cannot start.
        Env.localUser.ConsumeEnergy(1);
        Click("QuickPlayButton");
        Click("BuyButton");
        Assert.True(Shown("BankUI"));
        Click("BackButton");
        Click("PlayButton");
        Click("QuickPlayButton");
        Click("AdsButton");                                                                 // a finished ad: one energy and the start again
        Assert.Equal(1, Env.localUser.energy);
        Assert.Equal("Matchmaking", Engine.loadedLevel);
        // Quick play reaches matchmaking with no room name set.
        Assert.Null(Matchmaker.settings.roomName);
    }
}
