/*
 * Spawns a cached effect instance at this object's position plus an offset whenever the
 * OnCollectedDamageRecieved message arrives. The cache entry comes from fxPrefab once, in Awake.
 */
using UnityEngine;
using ZenriRo;
using ZenriRo.MPShooter;

public class OnCollectedDamageFX : MonoBehaviour {
	public GameObject fxPrefab;
	public Vector3 prefabSpawnOffset;
	
	LocalGOCache.CacheEntry _fxCache;
	
	void Awake() {
		_fxCache = LocalGOCache.Get(fxPrefab);
	}
	
	void OnCollectedDamageRecieved() {
		// --- effects---
		if (_fxCache != null) {
			Transform explTransform = _fxCache.ActivateInstance().transform;
			explTransform.position = gameObject.transform.position + prefabSpawnOffset;
		}
	}
}
