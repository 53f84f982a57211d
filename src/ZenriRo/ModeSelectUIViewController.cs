/*
 * Runs the game mode selection screen: it shows the user's energy with a countdown to the next
 * refill, and it offers a quick match, creating a friends room or joining one by number. Started
 * subscribes to energy changes and ad rewards, and Close removes both handlers. Each play action
 * first checks energy. If energy is short, a popup offers the bank or a video ad. Each action also
 * stores a retry of itself, so a successful ad reward reruns it with the check skipped. Play
 * actions set Matchmaker.settings and then load the Matchmaking scene.
 */
using UnityEngine;
using SmartBinder;
using SmartBinder.Unity;
using SmartBinder.Unity.DFGUI;
using System.Collections;
using ZenriRo.UnityExtentions;

using ZenriRo.MPShooter.Server;
using System.Collections.Generic;
using ZenriRo.MPShooter;

namespace ZenriRo
{
    public class ModeSelectUIViewController : UIViewController
    {
        #region Binded objects
        [BindGetComponent(typeof(dfLabel), "AvaiableEnergyLabel")]
        private dfLabel _avaiableEnergyLabel;
        #endregion

        /// <summary>
        /// Holds the last play action tried. OnAdsCurrencyAddSuccess runs it once and then clears
        /// it.
        /// </summary>
        private System.Action _onAdCompleteAcion = null;

        /// <summary>
        /// Countdown suffix added to the energy line; it is empty when no countdown is running.
        /// </summary>
        private string _timerString = string.Empty;
        /// <summary>
        /// Energy cost passed to every IsEnoughEnergy check before a match.
        /// </summary>
        private int _energyPerBattle = 1;
        #region Status
        /// <summary>
        /// Kept so that starting a new countdown can stop the old one.
        /// </summary>
        private StopableCoroutine _timerEnergyCoroutine = null;

        #endregion
        public ModeSelectUIViewController()
        {
        }

        public override string GetViewObjectName()
        {
            return "NewScene_UIRoot";
        }

        public override void Show(System.Action onUIShowed)
        {
            LoadUIPrefab("GameUI/GameModeSelectUI");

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

        public override void Close()
        {
            IAPController.onAdsCurrencyAddSuccess -= OnAdsCurrencyAddSuccess;
            Env.localUser.onEnergyChanged -= ShowEnergyInfo;
            base.Close();
        }

        void Started()
        {
            PopUps.CloseLastWaitingPopup();
            IAPController.onAdsCurrencyAddSuccess += OnAdsCurrencyAddSuccess;
            Env.localUser.onEnergyChanged += ShowEnergyInfo;

            ShowEnergyInfo();
        }

        void OnAdsCurrencyAddSuccess(IAPEntry.CurrencyType currency, int amount)
        {
            if (_onAdCompleteAcion != null)
            {
                _onAdCompleteAcion();
            }
            // Clearing after the call means one ad reward reruns the stored action at most once. A
            // reward with nothing stored does nothing, and the currency and amount are not used.
            _onAdCompleteAcion = null;
        }

        #region Panels
        /// <summary>
        /// Runs on Show and on every onEnergyChanged event, and restarts the countdown each time
        /// from the user's remaining seconds.
        /// </summary>
        void ShowEnergyInfo()
        {
            // Zero or negative energy turns the label red.
            if (Env.localUser.energy <= 0)
            {
                _avaiableEnergyLabel.Color = Color.red;
            }
            else
            {
                _avaiableEnergyLabel.Color = Color.white;
            }

            StartEnergyTimer(Env.localUser.updateEnergyRemainSec);
            PrintEnergyLine();
        }

        void PrintEnergyLine()
        {
            // With energy 3, max 5 and a timer string of " (4:05)", the label reads "3/5  (4:05)";
            // the format's space plus the timer's leading space gives two spaces.
            _avaiableEnergyLabel.Text = string.Format("{0}/{1} {2}", Env.localUser.energy, Env.localUser.maxEnergy, _timerString);
        }

        /// <summary>
        /// Counts down from the given seconds and refreshes the label about once a second. When the
        /// time runs out, it clears the suffix and asks the user object to update energy.
        /// </summary>
        IEnumerator EnergyTimerUpdater(float timeDuration)
        {
            Debug.Log("TimerUpdater " + timeDuration);

            // With no time left, it ends at once and asks for an update only while energy is below
            // max.
            if (timeDuration <= 0)
            {
                _timerString = string.Empty;

                if (Env.localUser.energy < Env.localUser.maxEnergy)
                {
                    Env.localUser.UpdateEnergy();
                }
                yield break;
            }

            YieldInstruction period = new WaitForSeconds(1);
            // Elapsed time is measured with Time.time deltas rather than assuming each wait lasted
            // exactly one second.
            float _prevT = Time.time;
            string afterWord = dfLanguageManager.Localize("after");

            while (true)
            {
                float dt = Time.time - _prevT;
                _prevT = Time.time;
                timeDuration -= dt;

                // Close does not stop this coroutine, so it ends itself once the screen's instance
                // is gone.
                if (_uiInstance == null)
                {
                    yield break;
                }

                // Unlike the first check, this path calls UpdateEnergy without comparing energy to
                // max.
                if (timeDuration <= 0)
                {
                    _timerString = string.Empty;
                    Env.localUser.UpdateEnergy();
                    PrintEnergyLine();
                    yield break;
                }

                // Remaining time is cut to whole seconds. For example, 245.7 becomes 245 seconds,
                // which gives a span of 4 minutes 5 seconds, shown as " (4:05)".
                System.TimeSpan span = new System.TimeSpan(0, 0, (int)timeDuration);
                _timerString = string.Format(" ({0}:{1:00})", span.Minutes, span.Seconds, afterWord);
                PrintEnergyLine();
                yield return period;
            }
        }

        void StartEnergyTimer(float remainSeconds)
        {
            if (_timerEnergyCoroutine != null)
            {
                _timerEnergyCoroutine.Stop();
            }
            _timerEnergyCoroutine = ExternalCoroutine.Start(EnergyTimerUpdater(remainSeconds));
        }
        #endregion

        #region Buttons Events
        [BindToControlMouseDown("BackButton")]
        void BackButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            ProjectAnalytics.UsedButton("ModeSelect", "BackButton");
            Env.gui.CloseAllUIWindows();
            Env.gui.mainUI.Show();
        }

        [BindToControlMouseDown("QuickPlayButton")]
        void PlayButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            ProjectAnalytics.UsedButton("ModeSelect", "QuickPlayButton");
            StartQuickMatch();
        }

        [BindToControlMouseDown("QuickPanel")]
        void PlayPanelDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            ProjectAnalytics.UsedButton("ModeSelect", "QuickPanel");
            StartQuickMatch();
        }

        [BindToControlMouseDown("CreateRoomButton")]
        void CreateRoomButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            ProjectAnalytics.UsedButton("ModeSelect", "CreateRoomButton");
            CreateFriendsRoom(false);
        }

        [BindToControlMouseDown("JoinRoomButton")]
        void JoinRoomButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            ProjectAnalytics.UsedButton("ModeSelect", "JoinRoomButton");
            JoinFriendsRoom(false);
        }

        [BindToControlMouseDown("PlayWithFriendsPanel")]
        void JoinRoomPanelDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            ProjectAnalytics.UsedButton("ModeSelect", "PlayWithFriendsPanel");
            JoinFriendsRoom(false);
        }
        #endregion

        void StartQuickMatch(bool force = false)
        {
            // The retry is stored before the check, so if the check fails and an ad reward
            // arrives, this call reruns with force set to true.
            _onAdCompleteAcion = () => { StartQuickMatch(true); };

            if (!force && !IsEnoughEnergy(_energyPerBattle))
            {
                return;
            }

            ProjectAnalytics.LaunchMatchmake(ProjectAnalytics.GameType.QuickMatch);
            // Quick match uses default settings.
            Matchmaker.settings = new Matchmaker.Settings();
            Application.LoadLevel("Matchmaking");
        }


        void JoinFriendsRoom(bool force = false)
        {
            _onAdCompleteAcion = () => { JoinFriendsRoom(true); };

            if (!force && !IsEnoughEnergy(_energyPerBattle))
            {
                return;
            }

            // The prompt's entered text goes to the string overload below, which rejects anything
            // that is not exactly four characters.
            PopUps.ShowInputTextPopup(
                dfLanguageManager.Localize("Join_Room"), 
                "----", 
                4, 
                JoinFriendsRoom
            );
        }

        void JoinFriendsRoom(string roomNumberString)
        {
            int roomNumber;

            // Only four characters that int.TryParse accepts get through. For example, "0042"
            // passes, while "42" or "abcd" show an error popup that reopens the prompt through the
            // energy-checked overload.
            if (roomNumberString.Length != 4 || !int.TryParse(roomNumberString, out roomNumber))
            {
                PopUps.ShowInfoPopup(dfLanguageManager.Localize("Room_number_error"),
                    () => {
                        JoinFriendsRoom();
                    }
                );
                return;
            }

            // The room name is built the same way as in CreateFriendsRoom, so "0042" looks up
            // "pwf_0042" by name.
            Matchmaker.settings = new Matchmaker.Settings()
            {
                roomName = "pwf_" + roomNumberString,
                teamMark = roomNumberString,
                connectionType = Matchmaker.Settings.ConnectionType.Join,
                searchType = Matchmaker.Settings.SearchType.ByName
            };
            Application.LoadLevel("Matchmaking");
        }

        void CreateFriendsRoom(bool force = false)
        {
            _onAdCompleteAcion = () => { CreateFriendsRoom(true); };

            if (!force && !IsEnoughEnergy(_energyPerBattle))
            {
                return;
            }

            // Analytics is logged here, before the user confirms.
            ProjectAnalytics.LaunchMatchmake(ProjectAnalytics.GameType.PlayWithFriends);

            // Unity's integer Random.Range excludes its upper bound, so this yields 0 to 9998;
            // padding turns 7 into "0007".
            int num = Random.Range(0, 9999);
            string roomNumberString = num.ToString("0000");

            // The number is shown in green so the creator can share it. The settings are set and
            // the scene loads only through the first callback; the other choice has no action.
            PopUps.ShowYesNoPopup(
                dfLanguageManager.Localize("Create_Room") + " \n\n [color#00FF00]" + roomNumberString + "[/color]",
                () =>
                {
                    Matchmaker.settings = new Matchmaker.Settings()
                    {
                        roomName = "pwf_" + roomNumberString,
                        teamSetupRules = BaseNetTeamGame.TeamSetupRules.TeamVsWorld,
                        teamMark = roomNumberString,
                        connectionType = Matchmaker.Settings.ConnectionType.Create
                    };
                    Application.LoadLevel("Matchmaking");
                },
                null
            );
        }

        /// <summary>
        /// Returns whether the user has enough energy. On false it also shows the popup with the
        /// bank and video ad choices, so callers only need to return.
        /// </summary>
        bool IsEnoughEnergy(int amount)
        {
            bool result = Env.localUser.IsEnoughEnergy(amount);

            if (!result)
            {
                PopUps.ShowEnergyNotEnoughPopup(
                    () =>
                    {
                        Env.gui.CloseAllUIWindows();
                        Env.gui.bankUI.Show();
                    },
                    () =>
                    {
                        // When ShowVideoAd returns false, an info popup is shown instead; a reward
                        // that does arrive is handled by OnAdsCurrencyAddSuccess.
                        if (!IAPController.ShowVideoAd())
                        {
                            PopUps.ShowInfoPopup(dfLanguageManager.Localize("Now_ads_now"));
                        }
                    }
                );
            }

            return result;
        }
    }
}
