/*
 * Changes jump speed through the target's "jump" modifier chain. Setup subscribes to chain
 * changes, OnAdd adds the modifier, and each change recomputes a player character's current config
 * from its base values. OnRemove removes the modifier before unsubscribing, so the last recompute,
 * without this modifier, still reaches the config.
 */
using UnityEngine;

namespace ZenriRo.MPShooter
{
	public class JumpAffect : BasePrimitiveWeaponAffect
	{
		public override void Setup(PrimitiveWeaponAffectCfg cfg, WeaponAffectsManager targetManager, AffectHitInfo hitInfo, float multiplier)
		{
			base.Setup(cfg, targetManager, hitInfo, multiplier);
			
			_targetManager.GetModChain("jump").onChainChanged += OnModChainChanged;
		}
	
		public override void OnAdd()
		{
			base.OnAdd();
			
			_targetManager.GetModChain("jump").AddMod(SpeedMod);
		}
	
		public override void OnRemove()
		{
			base.OnRemove();
			
			_targetManager.GetModChain("jump").RemoveMod(SpeedMod);
			_targetManager.GetModChain("jump").onChainChanged -= OnModChainChanged;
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
				curCfg.jumpSpeed = chain.CalcModifiedValue(baseCfg.jumpSpeed);
				curCfg.maxVertSpeed = baseCfg.maxVertSpeed;
				
				// Max vertical speed scales with the jump ratio, but only when jump speed rises
				// above base; otherwise it stays at base.
				if (baseCfg.jumpSpeed != 0f && curCfg.jumpSpeed > baseCfg.jumpSpeed)
				{
					// Base jump 10 and base max vertical speed 20, with a current jump of 15, give
					// a max vertical speed of 30.
					curCfg.maxVertSpeed = baseCfg.maxVertSpeed * curCfg.jumpSpeed / baseCfg.jumpSpeed;
				}
				
				_targetManager.actor.actorCfg = curCfg;
			}
		}
	}
}
