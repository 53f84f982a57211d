/*
 * Runs the options screen, where the player sets music, sound, control scheme and name. Show loads
 * the OptionsUI prefab and binds the checkbox, button and label fields before Started fills them
 * from GameOptions. After that, the checkboxes write their value back to GameOptions, and the
 * previous and next buttons step the control option index. Renaming goes through the game server
 * as on the main menu, but here only the stored user is updated.
 */
using UnityEngine;
using SmartBinder;
using SmartBinder.Unity;
using SmartBinder.Unity.DFGUI;
using ZenriRo.MPShooter;
using ZenriRo.MPShooter.Server;

namespace ZenriRo
{
    public class OptionsUIViewController : UIViewController
    {
        [BindGetComponent(typeof(dfCheckbox), "MusicCheckbox")]
        private dfCheckbox _musicCheckBox;

        [BindGetComponent(typeof(dfCheckbox), "SoundCheckbox")]
        private dfCheckbox _soundCheckBox;

        [BindGetComponent(typeof(dfButton), "NextControlOptionButton")]
        private dfButton _nextControlOptionButton;

        [BindGetComponent(typeof(dfButton), "PrevControlOptionButton")]
        private dfButton _prevControlOptionButton;

        [BindGetComponent(typeof(dfLabel), "ControlsValLabel")]
        private dfLabel _controlOptionLabel;

        public OptionsUIViewController()
        {
        }

        public override string GetViewObjectName()
        {
            return "NewScene_UIRoot";
        }

        public override void Show(System.Action onUIShowed)
        {
            LoadUIPrefab("GameUI/OptionsUI");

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

        void Started()
        {
            // Closes the loading popup opened by the main menu button that led here.
            PopUps.CloseLastWaitingPopup();
            // Must run after BindTo, because it writes to the bound checkboxes.
            UpdateCheckBoxes();
            UpdateControlsButtonsVisibility();
            UpdateControlsLabel();
        }

        #region Header

        [BindToComponentEvent("CheckChanged", typeof(dfCheckbox), "MusicCheckbox")]
        void MusicCheckChanged(dfControl control, bool value)
        {
            GameOptions.musicEnable = value;
        }

        [BindToComponentEvent("CheckChanged", typeof(dfCheckbox), "SoundCheckbox")]
        void SoundCheckChanged(dfControl control, bool value)
        {
            GameOptions.soundEnable = value;
        }

        void UpdateCheckBoxes()
        {
            _soundCheckBox.IsChecked = GameOptions.soundEnable;
            _musicCheckBox.IsChecked = GameOptions.musicEnable;
        }


        [BindToControlMouseDown("NextControlOptionButton")]
        void NextControlOptionButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            // The index is changed with no bounds check; the range is kept only by hiding the
            // button at each end.
            GameOptions.controlsOptionIndex++;
            UpdateControlsButtonsVisibility();
            UpdateControlsLabel();
        }

        [BindToControlMouseDown("PrevControlOptionButton")]
        void PrevControlOptionButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            GameOptions.controlsOptionIndex--;
            UpdateControlsButtonsVisibility();
            UpdateControlsLabel();
        }

        void UpdateControlsButtonsVisibility()
        {
            _prevControlOptionButton.IsVisible = true;
            _nextControlOptionButton.IsVisible = true;

            // Index 0 hides Prev and index controlsOptionsCount - 1 hides Next; with a count of 1,
            // both are hidden.
            if (GameOptions.controlsOptionIndex <= 0)
            {
                _prevControlOptionButton.IsVisible = false;
            }
            if (GameOptions.controlsOptionIndex >= GameOptions.controlsOptionsCount - 1)
            {
                _nextControlOptionButton.IsVisible = false;
            }
        }

        void UpdateControlsLabel()
        {
            string modeString = "MODE";
            // The index is shown one-based: index 0 displays as the localized MODE text followed
            // by 1.
            _controlOptionLabel.Text = dfLanguageManager.Localize(modeString) + (GameOptions.controlsOptionIndex + 1);
        }
        #endregion

        [BindToControlMouseDown("ChangeNameButton")]
        void RenameButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            PromtRename();
        }

        void PromtRename()
        {
            // Prefilled with the current name; the main menu passes 20 where this passes 10.
            PopUps.ShowInputTextPopup(
                dfLanguageManager.Localize("Input name"),
                Env.localUser.name,
                10,
                SaveName
            );
        }

        /// <summary>
        /// On success the server's returned name is stored, and on error the typed name is stored
        /// instead; both paths save locally, and no label here shows the name.
        /// </summary>
        void SaveName(string name)
        {
            GameServer.Rename(name, (ServerResponseCreateUser result) => 
                {
                    Env.localUser.name = result.user.name;
                    Env.localUser.LocalSave();
                },
                (string error) =>
                {
                    Env.localUser.name = name;
                    Env.localUser.LocalSave();
                }
            );
        }

        [BindToControlMouseDown("BackButton")]
        void BackButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            // Returns to the main menu without a loading popup.
            Env.gui.CloseAllUIWindows();
            Env.gui.mainUI.Show();
        }
    }
}
