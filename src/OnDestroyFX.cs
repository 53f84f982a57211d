/*
 * Spawns a cached effect instance at this object's position plus an offset when the object is
 * destroyed. The cache entry is fetched once, in Awake.
 */
using UnityEngine;
using ZenriRo;
using ZenriRo.MPShooter;

public class OnDestroyFX : MonoBehaviour {
	public GameObject fxPrefab;
	public Vector3 prefabSpawnOffset;
	
	LocalGOCache.CacheEntry _fxCache;
	
	void Awake() {
		_fxCache = LocalGOCache.Get(fxPrefab);
	}
	
	void OnDestroy() {
		// --- effects---
		if (_fxCache != null) {
			Transform explTransform = _fxCache.ActivateInstance().transform;
			explTransform.position = gameObject.transform.position + prefabSpawnOffset;
		}
	}
}
