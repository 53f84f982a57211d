/*
 * Animates a world-space TextMesh. SetupText sets the text, colour and size and starts a timer
 * that deactivates the object after timeToLife. Meanwhile Update turns the text to match the
 * camera, moves it up at floatingSpeed, and optionally fades or shrinks it. OnEnable resets alpha
 * and size so a deactivated object starts fresh when it is shown again.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(TextMesh))]
public class SimpleFloatingText : MonoBehaviour 
{
		public Color textColor = Color.white;
		public float floatingSpeed;
		public bool fadeOut = true;
		public bool shrinkOut;
		public float shrinkOutTimeScale = 1f;
		public float timeToLife = 1f;

		private float _currentAlpha = 1f;
		private float _startCharSize = 1f;
		private float _curentCharSize =1f;
		private Transform _cameraTransform;
		private Transform _transform;
		private Material _material;
		private TextMesh _textMesh;

	private void Awake()
	{
		_cameraTransform = Camera.main.transform;
		_transform = gameObject.transform;
		_textMesh = GetComponent<TextMesh>();
		_startCharSize = _textMesh.characterSize;
	}

	private void OnEnable()
	{
		_currentAlpha = 1f;
		_curentCharSize = _startCharSize;
	}

	private IEnumerator DisableCoroutine()
	{
		yield return new WaitForSeconds(timeToLife);
		gameObject.SetActive(false);
	}

	public void SetupText(string text, Color color, float textScale, float timeToLife, float textFloatingSpeed, bool isFadeOut)
	{
		_textMesh.text = text;
		fadeOut = isFadeOut;
		textColor = color;
		// Size is derived from the size read in Awake, so repeated setups do not compound the
		// scale.
		_textMesh.characterSize = _startCharSize * textScale;
		_curentCharSize = _startCharSize * textScale;
		floatingSpeed = textFloatingSpeed;
		this.timeToLife = timeToLife;
		StartCoroutine(DisableCoroutine());
	}


	private void Update () 
	{
		if (_cameraTransform==null)
		{
			_cameraTransform = Camera.main.transform;
			return;
		}

		_transform.rotation = _cameraTransform.rotation;
		
		if (floatingSpeed!=0) Floating();

		if (fadeOut)
			FadeOut();

		if (shrinkOut)
			ShrinkOut ();
	}

	private void Floating()
	{
		Vector3 resultPos = _transform.position;
		resultPos.y += floatingSpeed * Time.deltaTime;
		_transform.position = resultPos;
	}

	private void FadeOut()
	{
		// Alpha drops by 1 per timeToLife, reaching 0 as the timer deactivates the object; e.g.
		// timeToLife 2 removes half the alpha each second.
		_currentAlpha -= Time.deltaTime / timeToLife;
		_textMesh.color = new Color(textColor.r, textColor.g, textColor.b, _currentAlpha);
	}

	private void ShrinkOut()
	{
		// Shrinks by startCharSize times shrinkOutTimeScale per timeToLife, based on the unscaled
		// size rather than the size set by textScale.
		_curentCharSize -= (Time.deltaTime / timeToLife) * _startCharSize * shrinkOutTimeScale;
		_textMesh.characterSize = _curentCharSize;
	}
}
