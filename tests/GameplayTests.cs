/*
 * Tests the shooter's in-match objects directly, without menus. Arena builds a Photon room with a
 * local Blue player and one remote Red player, a ground collider, level limits and a Blue spawn
 * point, and the tests spawn soldiers into it with SpawnLocal and SpawnRemote. The remote side
 * acts through RPCs sent as that player or objects instantiated as it. What the local client sends
 * out is checked by counting the RPCs the remote player received. Time moves only through
 * Engine.Step, Engine.Run and Engine.RunUntil. Arena must run before either spawn helper, since
 * they read _remote and PlayerSpawner.instance.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using ZenriRo.MPShooter;

/// <summary>A match's soldiers, weapons, affects, pickups and movement, in a room of Photon's stand-in.</summary>
public class GameplayTests
{
    /// <summary>
    /// The remote player added by the last Arena call. It is static so SpawnRemote can default to
    /// it when no owner is given, and each Arena call replaces it.
    /// </summary>
    static PhotonPlayer _remote;

    /// <summary>
    /// Looks a config up by id in the loaded configs; the type argument picks which kind of config
    /// is returned.
    /// </summary>
    static T Cfg<T>(string id) where T : class { return Env.configs.GetConfig<T>(id); }

    /// <summary>A room with the local player (Blue) and a remote one (Red); ground, level limits at ±10, a Blue spawn point.</summary>
    internal static void Arena()
    {
        // Each arena starts from a reset engine and freshly loaded configs, and
        // NetActor.ClearEvents runs before anything is spawned.
        TestSetup.FreshEngine();
        Env.configs.Load(string.Empty);
        NetActor.ClearEvents();
        // The ground box is 40 wide and 1 high, centred at y -0.5, so its top is at y 0. A soldier
        // standing on it rests at y 0.5, as the movement test checks.
        var ground = new GameObject("Ground") { layer = LayerMask.NameToLayer("Ground") };
        ground.AddComponent<BoxCollider>().size = new Vector3(40, 1, 4);
        ground.transform.position = new Vector3(0, -0.5f, 0);
        // The limits sit at x -10 and x 10. The movement test walks left for 4 s and expects the
        // soldier to stop at -10.
        var limits = new GameObject("Limits").AddComponent<LevelLimits>();
        limits.leftLimitObject = new GameObject("Left");
        limits.leftLimitObject.transform.position = new Vector3(-10, 0, 0);
        limits.rightLimitObject = new GameObject("Right");
        limits.rightLimitObject.transform.position = new Vector3(10, 0, 0);
        // Only a Blue spawn point is set, at (0, 1, 0), matching the local player's team 0 below.
        var spawner = new GameObject("Spawner").AddComponent<PlayerSpawner>();
        spawner.teamBlueSpawnPoints = new[] { new GameObject("Blue").transform };
        spawner.teamBlueSpawnPoints[0].position = new Vector3(0, 1, 0);

        // Connecting and creating the room both complete over later frames, so each is followed by
        // RunUntil; players are added only once the room exists.
        PhotonNetwork.ConnectUsingSettings("1");
        Assert.True(Engine.RunUntil(() => PhotonNetwork.connectionStateDetailed == PeerState.JoinedLobby));
        PhotonNetwork.CreateRoom("arena", new RoomOptions { maxPlayers = 6 }, null);
        Assert.True(Engine.RunUntil(() => PhotonNetwork.room != null));
        // Teams are set through NetPlayer wrappers: the local player on 0 and the remote one on 1,
        // so the remote player's soldiers are foes of the local one.
        var me = NetPlayer.localPlayer;
        me.teamId = 0;
        _remote = PhotonNetwork.AddRemotePlayer("Bob");
        var bob = new NetPlayer(_remote);
        bob.teamId = 1;
    }

    /// <summary>
    /// Spawns the local soldier with the Soldier character, Pistol_1, the given consumable ability
    /// and Hat_1, steps one frame and returns its NetActor. One ability item is added only when the
    /// inventory holds none, so an existing count is kept; the consumables test relies on this to
    /// start with exactly two bombs.
    /// </summary>
    internal static NetActor SpawnLocal(string ability = "Bomb")
    {
        if (Env.localUser.inventory.ItemCount(Cfg<InventoryItemCfg>(ability)) == 0)
            Env.localUser.inventory.AddItem(ability, 1, true);
        var go = PlayerSpawner.instance.SpawnPlayer(Cfg<PlayerCharCfg>("Soldier"), Cfg<WeaponCfg>("Pistol_1"),
            Cfg<ConsumeableAbilityCfg>(ability), Cfg<CustomEquipmentCfg>("Hat_1"));
        Engine.Step(0.05f);
        return go.GetComponent<NetActor>();
    }

    /// <summary>A remote player's soldier (the arena's by default), as its client instantiates it.</summary>
    internal static NetActor SpawnRemote(float x, PhotonPlayer owner = null, float y = 1)
    {
        // Uses the arena's remote player when no owner is given. The y default of 1 matches the
        // spawn point's height, and the 0.1 s run lets the new object set itself up before it is
        // returned.
        var go = PhotonNetwork.InstantiateAs(owner ?? _remote, "BaseCharacters/BaseSoldier", new Vector3(x, y, 0), Quaternion.identity, 0,
            new object[] { "Pistol_1", "Soldier", "TeamRed/generic_male", null, null });
        Engine.Run(0.1f);
        return go.GetComponent<NetActor>();
    }

    /// <summary>
    /// Counts the RPCs of one method name that the given remote player received, which is how the
    /// tests see what the local client sent.
    /// </summary>
    static int RPCsTo(PhotonPlayer p, string method) { return p.receivedRPCs.Count(r => r.Key == method); }

    [Fact]
    public void SpawnPlayerBuildsTheSoldierFromItsConfigs()
    {
        Arena();
        NetActor spawned = null;
        NetActor.onLocalPlayerSpawned += a => spawned = a;
        var actor = SpawnLocal();
        var cfg = Cfg<PlayerCharCfg>("Soldier");

        // Both the spawn event and NetActor.localPlayer must point at the returned actor, and
        // health, speed and jump count must match the Soldier config.
        Assert.Same(actor, spawned);
        Assert.Same(actor, NetActor.localPlayer);
        Assert.Equal(cfg.health, actor.destructible.health);
        Assert.Equal(cfg.speed, actor.movementController.speed);
        Assert.Equal(cfg.maxJumpsCount, actor.movementController.maxJumpsCount);
        Assert.Equal("Pistol_1", actor.GetWeapon(Actor.WeaponSlots.PrimaryWeapon).cfg.id);
        // The weapon hangs under a child named WeaponJoint, the model is found under the actor,
        // and the hat sits under its Head child as an instantiated clone.
        Assert.Equal("WeaponJoint", actor.GetWeapon(Actor.WeaponSlots.PrimaryWeapon).transform.parent.name);
        Assert.NotNull(actor.transform.Find("generic_male"));
        Assert.NotNull(actor.transform.Find("Head/Hat_1(Clone)"));
        Assert.Equal("Bomb", actor.consumableAbilityCfg.id);
        // The local player is on team 0, and the test expects the soldier's layer to be Team1.
        Assert.Equal(LayerMask.NameToLayer("Team1"), actor.gameObject.layer);
    }

    [Fact]
    public void FiringShootsEveryPeriodWhileEnergyLastsAtTheTargetInTheCone()
    {
        Arena();
        var shooter = SpawnLocal();
        var front = SpawnRemote(-5);    // the soldier faces left until it moves
        SpawnRemote(5);
        var shots = new List<WeaponTarget>();
        // Each launch is recorded with its target, so both the number of shots and their aim can
        // be checked.
        shooter.GetWeapon(Actor.WeaponSlots.PrimaryWeapon).onProjectileLaunched += (w, pos, t) => shots.Add(t);

        // ConsumeEnergy must succeed for the whole amount, leaving no energy at the moment the
        // trigger is held.
        Assert.True(shooter.ConsumeEnergy(shooter.energy));
        shooter.StartUseEquippedItem(Actor.WeaponSlots.PrimaryWeapon);
        Engine.Run(0.3f, 1 / 16f);      // frames that don't end on the fire period
        Assert.Empty(shots);            // no energy yet: it regenerates
        // Over the next 0.7 s exactly two shots must come. Both must aim at the soldier at x -5 in
        // front; the one at x 5 is behind and is never targeted.
        Engine.Run(0.7f, 1 / 16f);
        Assert.Equal(2, shots.Count);
        Assert.All(shots, t => Assert.Same(front.destructible, t.targetDestructible));
        // After release a further second passes and the count must stay at two. The remote player
        // received one ProjectileLaunchedRPC per shot.
        shooter.StopUseEquippedItem(Actor.WeaponSlots.PrimaryWeapon);
        Engine.Run(1f);

        Assert.Equal(2, shots.Count);
        Assert.Equal(2, RPCsTo(_remote, "ProjectileLaunchedRPC"));
        Assert.True(front.destructible.health < front.destructible.maxHealth, "the local soldier's shots did no damage");
    }

    [Fact]
    public void RemoteShotDamagesTheLocalSoldierThroughShieldAndDefence()
    {
        Arena();
        var victim = SpawnLocal();
        var shooter = SpawnRemote(-5);
        // The assertions below expect the 10 to be used up as shield and the 5 taken off as
        // defence. For example, a 20-point hit leaves 100 - (20 - 10 - 5) = 95 health and a shield
        // of 0.
        victim.destructible.Setup(100, 10, 5, 0, 0).Reset(false);
        float dealt = 0;
        victim.destructible.onDamage += (d, dmg, hit) => dealt = dmg;

        // The shot is sent as the remote client would send it: an RPC on the shooter's view
        // carrying a weapon index byte, the muzzle position, the target point and the send time.
        var muzzle = shooter.GetWeapon(Actor.WeaponSlots.PrimaryWeapon).shotTransform.position;
        shooter.GetComponent<PhotonView>().RPCAs(_remote, "ProjectileLaunchedRPC", PhotonTargets.Others,
            (byte)0, muzzle, victim.destructible.aimingTransform.position, (float)PhotonNetwork.time);
        Engine.Run(1f);

        // The damage reported through onDamage must be between 15 and 25.
        Assert.InRange(dealt, 15f, 25f);
        Assert.Equal(0f, victim.destructible.shield);
        Assert.Equal(100 - (dealt - 10 - 5), victim.destructible.health, 3);
        // The local client answers the hit with one Damaged RPC to the remote player.
        Assert.Equal(1, RPCsTo(_remote, "Damaged"));

        // a launch message that comes 0.5 s late: the projectile makes up that time in its first step
        dealt = 0;
        shooter.GetComponent<PhotonView>().RPCAs(_remote, "ProjectileLaunchedRPC", PhotonTargets.Others,
            (byte)0, muzzle, victim.destructible.aimingTransform.position, (float)PhotonNetwork.time - 0.5f);
        Engine.Step(0.05f);
        // No Projectile object is left after a single 0.05 s step. The late shot must still deal
        // damage within 0.25 s.
        Assert.Empty(Object.FindObjectsOfType<Projectile>());
        Assert.True(Engine.RunUntil(() => dealt > 0, 0.25f), "the late shot did no damage");
    }

    [Fact]
    public void AffectsActOverTheirDurationAndMovementModsEndWithThem()
    {
        Arena();
        var actor = SpawnLocal();
        var hit = new AffectHitInfo(null, actor, actor.hitInfoCustomData);
        var d = actor.destructible;
        // With 100 health and no armour, the blast and heal amounts show directly in health.
        d.Setup(100, 0, 0, 0, 0);

        // BombBlast must take between 40 and 60 health within 0.3 s.
        actor.affectsManager.AddAffect(Cfg<ComplexWeaponAffectCfg>("BombBlast"), 1, hit);
        Engine.Run(0.3f);
        float afterBlast = d.health;
        Assert.InRange(afterBlast, 40f, 60f);
        // MedkitHeal must heal 30 to 40 in 2.5 s. After the first second the healed amount must be
        // between 30% and 70% of that total, so the heal is neither instant nor all at the end.
        actor.affectsManager.AddAffect(Cfg<ComplexWeaponAffectCfg>("MedkitHeal"), 1, hit);
        Engine.Run(1f);
        float halfWay = d.health - afterBlast;
        Engine.Run(1.5f);
        float healed = d.health - afterBlast;
        Assert.InRange(healed, 30f, 40f);
        Assert.InRange(halfWay, healed * 0.3f, healed * 0.7f);

        actor.affectsManager.enabled = false;       // switched off and on: still one update loop
        actor.affectsManager.enabled = true;
        var boost = actor.affectsManager.AddAffect(Cfg<ComplexWeaponAffectCfg>("SpeedBoost"), 1, hit);
        actor.affectsManager.AddAffect(Cfg<ComplexWeaponAffectCfg>("JumpBoost"), 1, hit);
        // SpeedBoost ends 10 s from now. While both boosts are on, speed is 7.5 and jump speed is
        // 10.
        Assert.Equal(Time.time + 10f, boost.endTime, 3);
        Assert.Equal(7.5f, actor.movementController.speed, 3);
        Assert.Equal(10f, actor.movementController.jumpSpeed, 3);
        // At 6 s the speed boost still holds. By 10.5 s it has ended: speed is back to 5, jump
        // speed is 8 and maxVertSpeed reads 10.
        Engine.Run(6f);
        Assert.Equal(7.5f, actor.movementController.speed, 3);
        Engine.Run(4.5f);
        Assert.Equal(5f, actor.movementController.speed, 3);
        Assert.Equal(8f, actor.movementController.jumpSpeed, 3);
        Assert.Equal(10f, actor.movementController.maxVertSpeed, 3);
        int recomputes = 0;                          // a later change of the chains reaches no ended affect
        foreach (var chain in new[] { "speed", "jump" })
            actor.affectsManager.GetModChain(chain).AddMod((b, v) => { recomputes++; return v; });
        Assert.Equal(0, recomputes);
    }

    [Fact]
    public void SetWeaponHangsTheNewWeaponOnTheActorAndHandsBackTheOldOne()
    {
        TestSetup.FreshEngine();
        Env.configs.Load(string.Empty);
        var actor = new GameObject("Dummy").AddComponent<Actor>();     // no weapon joint
        var pistol = WeaponConstructor.Create(Cfg<WeaponCfg>("Pistol_1"));
        var rifle = WeaponConstructor.Create(Cfg<WeaponCfg>("Rifle_1"));
        Weapon replaced = null;
        actor.onWeaponChanged += (slot, old, now) => replaced = old;

        // The first SetWeapon returns null because the slot was empty. The second returns the
        // pistol and passes it to onWeaponChanged as the old weapon. With no joint, the rifle is
        // parented to the actor itself, and the pistol is deactivated.
        Assert.Null(actor.SetWeapon(Actor.WeaponSlots.PrimaryWeapon, pistol));
        Assert.Same(pistol, actor.SetWeapon(Actor.WeaponSlots.PrimaryWeapon, rifle));
        Assert.Same(pistol, replaced);
        Assert.Same(actor.transform, rifle.transform.parent);
        Assert.False(pistol.gameObject.activeSelf);
    }

    [Fact]
    public void AnObjectResetAfterDeathTakesHitsAndDiesAgain()
    {
        TestSetup.FreshEngine();
        // Setup returns the Destructible, so it can be chained: 50 health and no armour.
        var crate = new GameObject("Crate").AddComponent<Destructible>().Setup(50, 0, 0, 0, 0);
        int deaths = 0;
        crate.onDie += (d, hit) => deaths++;
        // One frame runs before any damage is dealt.
        Engine.Step(0.05f);

        // 100 damage kills the 50-health crate. After Reset(false) a 20-point hit is fully
        // applied, so Damage returns 20, and a second lethal hit raises onDie again, for two
        // deaths in all.
        crate.Damage(100, null);
        crate.Reset(false);
        Assert.Equal(20f, crate.Damage(20, null));
        crate.Damage(100, null);
        Assert.Equal(2, deaths);
    }

    [Fact]
    public void DeathReportsTheKillerDropsTheDeathItemAndDestroysTheSoldier()
    {
        Arena();
        var victim = SpawnLocal();
        var killer = SpawnRemote(-5);
        int victimId = 0, killerId = 0;
        NetActor.onPlayerKilled += (v, k) => { victimId = v; killerId = k; };
        var pos = victim.transform.position;

        // The hit carries the killer actor and its hitInfoCustomData. onPlayerKilled must report
        // the local player's ID as victim and the remote player's ID as killer.
        victim.destructible.Damage(1000, new AffectHitInfo(null, killer, killer.hitInfoCustomData));
        Engine.Step(0.05f);

        Assert.Equal(PhotonNetwork.player.ID, victimId);
        Assert.Equal(_remote.ID, killerId);
        Assert.Equal(1, RPCsTo(_remote, "Killed"));
        // Unity's overloaded == makes a destroyed object compare equal to null, which is how these
        // checks see that the soldier is gone.
        Assert.True(victim == null);
        Assert.True(NetActor.localPlayer == null);
        var drop = Object.FindObjectOfType<DropItemCoin>();
        // The death drop is a DropItemCoin with spawnPointIdx -1, lying at the exact position
        // where the soldier died.
        Assert.Equal(-1, drop.spawnPointIdx);
        Assert.Equal(pos, drop.transform.position);
    }

    [Fact]
    public void PickupsAreTakenOnTouchAndTheSpawnerRefillsItsPoint()
    {
        Arena();
        // The deathmatch game mode is created as a scene object, and half a second passes before
        // the pickup spawner is built.
        PhotonNetwork.InstantiateSceneObject("GameModes/DeathmatchGameMode", Vector3.zero, Quaternion.identity, 0, null);
        var actor = SpawnLocal();
        Engine.Run(0.5f);
        var root = new GameObject("PickUps");
        // There is one spawn point under a PickUps root, placed on the soldier's own position. It
        // holds the Coin prefab and a fixed 1 s period, since min and max are equal.
        var point = new GameObject("Point").AddComponent<PickUpItemSpawnPoint>();
        point.transform.parent = root.transform;
        point.transform.position = actor.transform.position;
        point.itemsPrefabs = new[] { Resources.Load<GameObject>("PickUpItems/Coin") };
        point.minPeriodTime = point.maxPeriodTime = 1;
        root.AddComponent<PickUpItemSpawner>();
        // Holds the local player's info; its score rises by 10 for each coin picked.
        var me = new GamePlayerInfo(PhotonNetwork.player.ID);

        // Each 1.2 s run covers one 1 s period, so one coin appears and is picked per run: the
        // score reads 10, then 20.
        Engine.Run(1.2f);
        Assert.Equal(10, me.score);
        Engine.Run(1.2f);
        Assert.Equal(20, me.score);

        // The soldier loses 50 of 100 health. A Heal pickup dropped on it brings health to 80, so
        // the heal is worth 30.
        actor.destructible.Setup(100, 0, 0, 0, 0).Damage(50, null);
        PhotonNetwork.InstantiateSceneObject("PickUpItems/Heal", actor.transform.position, Quaternion.identity, 0, PickUpItem.FillInstantiationData(-1, -1));
        Engine.Run(0.2f);
        Assert.Equal(80f, actor.destructible.health);

        // The remote player's bomb explodes on its owner's client, which sends the pickup to everyone.
        var bomb = PhotonNetwork.InstantiateAs(_remote, "PickUpItems/BombDrop", actor.transform.position + Vector3.right, Quaternion.identity, 0,
            PickUpItem.FillInstantiationData(-1, _remote.ID));
        AffectHitInfo blast = null;
        actor.destructible.onDamage += (d, dmg, hit) => blast = hit;
        Engine.Run(0.2f);
        // The bomb belongs to the remote player, whose ID is in its instantiation data, and the
        // pickup RPC comes from that player to all. Health goes from 80 to 30, and the hit's
        // custom data carries the remote player's net id.
        bomb.GetComponent<PhotonView>().RPCAs(_remote, "OnPickedUpRPC", PhotonTargets.All, -1);
        Assert.Equal(30f, actor.destructible.health);
        Assert.Equal(_remote.ID, ((NetActor.HitCustomInfo)blast.hitCustomData).playerNetId);
    }

    [Fact]
    public void KeysMoveJumpAndDropTheSoldierOnTheGroundWithinTheLevelLimits()
    {
        Arena();
        var actor = SpawnLocal();
        var mc = actor.movementController;
        Engine.Run(1f);
        Assert.Equal(0.5f, actor.transform.position.y, 2);   // verticalOffset above the ground

        // One second of RightArrow, then 0.5 s to settle, must move the soldier between 4 and 6
        // units to the right.
        Input.SetKey(KeyCode.RightArrow, true);
        Engine.Run(1f);
        Input.SetKey(KeyCode.RightArrow, false);
        Engine.Run(0.5f);
        Assert.InRange(actor.transform.position.x, 4f, 6f);
        // Four seconds of LeftArrow would carry the soldier well past x -10, so ending at -10
        // shows the left limit holds.
        Input.SetKey(KeyCode.LeftArrow, true);
        Engine.Run(4f);
        Input.SetKey(KeyCode.LeftArrow, false);
        Engine.Run(0.5f);
        Assert.Equal(-10f, actor.transform.position.x, 1);

        // Each press lasts one frame down and one frame up. The first two presses give an upward
        // speed above 5; the third gives less than 3.
        for (int jump = 0; jump < 3; jump++)
        {
            Input.SetKey(KeyCode.UpArrow, true);
            Engine.Step(0.05f);
            Input.SetKey(KeyCode.UpArrow, false);
            Engine.Step(0.05f);
            if (jump < 2) Assert.True(mc.currentSpeed.y > 5f);
            else Assert.True(mc.currentSpeed.y < 3f);       // maxJumpsCount is 2
            Engine.Run(0.15f);
        }
        // After landing, a jump followed by one frame of DownArrow must send the soldier down
        // faster than 5. A second later it is back on the ground at y 0.5.
        Engine.Run(2f);
        Input.SetKey(KeyCode.UpArrow, true);
        Engine.Step(0.05f);
        Input.SetKey(KeyCode.UpArrow, false);
        Input.SetKey(KeyCode.DownArrow, true);
        Engine.Step(0.05f);
        Input.SetKey(KeyCode.DownArrow, false);
        Assert.True(mc.currentSpeed.y < -5f);
        Engine.Run(1f);
        Assert.Equal(0.5f, actor.transform.position.y, 2);
    }

    [Fact]
    public void ConsumablesSpendOneItemHoldTheCooldownAndDoNothingWhenNoneLeft()
    {
        Arena();
        var bombCfg = Cfg<ConsumeableAbilityCfg>("Bomb");
        var inventory = Env.localUser.inventory;
        while (inventory.ItemCount(bombCfg) > 0) inventory.ConsumeItem(bombCfg);
        // The bomb count was first brought to zero, so now it is exactly two, and SpawnLocal adds
        // none because the count is not zero.
        inventory.AddItem("Bomb", 2, true);
        var actor = SpawnLocal();
        actor.destructible.Setup(1000, 0, 0, 0, 0).Reset(false);   // its own bombs hurt it

        // The first use spends one bomb. A second call straight after is refused by the cooldown
        // and spends nothing.
        Assert.True(actor.UseConsumableAbility());
        Assert.False(actor.UseConsumableAbility());          // cooldown
        Assert.Equal(1, inventory.ItemCount(bombCfg));
        var bomb = Object.FindObjectOfType<DropItemDamage>();
        // The dropped bomb's owner is the actor's netId.
        Assert.Equal(actor.netId, bomb.ownerPlayerNetId);
        Engine.Run(3.1f);                                     // the bomb explodes after its time
        Assert.True(bomb == null);
        // The explosion sends one OnPickedUpRPC to the remote player.
        Assert.Equal(1, RPCsTo(_remote, "OnPickedUpRPC"));
        // After the wait the cooldown is over and the last bomb can be used. After it has gone, a
        // further use returns false and the count stays at zero.
        Assert.True(actor.UseConsumableAbility());
        Engine.Run(3.1f);
        Assert.False(actor.UseConsumableAbility());          // none left
        Assert.Equal(0, inventory.ItemCount(bombCfg));

        // A special ability acts in its radius: the medkit heals its own team only.
        PhotonNetwork.Destroy(actor.gameObject);
        // The bomb soldier was removed before the Medkit soldier is spawned; SpawnLocal gives one
        // Medkit if the inventory has none.
        var medic = SpawnLocal("Medkit");
        // The foe stands at x 1, near the medic, and both start at 50 of 100 health. After 2.5 s
        // the medic is at 80 to 90 while the foe is still at 50, and one UseConsumableAbilityRPC
        // went to the remote player.
        var foe = SpawnRemote(1);
        medic.destructible.Setup(100, 0, 0, 0, 0).Damage(50, null);
        foe.destructible.Setup(100, 0, 0, 0, 0).Damage(50, null);
        Assert.True(medic.UseConsumableAbility());
        Engine.Run(2.5f);
        Assert.InRange(medic.destructible.health, 80f, 90f);
        Assert.Equal(50f, foe.destructible.health);
        Assert.Equal(1, RPCsTo(_remote, "UseConsumableAbilityRPC"));
    }
}
