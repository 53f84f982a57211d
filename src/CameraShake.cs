/*
 * Shakes the camera it is on. Shake sets a timer and a radius scaled by the given value. Each
 * LateUpdate offsets the position randomly and shrinks both, then restores the starting position
 * when the timer runs out. The last instance to start is exposed through a static accessor.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
	public float shakeAmount;
	public float shakeRadius = 0.7f;
	public float decreaseFactor = 1f;
	private float _currentShakeRadius;

	Vector3 _originalPos;
	Quaternion _originalRot;
	
	static CameraShake _instance;

	Transform _camTransform;
	Vector3 _startPosition;
	
	public static CameraShake instance
	{
		get
		{
			return _instance;
		}
	}
	
	void Awake()
	{
		_camTransform = transform;
	}
	
	void Start()
	{
		_instance = this;
	}
	
	public void Shake(float shakeVal)
	{
		// The start position is captured only when no shake is running, so a new shake during a
		// shake still returns to the first spot.
		if (shakeAmount <= 0)
			_startPosition = transform.position;
		
		shakeAmount = shakeVal;
		_currentShakeRadius = shakeRadius * shakeVal;
	}

	void LateUpdate()
	{
		bool wasShaking = shakeAmount > 0;
		if (shakeAmount > 0) {
			_camTransform.position += Random.insideUnitSphere * _currentShakeRadius;
			_currentShakeRadius -= Time.deltaTime * decreaseFactor * shakeRadius;
			shakeAmount -= Time.deltaTime * decreaseFactor;
		}
		// Once the timer reaches or passes zero it is clamped and the camera snaps back to where it
		// started.
		if (shakeAmount < 0 || wasShaking && shakeAmount == 0)
		{
			shakeAmount = 0f;	
			transform.position = _startPosition;
		}
	}
}
