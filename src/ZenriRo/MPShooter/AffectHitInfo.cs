/*
 * Holds the weapon, the owning actor and optional custom data for one hit. The values are set once
 * in the constructor and can only be read from outside.
 */
using UnityEngine;

namespace ZenriRo.MPShooter
{
	public class AffectHitInfo 
	{
		public Weapon weapon {get; private set;}
		public Actor ownerActor {get; private set;}
		public object hitCustomData {get; private set;}

		public AffectHitInfo(Weapon weapon, Actor ownerActor, object hitCustomData)
		{
			this.weapon = weapon;
			this.ownerActor = ownerActor;
			this.hitCustomData = hitCustomData;
		}
	}
}
