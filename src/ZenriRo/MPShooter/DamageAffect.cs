/*
 * Deals damage spread over the parent effect's duration. The total is computed once from the
 * target Destructible's max health, and each Update deals the normDt share of it, so the shares
 * add up to that total. Without a Destructible it does nothing.
 */
using UnityEngine;

namespace ZenriRo.MPShooter
{
	public class DamageAffect : BasePrimitiveWeaponAffect
	{
		Destructible _targetDestructible;
		float _damageValue;
		
		public override void Setup(PrimitiveWeaponAffectCfg cfg, WeaponAffectsManager targetManager, AffectHitInfo hitInfo, float multiplier)
		{
			base.Setup(cfg, targetManager, hitInfo, multiplier);
			
			_targetDestructible = targetManager.GetComponentForAffect<Destructible>();
			if (_targetDestructible == null)
			{
				return;
			}
			
			_damageValue = CalcAffectValue(_targetDestructible.maxHealth);
		}
	
		public override void Update(float normDt, float dt)
		{
			if (_targetDestructible != null)
			{
				_targetDestructible.Damage(_damageValue * normDt, _hitInfo);
			}
		}
	}
}
