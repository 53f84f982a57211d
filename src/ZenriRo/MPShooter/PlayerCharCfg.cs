/*
 * Player character config adding movement and jump settings to ActorCfg and extending the clone
 * pair so copies keep them.
 */
using UnityEngine;
namespace ZenriRo.MPShooter 
{
	public class PlayerCharCfg : ActorCfg
	{
		public float speed = 1;
		public float maxVertSpeed = 1;
		public float airSpeed = 1;
		public float jumpSpeed = 1;
		public float maxJumpTime = 1;
		public int maxJumpsCount = 2;

        override protected void FillClone(ActorCfg clone)
        {
            base.FillClone(clone);
            // If the target is a plain ActorCfg the cast gives null, and only the base fields are
            // copied.
            var pcc = clone as PlayerCharCfg;
            if (pcc != null)
            {
                pcc.speed = speed;
                pcc.maxVertSpeed = maxVertSpeed;
                pcc.airSpeed = airSpeed;
                pcc.jumpSpeed = jumpSpeed;
                pcc.maxJumpTime = maxJumpTime;
                pcc.maxJumpsCount = maxJumpsCount;
            }            
        }

        override public ActorCfg Clone()
        {
            // Creating the subclass here lets the cast in FillClone succeed.
            var clone = new PlayerCharCfg();
            FillClone(clone);
            return clone;
        }
	}
	
}
