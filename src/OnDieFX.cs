/*
 * Shows an effect when the object dies. Awake looks up a cache entry for fxPrefab, and OnDie
 * activates an instance at the object's position plus prefabSpawnOffset.
 */
using UnityEngine;
using ZenriRo;

public class OnDieFX : MonoBehaviour {

	public GameObject fxPrefab;
	public Vector3 prefabSpawnOffset;



	private LocalGOCache.CacheEntry _fxCache;




	// Use this for initialization
	void Awake () {
		_fxCache = LocalGOCache.Get (fxPrefab);
	}
	
	void OnDie () {
		if (_fxCache!=null) {
			Transform particle = _fxCache.ActivateInstance().transform;
			particle.position = gameObject.transform.position+prefabSpawnOffset;
		}
	}
}
