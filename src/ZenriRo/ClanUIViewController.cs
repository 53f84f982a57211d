/*
 * Controls the clan screen. Show loads GameUI/ClanUI into the UI root, makes it visible, binds it
 * and then calls onUIShowed. The bound BackButton handler records the press, closes every window
 * and reopens the main screen.
 */
using System;
using UnityEngine;
using SmartBinder.Unity.DFGUI;
using ZenriRo.MPShooter;


namespace ZenriRo
{
	public class ClanUIViewController : UIViewController
	{
		#region Init
		public override string GetViewObjectName ()
		{
			return "NewScene_UIRoot";
		}

		public override void Show(Action onUIShowed)
		{
			LoadUIPrefab("GameUI/ClanUI");
			if (_uiInstance != null)
			{
				MakeUIVisible( true );//show is show -> not only bind, but make visible
				BindTo( _uiInstance );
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
		#endregion
		
		#region UIControlsEvents
		[ BindToControlMouseDown( "BackButton" ) ]
		void BackButtonDown( dfControl control, dfMouseEventArgs mouseEvent )
		{
			ProjectAnalytics.UsedButton("ClanUI", "BackButton");
			Env.gui.CloseAllUIWindows();
			Env.gui.mainUI.Show();
		}
		#endregion
	}
}
