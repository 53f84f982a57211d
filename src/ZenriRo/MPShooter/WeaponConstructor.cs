/*
 * Builds a weapon from its config. It loads the base prefab from Resources by the config's path,
 * gets an active instance through LocalGOCache and attaches the config to that instance's Weapon
 * component. A null config or a missing prefab logs an error and returns null.
 */
using UnityEngine;

namespace ZenriRo.MPShooter
{
    public static class WeaponConstructor
    {
        public static Weapon Create(WeaponCfg itemData)
        {
            if (itemData == null)
            {
                Debug.LogError("WeaponConstructor.Create itemData is null");
                return null;
            }

            var baseGO = Resources.Load<GameObject>(itemData.basePrefab);
			if (baseGO == null)
			{
				Debug.LogError(string.Format("WeaponConstructor.Create can't load prefab itemData.basePrefab={0}", itemData.basePrefab));
				return null;
			}
			var baseInstanceGO = LocalGOCache.Get(baseGO).ActivateInstance();

			var weapon = baseInstanceGO.GetComponent<Weapon>();
			weapon.baseCfg = itemData;
            return weapon;
        }
    }
}
