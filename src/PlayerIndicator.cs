using UnityEngine;

/// <summary>
/// Marker shown over a player; PlayerIndicatorController colours it by the player's side.
/// </summary>
public class PlayerIndicator : MonoBehaviour
{
	public void SetColor(Color color)
	{
		GetComponentInChildren<Renderer>().material.color = color;
	}
}
