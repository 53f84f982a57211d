/*
 * Pools instances of prefabs, keeping one pool per prefab in a static dictionary. A pool tracks
 * which instances are free through a CacheListener on each one: disabling an instance puts it back
 * on the free list, and enabling it removes it. Callers release an instance just by deactivating
 * it. ActivateInstance reuses the most recently freed instance or creates a new one.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace ZenriRo
{
	public class LocalGOCache
	{
		private static Dictionary<GameObject, CacheEntry> _caches = new Dictionary<GameObject, CacheEntry>();
		
		public static CacheEntry Get(GameObject prefab)
		{
			return Get(prefab, 1);
		}
		
		/// <summary>
		/// Returns the existing pool for the prefab if there is one, in which case initSize is
		/// ignored; a null prefab gives null.
		/// </summary>
		public static CacheEntry Get(GameObject prefab, int initSize)
		{
			if(prefab == null)
				return null;
				
			if(_caches.ContainsKey(prefab))
			{
				return _caches[prefab];
			}
			CacheEntry newCache = new CacheEntry(prefab, initSize);
			_caches[prefab] = newCache;
			return newCache;
		}
		
		public static void DestroyCache(GameObject prefab)
		{
			if(_caches.ContainsKey(prefab))
			{
				_caches[prefab].Destroy();
				_caches.Remove(prefab);
			}
		}
		
		public static void DestroyAllCaches()
		{
			foreach(var cache in _caches)
			{
				cache.Value.Destroy();
			}
			_caches.Clear();
		}
  
		public class CacheEntry
		{
			private bool _destroyed = false;
			private GameObject _prefab;
			private bool _prefabContainListener;
			
			private List<GameObject> _freeInstances = new List<GameObject>();
			
			public CacheEntry(GameObject prefab, int initSize)
			{
				_prefab = prefab;
				_prefabContainListener = (_prefab.GetComponent<CacheListener>() != null);
				
				for(int i = 0; i < initSize; ++i)
				{
					_freeInstances.Add(CreateInstance());
				}
			}
			
			public event System.Action onDestroy;
			
			
			/// <summary>
			/// Instances that are active at this point are not destroyed here; ReturnToCache
			/// destroys them when they next deactivate.
			/// </summary>
			public void Destroy()
			{
				_destroyed = true;
				foreach(var item in _freeInstances)
				{
					GameObject.Destroy(item);
				}
				_freeInstances.Clear();
				_prefab = null;
				
				if(onDestroy != null)
					onDestroy();
			}
			
			public GameObject ActivateInstance()
			{
				return ActivateInstance(null);
			}

			public GameObject ActivateInstance(Action<GameObject> preactivateAction)
			{
				if(_destroyed)
				{
					Debug.LogError("Tried get instance from destroyed cache");
					return null;
				}
				
				GameObject instance = null;
				// Pops from the end; entries whose GameObject was destroyed elsewhere compare
				// equal to null under Unity's equality and are skipped.
				while(_freeInstances.Count > 0 && instance == null)
				{
					int lastIndex = _freeInstances.Count - 1;
					instance = _freeInstances[lastIndex];
					_freeInstances.RemoveAt(lastIndex);
				}
				
				if(instance == null)
					instance = CreateInstance();
				
				if(preactivateAction != null)
					preactivateAction(instance);
				
				// If the listener's enable handler runs, TakeFromCache finds nothing to remove,
				// because the instance was already popped.
				instance.SetActive(true);
				return instance;
				
			}
			
			private GameObject CreateInstance()
			{
				GameObject inst = GameObject.Instantiate(_prefab) as GameObject;
				
				// Reuses the prefab's own CacheListener when it has one, and otherwise adds one.
				CacheListener listener = _prefabContainListener? inst.GetComponent<CacheListener>() : inst.AddComponent<CacheListener>();

				inst.SetActive(false);
				
				// The handlers are attached after SetActive(false), so that first deactivation
				// never reaches ReturnToCache; the constructor adds the preallocated instances to
				// the free list itself.
				listener.onDisable += () => {
					ReturnToCache(inst);
				};
				
				listener.onEnable += () => {
					TakeFromCache(inst);
				};
				
				return inst;
			}
			
			private void ReturnToCache(GameObject go)
			{
				if(_destroyed)
				{
					GameObject.Destroy(go);
					return;
				}
				_freeInstances.Add(go);
			}
			
			private void TakeFromCache(GameObject go)
			{
				if(_destroyed)
					return;
				
				_freeInstances.Remove(go);
			}
			
		}
		
	}
	
}
