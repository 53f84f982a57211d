/*
 * Turns an indicator mesh to face a target each frame and hides it when the target is close. When
 * the target's Transform becomes null, which also happens once its object is destroyed, the
 * indicator destroys its own game object.
 */
using UnityEngine;

namespace ZenriRo
{
	public class EnemyIndicator : MonoBehaviour 
	{
		public MeshRenderer indicatorMesh;
		public Transform targetTransform;
		
		public float minimalDistance = 6f;
		
		private Transform _transform;
		private Vector3 _enemyPosition = Vector3.zero;
			
		void Start () 
		{
			if(indicatorMesh == null)
			{
				indicatorMesh = GetComponent<MeshRenderer>();
				if(indicatorMesh == null)
				{
					// Without a mesh there is nothing to show or hide, so Update is turned off.
					enabled = false;
				}
			}
			_transform = gameObject.transform;
		}
		
		void Update () 
		{
			if(targetTransform == null)
			{
				Destroy(gameObject);
				return;
			}
			ShowAndRotateIndicator();
		}
		
		private void ShowAndRotateIndicator()
		{
			_enemyPosition = targetTransform.position;
			// Comparing squared lengths avoids a square root. With minimalDistance 6, the mesh
			// hides when the squared distance is below 36.
			if((transform.position - _enemyPosition).sqrMagnitude < minimalDistance * minimalDistance)
			{
				indicatorMesh.enabled = false;
				return;
			}
			indicatorMesh.enabled = true;
			_transform.LookAt(_enemyPosition);
		}
	}
}
