/*
 * Heals over the parent effect's duration. The total is computed once from the target
 * Destructible's max health, and each Update heals the normDt share of it, so the shares add up to
 * that total. Without a Destructible it does nothing.
 */
using UnityEngine;

namespace ZenriRo.MPShooter
{
	public class HealAffect : BasePrimitiveWeaponAffect
	{
		Destructible _targetDestructible;
		float _healValue;
		
		public override void Setup(PrimitiveWeaponAffectCfg cfg, WeaponAffectsManager targetManager, AffectHitInfo hitInfo, float multiplier)
		{
			base.Setup(cfg, targetManager, hitInfo, multiplier);
			
			_targetDestructible = targetManager.GetComponentForAffect<Destructible>();
			if (_targetDestructible == null)
			{
				return;
			}
			
			_healValue = CalcAffectValue(_targetDestructible.maxHealth);
		}
	
		public override void Update(float normDt, float dt)
		{
			if (_targetDestructible != null)
			{
				_targetDestructible.Heal(_healValue * normDt, _hitInfo);
			}
		}
	}
}
