/*
 * Checks soldier components in the arena built by GameplayTests, used here as G: name labels in
 * team colour, enemy indicators, shadows, the animation switcher, gamepad and HUD joystick
 * movement, and fire control. It also covers the HUD spawners, the on-join spawner, looping sounds
 * and the Android app check. Most tests call G.Arena, spawn the local soldier and remote ones at
 * given x positions, run the engine for some game time and then read transforms, components or the
 * objects the engine lists. SpawnFriend puts an extra remote player on team 0, and the tests treat
 * that soldier as the local soldier's friend.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using ZenriRo;
using ZenriRo.MPShooter;
using G = GameplayTests;

/// <summary>The soldier's name, indicators, shadow, animations and extra controls, in the arena of the gameplay tests.</summary>
public class ComponentsTests
{
    /// <summary>
    /// Adds the remote player "Cid", gives it team 0 through a NetPlayer wrapper, then spawns its
    /// soldier at x through G.SpawnRemote.
    /// </summary>
    static NetActor SpawnFriend(float x)
    {
        var cid = PhotonNetwork.AddRemotePlayer("Cid");
        var player = new NetPlayer(cid);
        player.teamId = 0;
        return G.SpawnRemote(x, cid);
    }

    /// <summary>
    /// Returns null when the actor has no PlayerIndicator child, and otherwise its mesh material
    /// colour. This lets a test tell "no indicator" apart from any colour.
    /// </summary>
    static Color? IndicatorColor(NetActor a)
    {
        var i = a.GetComponentInChildren<PlayerIndicator>();
        return i == null ? (Color?)null : i.GetComponent<MeshRenderer>().material.color;
    }

    [Fact]
    public void SoldierShowsItsNameInTeamColourItsSideAndItsShadowOnTheGround()
    {
        G.Arena();
        var ann = NetPlayer.localPlayer;                      // nicks, as each client's matchmaking sets them
        ann.name = "Ann";
        var bob = new NetPlayer(PhotonNetwork.otherPlayers.Single());
        bob.name = "Bob";
        var me = G.SpawnLocal();
        var foe = G.SpawnRemote(-5);
        var friend = SpawnFriend(5);
        // One second of game time lets the name labels, indicators and shadows appear before they
        // are read.
        Engine.Run(1f);

        var myName = me.transform.Find("Name").GetComponent<TextMesh>();
        var foeName = foe.transform.Find("Name").GetComponent<TextMesh>();
        Assert.Equal("Ann", myName.text);
        Assert.Equal(new Color(0, 0.4f, 1, 1), myName.color);
        Assert.Equal("Bob", foeName.text);
        Assert.Equal(new Color(1, 0.2f, 0.2f, 1), foeName.color);

        Assert.Equal(Color.yellow, IndicatorColor(me));
        Assert.Equal(Color.red, IndicatorColor(foe));
        Assert.Null(IndicatorColor(friend));                 // showOnFriends is off on the soldier

        var shadows = Engine.AllObjects().Where(g => g.name == "Shadow(Clone)").ToList();
        // One shadow for each of the three soldiers: me, foe and friend.
        Assert.Equal(3, shadows.Count);
        // The foe spawned at x = -5 has its shadow at that x, at height 0.05 and depth 0.
        Assert.Contains(shadows, s => s.transform.position == new Vector3(-5, 0.05f, 0));
        PhotonNetwork.Destroy(foe.gameObject);
        Engine.Run(0.2f);
        // Destroying the foe through PhotonNetwork removes its shadow as well.
        Assert.Equal(2, Engine.AllObjects().Count(g => g.name == "Shadow(Clone)"));
    }

    [Fact]
    public void EnemyIndicatorsPointAtEachEnemyHideNearItAndGoWithIt()
    {
        G.Arena();
        // The far enemy is spawned before the local soldier and the near one after it. The count
        // of two indicators therefore covers both cases, while the friend at x = 8 gets none.
        var far = G.SpawnRemote(-9);
        var me = G.SpawnLocal();
        var near = G.SpawnRemote(3);
        SpawnFriend(8);
        Engine.Run(0.5f);

        var indicators = me.GetComponentsInChildren<EnemyIndicator>();
        Assert.Equal(2, indicators.Length);
        Assert.Empty(far.GetComponentsInChildren<EnemyIndicator>());    // only the local soldier's
        var toFar = indicators.Single(i => i.targetTransform == far.transform);
        Assert.True(toFar.indicatorMesh.enabled);
        // A forward x below -0.99 means the indicator points almost straight along -x, toward the
        // enemy at x = -9.
        Assert.True(toFar.transform.forward.x < -0.99f);
        // The enemy at distance 3 counts as near, so its indicator mesh is hidden.
        Assert.False(indicators.Single(i => i.targetTransform == near.transform).indicatorMesh.enabled);

        PhotonNetwork.Destroy(far.gameObject);
        Engine.Run(0.1f);
        // Once the far enemy is destroyed, only the indicator for the near one remains.
        Assert.Same(near.transform, me.GetComponentsInChildren<EnemyIndicator>().Single().targetTransform);
    }

    /// <summary>
    /// Takes one step so the input moves the soldier, then swaps in a fresh Animator so that only
    /// bools set during the next step are seen. Returns whichever of Run, Idle and Jump are true,
    /// joined by commas.
    /// </summary>
    static string Animation(SimpleCharacterAnimationSwitcher switcher)
    {
        Engine.Step(0.05f);                                   // the input acts first
        switcher.animator = new GameObject("animator").AddComponent<Animator>();
        Engine.Step(0.05f);
        return string.Join(",", new[] { "Run", "Idle", "Jump" }.Where(switcher.animator.GetBool));
    }

    [Fact]
    public void SoldierAnimatesIdleRunAndJumpFromItsMovement()
    {
        G.Arena();
        var switcher = G.SpawnLocal().GetComponent<SimpleCharacterAnimationSwitcher>();
        Engine.Run(1f);
        Assert.Equal("Idle", Animation(switcher));
        Input.SetKey(KeyCode.RightArrow, true);
        Assert.Equal("Run", Animation(switcher));
        Input.SetKey(KeyCode.RightArrow, false);
        Engine.Run(0.5f);
        Input.SetKey(KeyCode.UpArrow, true);
        Assert.Equal("Jump", Animation(switcher));
        Input.SetKey(KeyCode.UpArrow, false);
        Engine.Run(0.4f);
        Assert.Equal("Run", Animation(switcher));             // falling
        Engine.Run(1f);
        Assert.Equal("Idle", Animation(switcher));
    }

    [Fact]
    public void GamePadMovesTheSoldierByItsAxesOrTheHUDsJoystick()
    {
        G.Arena();
        var me = G.SpawnLocal();
        Engine.Run(1f);
        float x = me.transform.position.x;
        // The AimHorizontal axis moves the soldier: held at 1 for half a second, it must carry the
        // soldier more than one unit to the right.
        Input.SetAxis("AimHorizontal", 1);
        Engine.Run(0.5f);
        Input.SetAxis("AimHorizontal", 0);
        Engine.Run(0.5f);
        Assert.True(me.transform.position.x > x + 1);

        x = me.transform.position.x;
        Env.gui.battleHUD.Show();
        // AimingPad can be found only after the battle HUD has been shown.
        var pad = dfHost.Find("AimingPad").GetComponent<dfTouchJoystick>();
        // A negative x on the pad must move the soldier more than one unit to the left.
        pad.Position = new Vector2(-0.8f, 0.3f);
        Engine.Run(0.5f);
        pad.Position = Vector2.zero;
        Engine.Run(0.5f);
        Assert.True(me.transform.position.x < x - 1);
        // Once the pad is back at zero, the horizontal speed is exactly 0, so the soldier does not
        // drift on.
        Assert.Equal(0f, me.movementController.currentSpeed.x);
    }

    [Fact]
    public void FireControlFiresWhileSpaceIsHeldOnItsOwnersSoldierOnly()
    {
        G.Arena();
        var me = G.SpawnLocal();
        var foe = G.SpawnRemote(-5);
        int mine = 0, theirs = 0;
        // Both soldiers get a FireControl, but Space must fire only the one owned by this client.
        me.gameObject.AddComponent<FireControl>();
        foe.gameObject.AddComponent<FireControl>();
        me.GetWeapon(Actor.WeaponSlots.PrimaryWeapon).onProjectileLaunched += (w, p, t) => mine++;
        foe.GetWeapon(Actor.WeaponSlots.PrimaryWeapon).onProjectileLaunched += (w, p, t) => theirs++;

        Input.SetKey(KeyCode.Space, true);
        Engine.Run(1.5f);
        Input.SetKey(KeyCode.Space, false);
        Engine.Run(0.2f);
        // The count is taken after the release, and the next second must add nothing. Firing stops
        // when Space is released.
        int shots = mine;
        Engine.Run(1f);
        // Two or more shots in 1.5 seconds shows that firing repeats while Space is held, not just
        // once per press.
        Assert.True(shots >= 2);
        Assert.Equal(shots, mine);
        Assert.Equal(0, theirs);
    }

    [Fact]
    public void HUDSpawnerShowsTheBattleHUDAndTestUISpawnerAlsoPopupsAndAChainedHitFX()
    {
        TestSetup.FreshEngine();
        new GameObject("hud").AddComponent<HUDSpawner>();
        // One step is enough for HUDSpawner to show the battle HUD, which is detected through its
        // HealthLabel.
        Engine.Step(0.05f);
        Assert.NotNull(dfHost.Find("HealthLabel"));
        Env.gui.battleHUD.Close();
        Engine.Step(0.05f);
        Assert.Null(dfHost.Find("HealthLabel"));

        new GameObject("ui").AddComponent<TestUISpawner>();
        Engine.Step(0.05f);
        Assert.NotNull(dfHost.Find("HealthLabel"));
        // TestUISpawner opens two popups. Sorting their texts makes the check independent of the
        // order they were opened in.
        Assert.Equal(new[] { "Test", "Test1" }, Object.FindObjectsOfType<PopupWindow>().Select(p => p.messageLabel.Text).OrderBy(t => t));
        var first = Object.FindObjectsOfType<BaseGUIFX>().Single();
        Engine.Run(0.6f);
        var second = Object.FindObjectsOfType<BaseGUIFX>().Single();
        // A different BaseGUIFX after 0.6 seconds shows that the first hit effect ended and
        // started a new one.
        Assert.NotSame(first, second);
        Engine.Run(0.6f);
        // The second effect ends without starting another.
        Assert.Empty(Object.FindObjectsOfType<BaseGUIFX>());
    }

    [Fact]
    public void OnJoinSpawnerInstantiatesItsPrefabsAtTheirPointsOnJoiningARoom()
    {
        TestSetup.FreshEngine();
        var point = new GameObject("point").transform;
        point.position = new Vector3(2, 3, 0);
        var prefab = new GameObject("FX/Shadow");           // PUN finds a prefab by its name in Resources
        prefab.SetActive(false);
        new GameObject("spawner").AddComponent<SimpleOnJoinSpawner>().spawns = new[] {
            new SimpleOnJoinSpawner.SpawnInfo { prefab = prefab, spawnPoint = point },
            new SimpleOnJoinSpawner.SpawnInfo { prefab = prefab } };
        System.Func<GameObject[]> spawned = () => Engine.AllObjects().Where(g => g.name == "Shadow(Clone)").ToArray();

        PhotonNetwork.ConnectUsingSettings("1");
        Assert.True(Engine.RunUntil(() => PhotonNetwork.connectionStateDetailed == PeerState.JoinedLobby));
        // Reaching the lobby spawns nothing; the spawn only happens on joining a room.
        Assert.Empty(spawned());
        // Creating the room also joins it, and that join is what triggers the spawn.
        PhotonNetwork.CreateRoom("r", new RoomOptions { maxPlayers = 2 }, null);
        Assert.True(Engine.RunUntil(() => PhotonNetwork.room != null));
        Assert.Equal(new Vector3(2, 3, 0), spawned().Single().transform.position);
    }

    [Fact]
    public void SoundOnMePlaysWhileEnabledAndMutesTheMusic()
    {
        TestSetup.FreshEngine();
        var go = new GameObject("alarm");
        // The object stays inactive while soundName and fadeMusic are set, so the component
        // already has both values when it is enabled.
        go.SetActive(false);
        var sound = go.AddComponent<SpawnSoundOnMe>();
        sound.soundName = "Sounds/LevelUp";
        sound.fadeMusic = true;
        go.SetActive(true);
        Engine.Step(0.05f);
        var source = go.GetComponent<AudioSource>();
        Assert.True(source.isPlaying && source.loop);
        Assert.Equal(0f, SoundManager.musicVolume);

        // Disabling stops the sound and puts the music back to 1 straight away, without running a
        // step.
        go.SetActive(false);
        Assert.False(source.isPlaying);
        Assert.Equal(1f, SoundManager.musicVolume);
        go.SetActive(true);
        Assert.True(source.isPlaying);
        Assert.Equal(0f, SoundManager.musicVolume);
        Assert.DoesNotContain(Engine.AllObjects(), g => g.name.StartsWith("SFX"));   // a 3D sound plays on the object itself
    }

    [Fact]
    public void AndroidAppDetectorFindsNoAppOffAndroid()
    {
        // Off Android, any package name is reported as not installed.
        Assert.False(AndroidAppDetector.IsAppInstalled("com.example.app"));
    }
}
