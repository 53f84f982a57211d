/*
 * Runs one timed effect built from several primitive effects. Setup stores the target manager,
 * config, multiplier and hit info, and takes the owner's manager from the hit info's actor. OnAdd
 * must come after Setup, because it reads the config to start the live timer and to build each
 * primitive on the owner's or the target's manager. Update spends the remaining live time and
 * gives each primitive its share of the duration, and OnRemove tears the primitives down.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace ZenriRo.MPShooter
{
	public class BaseComplexWeaponAffect
	{
		WeaponAffectsManager _ownerWAManager;
		WeaponAffectsManager _targetWAManager;
		ComplexWeaponAffectCfg _cfg;
		AffectHitInfo _hitInfo;
		
		float _liveTime;
		
		float _multiplier = 1f;
	
		List<BasePrimitiveWeaponAffect> _primitiveAffects = new List<BasePrimitiveWeaponAffect>();
		
		public event Action onAffectRemoved;
		
		public WeaponAffectsManager ownerWAManager
		{
			get
			{
				return _ownerWAManager;
			}
		}
		
		public WeaponAffectsManager targetWAManager
		{
			get
			{
				return _targetWAManager;
			}
		}
		
		public ComplexWeaponAffectCfg cfg
		{
			get
			{
				return _cfg;
			}
		}
		
		public AffectHitInfo hitInfo
		{
			get
			{
				return _hitInfo;
			}
		}
		
		public float multiplier
		{
			get
			{
				return _multiplier;
			}
		}
		
		public float endTime
		{
			get
			{
				// The moment the affect ends: the current time plus the remaining live time.
				return Time.time + _liveTime;
			}
		}
		
		public bool isCompleted
		{
			get
			{
				return _liveTime <= 0f;
			}
		}
		
		public virtual void OnRemove()
		{
			// An affect with no primitives and no removal listeners has nothing to do.
			if (_primitiveAffects.Count <= 0 && onAffectRemoved == null)
			{
				return;
			}
			
			foreach(var pa in _primitiveAffects)
			{
				pa.OnRemove();
			}
			// Clearing the list and dropping the listeners sends any later call into the early
			// return, so teardown and the event happen once.
			_primitiveAffects.Clear();
			
			if (onAffectRemoved != null)
			{
				onAffectRemoved();
			}
			onAffectRemoved = null;
		}
	
		public virtual void OnAdd()
		{
			_liveTime = cfg.duration;
			
			foreach(var paCfg in cfg.primitiveAffects)
			{
				// The owner's manager stays null when Setup got no hit info or no owner actor, so
				// owner-aimed primitives then get a null manager.
				var targetManager = paCfg.isAffectOwner ? ownerWAManager : targetWAManager;
			
				var primitiveAffect = paCfg.CreateAffect(this, targetManager, hitInfo, multiplier);
				primitiveAffect.OnAdd();
				_primitiveAffects.Add(primitiveAffect);
			}
		}
	
		public virtual void Setup(WeaponAffectsManager targetManager, ComplexWeaponAffectCfg affectCfg, float multiplier, AffectHitInfo hitInfo)
		{
			_targetWAManager = targetManager;
			
			_cfg = affectCfg;
			_multiplier = multiplier;
			
			_hitInfo = hitInfo;
			if (_hitInfo != null && _hitInfo.ownerActor != null)
			{
				_ownerWAManager = _hitInfo.ownerActor.affectsManager;
			}
		}
		
		public virtual void Update(float dt)
		{
			if (_primitiveAffects.Count <= 0)
			{
				return;
			}
		
			// Clamping to the remaining time makes the dt values over the life add up to
			// cfg.duration. With duration 2 and frames of 0.5, each normDt is 0.25, and four
			// frames give 1 in total.
			dt = Mathf.Min(dt, _liveTime);
			
			var normDt = 1.0f;
			
			_liveTime -= dt;
			
			// With zero duration the live time is already 0, so dt clamps to 0 and each call
			// passes normDt 1, which is the full value in one step.
			if (cfg.duration > 0f)
			{
				normDt = dt / cfg.duration;
			}
			
			foreach(var pa in _primitiveAffects)
			{
				pa.Update(normDt, dt);
			}
		}
	}
}
