/*
 * Keeps modifier functions in one multicast delegate and raises onChainChanged on each add or
 * remove. CalcModifiedValue calls them in the order they were added, passing each the base value
 * and the previous result. An empty chain returns the base value.
 */
using System;
using UnityEngine;

namespace ZenriRo.MPShooter
{
	public class ModsChain
	{
		Func<float, float, float> _modsFunctions;
		
		public event Action<ModsChain> onChainChanged;
		
		public void AddMod(Func<float, float, float> modFoo)
		{
			_modsFunctions += modFoo;
			
			if (onChainChanged != null)
			{
				onChainChanged(this);
			}
		}
		
		public void RemoveMod(Func<float, float, float> modFoo)
		{
			_modsFunctions -= modFoo;
		
			if (onChainChanged != null)
			{
				onChainChanged(this);
			}
		}
		
		public float CalcModifiedValue(float baseVal)
		{
			if (_modsFunctions != null)
			{
				var funcList = _modsFunctions.GetInvocationList();
				var modVal = baseVal;
				for(int i = 0; i < funcList.Length; ++i)
				{
					modVal = (funcList[i] as Func<float, float, float>)(baseVal, modVal); 
				}
				return modVal;
			}
			return baseVal;
		}
	}
}
