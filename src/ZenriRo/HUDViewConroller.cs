/*
 * Drives the in-match HUD. Show loads one of two HUD prefabs chosen by the controls option and
 * binds its labels and buttons to the attributed fields. Started then hooks the HUD to static
 * player, pickup, game-mode and chat events. Game-mode handlers attach either at once, when a team
 * game instance already exists, or later through OnGameModeActivated, and _isGameModeActivated
 * records which of the two is live so UnsubscribeFromEvents detaches the right set on Close.
 * Handlers write values into the bound labels, a restartable coroutine counts the match time down
 * once per second, and button handlers forward presses to the local player.
 */
using UnityEngine;
using System;
using System.Collections;
using SmartBinder;
using SmartBinder.Unity;
using SmartBinder.Unity.DFGUI;
using System.Collections.Generic;
using ZenriRo.UnityExtentions;


namespace ZenriRo
{
    public class HUDViewConroller : UIViewController
    {
        /// <summary>
        /// Set at the very end of Started and cleared in Close; Close unsubscribes only when it is
        /// true, so closing a HUD that never got through Started removes no handlers.
        /// </summary>
        private bool _isStarted;
        /// <summary>
        /// True once handlers are attached to a game-mode instance, false while the HUD still waits
        /// on the static onGameModeActivated event; UnsubscribeFromEvents uses it to choose which
        /// of the two subscriptions to remove.
        /// </summary>
        private bool _isGameModeActivated;
        /// <summary>
        /// These attributed fields are filled when Show calls BindTo on the loaded prefab, and
        /// every handler that writes to them relies on that binding having run first.
        /// </summary>
        [BindGetComponent(typeof(dfLabel), "BlueTeamScoresLabel")]
        private dfLabel _blueTeamScoresLabel;
        /// <summary>
        /// The two team "scores" labels are filled with team frags by OnTeamsFragsChanged, and
        /// MarkActiveTeam tints the local player's team yellow.
        /// </summary>
        [BindGetComponent(typeof(dfLabel), "RedTeamScoresLabel")]
        private dfLabel _redTeamScoresLabel;
        
        /// <summary>
        /// Rewritten by UpdateTeamsCount each time any player spawns.
        /// </summary>
        [BindGetComponent(typeof(dfLabel), "BlueTeamCountLabel")]
        private dfLabel _blueTeamCountLabel;
        [BindGetComponent(typeof(dfLabel), "RedTeamCountLabel")]
        private dfLabel _redTeamCountLabel;

        /// <summary>
        /// Hidden in Started and not made visible again in this class.
        /// </summary>
        [BindGetComponent(typeof(dfLabel), "ShootAmountLabel")]
        private dfLabel _shootButtonAmountLabel;
        /// <summary>
        /// Visible only while the local actor has a consumable ability config; OnAbilityUsed hides
        /// it again once the remaining count drops to zero.
        /// </summary>
        [BindGetComponent(typeof(dfButton), "UseSkillButton")]
        private dfButton _useSkillButton;
        [BindGetComponent(typeof(dfLabel), "SkillsAmountLabel")]
        private dfLabel _skillButtonAmountLabel;
        [BindGetComponent(typeof(dfTextureSprite), "SkillIconSprite")]
        private dfTextureSprite _skillIconSprite;

        [BindGetComponent(typeof(dfLabel), "HealthLabel")]
        private dfLabel healthLabel;

        /// <summary>
        /// skillButtonCooldown gets a countdown from OnAbilityUsed after each use that still leaves
        /// charges.
        /// </summary>
        [BindGetComponent(typeof(CooldownSpriteEvents), "SkillButtonCooldownSprite")]
        private CooldownSpriteEvents skillButtonCooldown;
        [BindGetComponent(typeof(CooldownSpriteEvents), "ShootButtonCooldownSprite")]
        private CooldownSpriteEvents shootButtonCooldown;

        [BindGetComponent(typeof(dfLabel), "ScoresLabel")]
        private dfLabel _scoreLabel;
        [BindGetComponent(typeof(dfLabel), "FragsLabel")]
        private dfLabel _fragsLabel;
        [BindGetComponent(typeof(dfLabel), "TimeLabel")]
        private dfLabel _timerLabel;
        /// <summary>
        /// Handle to the running countdown; OnTimeLimitChanged stops the previous one before
        /// starting another, so only one coroutine writes _timerLabel at a time.
        /// </summary>
        private StopableCoroutine _timerTextCoroutine;

        [BindGetComponent(typeof(dfTextbox), "ChatTextbox")]
        private dfTextbox _chatTextBox;

        [BindGetComponent(typeof(dfPanel), "ChatPanel")]
        private dfPanel _chatPanel;

        [BindGetComponent(typeof(dfRichTextLabel), "ChatRichTextLabel")]
        private dfRichTextLabel _chatLabel;
        [BindGetComponent(typeof(dfButton), "ChatSubmitButton")]
        private dfButton _chatSubmitButton;
        /// <summary>
        /// Flipped on each click of the chat label, starting with the input hidden.
        /// </summary>
        private bool _isChatInputShown = false;

        /// <summary>
        /// Resource paths of the alternative HUD layouts, indexed by the controls option in
        /// GetCurrentHUD.
        /// </summary>
        private string[] hudOptions = new string[] { "GameUI/HUD_1", "GameUI/HUD_2" };

        //timer
        private float _reminderTime = 5.0f;


        /// <summary>
        /// Formatted chat lines kept until OnChatCleared; OnChatLineAdded draws only the last three
        /// of them.
        /// </summary>
        List<string> _chatList = new List<string>();

        /// <summary>
        /// Clamps the controls option into the array bounds, so an index of -1 loads HUD_1 and an
        /// index of 5 loads HUD_2.
        /// </summary>
        private string GetCurrentHUD()
        {
            string res = hudOptions[0];
            int optionIndex = GameOptions.controlsOptionIndex;
            if (optionIndex < 0)
            {
                optionIndex = 0;
            }
            if (optionIndex >= hudOptions.Length)
            {
                optionIndex = hudOptions.Length - 1;
            }
            res = hudOptions[optionIndex];
            return res;
        }

        public override string GetViewObjectName()
        {
            return "NewScene_UIRoot";
        }

        /// <summary>
        /// Visibility, binding, Started and the callback all run only when LoadUIPrefab produced an
        /// instance; if loading fails, onUIShowed is never invoked.
        /// </summary>
        public override void Show(Action onUIShowed)
        {
            LoadUIPrefab(GetCurrentHUD());
            if (_uiInstance != null)
            {
                MakeUIVisible(true);
                // Binding must come before Started, because Started and the handlers it may call
                // at once write to the bound labels.
                BindTo(_uiInstance);
                Started();
                if(onUIShowed != null)
                {
                    onUIShowed();
                }
            }
        }

        /// <summary>
        /// Each of the local-player, game-mode and chat hookups either applies the current state
        /// now or subscribes for when it appears; _isStarted is set last, after all subscriptions
        /// exist.
        /// </summary>
        void Started()
        {
            Debug.Log("HUD Started");
            // The defaults come first, so a local player that already exists shows its own count.
            _shootButtonAmountLabel.IsVisible = false;
            _skillButtonAmountLabel.IsVisible = true;
            _skillButtonAmountLabel.Text = " " + 0;
            // An existing local player is applied directly and the spawn event is not subscribed;
            // otherwise the handler runs when the local player spawns.
            if (ZenriRo.MPShooter.NetActor.localPlayer != null)
            {
                OnLocalPlayerSpawned(ZenriRo.MPShooter.NetActor.localPlayer);
            }
            else
            {
                ZenriRo.MPShooter.NetActor.onLocalPlayerSpawned += OnLocalPlayerSpawned;
            }
            // These three static events are subscribed on every start, whether or not a player or
            // game mode exists yet.
            ZenriRo.MPShooter.NetActor.onPlayerSpawned += OnPlayerSpawned;
            ZenriRo.MPShooter.NetActor.onPlayerKilled += OnPlayerKilled;
            ZenriRo.MPShooter.PickUpItem.onItemPicked += OnItemPickedByPlayer;

            //subscribe to game mode events
            if (ZenriRo.MPShooter.BaseNetTeamGame.instance != null)
            {
                OnGameModeActivated(ZenriRo.MPShooter.BaseNetTeamGame.instance);

                // A match already in progress had its onMatchStarted raised before this HUD
                // subscribed, so its timer is started here instead.
                if (ZenriRo.MPShooter.BaseNetTeamGame.instance.state.state == ZenriRo.MPShooter.GameStateInfo.State.InProgress)
                {
                    OnMatchStarted(ZenriRo.MPShooter.BaseNetTeamGame.instance);
                }

            }
            else
            {
                // With no instance yet, the HUD waits for activation, and the flag keeps
                // UnsubscribeFromEvents detaching this static handler instead of instance
                // handlers.
                _isGameModeActivated = false;
                ZenriRo.MPShooter.BaseNetTeamGame.onGameModeActivated += OnGameModeActivated;
            }

            //chat
            SimplePhotonChat.instance.onLineAdded += this.OnChatLineAdded;
            SimplePhotonChat.instance.onChatCleared += this.OnChatCleared;
            SimplePhotonChat.instance.ClearChat();

            _isStarted = true;
        }

        /// <summary>
        /// Both ids are resolved to names, but text is shown only when the local player killed
        /// someone other than itself; self-kills and kills between other players show nothing.
        /// </summary>
        private void OnPlayerKilled(int victimNetId, int killerNetId)
        {
            string victimName = ZenriRo.MPShooter.NetPlayer.Get(victimNetId).name;
            string killerName = ZenriRo.MPShooter.NetPlayer.Get(killerNetId).name;

            if(ZenriRo.MPShooter.NetPlayer.localPlayerNetId == killerNetId && ZenriRo.MPShooter.NetPlayer.localPlayerNetId != victimNetId)
            {
                GUIFXController.ShowTextFX(dfLanguageManager.Localize("You_destroyed") + " " + victimName, Color.white, 1f, null);
            }
        }

        /// <summary>
        /// Detaches from the static activation event first, so a later activation does not attach a
        /// second set, then subscribes to the instance and pushes current team and local-player
        /// values with a delta of 0, so the labels are correct before any change event arrives.
        /// </summary>
        void OnGameModeActivated(ZenriRo.MPShooter.BaseNetTeamGame gameMode)
        {
            ZenriRo.MPShooter.BaseNetTeamGame.onGameModeActivated -= OnGameModeActivated;
            gameMode.onPlayerScoreChanged += OnPlayerScoreChanged;
            gameMode.onPlayerFragsChanged += OnPlayerFragsChanged;
            gameMode.onMatchStarted += OnMatchStarted;
            gameMode.onMatchFinished += OnMatchFinished;
            gameMode.onTimeLimitChanged += OnTimeLimitChanged;
            gameMode.onNetworkProblem += OnNetworkProblem;
            gameMode.onTeamsScoreChanged += OnTeamsScoreChanged;
            gameMode.onTeamsFragsChanged += OnTeamsFragsChanged;

            OnTeamsScoreChanged(gameMode);
            OnTeamsFragsChanged(gameMode);
            OnPlayerScoreChanged(gameMode.state.localPlayerInfo, 0);
            OnPlayerFragsChanged(gameMode.state.localPlayerInfo, 0);


            // Set only after every instance handler is attached, so UnsubscribeFromEvents removes
            // exactly this set.
            _isGameModeActivated = true;

        }

        /// <summary>
        /// The text starts as LOSE and is replaced by WIN or DRAW, while win is true only for Win.
        /// All windows close before the end popup, whose callback opens the post-match UI.
        /// </summary>
        void OnMatchFinished(ZenriRo.MPShooter.BaseNetTeamGame gameMode)
        {

            bool win = gameMode.state.result == ZenriRo.MPShooter.GameStateInfo.Result.Win;
            string resultText = "LOSE";
            if(gameMode.state.result == ZenriRo.MPShooter.GameStateInfo.Result.Win)
            {
                resultText = "WIN";
            }
            if (gameMode.state.result == ZenriRo.MPShooter.GameStateInfo.Result.Draw)
            {
                resultText = "DRAW";
            }
            ZenriRo.MPShooter.Env.gui.CloseAllUIWindows();
            PopUps.ShowEndMatchPopup(dfLanguageManager.Localize(dfLanguageManager.Localize(resultText)), win, () =>
            {
                ZenriRo.MPShooter.Env.gui.postMatchUI.Show();
            });

        }

        void ShowCurrentInfo()
        {
        }

        /// <summary>
        /// Starting a match restarts the countdown from the game mode's remaining time.
        /// </summary>
        void OnMatchStarted(ZenriRo.MPShooter.BaseNetTeamGame gameMode)
        {
            OnTimeLimitChanged(gameMode);
        }

        /// <summary>
        /// Handlers are removed before base.Close, and both flags are reset afterwards so a later
        /// Show starts over from Started.
        /// </summary>
        public override void Close()
        {
            if(_isStarted)
            {
                UnsubscribeFromEvents();
            }
            base.Close();
            _isStarted = false;
            _isGameModeActivated = false;
        }

        /// <summary>
        /// Mirrors Started. If the game-mode instance is already null here, its handlers are not
        /// removed. Removing a handler that was never added to a C# event does nothing, so the
        /// static lines are harmless when Started took the direct path.
        /// </summary>
        void UnsubscribeFromEvents()
        {
            if (_isGameModeActivated)
            {
                if (ZenriRo.MPShooter.BaseNetTeamGame.instance != null)
                {
                    ZenriRo.MPShooter.BaseNetTeamGame.instance.onPlayerScoreChanged -= OnPlayerScoreChanged;
                    ZenriRo.MPShooter.BaseNetTeamGame.instance.onPlayerFragsChanged -= OnPlayerFragsChanged;
                    ZenriRo.MPShooter.BaseNetTeamGame.instance.onMatchStarted -= OnMatchStarted;
                    ZenriRo.MPShooter.BaseNetTeamGame.instance.onMatchFinished -= OnMatchFinished;
                    ZenriRo.MPShooter.BaseNetTeamGame.instance.onTimeLimitChanged -= OnTimeLimitChanged;
                    ZenriRo.MPShooter.BaseNetTeamGame.instance.onNetworkProblem -= OnNetworkProblem;
                    ZenriRo.MPShooter.BaseNetTeamGame.instance.onTeamsScoreChanged -= OnTeamsScoreChanged;
                    ZenriRo.MPShooter.BaseNetTeamGame.instance.onTeamsFragsChanged -= OnTeamsFragsChanged;
                }
            }
            else
            {
                ZenriRo.MPShooter.BaseNetTeamGame.onGameModeActivated -= OnGameModeActivated;
            }

            //chat
            SimplePhotonChat.instance.onLineAdded -= this.OnChatLineAdded;
            SimplePhotonChat.instance.onChatCleared -= this.OnChatCleared;


            //actors
            ZenriRo.MPShooter.NetActor.onLocalPlayerSpawned -= OnLocalPlayerSpawned;
            ZenriRo.MPShooter.NetActor.onPlayerSpawned -= OnPlayerSpawned;
            ZenriRo.MPShooter.NetActor.onPlayerKilled -= OnPlayerKilled;
            ZenriRo.MPShooter.PickUpItem.onItemPicked -= OnItemPickedByPlayer;

            // Handlers are removed from whichever actor is the local player at this moment,
            // matching the ones OnLocalPlayerSpawned attached.
            if (ZenriRo.MPShooter.NetActor.localPlayer != null)
            {
                ZenriRo.MPShooter.NetActor.localPlayer.destructible.onHealthValueChanged -= OnHealthValueChanged;
                ZenriRo.MPShooter.NetActor.localPlayer.destructible.onDamage -= OnDamageHUDHitFX;
                ZenriRo.MPShooter.NetActor.localPlayer.onAbilityUsed -= OnAbilityUsed;
            }

        }

        /// <summary>
        /// Confirming the popup leaves the match through ExitToMainMenu.
        /// </summary>
        void OnNetworkProblem(ZenriRo.MPShooter.BaseNetTeamGame gameMode)
        {
            PopUps.ShowInfoPopup(dfLanguageManager.Localize("NETWORK_PROBLEM"), ExitToMainMenu);
        }

        void OnTeamsScoreChanged(ZenriRo.MPShooter.BaseNetTeamGame gameMode)
        {

            int blueTeamScore = gameMode.state.teams[0].currentTeamPlayersScore;
            int redTeamScore = gameMode.state.teams[1].currentTeamPlayersScore;

        }

        /// <summary>
        /// Team 0 is shown as blue and team 1 as red; for example, frags 7 and 3 set the labels to
        /// "7" and "3".
        /// </summary>
        void OnTeamsFragsChanged(ZenriRo.MPShooter.BaseNetTeamGame gameMode)
        {
            int blueTeamFrags = gameMode.state.teams[0].currentTeamPlayersFrags;
            int redTeamFrags = gameMode.state.teams[1].currentTeamPlayersFrags;

            _blueTeamScoresLabel.Text = string.Empty + blueTeamFrags;
            _redTeamScoresLabel.Text = string.Empty + redTeamFrags;
        }
        /// <summary>
        /// Stopping the old coroutine first keeps two countdowns from overwriting the timer label
        /// in turn.
        /// </summary>
        void OnTimeLimitChanged(ZenriRo.MPShooter.BaseNetTeamGame gameMode)
        {
            if(_timerTextCoroutine != null)
            {
                _timerTextCoroutine.Stop();
            }
            _timerTextCoroutine = ExternalCoroutine.Start(TimerUpdater(gameMode.matchRestTime));
        }

        /// <summary>
        /// Health here is read from the static localPlayer and concatenated as is, while
        /// OnHealthValueChanged later truncates both values to int. The damage, health and ability
        /// handlers attached here are removed in UnsubscribeFromEvents.
        /// </summary>
        void OnLocalPlayerSpawned(ZenriRo.MPShooter.NetActor localActor)
        {
            healthLabel.Text = ZenriRo.MPShooter.NetActor.localPlayer.destructible.health + "/" + ZenriRo.MPShooter.NetActor.localPlayer.destructible.maxHealth;
            ZenriRo.MPShooter.NetActor.localPlayer.destructible.onHealthValueChanged += OnHealthValueChanged;
            ZenriRo.MPShooter.NetActor.localPlayer.destructible.onDamage += OnDamageHUDHitFX;
            ZenriRo.MPShooter.NetActor.localPlayer.onAbilityUsed += OnAbilityUsed;

            // The skill button is shown only when a consumable ability config exists, though the
            // count label is shown either way.
            _useSkillButton.IsVisible = (localActor.consumableAbilityCfg != null);
            _skillButtonAmountLabel.IsVisible = true;
            _skillButtonAmountLabel.Text = " " + localActor.consumableAbilityCount;

            if(localActor.consumableAbilityCfg != null)
            {
                _skillIconSprite.Texture = GetItemTexture(localActor.consumableAbilityCfg.iconName);
            }

            // Highlights the local player's team on the team labels.
            MarkActiveTeam(localActor.teamId);
        }

        /// <summary>
        /// Builds a Resources path under ItemsIcons, so "bomb" becomes "ItemsIcons/bomb". A null or
        /// empty name returns null without loading, and Resources.Load also returns null when
        /// nothing exists at the path.
        /// </summary>
        private Texture2D GetItemTexture(string name)
        {
            if(string.IsNullOrEmpty(name))
            {
                return null;
            }
            string folder = "ItemsIcons";
            string fullName = string.Format("{0}/{1}", folder, name);
            return Resources.Load<Texture2D>(fullName);
            
        }

        /// <summary>
        /// A count of zero or less hides both the button and its label. Otherwise a count of 2, for
        /// example, shows " 2" and starts the cooldown sprite for the config's cooldownTime.
        /// </summary>
        void OnAbilityUsed(ZenriRo.MPShooter.NetActor actor)
        {
            if (actor.consumableAbilityCount <= 0)
            {
                _useSkillButton.IsVisible = false;
                _skillButtonAmountLabel.IsVisible = false;
            }
            else
            { 
                _skillButtonAmountLabel.IsVisible = true;
                _skillButtonAmountLabel.Text = " " + actor.consumableAbilityCount;
                skillButtonCooldown.StartCountdown(actor.consumableAbilityCfg.cooldownTime);
            }
        }

        /// <summary>
        /// Plays the hit effect on every damage event of the local player, whatever the amount.
        /// </summary>
        void OnDamageHUDHitFX(ZenriRo.MPShooter.Destructible d, float dmg, ZenriRo.MPShooter.AffectHitInfo hitInfo)
        {
            GUIFXController.ShowHitFX();
        }

        /// <summary>
        /// Fires for every spawning player; it announces the join in chat and recounts both teams.
        /// </summary>
        void OnPlayerSpawned(ZenriRo.MPShooter.NetActor obj)
        {
            SimplePhotonChat.instance.AddLine("Player " + obj.name+" has joined the match");
            UpdateTeamsCount();
        }


        /// <summary>
        /// Index 0 turns blue yellow and red white, and index 1 does the reverse; any other index
        /// leaves both colors unchanged.
        /// </summary>
        void MarkActiveTeam(int activeTeamIndex)
        {
            if(activeTeamIndex == 0)
            {
                _blueTeamScoresLabel.Color = Color.yellow;
                _redTeamScoresLabel.Color = Color.white;
            }
            if(activeTeamIndex == 1)
            {
                _blueTeamScoresLabel.Color = Color.white;
                _redTeamScoresLabel.Color = Color.yellow;
            }
        }

        /// <summary>
        /// With no game-mode instance both counts show 0; otherwise they are the player counts of
        /// teams 0 and 1.
        /// </summary>
        void UpdateTeamsCount()
        {
            int blueTeamCount = 0;
            int redTeamCount = 0;
            if (ZenriRo.MPShooter.BaseNetTeamGame.instance != null)
            {
                blueTeamCount = ZenriRo.MPShooter.BaseNetTeamGame.instance.state.teams[0].players.Count;
                redTeamCount = ZenriRo.MPShooter.BaseNetTeamGame.instance.state.teams[1].players.Count;
            }
            _blueTeamCountLabel.Text = string.Empty + blueTeamCount;
            _redTeamCountLabel.Text = string.Empty + redTeamCount;
        }

        void MoveLeft()
        {
            ZenriRo.MPShooter.NetActor.localPlayer.movementController.direction =ZenriRo.MPShooter.PlayerMovementController.Direction.Left;
            ZenriRo.MPShooter.NetActor.localPlayer.movementController.Move();
        }

        void MoveRight()
        {
            ZenriRo.MPShooter.NetActor.localPlayer.movementController.direction = ZenriRo.MPShooter.PlayerMovementController.Direction.Right;
            ZenriRo.MPShooter.NetActor.localPlayer.movementController.Move();
        }

        /// <summary>
        /// Press calls Jump and the matching MouseUp handler calls StopJump; both do nothing while
        /// there is no local player.
        /// </summary>
        [BindToControlMouseDown("JumpButton")]
        void JumpButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            Debug.Log("JumpButtonDown");
            if (ZenriRo.MPShooter.NetActor.localPlayer != null)
            {
                ZenriRo.MPShooter.NetActor.localPlayer.movementController.Jump();
            }
        }

        [BindToComponentEvent("MouseUp", typeof(dfButton), "JumpButton")]
        void JumpButtonUp(dfControl control, dfMouseEventArgs mouseEvent)
        {
            Debug.Log("JumpButtonUp");
            if (ZenriRo.MPShooter.NetActor.localPlayer != null)
            {
                ZenriRo.MPShooter.NetActor.localPlayer.movementController.StopJump();
            }
        }

        /// <summary>
        /// Press starts and release stops use of the primary weapon, so the weapon stays in use for
        /// as long as the button is held.
        /// </summary>
        [BindToControlMouseDown("ShootButton")]
        void ShootButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            Debug.Log("ShootButtonDown");
            if (ZenriRo.MPShooter.NetActor.localPlayer != null)
            {
                ZenriRo.MPShooter.NetActor.localPlayer.StartUseEquippedItem(ZenriRo.MPShooter.Actor.WeaponSlots.PrimaryWeapon);
            }
        }

        [BindToComponentEvent("MouseUp", typeof(dfButton), "ShootButton")]
        void ShootButtonUp(dfControl control, dfMouseEventArgs mouseEvent)
        {
            Debug.Log("ShootButtonUp");
            if (ZenriRo.MPShooter.NetActor.localPlayer != null)
            {
                ZenriRo.MPShooter.NetActor.localPlayer.StopUseEquippedItem(ZenriRo.MPShooter.Actor.WeaponSlots.PrimaryWeapon);
            }
        }

        /// <summary>
        /// Each press tries one consumable ability use; the HUD count updates later through the
        /// onAbilityUsed event.
        /// </summary>
        [BindToControlMouseDown("UseSkillButton")]
        void UseSkillButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            if (ZenriRo.MPShooter.NetActor.localPlayer != null)
            {
                ZenriRo.MPShooter.NetActor.localPlayer.UseConsumableAbility();
            }
        }

        [BindToComponentEvent("MouseUp", typeof(dfButton), "UseSkillButton")]
        void UseSkillButtonUp(dfControl control, dfMouseEventArgs mouseEvent)
        {
        }

        /// <summary>
        /// Analytics are recorded on every press, but leaving happens only on Yes. During an
        /// in-progress match one energy is consumed first and the exit waits for its callback
        /// whatever its success value; otherwise the exit is immediate.
        /// </summary>
        [BindToControlMouseDown("BackButton")]
        void BackButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            ZenriRo.MPShooter.ProjectAnalytics.UsedButton("HUD", "BackButton");
            PopUps.ShowYesNoPopup(dfLanguageManager.Localize("LEAVE_DIALOG"), (() =>
            {
                //Leave game
                ZenriRo.MPShooter.ProjectAnalytics.LeaveGame();
                if (ZenriRo.MPShooter.BaseNetTeamGame.instance != null && ZenriRo.MPShooter.BaseNetTeamGame.instance.state.state == ZenriRo.MPShooter.GameStateInfo.State.InProgress)
                {
                    ZenriRo.MPShooter.Env.localUser.ConsumeEnergy(1, (success) =>
                    {
                        ExitToMainMenu();
                    });
                }
                else
                {
                    ExitToMainMenu();
                }

            }));
        }

        /// <summary>
        /// The casts truncate, so health 73.6 of 100 shows "73/100".
        /// </summary>
        void OnHealthValueChanged(ZenriRo.MPShooter.Destructible destructible, float health, float deltaHealth)
        {
            healthLabel.Text = ((int)destructible.health) + "/" + ((int)destructible.maxHealth);
        }

        /// <summary>
        /// Runs for pickups by any player. Coins show "+scores" in yellow and heals show
        /// "+healValue" in green; other item types show nothing.
        /// </summary>
        void OnItemPickedByPlayer(ZenriRo.MPShooter.PickUpItem item, int playerNetId, ZenriRo.MPShooter.NetActor player)
        {
            if (item is ZenriRo.MPShooter.PickUpItemCoin)
            {
                ZenriRo.MPShooter.PickUpItemCoin coin = item as ZenriRo.MPShooter.PickUpItemCoin;
                ShowFloatText(player.gameObject.transform.position, "+" + coin.scores, Color.yellow);
            }
            if (item is ZenriRo.MPShooter.PickUpHeal)
            {
                ZenriRo.MPShooter.PickUpHeal heal = item as ZenriRo.MPShooter.PickUpHeal;
                ShowFloatText(player.gameObject.transform.position, "+" + heal.healValue, Color.green);
            }
        }

        /// <summary>
        /// Raises the text one unit above the given position so it appears over the player.
        /// </summary>
        void ShowFloatText(Vector3 pos, string text, Color color)
        {
            Vector3 offset = new Vector3(0, 1, 0);
            SimpleFloatingTextController.SpawnFloatingText(pos + offset, text, color, 0.5f, 2, 2, true);
        }

        /// <summary>
        /// Fires for every player, but only the local player's score is shown.
        /// </summary>
        void OnPlayerScoreChanged(ZenriRo.MPShooter.GamePlayerInfo player, int deltaScore)
        {
            if (player.isLocal)
            {
                _scoreLabel.Text = player.score.ToString();
            }
        }

        /// <summary>
        /// Only the local player's frags reach the label.
        /// </summary>
        void OnPlayerFragsChanged(ZenriRo.MPShooter.GamePlayerInfo player, int deltaScore)
        {
            if (player.isLocal)
            {
                _fragsLabel.Text = player.frags.ToString();
                
            }
        }

        /// <summary>
        /// Counts down by measuring the real Time.time gap between iterations, so a late frame
        /// still subtracts the true elapsed time. It ends when the HUD instance is gone or the time
        /// reaches zero, which shows "0:00".
        /// </summary>
        IEnumerator TimerUpdater(float timeDuration)
        {
            Debug.Log("TimerUpdater "+timeDuration);
            YieldInstruction period = new WaitForSeconds(1);
            float _prevT = Time.time;

            while (true)
            {
                
                // On the first pass dt is 0, so the full duration is shown right away.
                float dt = Time.time - _prevT;
                _prevT = Time.time;
                timeDuration = timeDuration - dt;
                if (_uiInstance == null)
                {
                    yield break;
                }

                if (timeDuration <= 0)
                {
                    _timerLabel.Text = "0:00";
                    yield break;
                }

                // With _reminderTime at 5, a remaining 4.7 s shows "4 seconds remain", once on
                // each one-second tick.
                if(_reminderTime >= timeDuration)
                {
                    GUIFXController.ShowTextFX(Mathf.FloorToInt(timeDuration) + " " + dfLanguageManager.Localize("seconds remain"));
                }

                // The cast drops the fraction, so 125.9 s becomes 125 s and displays "2:05".
                TimeSpan t = new TimeSpan(0, 0, (int)timeDuration);
                _timerLabel.Text = string.Format("{0}:{1:00}", t.Minutes, t.Seconds);
                yield return period;
            }
        }

        /// <summary>
        /// Windows are closed before the Photon disconnect, and then the intermission scene is
        /// loaded.
        /// </summary>
        void ExitToMainMenu()
        {
            ZenriRo.MPShooter.Env.gui.CloseAllUIWindows();
            PhotonNetwork.Disconnect();
            Application.LoadLevel("IntermissionUI");
        }

        #region Chat

        /// <summary>
        /// Showing the input brings the chat panel to full opacity, and hiding it dims the panel to
        /// 0.3.
        /// </summary>
        [BindToControlMouseDown("ChatRichTextLabel")]
        void _chatLabelMouseDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            _isChatInputShown = !_isChatInputShown;
            if(_isChatInputShown)
            {
                _chatTextBox.IsVisible = true;
                _chatSubmitButton.IsVisible = true;
                _chatPanel.Opacity = 1.0f;
            }
            else
            {
                _chatTextBox.IsVisible = false;
                _chatSubmitButton.IsVisible = false;
                _chatPanel.Opacity = 0.3f;
            }
        }

        /// <summary>
        /// Empty text is not sent, but the textbox is cleared after every press.
        /// </summary>
        [BindToControlMouseDown("ChatSubmitButton")]
        void ChatSubmitButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            if(!string.IsNullOrEmpty(_chatTextBox.Text))
            {
                SimplePhotonChat.instance.SendChat(_chatTextBox.Text);
            }
            _chatTextBox.Text = string.Empty;
        }

        void OnChatLineAdded(string name, string newLine)
        {
            // Lines without a name are added unstyled.
            string nameColor = "#00ffff";
            string line;
            if(!string.IsNullOrEmpty(name))
            {
                line = string.Format("<span style=\"color: {0}\"> {1}: </span> {2} \n", nameColor, name, newLine);
            }
            else
            {
                line =  newLine + "\n";
            }
           
            _chatList.Add(line);
            int maxLines = 3;
            int firstLineToDraw = 0;
            if(_chatList.Count - maxLines > 0)
            {
                firstLineToDraw = _chatList.Count - maxLines;
            }
            _chatLabel.Text = " ";
            for(int i=firstLineToDraw; i<_chatList.Count; i++)
            {
                _chatLabel.Text += _chatList[i];
            }
            
            _chatLabel.PerformLayout();
            _chatLabel.ScrollToBottom();
        }

        /// <summary>
        /// Empties both the stored lines and the label, so the next line starts a fresh three-line
        /// window.
        /// </summary>
        void OnChatCleared()
        {
            _chatList.Clear();
            _chatLabel.Text = string.Empty;
        }

        #endregion
    }
}
