/*
 * Plays whole matches through the UI. Each test starts its own game server, boots to the menu and
 * uses the UI helpers Click, Shown, Text and Find to move through the menus into Level_1. Remote
 * players join, act and leave through Photon calls made as them. QuickMatch, CreateRoom, Join and
 * KilledByMe wrap the common steps, and GameplayTests.SpawnRemote supplies remote soldiers. Checks
 * read the game mode's state, the room's custom properties, the RPCs each remote player received
 * and the labels on screen; Until makes each wait an assertion with its own message and a limit of
 * 30 s unless given.
 */
using System;
using System.Linq;
using ServerStandIn;
using UnityEngine;
using Xunit;
using ZenriRo;
using ZenriRo.MPShooter;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using static UI;

/// <summary>Matches as a user plays them: from the menu through Matchmaking into Level_1 and back, with remote players
/// acting through Photon's stand-in.</summary>
public class MatchTests
{
    /// <summary>
    /// The running game mode; several waits check it for null before a match exists.
    /// </summary>
    static BaseNetTeamGame Game { get { return BaseNetTeamGame.instance; } }
    static string L(string key) { return dfLanguageManager.Localize(key); }
    /// <summary>
    /// Runs the engine until cond holds or the seconds pass, failing with the given text.
    /// </summary>
    static void Until(Func<bool> cond, string what, float seconds = 30) { Assert.True(Engine.RunUntil(cond, seconds), what); }
    static string[] TextFX() { return UnityEngine.Object.FindObjectsOfType<TextGUIFX>().Select(t => t.messageLabel.Text).ToArray(); }

    /// <summary>Boots to the menu and starts a quick match: Level_1 with the respawn screen.</summary>
    static void QuickMatch(GameServerStandIn server, string gameMode = null)
    {
        TestSetup.FreshEngine();
        TestSetup.BootToMenu(server);
        Click("PlayButton");
        Assert.True(dfHost.Click("QuickPlayButton"));
        // The game mode prefab is overridden after the Quick Play click but before the wait for
        // the level; the coin-collection test relies on it taking effect.
        if (gameMode != null) Matchmaker.settings.gamePrefabName = gameMode;
        Until(() => Game != null && Shown("RespawnButton"), "the match level did not show");
        // One more frame runs after the respawn screen shows.
        Engine.Step(0.05f);
    }

    /// <summary>A remote player enters the room as its client does (nick and team mark set before it is seen).</summary>
    static PhotonPlayer Join(string name, string mark = null)
    {
        var p = PhotonNetwork.AddRemotePlayer(name);
        // A missing mark is sent as an empty string; the 0.2 s run then lets the master handle the
        // join.
        p.SetCustomProperties(new Hashtable { { "nick", name }, { "teamMark", mark ?? string.Empty } });
        Engine.Run(0.2f);
        return p;
    }

    /// <summary>The remote player's soldier reports it was killed by the local player.</summary>
    static void KilledByMe(PhotonPlayer p)
    {
        // Spawns the victim's soldier at x 11, sends Killed from its owner to all with the local
        // player's ID, then destroys the soldier, as the victim's client would.
        var s = GameplayTests.SpawnRemote(11, p);
        s.GetComponent<PhotonView>().RPCAs(p, "Killed", PhotonTargets.All, PhotonNetwork.player.ID);
        PhotonNetwork.Destroy(s.gameObject);
        Engine.Step(0.05f);
    }

    /// <summary>
    /// Reads the team through a NetPlayer wrapper; a joiner refused for lack of room reads -1.
    /// </summary>
    static int Team(PhotonPlayer p) { return new NetPlayer(p).teamId; }

    [Fact]
    public void QuickMatchShowsTheMatchmakingScreenThenLoadsTheLevelWithTheGameMode()
    {
        TestSetup.FreshEngine();
        using var server = GameServerStandIn.Start();
        TestSetup.BootToMenu(server);
        Click("PlayButton");
        Click("QuickPlayButton");
        Until(() => Shown("MatchMakingUI"), "no matchmaking screen");
        // The first attempt goes only as far as the Matchmaking level; Back returns to the main
        // menu and disconnects.
        Assert.Equal("Matchmaking", Engine.loadedLevel);
        Click("BackButton");
        Until(() => Shown("MainUI"), "Back did not return to the menu");
        Assert.False(PhotonNetwork.connected);

        Click("PlayButton");
        Click("QuickPlayButton");
        Until(() => Game != null, "no game mode");
        Assert.Equal("Level_1", Engine.loadedLevel);
        // The second attempt reaches Level_1 with TeamDeathmatchGM, with the local client as
        // master and alone in the room.
        Assert.IsType<TeamDeathmatchGM>(Game);
        Assert.True(PhotonNetwork.isMasterClient);
        Assert.Equal(1, PhotonNetwork.room.playerCount);
        Engine.Run(11);   // the matchmaking watchdog went with its screen
        Assert.False(Shown("InfoPopup"));
        Assert.True(Shown("RespawnUI"));
    }

    [Fact]
    public void JoinByAnUnknownNumberAndNoConnectionBothReturnToTheMenu()
    {
        TestSetup.FreshEngine();
        using var server = GameServerStandIn.Start();
        TestSetup.BootToMenu(server);
        Click("PlayButton");
        Click("JoinRoomButton");
        Assert.True(dfHost.Type("InputTextbox", "1234"));
        Click("OkButton");
        Until(() => Shown("InfoPopup"), "no popup");
        // An unknown room number ends in the No_such_room popup, and OK leads back to the menu.
        Assert.Equal(L("No_such_room"), Text("MessageLabel"));
        Click("OkButton");
        Until(() => Shown("MainUI"), "not back at the menu");

        // With the server down, no popup shows at 9.5 s, but one must come within the next second,
        // so the attempt gives up at about 10 s.
        PhotonNetwork.serverDown = true;
        Click("PlayButton");
        Click("QuickPlayButton");
        Engine.Run(9.5f);
        Assert.False(Shown("InfoPopup"));
        Until(() => Shown("InfoPopup"), "no network error", 1);
        Assert.Equal(L("Network_error"), Text("MessageLabel"));
        Click("OkButton");
        Until(() => Shown("MainUI"), "not back at the menu");
    }

    [Fact]
    public void TheMatchWaitsForASecondPlayerThenStartsWithBalancedTeams()
    {
        using var server = GameServerStandIn.Start();
        QuickMatch(server);
        // Alone in the room, the match waits and the respawn button cannot be clicked.
        Assert.Equal(L("Waiting_promt"), Text("ReasonLabel"));
        Assert.False(dfHost.Click("RespawnButton"));
        Assert.Equal(GameStateInfo.State.WaitingPlayers, Game.state.state);

        var bob = Join("Bob");
        // The second player starts the match at once. The two players are on teams 0 and 1, the
        // joiner gets one StartMatchRPC, and 179 to 180 s of the match remain.
        Assert.Equal(GameStateInfo.State.InProgress, Game.state.state);
        Assert.Equal(0, NetPlayer.localPlayer.teamId);
        Assert.Equal(1, Team(bob));
        Assert.Single(bob.receivedRPCs, r => r.Key == "StartMatchRPC");
        Assert.InRange(Game.matchRestTime, 179f, 180f);
        Assert.Equal(L("Win_condition"), Text("ReasonLabel"));
        Assert.True(((dfButton)Find("RespawnButton")).IsEnabled);

        var late = Join("Cid");   // enters a running match: the smaller team, and the start sent to it alone
        Assert.Equal(0, Team(late));
        Assert.Single(late.receivedRPCs, r => r.Key == "StartMatchRPC");
        Assert.Single(bob.receivedRPCs, r => r.Key == "StartMatchRPC");
    }

    /// <summary>From the main menu: creates a room for friends and answers its mark.</summary>
    static string CreateRoom()
    {
        Click("PlayButton");
        Click("CreateRoomButton");
        Click("YesButton");
        Until(() => Game != null, "no game mode");
        Engine.Step(0.05f);
        // Returns the room's C0 property, which the test compares with the game mode's
        // teamBlueMark.
        return (string)PhotonNetwork.room.customProperties["C0"];
    }

    [Fact]
    public void ACreatedRoomTakesPlayersByItsMarkAndKicksTheOthers()
    {
        TestSetup.FreshEngine();
        using var server = GameServerStandIn.Start();
        TestSetup.BootToMenu(server);
        string mark = CreateRoom();
        Assert.Matches("^[0-9]{4}$", mark);
        // The room's name is the mark with a prefix, and the creator is on team 0.
        Assert.Equal("pwf_" + mark, PhotonNetwork.room.name);
        Assert.Equal(mark, Game.teamBlueMark);
        Assert.Equal(0, NetPlayer.localPlayer.teamId);

        PhotonNetwork.RemoveRemotePlayer(Join("Dan", mark));   // leaves while the room waits: its place is free again
        Engine.Step(0.05f);
        Assert.Single(Game.state.teams[0].players);

        var friend = Join("Ann", mark);
        var stranger = Join("Zed");
        var friend2 = Join("Ben", mark);
        var extra = Join("Cid", mark);
        // Marked joiners go to team 0 and the unmarked one to team 1. With the creator and two
        // friends, team 0 is full, so the fourth marked joiner gets -1 and a KickRPC with
        // NoMoreRoomInTeam.
        Assert.Equal(new[] { 0, 1, 0, -1 }, new[] { Team(friend), Team(stranger), Team(friend2), Team(extra) });
        Assert.Equal((int)BaseNetTeamGame.KickReason.NoMoreRoomInTeam, extra.receivedRPCs.Single(r => r.Key == "KickRPC").Value[0]);

        PhotonNetwork.room.SetCustomProperties(new Hashtable { { "C1", "9876" } });   // the other team's mark
        var alien = Join("Eve");
        // Once C1 is set, an unmarked joiner is kicked with NotAllowedForThisGame.
        Assert.Equal((int)BaseNetTeamGame.KickReason.NotAllowedForThisGame, alien.receivedRPCs.Single(r => r.Key == "KickRPC").Value[0]);

        // only the master client kicks: a kick from another player does nothing; the master's kick (here: its own) shows the reason and leaves
        Game.GetComponent<PhotonView>().RPCAs(friend, "KickRPC", PhotonNetwork.player, (int)BaseNetTeamGame.KickReason.NoMoreRoomInTeam);
        Assert.True(PhotonNetwork.connected);
        Assert.NotEqual(GameStateInfo.State.Kicked, Game.state.state);
        // The master's KickRPC to the local player shows the localized reason and disconnects.
        Game.GetComponent<PhotonView>().RPC("KickRPC", PhotonNetwork.player, (int)BaseNetTeamGame.KickReason.NoMoreRoomInTeam);
        Assert.Equal(L("NoMoreRoomInTeam"), Text("MessageLabel"));
        Assert.False(PhotonNetwork.connected);
        Click("OkButton");
        Until(() => Shown("MainUI"), "not back at the menu");
    }

    [Fact]
    public void WhenTheMasterOfARoomThatNeverStartedLeavesTheRoomKeepsWaiting()
    {
        TestSetup.FreshEngine();
        using var server = GameServerStandIn.Start();
        TestSetup.BootToMenu(server);
        string mark = CreateRoom();
        var ann = Join("Ann", mark);   // the friends' team only: the match waits for the other team
        Click("BackButton");
        Until(() => Shown("MainUI"), "not back at the menu");   // Ann is the room's master now
        Engine.Run(180, 0.5f);   // longer than a match lasts, while the room never started one

        Click("PlayButton");
        Click("JoinRoomButton");
        Assert.True(dfHost.Type("InputTextbox", mark));
        Click("OkButton");
        Until(() => PhotonNetwork.room != null && Engine.loadedLevel == "Level_1", "not back in the room");
        Assert.False(PhotonNetwork.isMasterClient);
        PhotonNetwork.InstantiateAs(null, "GameModes/DeathmatchGameMode", Vector3.zero, Quaternion.identity, 0, null);   // Ann's game mode
        Engine.Step(0.05f);
        PhotonNetwork.room.SetCustomProperties(new Hashtable { { "last_hb", PhotonNetwork.time } });   // Ann's heartbeat
        PhotonNetwork.RemoveRemotePlayer(ann);
        Engine.Run(0.5f);
        // When the master leaves, the local client becomes master. The match stays in
        // WaitingPlayers with no end popup, although more than a match's length has passed.
        Assert.True(PhotonNetwork.isMasterClient);
        Assert.Equal(GameStateInfo.State.WaitingPlayers, Game.state.state);
        Assert.False(Shown("EndMatchPopup"));
    }

    [Fact]
    public void RespawnSpawnsAtTheTeamPointAndAfterADeathNamesTheKillerAndCountsDown()
    {
        using var server = GameServerStandIn.Start();
        QuickMatch(server);
        var bob = Join("Bob");
        Click("RespawnButton");
        var me = NetActor.localPlayer;
        // The local soldier appears at x -11 with the user's selected weapon and the Bomb, and the
        // HUD is shown.
        Assert.Equal(-11f, me.transform.position.x);
        Assert.Equal(Env.localUser.selectedWeapon.id, me.GetWeapon(Actor.WeaponSlots.PrimaryWeapon).cfg.id);
        Assert.Equal("Bomb", me.consumableAbilityCfg.id);
        Assert.True(Shown("HUD_1"));

        var killer = GameplayTests.SpawnRemote(11, bob);
        // A lethal hit from the remote soldier brings back the respawn screen naming the killer.
        // It counts one death and blocks respawning for now.
        me.destructible.Damage(1000, new AffectHitInfo(null, killer, killer.hitInfoCustomData));
        Engine.Step(0.05f);
        Assert.True(Shown("RespawnUI"));
        Assert.Equal("Bob", Text("NemesisNickLabel"));
        Assert.Equal(L("You_killed") + ": ", Text("ReasonLabel"));
        Assert.Equal(1, Game.state.localPlayerInfo.deaths);
        Assert.False(dfHost.Click("RespawnButton"));

        // the consumables: Medkit (level 2) bought with coins, then chosen
        var medkit = UnityEngine.Object.FindObjectsOfType<EquipListElement>().Single(e => e.itemCfg.id == "Medkit");
        Assert.True(dfHost.Click(medkit.name));
        // The Medkit starts at 0 of 5 and cannot be equipped. Buying one makes it 1/5 and leaves
        // 800 soft currency, but it still cannot be equipped; clicking the row again selects it as
        // the consumable.
        Assert.Equal("0/5", Text("ItemsCountLabel"));
        Assert.False(((dfButton)Find("ItemEquipButton")).IsEnabled);
        Click("ItemBuyButton");
        Assert.Equal("1/5", Text("ItemsCountLabel"));
        Assert.Equal("800", Text("SCLabel"));
        Assert.False(((dfButton)Find("ItemEquipButton")).IsEnabled);   // still below its level
        Assert.True(dfHost.Click(medkit.name));
        Assert.Equal("Medkit", Env.localUser.selectedConsumeable.id);

        // Respawning is still blocked 3.5 s after the death and open one second later, so the
        // countdown ends between those times.
        Engine.Run(3.5f);
        Assert.False(dfHost.Click("RespawnButton"));
        Engine.Run(1f);
        Click("RespawnButton");
        Assert.Equal("Medkit", NetActor.localPlayer.consumableAbilityCfg.id);
    }

    [Fact]
    public void TheHudShowsTheSoldierTheTeamsPickupsHitsAndChat()
    {
        using var server = GameServerStandIn.Start();
        QuickMatch(server);
        var bob = Join("Bob");
        Click("RespawnButton");
        var me = NetActor.localPlayer;
        Engine.Run(0.5f);
        Assert.Equal("100/100", Text("HealthLabel"));
        // One player on each team and no scores or frags yet. The local team's score label is
        // yellow, the clock shows 2:5x, and the skill count has a leading space.
        Assert.Equal(new[] { "0", "0", "1", "1", "0", "0" },
            new[] { "BlueTeamScoresLabel", "RedTeamScoresLabel", "BlueTeamCountLabel", "RedTeamCountLabel", "ScoresLabel", "FragsLabel" }.Select(Text));
        Assert.Equal(Color.yellow, Find("BlueTeamScoresLabel").Color);
        Assert.Matches("^2:5[0-9]$", Text("TimeLabel"));
        Assert.Equal(" 10", Text("SkillsAmountLabel"));
        Assert.Equal("Bomb", ((dfTextureSprite)Find("SkillIconSprite")).Texture.name);

        float y = me.transform.position.y;
        // The HUD's jump button lifts the soldier more than 0.2 within 0.1 s.
        Click("JumpButton");
        Engine.Run(0.1f);
        Assert.True(me.transform.position.y > y + 0.2f);

        var weapon = me.GetWeapon(Actor.WeaponSlots.PrimaryWeapon);
        int shots = 0;
        weapon.onWeaponUsed += w => shots++;
        // Holding the shoot button for 1 s and then releasing it gives 2 or 3 uses.
        Assert.True(dfHost.Press("ShootButton", true));
        Engine.Run(1f);
        Assert.True(dfHost.Press("ShootButton", false));
        Engine.Run(1f);
        Assert.InRange(shots, 2, 3);   // every firePeriod (0.4 s) while held

        // The foe spawns 3 to the right at the soldier's height and sends its shot as an RPC. The
        // health label follows the lowered health, truncated to an int, and a hit effect is
        // created.
        var foe = GameplayTests.SpawnRemote(me.transform.position.x + 3, bob, me.transform.position.y);
        foe.GetComponent<PhotonView>().RPCAs(bob, "ProjectileLaunchedRPC", PhotonTargets.Others, (byte)0,
            foe.GetWeapon(Actor.WeaponSlots.PrimaryWeapon).shotTransform.position, me.destructible.aimingTransform.position, (float)PhotonNetwork.time);
        Until(() => me.destructible.health < 100, "the shot did not land", 2);
        Assert.Equal((int)me.destructible.health + "/100", Text("HealthLabel"));
        Assert.NotNull(GameObject.Find("HitFX(Clone)"));
        PhotonNetwork.Destroy(foe.gameObject);

        // Using the skill drops the count to 9 and shows the cooldown sprite; closing and
        // reshowing the HUD keeps the count.
        Click("UseSkillButton");
        Assert.Equal(" 9", Text("SkillsAmountLabel"));
        Assert.True(Find("SkillButtonCooldownSprite").IsVisible);
        Env.gui.battleHUD.Close();
        Engine.Step(0.05f);
        Env.gui.battleHUD.Show();                                                   // shown again over the living soldier
        Assert.Equal(" 9", Text("SkillsAmountLabel"));

        Func<string, bool> floating = text => UnityEngine.Object.FindObjectsOfType<SimpleFloatingText>().Any(t => t.GetComponent<TextMesh>().text == text);
        // Waits up to 12 s for a medkit to appear on its point, then walks right to pick up a
        // coin, shown as +10 score and a floating +10, and the medkit, shown as a floating +30.
        Until(() => UnityEngine.Object.FindObjectOfType<PickUpHeal>() != null, "no medkit on its point", 12);
        Input.SetKey(KeyCode.RightArrow, true);   // over the coin (x -5) and the medkit (x 5)
        Until(() => Text("ScoresLabel") == "10", "no coin picked", 5);
        Assert.True(floating("+10"));
        Until(() => floating("+30"), "no +heal text", 5);
        Input.SetKey(KeyCode.RightArrow, false);

        // The chat box appears only after the chat label is clicked; three lines are then sent
        // from it.
        Assert.False(Shown("ChatTextbox"));
        Click("ChatRichTextLabel");
        foreach (var line in new[] { "one", "two", "three" })
        {
            Assert.True(dfHost.Type("ChatTextbox", line));
            Click("ChatSubmitButton");
        }
        // A line from the remote player shows with its name. After the three local lines, the
        // oldest one is no longer in the label.
        SimplePhotonChat.instance.photonView.RPCAs(bob, "Chat", PhotonTargets.All, "hi");
        string chat = Text("ChatRichTextLabel");
        Assert.DoesNotContain("one", chat);
        Assert.Contains("three", chat);
        Assert.Contains("Bob: </span> hi", chat);
    }

    [Fact]
    public void AKillScoresForTheKillerOnTheMasterAndALeaverLeavesTheTeams()
    {
        using var server = GameServerStandIn.Start();
        QuickMatch(server);
        var bob = Join("Bob");
        Click("RespawnButton");
        KilledByMe(bob);
        var me = Game.state.localPlayerInfo;
        // The master counts the kill: one frag and 10 score, the matching room properties and HUD
        // labels, and a You_destroyed notice.
        Assert.Equal(1, me.frags);
        Assert.Equal(10, me.score);
        Assert.Equal(1, PhotonNetwork.room.customProperties["team1_frags"]);
        Assert.Equal(10, PhotonNetwork.room.customProperties["team1_score"]);
        Assert.Equal(new[] { "1", "10", "1" }, new[] { "FragsLabel", "ScoresLabel", "BlueTeamScoresLabel" }.Select(Text));
        Assert.Contains(L("You_destroyed") + " Bob", TextFX());
        Assert.Equal(0, Game.state.GetPlayer(bob.ID).deaths);   // the victim's own client counts its death

        // When the remote player leaves, its info and its entry in team 1 are removed.
        PhotonNetwork.RemoveRemotePlayer(bob);
        Engine.Step(0.05f);
        Assert.Null(Game.state.GetPlayer(bob.ID));
        Assert.Empty(Game.state.teams[1].players);
    }

    [Fact]
    public void LeavingSpendsOneEnergyAndAMissedHeartbeatReturnsToTheMenu()
    {
        using var server = GameServerStandIn.Start();
        QuickMatch(server);
        Join("Bob");
        Click("RespawnButton");
        int energy = Env.localUser.energy;
        // Back asks for confirmation; Yes leaves the match, spends one energy and disconnects.
        Click("BackButton");
        Assert.Equal(L("LEAVE_DIALOG"), Text("MessageLabel"));
        Click("YesButton");
        Until(() => Shown("MainUI"), "not back at the menu");
        Assert.Equal(energy - 1, Env.localUser.energy);
        Assert.False(PhotonNetwork.connected);

        QuickMatch(server);
        Join("Bob");
        Engine.Run(1.5f);  // the first heartbeat
        Engine.Step(6f);   // the app stalls past the next one
        Engine.Step(0.05f);
        // The next frame shows NETWORK_PROBLEM, and OK returns to the menu.
        Assert.Equal(L("NETWORK_PROBLEM"), Text("MessageLabel"));
        Click("OkButton");
        Until(() => Shown("MainUI"), "not back at the menu");
    }

    /// <summary>20 kills by the local player: the frag limit of TeamDeathmatch.</summary>
    static void WinByFrags(PhotonPlayer bob)
    {
        // Each kill goes through KilledByMe, so the master counts every frag.
        for (int i = 0; i < 20; i++) KilledByMe(bob);
        Assert.Equal(GameStateInfo.State.Finished, Game.state.state);
    }

    [Fact]
    public void TheFragLimitEndsTheMatchWonAndTheRewardIsSaved()
    {
        using var server = GameServerStandIn.Start();
        QuickMatch(server);
        var bob = Join("Bob");
        Click("RespawnButton");
        // Values from before the match, to compare with the reward.
        int xp = Env.localUser.xp, coins = Env.localUser.inventory.money.softCurrency, energy = Env.localUser.energy;
        KilledByMe(bob);
        Assert.Equal(GameStateInfo.State.InProgress, Game.state.state);   // no score limit in this mode
        for (int i = 1; i < 20; i++) KilledByMe(bob);

        Assert.Equal(GameStateInfo.Result.Win, Game.state.result);
        Assert.Equal(L("WIN"), Text("MessageLabel"));
        // xpPerKill x frags + xpPerScore x score, and (1 + 50%) x score; the last kill's score lands after the end
        Assert.Equal(10 * 20 + 1 * 190, Game.state.reward.totalXP);
        // 285 is 190 × 1.5. The 390 XP and 285 coins are added to the user at once.
        Assert.Equal(285, Game.state.reward.totalSC);
        Assert.Equal(xp + 390, Env.localUser.xp);
        Assert.Equal(coins + 285, Env.localUser.inventory.money.softCurrency);
        // The energy drops by one only after another half second.
        Engine.Run(0.5f);
        Assert.Equal(energy - 1, Env.localUser.energy);
        // The save file the server holds for this user must already contain the new XP.
        var save = server.state.Handle("GetSaveFile", k => k == "userId" ? ZenriRo.MPShooter.Server.GameServer.userId : null);
        Assert.Contains("xp=\"" + (xp + 390) + "\"", save.Value);
    }

    [Fact]
    public void TheScoreLimitOfCoinCollectionEndsTheMatchForTheTeamWithMoreCoins()
    {
        using var server = GameServerStandIn.Start();
        QuickMatch(server, "CoinsCollectionGameMode");
        Assert.IsType<TeamCoinsCollectionGM>(Game);
        var bob = Join("Bob");
        // Only the remote soldier stands on the coin point, so only team 1 collects coins.
        // Reaching 100 ends the match with a loss for the local team.
        GameplayTests.SpawnRemote(-5, bob, 0.5f);   // stands on the coin point
        Until(() => Game.state.state == GameStateInfo.State.Finished, "the score limit did not end the match", 90);
        Assert.Equal(100, Game.state.teams[1].currentTeamPlayersScore);
        Assert.Equal(GameStateInfo.Result.Lose, Game.state.result);
        Assert.Equal(L("LOSE"), Text("WinLoseLabel"));   // from the respawn screen straight to the post-match
    }

    [Fact]
    public void TheTimeLimitEndsInADrawAfterTheHudCountedDown()
    {
        using var server = GameServerStandIn.Start();
        QuickMatch(server);
        Join("Bob");
        Click("RespawnButton");
        // 173.5 s run in 0.25 s steps leaves the clock at 0:05 or 0:06.
        Engine.Run(173.5f, 0.25f);
        Assert.Matches("^0:0[56]$", Text("TimeLabel"));
        // Within 2 s a seconds-remain notice appears. Within 8 s more the match ends in a draw,
        // since nobody scored.
        Until(() => TextFX().Any(t => t.EndsWith(" " + L("seconds remain"))), "no last-seconds notice", 2);
        Until(() => Shown("EndMatchPopup"), "the time limit did not end the match", 8);
        Assert.Equal(GameStateInfo.Result.Draw, Game.state.result);
        Assert.Equal(L("DRAW"), Text("MessageLabel"));
    }

    [Fact]
    public void AfterAWinThePostMatchShowsTheTeamsThenTheLootAndTheRouletteReward()
    {
        using var server = GameServerStandIn.Start();
        // The win reward list is reduced to a single entry of 100 coins, so the roulette's result
        // is known.
        server.state.winRewards.Clear();
        server.state.winRewards.Add(("coins", 100));
        QuickMatch(server);
        var bob = Join("Bob");
        Join("Ann");
        Click("RespawnButton");
        WinByFrags(bob);
        Click("OkButton");
        Assert.True(Shown("PostMatchUI"));
        // These are the post-match rows of both teams. The local player comes first as top scorer
        // and the other blue player second; only the local name is yellow.
        var blue = Find("BlueTeamScrollPanel").GetComponent<BasicListController>().elements.Cast<PostMatchScoresListElement>().ToList();
        var red = Find("RedTeamScrollPanel").GetComponent<BasicListController>().elements.Cast<PostMatchScoresListElement>();
        Assert.Equal(new[] { Env.localUser.name, "Ann" }, blue.Select(r => r.nameLabel.Text));   // sorted by score
        Assert.Equal(new[] { "Bob" }, red.Select(r => r.nameLabel.Text));
        // The local row shows 20 frags, no deaths and 200 coins.
        Assert.Equal(new[] { "20", "0", "200" }, new[] { blue[0].fragsLabel.Text, blue[0].deathsLabel.Text, blue[0].coinsLabel.Text });
        Assert.Equal(Color.yellow, blue[0].nameLabel.Color);
        Assert.NotEqual(Color.yellow, blue[1].nameLabel.Color);
        // The winning team's status and its +100% coin bonus are shown, and the losing team's
        // bonus panel is hidden. The leaderboard line is read once it has changed from the
        // placeholder.
        Assert.Equal(L("winner"), Text("BlueTeamStatusLabel"));
        Assert.Equal("+100%", Text("BlueCoinsBonusLabel"));
        Assert.False(Shown("RedTeamBonusInfoPanel"));
        Until(() => Text("LeaderBoardPositionLabel") != "...", "no leaderboard position", 5);
        Assert.Equal(string.Format("{0} {1}: 1 {2}: 20", L("TOP"), L("POSITION"), L("SCORES")), Text("LeaderBoardPositionLabel"));

        int coins = Env.localUser.inventory.money.softCurrency;
        // Closing shows the totals, +390 XP and +285 coins, as in the frag-limit test. OK then
        // shows the roulette's +100 coins, already added to the balance.
        Click("CloseButton");
        Engine.Run(1.5f);
        Assert.Equal("+390", Text("XpValLabel"));
        Assert.Equal("+285", Text("ScValLabel"));
        Click("OkButton");
        Until(() => Shown("FlashPanel"), "no win reward shown", 5);
        Assert.Equal("+100", Text("AmountLabel"));
        Assert.Equal(coins + 100, Env.localUser.inventory.money.softCurrency);
        Click("OkButton");
        Until(() => Shown("MainUI"), "not back at the menu");
    }
}
