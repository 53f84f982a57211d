/*
 * Drives the respawn screen shown between lives in a team match, together with a consumables shop
 * on the same screen. Show loads the prefab, binds the attributed controls and calls Started.
 * Started hooks into the current BaseNetTeamGame or waits for onGameModeActivated, then picks one
 * of three layouts: waiting for the match, respawn countdown, or match start. The countdown and
 * the delayed invite run as StopableCoroutine handles that Close stops. Shop actions read and
 * write Env.localUser and refresh the affected rows and the selected item's info. A purchase also
 * refreshes the currency label.
 */
using System.Collections;
using ZenriRo;
using ZenriRo.MPShooter;
using ZenriRo.UnityExtentions;
using UnityEngine;

namespace ZenriRo
{
    public class RespawnUIViewController : UIViewController
    {
        /// <summary>
        /// Set at the end of Started. Close uses it to skip UnsubscribeFromEvents when Started
        /// never ran.
        /// </summary>
        private bool _isStarted = false;

        #region GameMode
        /// <summary>
        /// Tells UnsubscribeFromEvents which handlers are attached. Once true, they are the four
        /// match events of the game instance; otherwise only the static onGameModeActivated.
        /// </summary>
        private bool _isGameModeActivated = false;
        /// <summary>
        /// Set only in Started. CountDownEnd uses it to choose between enabling the respawn button
        /// and going straight to the HUD.
        /// </summary>
        private bool _isMatchSarted = false;
        #endregion

        #region Nemesis info msgs
        /// <summary>
        /// Each attribute names the control whose component fills this field during
        /// BindTo(_uiInstance) in Show.
        /// </summary>
        [SmartBinder.Unity.BindGetComponent(typeof(dfPanel), "NemesisInfoPanel")]
        private dfPanel _nemesisInfoPanel;
        [SmartBinder.Unity.BindGetComponent(typeof (dfLabel), "NemesisNickLabel")]
        private dfLabel _nemesisNickLabel;
        [SmartBinder.Unity.BindGetComponent(typeof(dfTextureSprite), "RegionTextureSprite")]
        private dfTextureSprite _regionTextureSprite;
        #endregion

        #region Reason msgs
        [SmartBinder.Unity.BindGetComponent(typeof(dfLabel), "ReasonLabel")]
        private dfLabel _reasonLabel;
        #endregion

        #region RespawnButton
        [SmartBinder.Unity.BindGetComponent(typeof(dfButton), "RespawnButton")]
        private dfButton _respawnButton;
        #endregion

        #region Respawn Timer
        [SmartBinder.Unity.BindGetComponent(typeof(dfLabel), "CountDownLabel")]
        private dfLabel _timerLabel;
        /// <summary>
        /// SetCountDown stops any earlier countdown before starting a new one, so only one
        /// coroutine writes _timerLabel.
        /// </summary>
        private StopableCoroutine _timerTextCoroutine;
        #endregion

        #region Invite
        [SmartBinder.Unity.BindGetComponent(typeof(dfButton), "InviteButton")]
        private dfButton _inviteButton;
        [SmartBinder.Unity.BindGetComponent(typeof(dfLabel), "InviteLabel")]
        private dfLabel _inviteLabel;
        private StopableCoroutine _showShareInfoCoroutine;
        /// <summary>
        /// Seconds a player waits before the invite controls appear while the match has not
        /// started.
        /// </summary>
        private float _inviteDelay = 15f;
        #endregion

        #region Shop And Equip menu

        [SmartBinder.Unity.BindGetComponent(typeof(dfLabel), "SCLabel")]
        private dfLabel _playerSCLabel;

        [SmartBinder.Unity.BindGetComponent(typeof(dfLabel), "LevelValLabel")]
        private dfLabel _playerLevelLabel;

        private EquipListElement _selectedInventoryElement;
        /// <summary>
        /// Reselected after each list refill. FillEquipListElement overwrites it with the index of
        /// any row whose item Env.localUser.IsItemSelected reports.
        /// </summary>
        private int _lastSelectedItemIndex;

        #region Consumables

        [SmartBinder.Unity.BindGetComponent(typeof(BasicListController), "ConsumablesShopScrollPanel")]
        private BasicListController _shopListController;
        #endregion

        [SmartBinder.Unity.BindGetComponent(typeof(dfButton), "ItemEquipButton")]
        private dfButton _equipButton;

        [SmartBinder.Unity.BindGetComponent(typeof(dfButton), "ItemBuyButton")]
        private dfButton _buyButton;

        [SmartBinder.Unity.BindGetComponent(typeof(dfLabel), "ItemsCountLabel")]
        private dfLabel _infoAmountLabel;

        [SmartBinder.Unity.BindGetComponent(typeof(dfLabel), "ItemsPriceLabel")]
        private dfLabel _infoPriceLabel;

        [SmartBinder.Unity.BindGetComponent(typeof(dfRichTextLabel), "ItemInfoRichTextLabel")]
        private dfRichTextLabel _infoInfoLabel;



        #endregion

        public override string GetViewObjectName()
        {
            return "NewScene_UIRoot";
        }

        #region Show & Close

        public override void Show(System.Action onUIShowed)
        {
            LoadUIPrefab("GameUI/RespawnUI");

            // If the prefab fails to load, nothing is bound, Started does not run and onUIShowed
            // is never called.
            if (_uiInstance != null)
            {
                MakeUIVisible(true);
                BindTo(_uiInstance);
                Started();
                if (onUIShowed != null) onUIShowed();
            }
        }

        private void Started()
        {
            if (BaseNetTeamGame.instance != null)
            {
                OnGameModeActivated(BaseNetTeamGame.instance);
                // A game in progress is laid out twice. OnMatchStarted first enables respawn and
                // shows Win_condition. ShowInfoForRespawn then disables respawn, shows the nemesis
                // and You_killed, and starts a 4 second countdown.
                if (BaseNetTeamGame.instance.state.state == GameStateInfo.State.InProgress)
                {
                    OnMatchStarted(BaseNetTeamGame.instance);
                    _isMatchSarted = true;
                    ShowInfoForRespawn(BaseNetTeamGame.instance);
                }
                else
                {
                    _isMatchSarted = false;
                    ShowInfoForUnstartedMatch();
                }
            }
            else
            {
                // With no game yet, the view subscribes to the static activation event.
                // OnGameModeActivated removes this handler on its first call.
                BaseNetTeamGame.onGameModeActivated += OnGameModeActivated;
                _isMatchSarted = false;
                ShowInfoForUnstartedMatch();
            }
            
            // The shop is filled in every branch, whatever the match state.
            FillConsumablesList();
            UpdatePlayerInfo();
            
            _isStarted = true;
        }

        private void OnGameModeActivated(BaseNetTeamGame gameMode)
        {
            // Works for both callers. When Started calls this directly, the handler was never
            // added, and removing an absent delegate from a C# event does nothing.
            BaseNetTeamGame.onGameModeActivated -= OnGameModeActivated;

            gameMode.onMatchStarted += OnMatchStarted;
            gameMode.onMatchFinished += OnMatchFinished;
            gameMode.onNetworkProblem += OnNetworkProblem;
            gameMode.onKicked += OnKicked;

            _isGameModeActivated = true;
        }

        public override void Close()
        {
            // Handlers are detached only if Started finished. The flags are then reset so a later
            // Show starts from scratch.
            if (_isStarted) 
                UnsubscribeFromEvents();

            base.Close();
            _isStarted = false;
            _isGameModeActivated = false;

            // Stops the respawn countdown so it cannot call CountDownEnd on a closed view, and the
            // invite delay so it cannot show the invite on it.
            if (_timerTextCoroutine != null)  _timerTextCoroutine.Stop();
            if (_showShareInfoCoroutine != null) _showShareInfoCoroutine.Stop();
        }

        private void UnsubscribeFromEvents()
        {
            if (_isGameModeActivated)
            {
                // If the game instance is gone by now, no match handlers are removed.
                if (BaseNetTeamGame.instance != null)
                {
                    BaseNetTeamGame.instance.onMatchStarted -= OnMatchStarted;
                    BaseNetTeamGame.instance.onMatchFinished -= OnMatchFinished;
                    BaseNetTeamGame.instance.onNetworkProblem -= OnNetworkProblem;
                    BaseNetTeamGame.instance.onKicked -= OnKicked;
                }
            }
            else
            {
                BaseNetTeamGame.onGameModeActivated -= OnGameModeActivated;
            }
        }
        #endregion

        private void OnMatchFinished(BaseNetTeamGame gameMode)
        {
            // Closes all UI windows, then shows the post-match UI.
            Env.gui.CloseAllUIWindows();
            Env.gui.postMatchUI.Show();
        }

        #region On Match Start

        private void OnMatchStarted(BaseNetTeamGame gameMode)
        {
            ShowInviteInfo(false);
            ShowInfoForMatchStart();
        }

        #endregion

        private void OnKicked(BaseNetTeamGame gameMode, BaseNetTeamGame.KickReason kickReason)
        {
            // Only these two kick reasons produce a popup; any other reason shows nothing. Both
            // pass ExitToMainMenu as the popup's callback.
            switch (kickReason)
            {
                case BaseNetTeamGame.KickReason.NoMoreRoomInTeam:
                    PopUps.ShowInfoPopup(dfLanguageManager.Localize("NoMoreRoomInTeam"), ExitToMainMenu);
                    break;
                case BaseNetTeamGame.KickReason.NotAllowedForThisGame:
                    PopUps.ShowInfoPopup(dfLanguageManager.Localize("NotAllowedForThisGame"), ExitToMainMenu);
                    break;
            }
        }

        private void OnNetworkProblem(BaseNetTeamGame gameMode)
        {
            PopUps.ShowInfoPopup(dfLanguageManager.Localize("NETWORK_PROBLEM"), ExitToMainMenu);
        }

        #region Show Info For Different Conditions

        private void ShowInfoForUnstartedMatch()
        {
            // In the waiting layout, respawn is disabled and the timer hidden. The invite appears
            // after _inviteDelay seconds unless a later ShowInviteInfo call stops the pending
            // coroutine first.
            ShowInviteInfo(false);
            ShowInviteAfterDelay(_inviteDelay);

            ShowRespawnButton(false);
            _timerLabel.IsVisible = false;

            ShowNemesisInfo(false, "unknown", null);

            ShowReasonInfo(true, dfLanguageManager.Localize("Waiting_promt"));
        }

        private void ShowInfoForRespawn(BaseNetTeamGame gameMode)
        {
            ShowInviteInfo(false);
            ShowRespawnButton(false);

            string nemesisName = NetPlayer.Get(gameMode.state.localPlayerInfo.lastNemesisId).name;

            // The nemesis name comes from NetPlayer.Get by network id. When the last nemesis is
            // the local player's own netId, the localized Yourself is shown instead.
            if (gameMode.state.localPlayerInfo.lastNemesisId == gameMode.state.localPlayerInfo.netId)
            {
                nemesisName = dfLanguageManager.Localize("Yourself");
            }

            ShowNemesisInfo(true, nemesisName, null);

            ShowReasonInfo(true, dfLanguageManager.Localize("You_killed") + ": ");
            // Respawn stays disabled for these 4 seconds, and CountDownEnd enables it.
            SetCountDown(4f);
        }

        private void ShowInfoForMatchStart()
        {
            ShowInviteInfo(false);
            ShowRespawnButton(true);

            ShowNemesisInfo(false, "unknown", null);
            ShowReasonInfo(true, dfLanguageManager.Localize("Win_condition"));
        }
        #endregion

        #region Show Info Control 
        private void ShowReasonInfo(bool show, string reason)
        {
            _reasonLabel.IsVisible = show;
            _reasonLabel.Text = reason;
        }

        private void ShowNemesisInfo(bool show, string nick, Texture2D flagTexture)
        {
            // Every caller here passes null for the flag, so the region sprite is always cleared.
            _nemesisInfoPanel.IsVisible = show;
            _nemesisNickLabel.Text = nick;
            _regionTextureSprite.Texture = flagTexture;
        }

        #endregion

        #region Respawn Button And Spawn

        [SmartBinder.Unity.DFGUI.BindToControlMouseDown(new[] {"RespawnButton"})]
        void RespawnButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            // Spawns through the game instance, then replaces this screen with the battle HUD.
            BaseNetTeamGame.instance.SpawnLocalPlayer();
            ShowHUD();
        }

        private void ShowRespawnButton(bool show)
        {
            // Showing or hiding respawn only enables or disables the button; it stays visible
            // either way.
            _respawnButton.IsEnabled = show;
        }

        private void ShowHUD()
        {
            // Откроем его, ибо убрали открытие из функций респауна
            Env.gui.CloseAllUIWindows();
            Env.gui.battleHUD.Show();
        }
        #endregion

        #region Respawn Timer
        private IEnumerator TimerUpdater(float timeDuration)
        {
            Debug.Log("TimerUpdater " + timeDuration);

            YieldInstruction period = new WaitForSeconds(1);
            // Elapsed time is measured with Time.time between ticks rather than assumed to be one
            // second. The first pass sees a dt near 0, so a 4 second count first shows 4.
            var _prevT = Time.time;

            // цикл вывода таймера
            while (true)
            {
                float dt = Time.time - _prevT;
                _prevT = Time.time;

                if (_timerLabel.IsVisible == false) _timerLabel.IsVisible = true;

                timeDuration -= dt;

                // Ends without calling CountDownEnd once the UI instance is gone, so the destroyed
                // controls are not touched.
                if (_uiInstance == null) yield break;
                
                if (timeDuration <= 0)
                {
                    CountDownEnd();
                    yield break;
                }

                // The cast truncates, so 3.9 seconds left shows 3 and anything under one second
                // shows 0.
                System.TimeSpan span = new System.TimeSpan(0, 0, (int) timeDuration);
                _timerLabel.Text = string.Format("{0}", span.Seconds);

                yield return period;
            }
        }

        /// <summary>
        /// Also reached directly from SetCountDown when the time is zero or negative.
        /// </summary>
        private void CountDownEnd()
        {
            _timerLabel.Text = "0:00";
            _timerLabel.IsVisible = false;

            if (_isMatchSarted)
            {
                ShowRespawnButton(true);
            }
            else
            {
                ShowHUD();
            }
        }

        private void SetCountDown(float time)
        {
            if (_timerTextCoroutine != null) _timerTextCoroutine.Stop();

            if (time <= 0f)
            {
                CountDownEnd();
                return;
            }

            _timerLabel.IsVisible = true;
            // ExternalCoroutine.Start runs the enumerator. The returned handle is what Close and
            // the next SetCountDown stop.
            _timerTextCoroutine = ExternalCoroutine.Start(TimerUpdater(time));
        }
        #endregion

        private void ExitToMainMenu()
        {
            // All four exit paths end here: both kick popups, the network problem popup and the
            // back button. The method disconnects Photon and loads the intermission preload scene.
            Env.gui.CloseAllUIWindows();
            PhotonNetwork.Disconnect();
            Application.LoadLevel("IntermissionUI_Preload");
        }

        #region Invite Info
        private void ShowInviteInfo(bool show)
        {
            // Any call, show or hide, cancels a pending delayed invite. Without an initialized
            // share manager, both controls stay hidden whatever show is.
            if (_showShareInfoCoroutine != null)
                _showShareInfoCoroutine.Stop();

            if (!ShareManger.isInitialized)
            {
                _inviteButton.IsVisible = false;
                _inviteLabel.IsVisible = false;
                return;
            }

            _inviteButton.IsVisible = show;
            _inviteLabel.IsVisible = show;
        }

        [SmartBinder.Unity.DFGUI.BindToControlMouseDown(new[]{ "InviteButton" })]
        void InviteButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            ProjectAnalytics.UsedButton("RespawnUI", "InviteButton");

            ShareManger.ShareText(
                dfLanguageManager.Localize("Share_header"),
                dfLanguageManager.Localize("Share_subject"),
                dfLanguageManager.Localize("Share_text")
                );
        }

        private IEnumerator ShowInviteInfoAfterDelay(float timeDuration)
        {
            Debug.Log("ShowPopupAfterDelay " + timeDuration);

            YieldInstruction period = new WaitForSeconds(timeDuration);
            // One wait of the full delay, then the invite is shown. Stopping the handle before
            // then cancels it.
            yield return period;

            ShowInviteInfo(true);
        }

        private void ShowInviteAfterDelay(float time)
        {
            if (_showShareInfoCoroutine != null) _showShareInfoCoroutine.Stop();
            _showShareInfoCoroutine = ExternalCoroutine.Start(ShowInviteInfoAfterDelay(time));
        }

        [SmartBinder.Unity.DFGUI.BindToControlMouseDown(new string[]{ "BackButton" })]
        void BackButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            ExitToMainMenu();
        }
        #endregion

        #region InventoryAndShopBindings

        private void UpdatePlayerInfo()
        {
            _playerSCLabel.Text = UIUtils.GetFormatedStringForBigValues(Env.localUser.inventory.money.softCurrency);
            _playerLevelLabel.Text = Env.localUser.level.ToString();
        }

        [SmartBinder.Unity.BindToComponentEvent("onElementSelected", typeof(BasicListController),
            new string[] { "ConsumablesShopScrollPanel" })]
        private void OnElementSelected(int index, BaseListElement element)
        {
            // The as-cast gives null for a row that is not an EquipListElement. The info update
            // and the equip call then do nothing because both check for null.
            _selectedInventoryElement = element as EquipListElement;
            UpdateSelectedItemInfo();
            _lastSelectedItemIndex = index;

            // Экипнули предмет в список при выборе
            EquipSelectedItem();
        }

        private void FillConsumablesList()
        {
            FillConsumablesList(Env.configs.GetAllConfigs<ConsumeableAbilityCfg>());
        }

        /// <summary>
        /// Clears the list and adds one ConsumablesListElement row per config. It then reselects
        /// _lastSelectedItemIndex, which points at the last row reporting its item selected, or
        /// keeps its earlier value if no row does.
        /// </summary>
        private void FillConsumablesList<T>(T[] items) where T : InventoryItemCfg
        {
            _shopListController.ClearList();
            foreach (var item in items)
            {
                EquipListElement el =
                    _shopListController.AddElementToListFromResources("ListElements/ConsumablesListElement") as
                        EquipListElement;
                FillEquipListElement(el, item);
            }

            _shopListController.SwitchToStartPage();
            SelectElementInList(_lastSelectedItemIndex);
        }

        private void FillEquipListElement(EquipListElement element, InventoryItemCfg item)
        {
            // A row that arrives as null from the as-cast in the list filler is skipped.
            if (element != null && item != null)
            {
                var itemCount = Env.localUser.inventory.ItemCount(item);
                bool isItemSelected = Env.localUser.IsItemSelected(item);

                element.SetValues(item, itemCount, Env.localUser.level, isItemSelected);

                if (isItemSelected)
                {
                    _lastSelectedItemIndex = element.index;
                }
            }
        }

        private void UpdateEquipListElement(InventoryItemCfg item)
        {
            // Only the first row whose config matches is refilled. A null config from EquipItem is
            // ignored.
            if (item == null) return;

            foreach (var element in _shopListController.elements)
            {
                EquipListElement el = element as EquipListElement;
                if (item.IsEqueal(el.itemCfg))
                {
                    FillEquipListElement(el, item);
                    return;
                }
            }
        }

        private void SelectElementInList(int index)
        {
            _shopListController.SelectElement(index);
        }

        private void UpdateSelectedItemInfo()
        {
            if (_selectedInventoryElement != null)
            {
                var item = _selectedInventoryElement.itemCfg;
                ShowInfoForSelectedItem(item.name, item.scCost, item.lockLevel,
                    Env.localUser.inventory.ItemCount(item), item.maxStock, item.desc, Env.localUser.IsItemSelected(item));
            }
        }

        [SmartBinder.Unity.DFGUI.BindToControlMouseDown(new string[] { "ItemEquipButton" })]
        void EquipButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            EquipSelectedItem();
        }

        private void EquipSelectedItem()
        {
            if (_selectedInventoryElement != null)
            {
                var item = _selectedInventoryElement.itemCfg;
                // The change is saved locally first. Then the row of the config EquipItem returns
                // and the selected row are both refilled, followed by the info panel.
                var changedItem = Env.localUser.EquipItem(item);
                Env.localUser.LocalSave();
                UpdateEquipListElement(changedItem);
                FillEquipListElement(_selectedInventoryElement, item);
                UpdateSelectedItemInfo();
            }
        }

        [SmartBinder.Unity.DFGUI.BindToControlMouseDown(new string[] { "ItemBuyButton" })]
        void BuyButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            ProjectAnalytics.UsedButton("RespawnUI", "ItemBuyButton");
            if (_selectedInventoryElement != null)
            {
                var item = _selectedInventoryElement.itemCfg;
                UserInventory.ItemActionsResult result = Env.localUser.inventory.BuyItem(item);

                // Only NotEnoughMoney and Success are handled, and other results show nothing. The
                // row, the info panel and the currency label are refreshed in every case.
                switch (result)
                {
                    case UserInventory.ItemActionsResult.NotEnoughMoney:
                        PopUps.ShowInfoPopup(dfLanguageManager.Localize("Not_enogh_coins"));
                        break;
                    case UserInventory.ItemActionsResult.Success:
                        Env.localUser.LocalSave();
                        break;
                }

                FillEquipListElement(_selectedInventoryElement, item);
                UpdateSelectedItemInfo();
                UpdatePlayerInfo();
            }
        }

        private void ShowInfoForSelectedItem(string name, int price, int level, int amount, int maxAmount, string infoKey, bool isEquipped)
        {
            // Unlike the row's amount label, this always shows the count form, for example 1/1 for
            // a single-stock item.
            _infoAmountLabel.Text = string.Format("{0}/{1}", amount, maxAmount);

            // Equip is disabled when the item is already equipped, none is owned, or its lock
            // level is above the player's. For example, a level 5 item with a level 3 player is
            // disabled.
            if (isEquipped || amount <= 0 || level > Env.localUser.level)
            {
                _equipButton.IsEnabled = false;
            }
            else
            {
                _equipButton.IsEnabled = true;
            }

            // Both name and desc are passed through Localize, and the two results are shown
            // separated by a newline.
            _infoInfoLabel.Text = dfLanguageManager.Localize(name) + "\n" + dfLanguageManager.Localize(infoKey);

            _infoPriceLabel.Text = "" + price;
        }
        #endregion

    }
}
