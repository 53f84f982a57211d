/*
 * Holds a weapon's aim, which is either a fixed world point or a Transform that is followed live,
 * optionally paired with a Destructible. Reading position refreshes the stored point from the
 * Transform.
 */
using UnityEngine;

namespace ZenriRo.MPShooter
{
	public class WeaponTarget
	{
		private Vector3 _position;
		private Transform _posTransform;
		private Destructible _targetDestructible;

		public WeaponTarget(Vector3 pos)
		{
			_position = pos;
		}

		public WeaponTarget(Transform posTr)
		{
			_posTransform = posTr;
		}

		public WeaponTarget(Destructible destructible, Vector3 pos)
		{
			_position = pos;
			_targetDestructible = destructible;
		}

		public WeaponTarget(Destructible destructible, Transform posTr)
		{
			_posTransform = posTr;
			_targetDestructible = destructible;
		}

		public Vector3 position
		{
			get
			{
				if (_posTransform != null)
				{
					// Storing each read means that once the Transform is destroyed and compares
					// equal to null, the last known point is still returned.
					_position = _posTransform.position;
				}
				return _position;
			}
		}

		public bool isTargetStill
		{
			get
			{
				// This is also true after a tracked Transform has been destroyed.
				return _posTransform == null;
			}
		}

		public Destructible targetDestructible
		{
			get
			{
				return _targetDestructible;
			}
		}
	}
}
