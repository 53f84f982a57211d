/*
 * Handles SwitchAnimationTo messages by setting an Animator trigger with the state's name. It
 * fires startState once at Start.
 */
using UnityEngine;

namespace ZenriRo
{
	public class SimpleCharacterAnimationSwitcher : MonoBehaviour 
	{
		public Animator animator;
		public string startState = "Idle";
		// Use this for initialization
		void Start () {
			SwitchAnimationTo(startState);
		}
		
		public void SwitchAnimationTo(string state)
		{
			if(animator != null)
			{
				animator.SetTrigger(state);
			}
		}	
	}
}
