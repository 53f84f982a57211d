/*
 * Shows a colored indicator on a character so players can tell apart the local player, enemies
 * and, optionally, teammates. It finds the NetActor under this object's root in Awake, and in
 * Start picks at most one color by checking local first, then enemy, then friend. It then spawns
 * the indicator prefab as a child of this object.
 */
using UnityEngine;
using ZenriRo.MPShooter;

public class PlayerIndicatorController : MonoBehaviour 
{	
	public GameObject playerIndicatorPrefab;
	public Color playerColor = Color.yellow;
	public Color enemyColor = Color.red;
	public Color friendlyColor = Color.green;
	public bool showOnFriends;

	private NetActor _player;
		
	void Awake()
	{
		// Searches from the hierarchy root, so this component can sit anywhere under the character
		// and still find its actor.
		_player = gameObject.transform.root.GetComponentInChildren<NetActor>();
	}

	void Start()
	{
		if(_player == null)
		{
			// With no actor there is no team to compare, so the component switches itself off and
			// adds nothing.
			enabled = false;
			return;
		}
		if(_player.isLocal)
		{
			AddIndicator(playerColor);
			return;
		}
		if(NetPlayer.localPlayer.teamId != _player.teamId)
		{
			AddIndicator(enemyColor);
			return;
		}
		// Teammates get an indicator only when showOnFriends is set; otherwise they get none.
		if(showOnFriends && NetActor.localPlayer.teamId == _player.teamId)
		{
			AddIndicator(friendlyColor);
			return;
		}		
	}
	
	private void AddIndicator(Color color)
	{
		GameObject indicatorGameObject = (GameObject)Instantiate(playerIndicatorPrefab);
		// Passing false keeps the prefab's local position, rotation and scale relative to the new
		// parent instead of keeping its world placement.
		indicatorGameObject.transform.SetParent(gameObject.transform, false);
		PlayerIndicator indicator = indicatorGameObject.GetComponent<PlayerIndicator>();
		indicator.SetColor(color);
	}
}
