using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZenriRo.MPShooter
{
	/// <summary>
	/// Runs an action once, after the next level has loaded. The canceller drops it before that.
	/// </summary>
	public class OnLevelLoadAction : MonoBehaviour
	{
		public class ActionCanceller
		{
			internal Action action;

			public void Cancel()
			{
				if (_instance != null)
					_instance._actions.Remove(this);
			}
		}

		private static OnLevelLoadAction _instance;
		private List<ActionCanceller> _actions = new List<ActionCanceller>();

		public static ActionCanceller Add(Action action)
		{
			// The host object survives level loads, so its actions wait for the next one.
			if (_instance == null)
			{
				var go = new GameObject("OnLevelLoadAction");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<OnLevelLoadAction>();
			}
			var canceller = new ActionCanceller { action = action };
			_instance._actions.Add(canceller);
			return canceller;
		}

		private void OnLevelWasLoaded(int level)
		{
			// The list is emptied first, so an action may add a new one for the level after.
			var actions = _actions.ToArray();
			_actions.Clear();
			foreach (var a in actions)
				a.action();
		}
	}
}
