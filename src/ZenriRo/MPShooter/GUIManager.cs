/*
 * Owns one controller for each game screen, created with the GUIManager and kept for its lifetime,
 * and exposes them through read-only properties. CloseAllUIWindows calls Close on all twelve,
 * which destroys each loaded screen object. The controllers themselves survive, so a later Show
 * can load that screen's prefab again. The back buttons pair it with mainUI.Show to return to the
 * main screen.
 */
using UnityEngine;

namespace ZenriRo.MPShooter
{
	public class GUIManager
	{
		//all screens should be opened through gui manger only
		
		private HUDViewConroller _battleHUD = new HUDViewConroller();
		private EquipUIViewController _equipUI = new EquipUIViewController();
		private MainUIViewController _mainUI = new MainUIViewController();		
		private ModeSelectUIViewController _modeSelectUI = new ModeSelectUIViewController();
		private RatingsUIViewController _ratingsUI = new RatingsUIViewController();
		private ClanUIViewController _clanUI = new ClanUIViewController();
		private BankUIViewController _bankUI = new BankUIViewController();
		private OptionsUIViewController _optionsUI = new OptionsUIViewController();
		private AboutUIViewController _aboutUI = new AboutUIViewController();
		private RespawnUIViewController _respawnUI = new RespawnUIViewController();
		private MatchMakingUIViewController _matchmakeUI = new MatchMakingUIViewController();
		private PostMatchUIViewController _postMatchUI = new PostMatchUIViewController();
		

		public HUDViewConroller battleHUD { get{ return _battleHUD;}}
		public EquipUIViewController equipUI { get{ return _equipUI;}}
		public MainUIViewController mainUI { get{ return _mainUI;}}		
		public ModeSelectUIViewController modeSelectUI { get{ return _modeSelectUI;}}
		public RatingsUIViewController ratingsUI { get{ return _ratingsUI;}}
		public ClanUIViewController clanUI { get{ return _clanUI;}}
		public BankUIViewController bankUI { get{ return _bankUI;}}
		public OptionsUIViewController optionsUI { get{ return _optionsUI;}}
		public AboutUIViewController aboutUI { get{ return _aboutUI;}}
		public RespawnUIViewController respawnUI { get{ return _respawnUI;}}
		public MatchMakingUIViewController matchmakeUI { get{ return _matchmakeUI;}}
		public PostMatchUIViewController postMatchUI { get{ return _postMatchUI;}}
	
		/// <summary>
		/// Close skips any screen whose prefab was never loaded, so this can run with only some
		/// screens open.
		/// </summary>
		public void CloseAllUIWindows()
		{
			_battleHUD.Close();
			_equipUI.Close();
			_mainUI.Close();
			_modeSelectUI.Close();
			_ratingsUI.Close();
			_clanUI.Close();
			_bankUI.Close();
			_optionsUI.Close();
			_aboutUI.Close();
			_respawnUI.Close();
			_matchmakeUI.Close();
			_postMatchUI.Close();
		}
	}
}
