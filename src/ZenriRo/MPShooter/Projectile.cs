/*
 * Moves a pooled projectile toward a WeaponTarget and applies its hits. The weapon calls one Setup
 * overload and then Launch. Each Update re-aims at the target's current position, steps speed
 * times dt, and looks ahead with a raycast. Reaching the target radius, reversing direction or
 * striking geometry all lead to Hit, which passes each Destructible within hitRadius to the
 * callback once, spawns the hit effect, zeroes the trail and deactivates the object.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
namespace ZenriRo.MPShooter
{
public class Projectile : MonoBehaviour
{
	public TrailRenderer trail;
	public GameObject hitFXPrefab;

	public float traceDistance;
	public float targetEpsilonRadius;
	public float speed;
	public float hitRadius;
	
	WeaponTarget _destination;

	
	AffectHitInfo _hitInfo;
	Transform _transform;
	int _hitLayerMask;

	LocalGOCache.CacheEntry _hitFXCache;

	float _trailTime;
	Vector3 _prevStepDir = Vector3.zero;

	/// <summary>
	/// When positive, this replaces Time.deltaTime for the next Update only. Launch sets it so that
	/// the first step covers time that has already passed.
	/// </summary>
	float _forcedDeltaTime;
	
	Action<Destructible, AffectHitInfo> _onHitAction;
	
	// Called at instantiating
	void Awake()
	{
		_transform = transform;
		
		// A floor of 0.1 means the projectile does not have to land exactly on the target to count
		// as arriving.
		targetEpsilonRadius = Mathf.Max(targetEpsilonRadius, 0.1f);
		
		if (trail)
		{
			_trailTime = trail.time;
		}
	}
	
	// Called everytime just before the first update
	void Start()
	{
		_hitFXCache = LocalGOCache.Get(hitFXPrefab);
	}
	
	// Perform line trace from stepStart to stepEnd
	bool TraceHit(Vector3 stepStart, Vector3 stepEnd, out Vector3 hitPos, out Vector3 normal)
	{
	    hitPos = Vector3.zero;
	    normal = Vector3.forward;
    	
	    if (traceDistance <= 0.0f)
	    {
	        return false;
	    }
    	
	    var dir = stepEnd - stepStart;
	    // The ray covers the step plus traceDistance ahead, so a 0.5 step with traceDistance 1
	    // casts 1.5. A traceDistance of 0 or less turns tracing off.
	    var maxDist = dir.magnitude + traceDistance;
	    
	    var hitInfo = new RaycastHit();
	    if (Physics.Raycast(stepStart, dir.normalized, out hitInfo, maxDist, _hitLayerMask))
	    {
	        hitPos = hitInfo.point;
	        normal = hitInfo.normal;
	        return true;
	    }
    	
	    return false;
	}
	
	// Updates position and forward to new point 
	void Update()
	{
		if (_destination == null)
		{
			return;
		}
		
		var dt = _forcedDeltaTime > 0f ? _forcedDeltaTime : Time.deltaTime;
		_forcedDeltaTime = 0f;
		
		var dirToDest = _destination.position - _transform.position;
		if (dirToDest.sqrMagnitude <= targetEpsilonRadius * targetEpsilonRadius)
		{
			Hit(_transform.position, _transform.forward);
			return;
		}
		
		var stepDir = dirToDest.normalized;
		
		// A dot below -0.98 (about 168.5 degrees) means the target is now behind, so the last step
		// overshot it, and that counts as arrival.
		if (Vector3.Dot(stepDir, _prevStepDir) < -0.98f)
		{
			Hit(_transform.position, _transform.forward);
			return;
		}
		
		_prevStepDir = stepDir;
		
		var hitPos = Vector3.zero;
	    var normal = Vector3.zero;
	    
	    var stepDist = speed * dt;
	    var stepEnd = _transform.position + stepDir * stepDist;
    	
	    if (TraceHit(_transform.position, stepEnd, out hitPos, out normal))
	    {
			Hit(hitPos, normal);
		}
		else
		{
			_transform.position = stepEnd;
			_transform.forward = stepDir;
		}
	}

	public void Setup(float speed, float hitRadius, int hitLayerMask, AffectHitInfo hitInfo, Action<Destructible, AffectHitInfo> onHitAction)
	{
		this.speed = speed;
		this.hitRadius = hitRadius;
		_hitLayerMask = hitLayerMask;
		
		_hitInfo = hitInfo;
		_onHitAction = onHitAction;
	}

	public void Setup(float speed, AffectHitInfo hitInfo, Action<Destructible, AffectHitInfo> onHitAction)
	{
		this.speed = speed;
		_hitInfo = hitInfo;
		_onHitAction = onHitAction;
	}
	
	/// <summary>
	/// The shorter overloads leave hitRadius and the layer mask at their earlier values.
	/// </summary>
	public void Setup(AffectHitInfo hitInfo, Action<Destructible, AffectHitInfo> onHitAction)
	{
		_hitInfo = hitInfo;
		_onHitAction = onHitAction;
	}
	
	// Starts movement to destination
	public void Launch(Vector3 startPos, WeaponTarget destination, float forcedDeltaTime)
	{
		StartCoroutine(DelayedTrail());
			
		_destination = destination;
		_transform.position = startPos;
		_transform.forward = _destination.position - startPos;
		
		// Seeding the previous direction with the launch direction lets the reversal check work on
		// the first Update.
		_prevStepDir = _transform.forward;
		
		_forcedDeltaTime = forcedDeltaTime;
	}
	
	/// <summary>
	/// Hit leaves trail.time at 0, and it is restored one frame after launch, once the object is
	/// already at its start position.
	/// </summary>
	IEnumerator DelayedTrail()
	{
		if (trail == null)
		{
			yield break;
		}
		
		yield return null;
		
		trail.time = _trailTime;
	}
	
	void SpawnHitFx(Vector3 pos, Vector3 dir)
	{
		if (_hitFXCache != null)
		{
			GameObject fxInstance = _hitFXCache.ActivateInstance();
			fxInstance.transform.parent = null;
			fxInstance.transform.position = pos;
			fxInstance.transform.forward = dir;
		}
	}
	
	void Hit(Vector3 pos, Vector3 normal)
	{
		_forcedDeltaTime = 0f;
		
		var damageables = new List<Destructible>();
		
		// Find all coliders in sphere with radius = hitRadius 
		var colliders = Physics.OverlapSphere(pos, hitRadius, _hitLayerMask);
		// Several colliders can belong to one Destructible, so each Destructible is kept once and
		// receives one hit.
		foreach (var collider in colliders)
		{
			// Find destructible on collider's gameobject or its parents
			var dinst = Destructible.GetDamageable(collider);

			if (dinst != null) // If finded destructible that don't exist in damageables
			{
				if (!damageables.Contains(dinst))
				{
					damageables.Add(dinst);
				}
			}
		}
			
		if (_onHitAction != null)
		{
			// Apply damage to all finded destructibles
			foreach (var dinst in damageables)
			{
				_onHitAction(dinst, _hitInfo);
			}
		}
		
		// Apply HitFX
		SpawnHitFx(pos, normal);
		
		if (trail)
		{
			trail.time = 0f;
		}
		
		
		gameObject.SetActive(false);
	}
}
}
