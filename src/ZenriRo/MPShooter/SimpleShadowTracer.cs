/*
 * Keeps a separate shadow object on the surface below this object. Start creates the shadow from
 * the prefab. Each Update casts a ray straight down and places the shadow at the hit point plus an
 * offset; when nothing is hit, the shadow stays where it was. Destroying the tracer also destroys
 * its shadow, and the tracer stops if the shadow disappears.
 */
using UnityEngine;
using ZenriRo.MPShooter;

namespace ZenriRo.MPShooter
{
	public class SimpleShadowTracer : MonoBehaviour 
	{
		public GameObject shadowModel;
		public LayerMask traceLayer;
		public Vector3 offset;

		public float traceLength = 100f;

		GameObject _shadowModel;
		
		void Start()
		{
			// The shadow is not parented, so it does not inherit this object's movement and only
			// follows through the raycast.
			_shadowModel = (GameObject)Instantiate(shadowModel);
		}

		void OnDestroy()
		{
			Destroy(_shadowModel);
		}
		
		void Update()
		{
			if(_shadowModel == null)
			{
				enabled = false;
				return;
			}

			RaycastHit hit;
			if(Physics.Raycast(transform.position, -Vector3.up, out hit, traceLength, traceLayer))
			{
				Debug.DrawLine(transform.position, hit.point, Color.green);
				_shadowModel.transform.position = hit.point + offset;
			}
		}		
	}
}
