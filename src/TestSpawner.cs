/*
 * Every timeBetweenSpawn seconds, shows a green "test text" Pop effect at a random point within
 * radius of this object through UIFloatingTextController, then restarts the timer from zero.
 */
using UnityEngine;

public class TestSpawner : MonoBehaviour 
{
		public float timeBetweenSpawn;
		public float radius;
		private float _intervalSincePrewSpawn;

	private void Update()
	{
		_intervalSincePrewSpawn += Time.deltaTime;

		if (_intervalSincePrewSpawn>=timeBetweenSpawn)
		{
			Vector3 pos = Random.insideUnitSphere;
			UIFloatingTextController.ShowRegularText(gameObject.transform.position + pos*radius, "test text", 1f, Color.green, 2f, FloatingText.FloatingTextEffectType.Pop, 1f, 2f);		
			_intervalSincePrewSpawn = 0f;
		}
	}
}
