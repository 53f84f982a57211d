/*
 * Asks Android's PackageManager, reached through Unity's Java bridge from the current activity,
 * for a package's info; a normal return means the app is installed, while any exception is logged
 * and reported as not installed.
 */
using UnityEngine;

using System;

public class AndroidAppDetector {
	public static bool IsAppInstalled(string packageName) {
		Debug.Log("Android detector - try find app = " + packageName);
		
		bool found = false;
		
		try {
			using (AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
				using (AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) {
					using (AndroidJavaObject pm = currentActivity.Call<AndroidJavaObject>("getPackageManager")) {
						Debug.Log("Package Manager" + pm);
						int GET_ACTIVITIES = 0x00000001;
						// Found is set only when this call returns, because Android throws instead
						// for a package that is not installed.
						using (AndroidJavaObject packageInfo = pm.Call<AndroidJavaObject>("getPackageInfo", packageName, GET_ACTIVITIES))
							found = true;
					}
				}
			}
		}
		catch (Exception e) {
			found = false;
			
			Debug.LogException(e);
		}
		
		Debug.Log(String.Format("Android detector - app[{0}] found = {1}", packageName, found));
		
		return found;
	}
}
