using UnityEngine;
using System;

namespace ZenriRo
{
	public class TemplateViewController : UIViewController 
	{

		public override string GetViewObjectName()
		{
			return "NewScene_UIRoot";
		}

		/// <summary>
		/// Loads a UI prefab. If an instance results, it is made visible and bound, an empty hook
		/// runs, and the optional callback is called last.
		/// </summary>
		public override void Show (Action onUIShowed)
		{
			LoadUIPrefab("MainUI/SkillsUI");		
			if (_uiInstance != null)
			{
				MakeUIVisible(true);					
				BindTo(_uiInstance);
				Started();
				
				if (onUIShowed != null)
				{
					onUIShowed();
				}
			}
			
		}
		
		private void Started()
		{
		}

		
	}
}
