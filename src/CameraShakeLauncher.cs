/*
 * Starts a camera shake of strength shakeVal each time this object is enabled, if a shaker
 * instance exists.
 */
using UnityEngine;

public class CameraShakeLauncher : MonoBehaviour {

	public float shakeVal = 1f;
	// Use this for initialization
	void OnEnable () {
		if (CameraShake.instance != null) {
			CameraShake.instance.Shake (shakeVal);		
		}
	}
}
