/*
 * Creates floating texts under the scene's dfGUIManager and caps how many exist. ShowRegularText
 * loads the "FloatingTexts/FloatingTextRegular" prefab, adds it to the GUI root and passes the
 * values to FloatingText.SetValues. The shorter overloads use the Standart effect with an effect
 * time equal to the lifetime, or 1 second. Slots are counted in a static counter that
 * FloatingText.OnDisable decrements.
 */
using UnityEngine;

public static class UIFloatingTextController
{
		private static dfGUIManager _uiRoot;

		public static void ShowRegularText(Vector3 startPos, string text, float timeToLife, Color color, float textScale, FloatingText.FloatingTextEffectType effectType, float effectTime, float effectFactor)
		{
				FloatingText fText = InstantinatePrefab("FloatingTexts/FloatingTextRegular");
				if (fText != null)
						fText.SetValues (startPos, text, timeToLife, color, textScale, effectType, effectTime, effectFactor);
		}

		public static void ShowRegularText(Vector3 startPos, string text, float timeToLife, Color color)
		{
				ShowRegularText (startPos, text, timeToLife, color, 1f, FloatingText.FloatingTextEffectType.Standart, timeToLife, 1f);
		}

		public static void ShowRegularText(Vector3 startPos, string text, float timeToLife, Color color, float textScale)
		{
				ShowRegularText (startPos, text, timeToLife, color, textScale, FloatingText.FloatingTextEffectType.Standart, timeToLife, 1f);
		}

		public static void ShowRegularText(Vector3 startPos, string text)
		{
				ShowRegularText (startPos, text, 1.0f, Color.white, 1.0f, FloatingText.FloatingTextEffectType.Standart, 1f, 1f);
		}

		private static void FindUIRoot()
		{
				// Searches the scene only while no manager is cached.
				if (_uiRoot == null)
						_uiRoot = Object.FindObjectOfType<dfGUIManager> ();
		}

		public static int maxTextsInstances = 10;
		private static int _instancesCount = 0;

		private static FloatingText InstantinatePrefab(string prefabName)
		{
				// Reserves a slot before loading, so once maxTextsInstances texts are alive,
				// further requests return null and show nothing.
				if (!IsAnySlotEmpty ())
					return null;

				GameObject prefab = (GameObject)Resources.Load (prefabName);
				FloatingText fShow = null;
				if (prefab != null) {
						FindUIRoot ();

						fShow = _uiRoot.AddPrefab (prefab).gameObject.GetComponent<FloatingText> ();
						

				} else {
						Debug.LogError ("UIFloatingTextController can't load prefab at path: " + prefabName);
				}
			
				return fShow;
		}

		public static void ReleaseSlotByInstance()
		{
			// Never drops below zero, so extra releases cannot open more slots than the cap.
			if (_instancesCount > 0)
				_instancesCount--;
		}

		private static bool IsAnySlotEmpty()
		{
			if (_instancesCount < maxTextsInstances)
			{
				_instancesCount++;
				return true;
			}

			return false;
		}


}
