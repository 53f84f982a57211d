/*
 * Plain data for an actor's health, shield, defence, energy and regeneration rates, with copying
 * split in two: Clone creates the instance and FillClone copies the fields, so a subclass
 * overrides both to copy its own fields too.
 */
using UnityEngine;
namespace ZenriRo.MPShooter
{
	public class ActorCfg 
	{
		public string id;
		
		public float health;
		public float shield;
		public float defence;
		public float healthRegenSpeed;
        public float shieldRegenSpeed;
        public float energy;
        public float energyRegenSpeed;
	
        virtual protected void FillClone(ActorCfg clone)
        {
            clone.id = id;
            clone.health = health;
            clone.shield = shield;
            clone.defence = defence;
            clone.healthRegenSpeed = healthRegenSpeed;
            clone.shieldRegenSpeed = shieldRegenSpeed;
            clone.energy = energy;
            clone.energyRegenSpeed = energyRegenSpeed;
        }

        virtual public ActorCfg Clone()
        {
            // A subclass that does not override Clone gets back a plain ActorCfg.
            var clone = new ActorCfg();
            FillClone(clone);
            return clone;
        }
	}
}
