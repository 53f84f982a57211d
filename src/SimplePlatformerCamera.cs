/*
 * Moves the main camera from this object's position every frame. Unlocked axes follow the object
 * directly. A locked axis holds the camera's start value, and with useOffset it moves only once
 * the object is more than maxOffset away, then trails at that distance. Depth always stays at the
 * start value.
 */
using UnityEngine;

public class SimplePlatformerCamera : MonoBehaviour {

	public float maxOffset = 20;
	public bool useOffset = true;
	public bool locX;
	public bool locY;

	private float _startX;
	private float _startY;
	private float _startZ;

	private Transform _transform;
	
	private void Awake()
	{
		_transform = transform;
		// Start coordinates are captured once here, so locked axes stay tied to where the main
		// camera was when this loaded.
		if (UnityEngine.Camera.main != null)
		{
			_startX = UnityEngine.Camera.main.transform.position.x;
			_startY = UnityEngine.Camera.main.transform.position.y;
			_startZ = UnityEngine.Camera.main.transform.position.z;
			UnityEngine.Camera.main.transform.position = new Vector3(_startX, _startY, _startZ);
			UnityEngine.Camera.main.transform.rotation = Quaternion.identity;
		}
	}

	void Update () 
	{
		MoveCamera();
	}

	private void MoveCamera(){
		if (UnityEngine.Camera.main == null)
		{
			return;
		}
		
		float x = locX ? _startX : _transform.position.x;
		float y = locY ? _startY : _transform.position.y;
		float z = _startZ;
		if (useOffset && locX)
		{
			// Example: start x 0, maxOffset 20 and object at x 25 give camera x 5, which keeps the
			// camera 20 behind.
			if (_transform.position.x - _startX > maxOffset)
			{
				x = (_transform.position.x - maxOffset);
			}
			
			if (_transform.position.x - _startX < -maxOffset)
			{
				x = (_transform.position.x + maxOffset);
			}
		}
		
		if (useOffset && locY)
		{
			if (_transform.position.y - _startY > maxOffset)
			{
				y = (_transform.position.y - maxOffset);
			}
			
			if (_transform.position.y - _startY < -maxOffset)
			{
				y = (_transform.position.y + maxOffset);
			}
		}
		
		Vector3 pos = new Vector3(x,y,z);
		UnityEngine.Camera.main.transform.position =  pos;
	}
}
