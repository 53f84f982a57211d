/*
 * Handles the OnDie message, such as the one Destructible.Die sends. It spawns a cached effect at
 * the object's position plus an offset, plays the named sound effect if one is set, and then
 * deactivates the object.
 */
using UnityEngine;

namespace ZenriRo.Exorcist2 {
	public class DeactivateOnDie : MonoBehaviour {
		public GameObject fxPrefab;
		public Vector3 prefabSpawnOffset;
		public string soundFxName;
		public bool is2DSound;


		LocalGOCache.CacheEntry fxCache;

		void Awake() {
			// The cache entry is fetched once here, so a change to fxPrefab after Awake does not
			// change the spawned effect.
			fxCache = LocalGOCache.Get(fxPrefab);
		}

		void OnDie() {

			// --- effects---
			if (fxCache != null) {
				Transform explTransform = fxCache.ActivateInstance().transform;
				explTransform.position = gameObject.transform.position + prefabSpawnOffset;
			}
			// --- sound: played where the object was, since the object deactivates below ---
			if (!string.IsNullOrEmpty(soundFxName))
				SoundManager.PlaySFX(soundFxName, false, 0f, float.MaxValue, float.MaxValue, is2DSound ? new Vector3() : gameObject.transform.position);
			// --- deactivate ---
			gameObject.SetActive(false);
		}
	}
}
