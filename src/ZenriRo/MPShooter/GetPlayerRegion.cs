/*
 * Finds the player's region code and loads a flag texture for it. GetRegion caches the region in
 * PlayerPrefs. It queries a web service through SimpleWWWText only when a check is forced or no
 * cached value exists. If that helper is missing, it reports "unknown" without caching.
 * GetFlagForRegion loads a flag from Resources and falls back to a default icon.
 */
using UnityEngine;
using ZenriRo.MPShooter;

namespace ZenriRo.MPShooter
{
	public class GetPlayerRegion : MonoBehaviour 
	{
		public static void GetRegion(System.Action<string> resultRegion, bool forceCheck)
		{
			string playerPrefsKey = "player_region";
			string defaultRegion = "unknown";
			string apiUrl = "http://api.hostip.info/country.php";
			// A cached value is reused unless forceCheck is set.
			if(forceCheck || !PlayerPrefs.HasKey(playerPrefsKey))
			{				
				if(SimpleWWWText.instance == null)
				{
					if(resultRegion != null)
						resultRegion(defaultRegion);
					return;
				}
				// The reply is passed to the callback and then cached as it is, so later calls
				// return it without a request.
				SimpleWWWText.instance.GetHTML(apiUrl, (string resRegion) => {
						if(resultRegion != null)
							resultRegion(resRegion);
						PlayerPrefs.SetString(playerPrefsKey, resRegion);
				  } );						
			}
			else
			{
				string region = PlayerPrefs.GetString(playerPrefsKey);
				if(resultRegion != null)
				{
					resultRegion(region);
				}
			}
		}
		
		public static Texture2D GetFlagForRegion(string isoCountryCode)
		{
			string flagIconPath = "FlagIcons/";
			// Lowercasing the code means "US" and "us" load the same resource path.
			string iconsInResourcesFolder = isoCountryCode.ToLower();					
			string defaultIcon = "unknown";
			string resPath = flagIconPath + iconsInResourcesFolder;
			Debug.Log("Get flag for region " + isoCountryCode + " at path " + resPath);
			Texture2D flagTexture = Resources.Load<Texture2D>(resPath);
			// A missing flag falls back to the default icon's path, which may also return null if
			// that texture is absent.
			if(flagTexture == null)
			{
				resPath = flagIconPath + defaultIcon;
				Debug.Log("There is no flag for " + isoCountryCode + " loading  " + resPath);
				flagTexture = Resources.Load<Texture2D>(resPath);
			}
			return flagTexture;
		}

	}
}
