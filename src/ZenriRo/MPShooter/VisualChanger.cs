using UnityEngine;

namespace ZenriRo.MPShooter
{
	public static class VisualChanger
	{
		/// <summary>
		/// Attaches an instance of the visual prefab (a skin) to the target; a null prefab changes
		/// nothing.
		/// </summary>
		public static void ApplyVisualFromPrefab(GameObject target, GameObject visualPrefab)
		{
			if (visualPrefab == null)
				return;

			var visual = (GameObject)Object.Instantiate(visualPrefab);
			visual.name = visualPrefab.name;
			visual.transform.parent = target.transform;
			visual.transform.localPosition = Vector3.zero;
			visual.transform.localRotation = Quaternion.identity;
		}
	}
}
