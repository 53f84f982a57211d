/*
 * Spawns player characters and keeps a static instance that is set in Awake and cleared in
 * OnDestroy. The instance SpawnPlayer picks a random spawn point by the local player's team. Both
 * spawn paths turn their arguments into a SpawnInfo through FillSpawnInfo. The network path then
 * instantiates through Photon, while the local path loads the same prefab from Resources and sets
 * the PhotonView's instantiation data by hand, so code that reads that data sees the same
 * five-item array either way.
 */
using System;
using UnityEngine;
using ZenriRo;
using ZenriRo.MPShooter;

public class PlayerSpawner : MonoBehaviour
{
    public Transform[] dmSpawnPoints;
    public Transform[] teamBlueSpawnPoints;
    public Transform[] teamRedSpawnPoints;

    private static PlayerSpawner _instance = null;
    public static PlayerSpawner instance
    {
        get
        {
            return _instance;
        }
    }

    void Awake()
    {
        // Each Awake overwrites the static instance, so with several spawners in a scene the last
        // one to wake wins.
        _instance = this;
    }

    void OnDestroy()
    {
        _instance = null;
    }

    public GameObject SpawnPlayer(PlayerCharCfg playerCfg, WeaponCfg selectedWeapon, ConsumeableAbilityCfg selectedAbility, CustomEquipmentCfg selectedEquipment)
    {
        Transform[] pointsArray = dmSpawnPoints;
        // Any team that is neither Blue nor Red keeps the deathmatch spawn points chosen above.
        switch((GameTeamInfo.Teams)NetPlayer.localPlayer.teamId)
        {
            case GameTeamInfo.Teams.Blue:
                pointsArray = teamBlueSpawnPoints;
                break;
            case GameTeamInfo.Teams.Red:
                pointsArray = teamRedSpawnPoints;
                break;
        }

        // The integer Random.Range excludes its upper bound, so with four points the index is 0 to
        // 3.
        Transform spawnPoint = pointsArray[UnityEngine.Random.Range(0, pointsArray.Length)];
        // Every spawn from this method uses the same skin name; FillSpawnInfo then adds the team
        // folder to it.
        string skinName = "generic_male";

        return SpawnPlayer(SpawnContext.Battle, spawnPoint, (GameTeamInfo.Teams)NetPlayer.localPlayer.teamId, skinName, playerCfg, selectedWeapon, selectedAbility, selectedEquipment);
    }

    public enum SpawnContext
    {
        Battle,
        Shop
    }

    public class SpawnInfo
    {
        public string basePrefabName;
        public Vector3 spawnPointPosition;
        public Quaternion spawnPointRotation;
        public string skinName;
        public string weaponId;
        public string playerCfgId;
        public string abilityId;
        public string equipmentId;
    }

    /// <summary>
    /// Fills a SpawnInfo and creates the character over the network.
    /// </summary>
    public static GameObject SpawnPlayer(SpawnContext spawnContext, Transform spawnPoint, GameTeamInfo.Teams team, string skinName, PlayerCharCfg playerCfg, WeaponCfg selectedWeapon, ConsumeableAbilityCfg selectedAbility, CustomEquipmentCfg selectedEquipment)
    {
        SpawnInfo spawnData = FillSpawnInfo(spawnContext, spawnPoint, team, skinName, playerCfg, selectedWeapon, selectedAbility, selectedEquipment);
        return SpawnPlayerNet(spawnData);
    }

    public static GameObject SpawnPlayerLocal(SpawnContext spawnContext, Transform spawnPoint, GameTeamInfo.Teams team, string skinName, PlayerCharCfg playerCfg, WeaponCfg selectedWeapon, ConsumeableAbilityCfg selectedAbility, CustomEquipmentCfg selectedEquipment)
    {
        SpawnInfo spawnData = FillSpawnInfo(spawnContext, spawnPoint, team, skinName, playerCfg, selectedWeapon, selectedAbility, selectedEquipment);
        return SpawnPlayerLocal(spawnData);
    }

    /// <summary>
    /// Gathers the ids and placement that both spawn paths need. Fields that are not filled stay
    /// null.
    /// </summary>
    public static SpawnInfo FillSpawnInfo(SpawnContext spawnContext, Transform spawnPoint, GameTeamInfo.Teams team, string skinName, PlayerCharCfg playerCfg, WeaponCfg selectedWeapon, ConsumeableAbilityCfg selectedAbility, CustomEquipmentCfg selectedEquipment)
    {
        SpawnInfo spawnInfo = new SpawnInfo();
        switch (spawnContext)
        {
            case SpawnContext.Battle:
                spawnInfo.basePrefabName = "BaseCharacters/BaseSoldier";
                break;
            case SpawnContext.Shop:
                spawnInfo.basePrefabName = "BaseCharacters/BaseShopSoldier";
                break;
        }

        // Blue and Red prefix the skin with their team folder, so Blue with "generic_male" gives
        // "TeamBlue/generic_male". Any other team leaves skinName null.
        switch(team)
        {
            case GameTeamInfo.Teams.Blue:
                spawnInfo.skinName = "TeamBlue/" + skinName;
                break;
            case GameTeamInfo.Teams.Red:
                spawnInfo.skinName = "TeamRed/" + skinName;
                break;
        }

        // A missing weapon is sent as an empty string rather than null.
        spawnInfo.weaponId = selectedWeapon != null ? selectedWeapon.id : String.Empty;
        spawnInfo.playerCfgId = playerCfg.id;
        // The ability is added only when the local user's inventory holds at least one of it;
        // otherwise abilityId stays null.
        if (selectedAbility != null && Env.localUser.inventory.ItemCount(selectedAbility) > 0)
        {
            spawnInfo.abilityId = selectedAbility.id;
        }

        if (selectedEquipment != null)
        {
            spawnInfo.equipmentId = selectedEquipment.id;
        }        

        // Only the spawn point's position and rotation are copied. Later changes to that Transform
        // do not affect this SpawnInfo.
        spawnInfo.spawnPointPosition = spawnPoint.position;
        spawnInfo.spawnPointRotation = spawnPoint.rotation;

        return spawnInfo;
    }

    public static GameObject SpawnPlayerNet(SpawnInfo spawnData)
    {
        // The object array is the instantiation data, in the order weaponId, playerCfgId,
        // skinName, abilityId, equipmentId. The array in SpawnPlayerLocal must keep this same
        // order.
        GameObject playerActorObj = PhotonNetwork.Instantiate(spawnData.basePrefabName, spawnData.spawnPointPosition, spawnData.spawnPointRotation, 0, new object[] { spawnData.weaponId, spawnData.playerCfgId, spawnData.skinName, spawnData.abilityId, spawnData.equipmentId });
        return playerActorObj;
    }

    public static GameObject SpawnPlayerLocal(SpawnInfo spawnData)
    {
        // The base prefab name is treated as a path relative to a Resources folder.
        GameObject soldierPrefab = Resources.Load<GameObject>(spawnData.basePrefabName);
        GameObject playerActorObj = Instantiate(soldierPrefab, spawnData.spawnPointPosition, spawnData.spawnPointRotation) as GameObject;
        PhotonView photonView = playerActorObj.GetComponentInChildren<PhotonView>();
        // Sets by hand the same data that PhotonNetwork.Instantiate would pass, so the character
        // can be set up without a network spawn.
        photonView.instantiationData = new object[] { spawnData.weaponId, spawnData.playerCfgId, spawnData.skinName, spawnData.abilityId, spawnData.equipmentId };
        return playerActorObj;
    }
}
