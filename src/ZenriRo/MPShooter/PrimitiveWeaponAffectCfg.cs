/*
 * Describes one primitive effect. CreateAffect maps affectType to its class and runs that class's
 * Setup, and returns null for any value outside the four cases.
 */
using UnityEngine;

namespace ZenriRo.MPShooter
{
	public class PrimitiveWeaponAffectCfg
	{
		public enum AffectType
		{
			Damage,
			Heal,
			Speed,
			Jump
		}
		
		public string id;
		
		public AffectType affectType;
		/// <summary>
		/// When true, the parent effect applies this primitive to the owner's manager instead of
		/// the target's.
		/// </summary>
		public bool isAffectOwner;
		
		/// <summary>
		/// These fields are assigned from a float, so ModificationValue has an implicit conversion
		/// from float.
		/// </summary>
		public ModificationValue minAffectValue = 0f;
		public ModificationValue maxAffectValue = 0f;
		
		public BasePrimitiveWeaponAffect CreateAffect(BaseComplexWeaponAffect parentComplexAffect, 
		                                              WeaponAffectsManager targetManager, 
		                                              AffectHitInfo hitInfo, 
		                                              float multiplier
		                                              )
		{
			BasePrimitiveWeaponAffect affect = null;
			
			switch(affectType)
			{
				case AffectType.Damage:
					affect = new DamageAffect();
					break;
					
				case AffectType.Heal:
					affect = new HealAffect();
					break;
					
				case AffectType.Speed:
					affect = new SpeedAffect();
					break;
					
				case AffectType.Jump:
					affect = new JumpAffect();
					break;
			}
			
			if (affect != null)
			{
				affect.Setup(this, targetManager, hitInfo, multiplier);
			}
			
			return affect;
		}
	}
}
