/*
 * Plays a one-shot GUI effect from a tween group, then destroys the effect's object and calls
 * onFXEnded when the group reports completion.
 */
using System;
using UnityEngine;
using System.Collections;

namespace ZenriRo
{
	public class BaseGUIFX : MonoBehaviour
	{
		public dfTweenGroup fxTweenGroup;
		public Action onFXEnded;
		public dfControl root;
		public bool playOnStart = true;
		
		
		protected virtual void Start()
		{
			if (root == null)
			{
				root = GetComponent<dfControl>();
			}
			SubscribeToEvents();
			if (playOnStart)
			{
				Play();
			}
		}
	
		protected virtual void OnDestroy()
		{
			UnSubscribeFromEvents();
		}

		public virtual void Play()
		{
			//we must wait until one frame is over, it is the time for dragonFly to show it
			//because after instantination we can immidiately call Play()
			if (root != null)
			{
				root.PerformLayout();
			}
			StartCoroutine(PlayInNextFrame());
		}

		IEnumerator PlayInNextFrame()
		{
			// Waiting to the end of the frame lets a freshly instantiated control be laid out and
			// shown before its tweens start.
			yield return new WaitForEndOfFrame();
			if (fxTweenGroup != null)
			{
				fxTweenGroup.Play();
			}
		}

		protected virtual void SubscribeToEvents()
		{
			if (fxTweenGroup != null)
			{
				fxTweenGroup.TweenCompleted += OnTweenCompleted;
			}
		}

		protected virtual void UnSubscribeFromEvents()
		{
			if (fxTweenGroup != null)
			{
				fxTweenGroup.TweenCompleted -= OnTweenCompleted;
			}
		}
		
		protected virtual void OnTweenCompleted( dfTweenPlayableBase sender)
		{
			StopAllCoroutines();
			// Destroy takes effect at the end of the frame, so onFXEnded below still runs.
			GameObject.Destroy(this.gameObject);
			if (onFXEnded != null)
			{
				onFXEnded();
			}
		}
		
	}
}
