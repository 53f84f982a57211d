using UnityEngine;

/// <summary>
/// Marker shown over a player; PlayerIndicatorController colours it by the player's side.
/// </summary>
public class PlayerIndicator : MonoBehaviour
{
	public Renderer indicatorRenderer;

	public void SetColor(Color color)
	{
		if (indicatorRenderer == null)
		{
			indicatorRenderer = GetComponentInChildren<Renderer>();
		}
		if (indicatorRenderer != null)
		{
			indicatorRenderer.material.color = color;
		}
	}
}
