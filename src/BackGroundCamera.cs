/*
 * At start, creates a child camera that renders only the background layers one depth step below
 * the main camera, and removes those layers from the main camera.
 */
using UnityEngine;

public class BackGroundCamera : MonoBehaviour {

	public Camera mainCamera;
	public LayerMask backgroundLayers;
	
	// Use this for initialization
	void Start ()
	{
		if(mainCamera)
		{
			GameObject gb = new GameObject("bgCamera");
			Camera bgCamera = gb.AddComponent<Camera>();
			bgCamera.fieldOfView = mainCamera.fieldOfView;
			bgCamera.aspect = mainCamera.aspect;
			bgCamera.transform.parent = mainCamera.transform;
			bgCamera.transform.localRotation = Quaternion.identity;
			bgCamera.transform.localPosition = Vector3.zero;
			bgCamera.cullingMask = backgroundLayers.value;
			mainCamera.cullingMask &= ~backgroundLayers.value;
			// Clearing only depth keeps the image from the background camera, which draws first
			// because its depth is lower.
			mainCamera.clearFlags = CameraClearFlags.Depth; 
			bgCamera.depth = mainCamera.depth - 1f;
		}
	}
	

}
