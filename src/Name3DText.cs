/*
 * Shows the network player's name on a TextMesh, tinted with teamColors when the team id is a
 * valid index into it. Each frame it faces the same way as the main camera.
 */
using UnityEngine;

public class Name3DText : MonoBehaviour
{
	public Color[] teamColors;
	private ZenriRo.MPShooter.NetActor _player;
	private Transform _transform;
	private TextMesh _textMesh;

	private void Awake()
	{
		_transform = transform;
		_player = _transform.root.GetComponentInChildren<ZenriRo.MPShooter.NetActor>();
		_textMesh = GetComponent<TextMesh>();
	}

	private void Start()
	{
		_textMesh.text = _player.name;
		if(_player.teamId >= 0 && _player.teamId < teamColors.Length)
		{
			_textMesh.color = teamColors[_player.teamId];
		}
	}

	private void Update()
	{
		if (Camera.main == null)
		{
			return;
		}
		
		_transform.forward = Camera.main.transform.forward;
	}
}
