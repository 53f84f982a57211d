/*
 * Config data for one weapon: how it fires, its projectiles, the animation hooks that trigger it
 * and its level progression. Levels form a chain through nextLevelCfg. defaultCfg builds a new
 * instance on each read, so changes made to it are not kept.
 */
namespace ZenriRo.MPShooter
{
	public class WeaponCfg : InventoryItemCfg
	{
		public string basePrefab;
		public ComplexWeaponAffectCfg[] affectCfgs;
		public float affectMultiplier = 1f;
		public float energyConsume;
		
		public float firePeriod = 0.4f;
		public float prepareTime = 0.05f;
		public float shotDistance = 10f;
		public float shotConeAngle = 45f;
		public int projectilesCount = 1;
		public float projectilesSpeed = 10f;
		public float projectilesHitRadius = 0.5f;
		public bool projectileFollowTarget = true;
		public ProjectileFlightType projectileFlightType;
		
		
		public string useAnimTrigger;
		public string activateOnAnimEvent;
	
		public int level = 1;
		public int levelUpXp;
		/// <summary>
		/// Points to the config for the next level; a null value means no further level is shown.
		/// </summary>
		public WeaponCfg nextLevelCfg;
		
		public static WeaponCfg defaultCfg
		{
			get
			{
				return new WeaponCfg();
			}
		}

		public enum ProjectileFlightType
		{
			Direct,
			Vampiric,
			Rain,
			Instant,
		}
	}
}
