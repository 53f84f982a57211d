/*
 * Shows the end-of-match screen for a two-team game. It reads the result and both teams' player
 * lists from BaseNetTeamGame.instance.state, fills the win/lose label and both score lists, and
 * shows the local player's daily leaderboard place once the server replies. Pressing the close
 * button opens a loot popup with the match XP and coins. Its callback either runs the win-reward
 * roulette, which applies the prize to the local user and saves, or leaves for the intermission
 * scene. Show must run first, because it binds the labels and lists that every other method writes
 * to.
 */
using System;
using System.Collections.Generic;
using SmartBinder.Unity;
using SmartBinder.Unity.DFGUI;
using UnityEngine;
using ZenriRo.MPShooter;
using ZenriRo.MPShooter.Server;

namespace ZenriRo
{
    public class PostMatchUIViewController : UIViewController
    {
        [BindGetComponent(typeof(dfLabel), "WinLoseLabel")]
        private dfLabel _winLoseLabel;

        /// <summary>
        /// -1 means not yet known; ShowLeaderBoardPosition prints "..." for any negative value
        /// until the server reply replaces both fields.
        /// </summary>
        private int _leaderBoardPosition = -1;
        private int _leaderBoardScores = -1;

        /// <summary>
        /// Kept as a field because CloseButtonDown sends it to analytics; it stays "Result Unknown"
        /// if the match result is none of win, lose or draw.
        /// </summary>
        private string _ResultMsg = "Result Unknown";

        private bool _isWinner;

        [BindGetComponent(typeof(BasicListController), "BlueTeamScrollPanel")]
        private BasicListController _blueTeamListController;

        [BindGetComponent(typeof(dfPanel), "BlueTeamBonusInfoPanel")]
        private dfPanel _blueTeamBonusPanel;

        [BindGetComponent(typeof(dfLabel), "BlueCoinsBonusLabel")]
        private dfLabel _blueTeamBonusLabel;

        [BindGetComponent(typeof(dfLabel), "BlueTeamStatusLabel")]
        private dfLabel _blueTeamStatusLabel;

        [BindGetComponent(typeof(BasicListController), "RedTeamScrollPanel")]
        private BasicListController _redTeamListController;

        [BindGetComponent(typeof(dfLabel), "LeaderBoardPositionLabel")]
        private dfLabel _leaderBoardPositionLabel;

        [BindGetComponent(typeof(dfPanel), "RedTeamBonusInfoPanel")]
        private dfPanel _redTeamBonusPanel;

        [BindGetComponent(typeof(dfLabel), "RedCoinsBonusLabel")]
        private dfLabel _redTeamBonusLabel;

        [BindGetComponent(typeof(dfLabel), "RedTeamStatusLabel")]
        private dfLabel _redTeamStatusLabel;

        public PostMatchUIViewController()
        {
        }

        public override string GetViewObjectName()
        {
            return "NewScene_UIRoot";
        }

        public override void Show(Action onUIShowed)
        {
            // If _uiInstance is still null after this, nothing is bound or filled and onUIShowed
            // is never called.
            LoadUIPrefab("GameUI/PostMatchUI");

            if (_uiInstance != null) {
                MakeUIVisible(true);
                // Binding must come before Started, because FillInfo writes to the labels and list
                // controllers that the Bind attributes on the fields resolve.
                BindTo(_uiInstance);
                Started();
                if (onUIShowed != null) {
                    onUIShowed();
                }
            }
        }

        void Started()
        {
            FillInfo();
        }

        void FillInfo()
        {
            _isWinner = false;

            switch(BaseNetTeamGame.instance.state.result)
            {
                case GameStateInfo.Result.Win:
                    _isWinner = true;
                    _ResultMsg = "WIN";
                    break;
                case GameStateInfo.Result.Lose:
                    _ResultMsg = "LOSE";
                    break;
                case GameStateInfo.Result.Draw:
                    _ResultMsg = "DRAW";
                    break;
            }

            _winLoseLabel.Text = dfLanguageManager.Localize(_ResultMsg);
            
            // Red (teams[1]) is filled before blue (teams[0]); either fill may start the
            // asynchronous score submission for the local player.
            FillRedTeamList();
            FillBlueTeamList();

   
            // On first show this runs before any server reply, so the -1 defaults make it print
            // "..."; SubmitScoresToServer calls it again with real values.
            ShowLeaderBoardPosition(_leaderBoardPosition, _leaderBoardScores);
        }

        [BindToControlMouseDown("CloseButton")]
        void CloseButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            int levelStartXP;
            int levelEndXP;
            GameStateInfo gameState = BaseNetTeamGame.instance.state;

            // XP the user had before this match, found by taking the match reward off current XP;
            // e.g. 1500 current and 200 reward gives 1300, and the level bounds for 1300 are
            // passed to the loot popup.
            int xpBeforeRewards = Env.localUser.xp - gameState.reward.totalXP;
            Env.localUser.GetLevelByXP(xpBeforeRewards, out levelStartXP, out levelEndXP);

            Debug.Log("levelStartXP = " + levelStartXP + " levelEndXP = " + levelEndXP + " xpBeforeReward = " + xpBeforeRewards + " gameState.reward.totalXP = " + gameState.reward.totalXP);

            // HandleWinReward is handed to the loot popup as its callback, while the analytics
            // call below runs right away on the click.
            PopUps.ShowLootPopup(levelStartXP,
                                 levelEndXP,
                                 xpBeforeRewards,
                                 gameState.reward.totalXP,
                                 gameState.reward.totalSC,
                                 HandleWinReward);    

            ProjectAnalytics.BattleResult(_ResultMsg, gameState.localPlayerInfo.frags, gameState.localPlayerInfo.deaths);
        }

        void ExitToMainMenu()
        {
            // Every path out of the reward flow ends here: drop the Photon connection, close all
            // windows and load the intermission scene by name.
            PhotonNetwork.Disconnect();
            Env.gui.CloseAllUIWindows();
            Application.LoadLevel("IntermissionUI_Preload");
        }

        void HandleWinReward()
        {
            Env.gui.CloseAllUIWindows();

            // Checks the game state's result again rather than _isWinner; only a win gets the
            // roulette, and every other result exits at once.
            if (BaseNetTeamGame.instance.state.result == GameStateInfo.Result.Win)
            {
                WinRewardPopupWindow popup = PopUps.ShowWinRoulettePopup(ExitToMainMenu);

                // On success the prize is applied and the user saved before the popup shows it; on
                // error the roulette is closed and an info popup, whose callback exits to the
                // menu, takes its place.
                GameServer.GetWinReward((info) =>
                {
                    string name;
                    Texture2D icon;
                    int amount = info.reward.itemsAmount;
                    ApplyRewardsAndGetUIInfo(info.reward.itemId, amount, out name, out icon);
                    Env.localUser.ServerSave();
                    popup.ShowItem(name, amount, icon);

                }, (text) =>
                {
                    PopUps.CloseLastPopup();

                    PopUps.ShowInfoPopup(dfLanguageManager.Localize("Server_error"), ExitToMainMenu);

                });
            }
            else
            {
                ExitToMainMenu();
            }
        }

        void ApplyRewardsAndGetUIInfo(string itemId, int amount,out string name,out Texture2D icon)
        {
            // Every branch below overwrites these defaults; itemId is reported to analytics
            // whatever its value.
            name = "Coins";
            icon = GetItemTexture("Coin");

            ProjectAnalytics.WinReward(itemId);
            
            if (itemId == "energy")
            {
                Env.localUser.AddEnergy(amount);

                ProjectAnalytics.EnergyIncome("WinReard", amount);

                name = "Energy";
                icon = GetItemTexture("Energy");
            } 
            else
            if (itemId == "coins")
            {
                Env.localUser.inventory.money.AddSC(amount);
                ProjectAnalytics.SCIncome("WinReard", amount);

                name = "Coins";
                icon = GetItemTexture("Coin");
            }
            else
            if (itemId == "xp")
            {
                Env.localUser.AddXP(amount);

                name = "XP";
                icon = GetItemTexture("XP");
            }
            else
            {
                // Any id other than energy, coins or xp is treated as an inventory item, and its
                // config supplies both the icon resource name and the display name.
                Env.localUser.inventory.AddItem(itemId, amount, true);
                string resName = Env.configs.GetConfig<InventoryItemCfg>(itemId).iconName;
                icon = GetItemTexture(resName);
                name = Env.configs.GetConfig<InventoryItemCfg>(itemId).name;
            }
        }

        Texture2D GetItemTexture(string name)
        {
            // Null or empty names return null without a lookup; otherwise ItemsIcons/<name> is
            // loaded from a Resources folder, which also yields null when no such texture exists.
            if (String.IsNullOrEmpty(name)) return null;

            String resPath = "ItemsIcons";
            String itemPath = String.Format("{0}/{1}", resPath, name);

            return Resources.Load<Texture2D>(itemPath);
        }

        void ShowTeamBonus(int team, bool show, string bonus)
        {
            // Team id 0 maps to the blue panel and 1 to the red one; any other id changes nothing.
            if (team == 0)
            {
                _blueTeamBonusPanel.IsVisible = show;
                _blueTeamBonusLabel.Text = bonus;
            }

            if (team == 1)
            {
                _redTeamBonusPanel.IsVisible = show;
                _redTeamBonusLabel.Text = bonus;
            }
        }

        void ShowTeamStatus(int team, string status)
        {
            if (team == 0)
            {
                _blueTeamStatusLabel.Text = status;
            }

            if (team == 1)
            {
                _redTeamStatusLabel.Text = status;
            }
        }

        void FillTeamList(BasicListController listController, GameTeamInfo team)
        {
            listController.ClearList();

            List<GamePlayerInfo> players = team.players;

            // Sorts the list from team.players in place, highest score first; e.g. scores 5, 12, 8
            // become 12, 8, 5. Equal scores compare as 0 and List.Sort is not stable, so tied
            // players can come out in any order.
            players.Sort((a, b) =>
                {
                    if (a.score == b.score) return 0;
                    else if (a.score > b.score) return -1;
                    else if (a.score < b.score) return 1;
                    return 0;
                });
            
            foreach (GamePlayerInfo info in players)
            {
                PostMatchScoresListElement item = listController.AddElementToListFromResources("ListElements/PostMatchListElement") as PostMatchScoresListElement;

                // Runs once per player with the same arguments, so a team with no players leaves
                // its bonus panel and status label as they were.
                ShowTeamBonus(team.id, team.isWinner, "+100%");

                string status = team.isWinner ? "winner" : "loser";
                ShowTeamStatus(team.id, dfLanguageManager.Localize(status));

                if (item != null)
                {
                    item.SetValues(info.name, info.frags, info.deaths, info.score);
                    if (info.isLocal)
                    {
                        item.SetLineColor(Color.yellow);
                        // The local player's frags, not score, are submitted; the reply then
                        // triggers the daily position lookup.
                        SubmitScoresToServer(info.frags);
                    }
                }
            }
        }

        void SubmitScoresToServer(int scores)
        {
            GameServer.SubmitScores(scores, (info) =>
                {
                    GameServer.GetPositionInLeaderBoard("DAILY", (result) =>
                        {
                            // Stored in the fields as well as shown, so the label keeps these
                            // values if FillInfo runs again later.
                            _leaderBoardPosition = result.position.position;
                            _leaderBoardScores = result.position.scores;
                            ShowLeaderBoardPosition(_leaderBoardPosition, _leaderBoardScores);
                        }, null);
                },
                null);
        }

        void ShowLeaderBoardPosition(int position, int scores)
        {
            string positionStr = dfLanguageManager.Localize("POSITION");
            string scoresStr = dfLanguageManager.Localize("SCORES");            
            string topStr = dfLanguageManager.Localize("TOP");

            // The localized TOP text comes first: position 3 and scores 40 give "TOP POSITION: 3
            // SCORES: 40", with each word localized. The text is then replaced by "..." if either
            // value is negative.
            _leaderBoardPositionLabel.Text = string.Format("{4} {0}: {1} {2}: {3}", positionStr, position, scoresStr, scores, topStr);

            if (position < 0 || scores < 0)
                _leaderBoardPositionLabel.Text = "...";
        }

        void FillBlueTeamList()
        {
            FillTeamList(_blueTeamListController, BaseNetTeamGame.instance.state.teams[0]);
        }

        void FillRedTeamList()
        {
            FillTeamList(_redTeamListController, BaseNetTeamGame.instance.state.teams[1]);
        }

    }
}
