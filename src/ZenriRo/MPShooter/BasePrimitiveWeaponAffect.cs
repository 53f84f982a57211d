/*
 * Base for one effect unit. Setup stores the config, target manager, hit info and multiplier, and
 * picks a random point between the configured minimum and maximum that holds for the instance's
 * whole life. Subclasses override OnAdd, OnRemove and Update.
 */
using System;
using UnityEngine;

namespace ZenriRo.MPShooter
{
	public class BasePrimitiveWeaponAffect
	{
		protected PrimitiveWeaponAffectCfg _cfg;
		protected float _multiplier;
		
		protected float _valLerpParam;
		
		protected WeaponAffectsManager _targetManager;
		
		protected AffectHitInfo _hitInfo;
		
		public WeaponAffectsManager targetManager
		{
			get
			{
				return _targetManager;
			}
		}
		
		public PrimitiveWeaponAffectCfg cfg
		{
			get
			{
				return _cfg;
			}
		}
		
		public virtual void Setup(PrimitiveWeaponAffectCfg cfg, WeaponAffectsManager targetManager, AffectHitInfo hitInfo, float multiplier)
		{
			_targetManager = targetManager;
			_cfg = cfg;
			_multiplier = multiplier;
			
			_hitInfo = hitInfo;
			
			_valLerpParam = UnityEngine.Random.Range(0f, 1f);
		}
		
		public virtual void OnAdd()
		{
			
		}
		
		public virtual void OnRemove()
		{
			
		}
		
		/// <summary>
		/// Both bounds are modified from affectedValue, and min is clamped to max, so an inverted
		/// range yields max. For example, min 10, max 20, lerp 0.25 and multiplier 2 give 25.
		/// </summary>
		protected float CalcAffectValue(float affectedValue, float lerpParam)
		{
			var minModifiedVal = cfg.minAffectValue.GetModifiedValue(affectedValue);
			var maxModifiedVal = cfg.maxAffectValue.GetModifiedValue(affectedValue);
			
			minModifiedVal = Mathf.Min(minModifiedVal, maxModifiedVal);
			
			return _multiplier * Mathf.Lerp(minModifiedVal, maxModifiedVal, lerpParam);
		}
		
		protected float CalcAffectValue(float affectedValue)
		{
			return CalcAffectValue(affectedValue, _valLerpParam);
		}

		public virtual void Update(float normDt, float dt)
		{
			
		}
	}
}
