/*
 * Fires a weapon and applies its effects. Use checks isReady, spends the owner's energy, plays the
 * muzzle effect, sound and shell, raises onWeaponUsed and starts the cooldown. After
 * cfg.prepareTime, a coroutine asks WeaponTargetsDetector for targets from shotTransform.
 * Depending on the flight type, it either applies effects at once or launches pooled projectiles
 * whose hit callback is ApplyAffect, and it then applies effects to the owner's own Destructible.
 * ApplyAffect gives a Destructible every effect config whose targets setting matches it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

using Random = UnityEngine.Random;

namespace ZenriRo.MPShooter
{
	public class Weapon : MonoBehaviour
	{
		/// <summary>
		/// When set, ApplyAffect skips any Destructible for which this returns false, and null lets
		/// every Destructible through.
		/// </summary>
		public Func<Destructible, bool> isHitAllowedFunc;
		
		public string jointName;
		
		// Muzzle point
		public Transform muzzleTransform;
	    /// <summary>
	    /// When true, Start creates a separate root object, and DropMuzzle copies the muzzle pose
	    /// to it on each use. shotTransform returns that object, so a shot fired after the prepare
	    /// delay starts from where the muzzle was at the moment of use.
	    /// </summary>
	    public bool dropMuzzle;
	
		// Prefab for instantiation
		public GameObject projectilePrefab;
		// Muzzle FX prefab for instantiation
		public GameObject muzzleFxPrefab;
		public GameObject targetHitFxPrefab;
		
		public LayerMask hitableLayerMask;
		
		public string soundName;
		public ParticleSystem shellEmitter;
		
		WeaponCfg _baseCfg;
		WeaponCfg _cfg;
		
		public WeaponCfg baseCfg
		{
			get
			{
				return _cfg;
			}
			// Setting the config also recomputes the animator trigger hash, and an empty trigger
			// name gives 0. The value must not be null, because its trigger name is read.
			set
			{
				_baseCfg = value;
				_cfg = _baseCfg;
				
				_useAnimTriggerHash = 0;
				if (!string.IsNullOrEmpty(_cfg.useAnimTrigger))
				{
					_useAnimTriggerHash = Animator.StringToHash(_cfg.useAnimTrigger);
				}
			}
		}
		public WeaponCfg cfg
		{
			get
			{
				return _cfg;
			}
		}
		
		public Transform shotTransform
		{
			get
			{
				if (_dropMuzzleTransform == null)
				{
					return muzzleTransform;
				}
				return _dropMuzzleTransform;
			}
		}
		
		// Weapon owner
		Actor _owner;
		public Actor owner
		{
			get
			{
				return _owner;
			}
			set
			{
				// Projectiles already launched keep the hit info they were given, so only later
				// shots carry the new owner.
				_owner = value;
				UpdateHitInfo();
			}
		}
		
		public Actor.WeaponSlots ownerSlot
		{
			get;
			set;
		}
		
		// Moment when weapon will be reloaded
		float _reloadEndTime;
	
		// Moment when weapon will be cooled
		float _coolDownEndTime;
		
		LocalGOCache.CacheEntry _projectilesCache;
		LocalGOCache.CacheEntry _muzzleFxCache;
		LocalGOCache.CacheEntry _targetHitFxCache;
		
		int _useAnimTriggerHash;
		
		Transform _dropMuzzleTransform;
	
		AffectHitInfo _hitInfo;
		
		public int hitLayerMask
		{
			get
			{
				if (owner != null)
				{
					// The layers of the owner's Destructible are removed: hitable 0b1110 with
					// owner 0b0100 gives 0b1010.
					return hitableLayerMask & ~owner.destructible.hitLayerMask;
				}
				return (int)hitableLayerMask;
			}
		}
		
		public float range
		{
			get
			{
				return _cfg.shotDistance;
			}
		}
		
		public int useAnimTriggerHash
		{
			get
			{
				return _useAnimTriggerHash;
			}
		}
		
		public string activateOnAnimEventName
		{
			get
			{
				return cfg.activateOnAnimEvent;
			}
		}

		// Called at instantiating
		void Awake()
		{
			if (muzzleTransform == null)
			{
				muzzleTransform = transform;
			}
			
			UpdateHitInfo();
		}
	
		// Called everytime just before the first update
		void Start()
		{
			_projectilesCache = LocalGOCache.Get(projectilePrefab);
			_muzzleFxCache = LocalGOCache.Get(muzzleFxPrefab);
			_targetHitFxCache = LocalGOCache.Get(targetHitFxPrefab);
			
			if (_cfg == null)
			{
				// A weapon that got no config before Start falls back to the shared default.
				_cfg = WeaponCfg.defaultCfg;
			}
			
			if (dropMuzzle)
			{
				var dropMuzzleObj = new GameObject(name + "_dropMuzzle");
				_dropMuzzleTransform = dropMuzzleObj.transform;
			}
		}
		
		public event Action<Weapon, float> onCooldownStart;
		public event Action<Weapon, float> onReloadStart;
		public event Action<Weapon> onWeaponUsed;
		public event Action<Weapon, Vector3, WeaponTarget> onProjectileLaunched;
		public event Action<Weapon> onAffectAppliedOnOwner;

		void OnDisable()
		{
			// Listeners of these four events are dropped when the weapon is disabled, so
			// subscribers must subscribe again after it is re-enabled.
			onCooldownStart = null;
			onReloadStart = null;
			onProjectileLaunched = null;
			onAffectAppliedOnOwner = null;
		}
		
		// The drop muzzle object is not a child of the weapon, so it is destroyed with it here.
		void OnDestroy()
		{
			if (_dropMuzzleTransform != null)
			{
				Destroy(_dropMuzzleTransform.gameObject);
			}
		}
		
		void UpdateHitInfo()
		{
			if (owner != null)
			{
				_hitInfo = new AffectHitInfo(this, owner, owner.hitInfoCustomData);
			}
			else
			{
				_hitInfo = new AffectHitInfo(this, null, null);
			}
		}
		
		// Simple implementation of cooldown start method
		void StartCoolDown()
		{
			// The cooldown event fires only when firePeriod is positive.
			if (cfg.firePeriod > 0.0f)
			{
				_coolDownEndTime = Time.time + cfg.firePeriod;
				
				if (onCooldownStart != null)
				{
					onCooldownStart(this, cfg.firePeriod);
				}
			}
		}
		
		void SpawnFX(LocalGOCache.CacheEntry fxCache, Transform spawnTransform, bool attach)
		{
			if (fxCache != null)
			{
				GameObject fxInstance = fxCache.ActivateInstance();
				var t = fxInstance.transform;
				// An attached effect is parented with a zero local pose and follows the spawn
				// transform; otherwise the world pose is copied once.
				if (attach)
				{
					t.parent = spawnTransform;
					t.localPosition = Vector3.zero;
					t.localRotation = Quaternion.identity;
				}
				else
				{
					t.position = spawnTransform.position;
					t.rotation = spawnTransform.rotation;
				}
			}
		}
		
		void SoundOnUse()
		{
			if (!string.IsNullOrEmpty(soundName))
			{
				SoundManager.PlaySFX(soundName);
			}
		}
		
		void EmitShellOnUse()
		{
			if (shellEmitter != null)
			{
				shellEmitter.Emit(1);
			}
		}
		
		void LaunchProjectileDirect(Vector3 shotPos, WeaponTarget target, float passedTime)
		{
			if (_projectilesCache == null)
			{
				return;
			}
			
			var projGO = _projectilesCache.ActivateInstance();
			var projectile = projGO.GetComponent<Projectile>();
			
			// If the pooled object has no Projectile, nothing is launched and onProjectileLaunched
			// is not raised.
			if (projectile == null)
			{
				return;
			}
			
			// passedTime becomes the projectile's forced delta, so its first step covers that much
			// time.
			projectile.Setup(cfg.projectilesSpeed, cfg.projectilesHitRadius, hitLayerMask, _hitInfo, ApplyAffect);
			projectile.Launch(shotPos, target, passedTime);
			
			if (onProjectileLaunched != null)
			{
				onProjectileLaunched(this, shotPos, target);
			}
		}
		
		void InstantAffect(WeaponTarget target)
		{
				if (target.targetDestructible != null)
				{
					ApplyAffect(target.targetDestructible, _hitInfo);
				}
		}

		// Weapon using method
		public bool Use()
		{
			if (isReady)
			{
				if (owner != null)
				{
					owner.ConsumeEnergy(cfg.energyConsume);
				}
				
				OnWeaponUsed();
				
				// The cooldown counts from use, not from the shot. With firePeriod 0.5 and
				// prepareTime 0.2, the shot fires 0.2 s after use and the weapon is ready again
				// 0.5 s after use. Use returns true before the shot happens.
				_coolDownEndTime = Time.time + cfg.firePeriod;
				StartCoroutine(DelayedShot(cfg.prepareTime));
				
				return true;
			}
			
			return false;
		}
		
		// Doing some stuffs when using the weapon
		public void OnWeaponUsed()
		{
			DropMuzzle();
			SpawnFX(_muzzleFxCache, shotTransform, true);
			SoundOnUse();
			EmitShellOnUse();
	
			if (onWeaponUsed != null)
			{
				onWeaponUsed(this);
			}
		}
		
		void DropMuzzle()
		{
			if (_dropMuzzleTransform != null)
			{
			    _dropMuzzleTransform.position = muzzleTransform.position;
			    _dropMuzzleTransform.rotation = muzzleTransform.rotation;
			}
		}

		// Dalayed shot criates goes by cfg prepare time
		IEnumerator DelayedShot(float delay)
		{
			yield return new WaitForSeconds(delay);
			
				// Targets and the shot position are read after the delay, and with dropMuzzle that
				// position is the one saved at use.
				var targets = GetTargets();
				var muzzlePos = shotTransform.position;
				foreach (var target in targets)
				{
					LaunchProjectileToTarget(muzzlePos, target, 0f);
				}
			
			// The owner goes through ApplyAffect like any other target, so only configs aimed at
			// Owner or All apply to it.
			ApplyAffect(owner.destructible, _hitInfo);
		}
		
		public void LaunchProjectileToTarget(Vector3 shotPos, WeaponTarget target, float passedTime)
		{
			// Flight types other than Instant and Direct do nothing.
			switch(_cfg.projectileFlightType)
			{
				case WeaponCfg.ProjectileFlightType.Instant:
					InstantAffect(target);
					break;
				case WeaponCfg.ProjectileFlightType.Direct:
					LaunchProjectileDirect(shotPos, target, passedTime);
					break;
			}
		}
		
		List<WeaponTarget> GetTargets()
		{
			return WeaponTargetsDetector.GetTargets(
				                            hitLayerMask, 
				                            shotTransform.position, 
				                            shotTransform.forward, 
				                            cfg.projectilesCount, 
				                            cfg.shotConeAngle, 
				                            cfg.shotDistance, 
				                            cfg.projectilesSpeed,
				                            cfg.projectileFollowTarget
			                            );
		}

		// Apply affect to a target
		void ApplyAffect(Destructible d, AffectHitInfo hitInfo)
		{
			if (isHitAllowedFunc != null && !isHitAllowedFunc(d))
			{
				return;
			}
			
			// The owner is matched by reference to its own Destructible. A Targets.Other config
			// applies to a hit enemy but not to the owner, while All applies to both.
			var dIsOwner = d == owner.destructible;
			
			var anyTargetsApplied = false;
			
			foreach(var ca in cfg.affectCfgs)
			{
				if (ca.targets == ComplexWeaponAffectCfg.Targets.All || 
				    (dIsOwner && ca.targets == ComplexWeaponAffectCfg.Targets.Owner) ||
				    (!dIsOwner && ca.targets == ComplexWeaponAffectCfg.Targets.Other)) // check if it is our target
				{
					d.affectManager.AddAffect(ca, cfg.affectMultiplier, _hitInfo);
					anyTargetsApplied = true;
				}
			}
			
			// The owner event and the hit effect fire only when at least one config matched.
			if (anyTargetsApplied)
			{
				if (dIsOwner && onAffectAppliedOnOwner != null)
				{
					onAffectAppliedOnOwner(this);
				}
				
				SpawnFX(_targetHitFxCache, d.transform, true);
			}
		}
		
		public void AttachItemToObject(GameObject targetGameobject)
	    {
			// Find joint for item
			Transform itemJoint = FindTransform(targetGameobject, jointName, string.Empty);
			if (itemJoint == null)
			{
				// Without the joint the weapon is parented to the target object itself. The empty
				// default name in FindTransform only matches a transform with an empty name.
				itemJoint = targetGameobject.transform;
			}
			
			// Attach item to hand
			transform.parent = itemJoint;
	        // Zeroing the local pose places the weapon exactly on the joint.
	        transform.localPosition = Vector3.zero;
	        transform.localRotation = Quaternion.identity;
	    }
	    
	    // Returns Transform (by name:jointName or defualt:defaultJointName) recursively finded in all children of objectForLooking
	    static Transform FindTransform(GameObject objectForLooking, string jointName, string defaultJointName)
	    {
			// Find transforms of all children
			if (objectForLooking == null)
			{
				return null;
			}
			
			// GetComponentsInChildren includes the object's own transform and, by default, skips
			// inactive children.
			var transforms = objectForLooking.GetComponentsInChildren<Transform>();
			
			// Serching transform by name
			var foundTransform = FindTransform(transforms, jointName);
			
			if (foundTransform == null)
			{
			    foundTransform = FindTransform(transforms, defaultJointName);
			}
	        return foundTransform;
	    }
	
		// Returns the first transform with name = jointName, in the transforms
	    static Transform FindTransform(Transform[] transforms, string jointName)
	    {
	        // When several transforms share the name, the first one in array order wins.
	        foreach (var t in transforms)
	        {
	            if (t.name == jointName)
	            {
	                return t;
	            }
	        }
	        return null;
	    }
	    
	    void OnDrawGizmos()
		{			
			if (Application.isPlaying)
			{
				Gizmos.DrawLine(shotTransform.position, shotTransform.position + cfg.shotDistance * shotTransform.forward);
				
				Gizmos.color = Color.blue;
				// The blue lines tilt the shot direction by half the cone angle each way about the
				// X axis. They are drawn only in play mode, once cfg and shotTransform are set up.
				Gizmos.DrawLine(shotTransform.position, shotTransform.position + cfg.shotDistance * (Quaternion.Euler(cfg.shotConeAngle / 2.0f, 0.0f, 0.0f) * shotTransform.forward));
				Gizmos.DrawLine(shotTransform.position, shotTransform.position + cfg.shotDistance * (Quaternion.Euler(-cfg.shotConeAngle / 2.0f, 0.0f, 0.0f) * shotTransform.forward));
			}
		}
	
		public bool isReady
		{
			get
			{
				// An owned weapon needs the cooldown to be over and energy of at least
				// energyConsume; an unowned weapon only waits for the cooldown.
				return Time.time >= _coolDownEndTime && (owner == null || owner.energy >= cfg.energyConsume);
			}
		}
	}
}
