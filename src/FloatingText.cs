/*
 * Keeps a GUI text control pinned over a world point and animates it. SetValues fills the label
 * and schedules destruction. OnEnable runs Init, which caches the camera, the dfControl, its
 * transform and the dfGUIManager. Each frame, Update first reprojects the control onto the world
 * point and then lets UpdateEffect offset, fade or scale it. Because the position is rebuilt
 * before the effect runs, effect offsets apply to the current progress and do not pile up from
 * frame to frame. Disabling the object hands its slot back to UIFloatingTextController.
 */
using UnityEngine;

public class FloatingText : MonoBehaviour {

	public Camera mainCamera;
	public Vector3 startPosition;
	public enum FloatingTextEffectType {None, FadeIn, FadeOut, FadeWave, Flow, Jump, ScaleUp, ScaleDown, Pop, Standart};
	private FloatingTextEffectType _effectType;
	private float _timeToLife = 1f;
	private float _currentEffectTime = 0f;
	private float _effectLength = 1f;
	private float _effectFactor = 1f;
	private float _fontScale = 1f;
	private Color _textColor = Color.white;
	/// <summary>
	/// Starts far from any real position, so the first distance check in KeepPositionOnScreen never
	/// skips the update.
	/// </summary>
	private Vector2 _lastPosition = Vector2.one*float.MinValue;

	private Transform _controlTransform = null;
	private dfControl _currentControl = null;
	dfGUIManager _manager = null;

	
	/// <summary>
	/// Destroys the label after timeToLife seconds.
	/// </summary>
	public void SetValues(Vector3 startPos, string text, float timeToLife, Color color, float textScale, FloatingTextEffectType effectType, float effectTime, float effectFactor)
	{
		startPosition = startPos;
		_textColor = color;
		_timeToLife = timeToLife;
		_effectType = effectType;
		_effectFactor = effectFactor;
		_effectLength = effectTime;

		dfLabel label = GetComponent<dfLabel> ();
		if (label!=null) {
			label.IsVisible = true;
			label.Text = text;
			label.Color = _textColor;
			label.TextScale = textScale;
		}
		
		// Places the control at once so it does not show at its prefab position for a frame; this
		// relies on the fields Init filled in from OnEnable.
		KeepPositionOnScreen ();

		Destroy (gameObject, _timeToLife);
	}

	void OnEnable()
	{
		Init ();
	}

	/// <summary>
	/// Also runs when the Destroy scheduled in SetValues removes the object, returning the slot
	/// that UIFloatingTextController reserved for it.
	/// </summary>
	void OnDisable()
	{
		UIFloatingTextController.ReleaseSlotByInstance ();
	}

	void OnDestroy()
	{
	}



	void Update () {
		KeepPositionOnScreen ();
		UpdateEffect ();
	}

	private void Init()
	{
		if (mainCamera==null)
		{
			mainCamera = Camera.main;
			if (mainCamera==null)
			{
				Debug.LogError("FloatingText component is unable to determine which camera is the MainCamera ", this.gameObject);
				// Disabling the component stops Update, whose methods would otherwise use the
				// missing camera.
				enabled = false;
				return;
			}
		}
		_currentControl = GetComponent<dfControl>();
		
		if (_currentControl == null)
		{
			Debug.LogError("No dfControl component on this GameObject: " + this.gameObject.name, this.gameObject);
			enabled = false;
			return;
		}
		_controlTransform = _currentControl.transform;
		_manager = _currentControl.GetManager();
	}

	private void KeepPositionOnScreen()
	{
		Vector2 controlPos = _manager.ScreenToGui(mainCamera.WorldToScreenPoint(startPosition));
		// Subtracts half the scaled size so the control's centre sits on the projected point; e.g.
		// width 100 at localScale.x 0.5 moves it left by 25, which keeps the scaling effects
		// centred.
		controlPos.x = controlPos.x -  _currentControl.Width / 2f * _controlTransform.localScale.x;
		controlPos.y = controlPos.y - _currentControl.Height / 2f * _controlTransform.localScale.y;

		// Without an effect, moves under half a unit are skipped. With an effect the position must
		// be rebuilt every frame, because UpdateEffect offsets it again.
		if(_effectType==FloatingTextEffectType.None)
			if (Vector2.Distance(controlPos, _lastPosition) <= 0.5f) 
				return;

		_lastPosition = controlPos;


		Vector3 toCamera = (this.startPosition - mainCamera.transform.position).normalized;
		// A point behind the camera can still get screen coordinates, so the text is hidden unless
		// the direction to the point has a positive component along the camera's forward axis.
		bool cameraFacingDot = Vector3.Dot(mainCamera.transform.forward, toCamera) > float.Epsilon;

		if (!cameraFacingDot)
		{
			_currentControl.IsVisible = false;
			return;
		}
		_currentControl.IsVisible = true;
		_currentControl.RelativePosition = controlPos;
	}

	private void UpdateEffect()
	{
		if (_effectType == FloatingTextEffectType.None)
						return;

		_currentEffectTime += Time.deltaTime;

		// Progress from 0 to 1; once past 1 it holds at 1, so the last values stay on the freshly
		// reprojected position.
		float effectCurrentTimeFactor = _currentEffectTime / _effectLength;
		// With an effectTime of zero the ratio is infinite and clamps here, so the effect shows
		// its final state at once.
		if (effectCurrentTimeFactor > 1f) {
						effectCurrentTimeFactor = 1f;
				}
		// Progress scaled by the effect factor; e.g. factor 20 at progress 0.25 gives 5.
		float result = effectCurrentTimeFactor * _effectFactor;

		// Opacity falls from 1 to 0 while the control rises up to 20 units above its projected
		// spot.
		if (_effectType == FloatingTextEffectType.Standart) 
		{
			_currentControl.Opacity = 1f - effectCurrentTimeFactor;
			Vector3 pos = _currentControl.RelativePosition;

			float px = 20f; //пикселей сдвинуть

			float shift = (effectCurrentTimeFactor * px);
			pos.y -= shift;
			_currentControl.RelativePosition = pos;
		}

		if (_effectType == FloatingTextEffectType.FadeIn) 
		{
			_currentControl.Opacity = effectCurrentTimeFactor;
		}

		if (_effectType == FloatingTextEffectType.FadeOut) 
		{
			_currentControl.Opacity = 1f - effectCurrentTimeFactor;
		}

		// Opacity rises to 1 at half progress and falls back to 0; e.g. progress 0.75 gives (1 -
		// 0.75) * 2 = 0.5.
		if (_effectType == FloatingTextEffectType.FadeWave) 
		{
			if(effectCurrentTimeFactor<0.5f)
				_currentControl.Opacity = effectCurrentTimeFactor * 2f; 
			else
				_currentControl.Opacity = (1f - effectCurrentTimeFactor)*2f; 
		}

		if (_effectType == FloatingTextEffectType.Flow) 
		{
			Vector3 pos = _currentControl.RelativePosition;
			pos.y -= result;
			_currentControl.RelativePosition = pos;
		}

		// Rises to the full factor at half progress, then comes back down; e.g. factor 10 at
		// progress 0.75 gives (10 - 7.5) * 2 = 5 units up.
		if (_effectType == FloatingTextEffectType.Jump) 
		{
			Vector3 pos = _currentControl.RelativePosition;
			if(effectCurrentTimeFactor<0.5f)
			{
				pos.y -= result*2f;
				_currentControl.RelativePosition = pos;
			}
			else
			{
				pos.y -= (_effectFactor-result)*2f;
				_currentControl.RelativePosition = pos;
			}
		}

		// Scale grows from 0 to the effect factor over the effect length.
		if (_effectType == FloatingTextEffectType.ScaleUp) 
		{
			Vector3 scale = _currentControl.transform.localScale;
			scale.x = result;
			scale.y = result;
			scale.z = 1f;
			_currentControl.transform.localScale = scale;
		}

		if (_effectType == FloatingTextEffectType.ScaleDown) 
		{
			Vector3 scale = _currentControl.transform.localScale;
			scale.x = (1f - effectCurrentTimeFactor) * _effectFactor;
			scale.y = (1f - effectCurrentTimeFactor) * _effectFactor;
			scale.z = 1f;
			_currentControl.transform.localScale = scale;
		}
		
		// Scale peaks at the factor at half progress and shrinks back to 0 at the end, like
		// FadeWave applied to size.
		if (_effectType == FloatingTextEffectType.Pop) 
		{
			Vector3 scale = _currentControl.transform.localScale;
			if(effectCurrentTimeFactor<0.5f)
			{
				scale.x = result*2f;
				scale.y = result*2f;
				scale.z = 1f;
			}
			else
			{
				scale.x = (1f - effectCurrentTimeFactor) * _effectFactor*2f;
				scale.y = (1f - effectCurrentTimeFactor) * _effectFactor*2f;
				scale.z = 1f;

			}
			_currentControl.transform.localScale = scale;
		}
	}

}
