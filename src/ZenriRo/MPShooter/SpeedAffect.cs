/*
 * Changes movement speed through the target's "speed" modifier chain. Setup subscribes, OnAdd adds
 * the modifier, and OnRemove removes it before unsubscribing. Each chain change recomputes the
 * current config from its base values.
 */
using UnityEngine;

namespace ZenriRo.MPShooter
{
	public class SpeedAffect : BasePrimitiveWeaponAffect
	{
		public override void Setup(PrimitiveWeaponAffectCfg cfg, WeaponAffectsManager targetManager, AffectHitInfo hitInfo, float multiplier)
		{
			base.Setup(cfg, targetManager, hitInfo, multiplier);
			
			_targetManager.GetModChain("speed").onChainChanged += OnModChainChanged;
		}
	
		public override void OnAdd()
		{
			base.OnAdd();
			
			_targetManager.GetModChain("speed").AddMod(SpeedMod);
		}
	
		public override void OnRemove()
		{
			base.OnRemove();
			
			_targetManager.GetModChain("speed").RemoveMod(SpeedMod);
			_targetManager.GetModChain("speed").onChainChanged -= OnModChainChanged;
		}
		
		float SpeedMod(float baseVal, float modVal)
		{
			return CalcAffectValue(modVal);
		}
		
		void OnModChainChanged(ModsChain chain)
		{
			var baseCfg = _targetManager.actor.baseActorCfg as PlayerCharCfg;
			var curCfg = _targetManager.actor.actorCfg as PlayerCharCfg;
			
			if (baseCfg != null && curCfg != null)
			{
				curCfg.speed = chain.CalcModifiedValue(baseCfg.speed);
				if (baseCfg.speed != 0.0f)
				{
					// Air speed follows the ground speed ratio both up and down: base speed 5 and
					// air speed 4, with a current speed of 7.5, give an air speed of 6. A zero
					// base speed leaves airSpeed unchanged.
					curCfg.airSpeed = baseCfg.airSpeed * curCfg.speed / baseCfg.speed;
				}
				
				_targetManager.actor.actorCfg = curCfg;
			}
		}
	}
}
