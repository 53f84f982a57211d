/*
 * Drives the main menu screen. Show loads the MainUI prefab, binds the attributed fields and
 * handlers to it, then runs Started, which closes any open popups, starts purchase validation and
 * puts the local user's name in the label. Each menu button records the click through
 * ProjectAnalytics, shows a localized loading popup, closes all UI windows through Env.gui and
 * shows the chosen screen. The two play controls also stop purchase validation before opening mode
 * selection. Tapping the name opens a rename prompt whose result goes to the game server.
 */
using UnityEngine;
using SmartBinder;
using SmartBinder.Unity;
using SmartBinder.Unity.DFGUI;
using ZenriRo.MPShooter;
using ZenriRo.MPShooter.Server;

namespace ZenriRo
{
    public class MainUIViewController : UIViewController
    {
        /// <summary>
        /// Filled by BindTo from the control named NameLabel; Started and SaveName both write to
        /// it, so they rely on Show having bound it first.
        /// </summary>
        [BindGetComponent(typeof(dfLabel), "NameLabel")]
        private dfLabel nameLabel;

        public MainUIViewController()
        {
        }

        public override string GetViewObjectName()
        {
            // The other screen controllers in this document return the same root name.
            return "NewScene_UIRoot";
        }

        public override void Show(System.Action onUIShowed)
        {
            LoadUIPrefab("GameUI/MainUI");

            // If the prefab did not load, nothing is bound, Started does not run and onUIShowed is
            // never called.
            if (_uiInstance != null)
            {
                MakeUIVisible(true);
                // Binding must come before Started, because Started writes to nameLabel.
                BindTo(_uiInstance);

                Started();

                if (onUIShowed != null)
                {
                    onUIShowed();
                }
            }
        }

        void Started()
        {
            PopUps.CloseAllPopups();
            // Paired with the StopIAPsValidation call in StartPlay.
            ZenriRo.MPShooter.IAPController.StartIAPsValidation();
            nameLabel.Text = Env.localUser.name;
        }

        /// <summary>
        /// The sprite and the button below both end in StartPlay; only the analytics label differs.
        /// </summary>
        [BindToControlMouseDown("PlayTextureSprite")]
        void PlayTextureSpriteDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            ProjectAnalytics.UsedButton("Main", "PlaySprite");
            StartPlay();
        }

        [BindToControlMouseDown("PlayButton")]
        void PlayButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            ProjectAnalytics.UsedButton("Main", "PlayButton");
            StartPlay();
        }


        [BindToControlMouseDown("RatingsButton")]
        void RatingsButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            ProjectAnalytics.UsedButton("Main", "RaitingsButton");
            // The waiting popup stays open after the windows close; the mode select and options
            // screens close it in their own Started.
            PopUps.ShowWaitingPopup(dfLanguageManager.Localize("Loading"));
            Env.gui.CloseAllUIWindows();
            Env.gui.ratingsUI.Show();
        }

        [BindToControlMouseDown("EquipButton")]
        void EquipButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            ProjectAnalytics.UsedButton("Main", "EquipButton");
            PopUps.ShowWaitingPopup(dfLanguageManager.Localize("Loading"));
            Env.gui.CloseAllUIWindows();
            Env.gui.equipUI.Show();
        }

        [BindToControlMouseDown("ClanButton")]
        void ClanButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            ProjectAnalytics.UsedButton("Main", "ClanButtons");
            PopUps.ShowWaitingPopup(dfLanguageManager.Localize("Loading"));
            Env.gui.CloseAllUIWindows();
            Env.gui.clanUI.Show();

        }

        [BindToControlMouseDown("BankButton")]
        void BankButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            ProjectAnalytics.UsedButton("Main", "BankButton");
            PopUps.ShowWaitingPopup(dfLanguageManager.Localize("Loading"));
            Env.gui.CloseAllUIWindows();
            Env.gui.bankUI.Show();
        }

        [BindToControlMouseDown("OptionsButton")]
        void OptionsButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            ProjectAnalytics.UsedButton("Main", "OptionsButton");
            PopUps.ShowWaitingPopup(dfLanguageManager.Localize("Loading"));
            Env.gui.CloseAllUIWindows();
            Env.gui.optionsUI.Show();
        }

        [BindToControlMouseDown("AboutButton")]
        void AboutButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            ProjectAnalytics.UsedButton("Main", "AboutButton");
            PopUps.ShowWaitingPopup(dfLanguageManager.Localize("Loading"));
            Env.gui.CloseAllUIWindows();
            Env.gui.aboutUI.Show();
        }

        [BindToControlMouseDown("NameLabel")]
        void NameLabelnDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            ProjectAnalytics.UsedButton("Main", "NameLabel");
            // The prompt is prefilled with the current name, and the entered text goes to
            // SaveName; the third argument is 20 here, where the options screen passes 10 for the
            // same prompt.
            PopUps.ShowInputTextPopup(
                dfLanguageManager.Localize("Input name"),
                Env.localUser.name,
                20,
                SaveName);
        }

        /// <summary>
        /// On success the name returned by the server is stored, saved and shown, so the server's
        /// version wins. On error the typed name is still stored and shown, so a failed server call
        /// still changes the name locally.
        /// </summary>
        void SaveName(string name)
        {
            GameServer.Rename(name, (ServerResponseCreateUser result) =>
                {
                    Env.localUser.name = result.user.name;
                    Env.localUser.LocalSave();
                    nameLabel.Text = result.user.name;
                },
                (string error) =>
                {
                    Env.localUser.name = name;
                    Env.localUser.LocalSave();
                    nameLabel.Text = name;
                }
            );
        }

        /// <summary>
        /// Shared by both play controls: it shows the loading popup, stops purchase validation
        /// started in Started, and hands over to the mode select screen.
        /// </summary>
        void StartPlay()
        {
            PopUps.ShowWaitingPopup(dfLanguageManager.Localize("Loading"));
            ZenriRo.MPShooter.IAPController.StopIAPsValidation();
            Env.gui.CloseAllUIWindows();
            Env.gui.modeSelectUI.Show();
        }
    }
}
