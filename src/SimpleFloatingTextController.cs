/*
 * Spawns SimpleFloatingText objects from the "FloatingTexts/SimpleFloatingText" resource. The
 * public overloads fill in defaults (scale 1, fade out, speed 0.4, lifetime 1 second) and call
 * SetupText. The private overload loads the prefab, gets its LocalGOCache entry, activates an
 * instance at the position and returns its SimpleFloatingText, or null if the resource or cache
 * entry is missing.
 */
using UnityEngine;
using ZenriRo;

public static class SimpleFloatingTextController
{
	private static float _defaultFloatSpeed = 0.4f;
	private static LocalGOCache.CacheEntry _instancesCache;

	public static void SpawnFloatingText(Vector3 pos, string text, Color color, float textScale, float timeToLife, float textFloatingSpeed, bool isFadeOut)
	{
		SimpleFloatingText fText = SpawnFloatingText(pos, "FloatingTexts/SimpleFloatingText");
		if (fText!=null) fText.SetupText (text, color, textScale, timeToLife, textFloatingSpeed, isFadeOut);

	}

	public static void SpawnFloatingText(Vector3 pos, string text, Color color, float timeToLife)
	{
		SimpleFloatingText fText = SpawnFloatingText(pos, "FloatingTexts/SimpleFloatingText");
		if (fText!=null) fText.SetupText (text, color, 1f, timeToLife, _defaultFloatSpeed, true);

	}


	public static void SpawnFloatingText(Vector3 pos, string text, Color color)
	{
		SimpleFloatingText fText = SpawnFloatingText(pos, "FloatingTexts/SimpleFloatingText");
		if (fText!=null) fText.SetupText (text, color, 1f, 1f, _defaultFloatSpeed, true);
	}

	private static SimpleFloatingText SpawnFloatingText(Vector3 pos, string prefabName)
	{
		GameObject prefab = (GameObject)Resources.Load (prefabName);
		if (prefab == null) 
		{			
			Debug.LogError("SimpleFloatingTextController: Cant find resource "+prefabName);
			return null;
		}

		// The entry is looked up again on every spawn, so the static field only holds the latest
		// one.
		_instancesCache = LocalGOCache.Get (prefab);


		GameObject inst = null;
		if (_instancesCache!=null) 
		{
			inst = _instancesCache.ActivateInstance ();
			inst.transform.position = pos;
		}

		if (inst != null) return inst.GetComponent<SimpleFloatingText>();

		return null;
	}
}
