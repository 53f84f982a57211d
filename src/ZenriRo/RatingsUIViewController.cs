/*
 * Shows the ratings screen, where a tab strip picks the daily, weekly or monthly leaderboard. Each
 * pick rewrites the caption and sends two independent server requests: one for the top list and
 * one for the local user's own position. A waiting popup opens before the top-list request and
 * closes once its reply has filled the list. A failure on either request shows an error popup that
 * returns to the main menu. ScoresListEntry carries each row, and one instance is reused for the
 * user's own line.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SmartBinder.Unity;
using SmartBinder.Unity.DFGUI;
using ZenriRo.MPShooter;
using ZenriRo.MPShooter.Server;


namespace ZenriRo
{
    public class RatingsUIViewController : UIViewController
    {
        private enum ScoresType
        {
            Daily,
            Weekly,
            Monthly,
            Other
        }

        [BindGetComponent(typeof(dfLabel), "NoOnePlayedLabel")]
        private dfLabel _noOnePlayedYetLabel;

        [BindGetComponent(typeof(BasicListController), "RatingsScrollPanel")]
        private BasicListController _scoresListController;

        [BindGetComponent(typeof(dfLabel), "YourPositionLabel")]
        private dfLabel _userScoresLabel;

        [BindGetComponent(typeof(dfLabel), "CaptionLabel")]
        private dfLabel _scoresCaptionLabel;

        [BindGetComponent(typeof(dfTabstrip), "RatingsTabstrip")]    
        private dfTabstrip _scoresTabStrip;

        private List<ScoresListEntry> _scores;
        private ScoresListEntry _userScore;

        private PopupWindow _loadingPopup;
        /// <summary>
        /// Used only in the caption text; it does not limit how many entries are requested or
        /// listed.
        /// </summary>
        private int _maxTop = 10;

        public RatingsUIViewController()
        {
        }

        public override string GetViewObjectName()
            {
            return "NewScene_UIRoot";
        }

        public override void Show(Action onUIShowed)
        {            
           LoadUIPrefab("GameUI/RatingsUI");
           
           if (_uiInstance != null) {
               MakeUIVisible(true);
               BindTo(_uiInstance);
               Started();
               if (onUIShowed != null) {
                   onUIShowed();
               }
           }
        }

        void Started()
        {
            _noOnePlayedYetLabel.IsVisible = false;
            PopUps.CloseLastWaitingPopup();

            // Scores are fetched only from the SelectedIndexChanged handler, and this selection
            // relies on it to load the daily list.
            _scoresTabStrip.SelectedIndex = 0;
        }

        private void LoadScores(ScoresType type)
        {
            ShowWaitingPopup(true);

            // Created before any request so FillLeaderBoard can clear it; Other matches no case
            // and sends nothing.
            if (_scores == null) _scores = new List<ScoresListEntry>();

            switch (type)
            {
                case ScoresType.Daily:
                    GameServer.GetTopInLeaderBoard("DAILY", FillLeaderBoard, OnError);
                break;
                case ScoresType.Weekly:
                    GameServer.GetTopInLeaderBoard("WEEKLY", FillLeaderBoard, OnError);
                break;
                case ScoresType.Monthly:
                    GameServer.GetTopInLeaderBoard("MONTHLY", FillLeaderBoard, OnError);
                break;
            }
        }

        private void FillLeaderBoard(ServerResponseTopScores scores)
        {
            // Clearing first makes each reply replace the list rather than add to rows from the
            // previous tab.
            _scores.Clear();
           
            foreach(var score in scores.scores)
            {
                _scores.Add(new ScoresListEntry(score.id, score.position, score.name, score.val));
            }

            FillScoresList();
        }

        void OnError(String text) 
        {
            PopUps.ShowInfoPopup (dfLanguageManager.Localize ("Server_error"), () => {
                ExitToMainMenu();
            });
        }

        private void LoadUserScores(ScoresType type)
        {      
            switch (type)
            {
                case ScoresType.Daily:
                    GameServer.GetPositionInLeaderBoard("DAILY", SetUserScores, OnError);
                break;
                case ScoresType.Weekly:
                    GameServer.GetPositionInLeaderBoard("WEEKLY", SetUserScores, OnError);
                break;
                case ScoresType.Monthly:
                    GameServer.GetPositionInLeaderBoard("MONTHLY", SetUserScores, OnError);
                break;
            }
        }

        private void SetUserScores(ServerResponseLeaderBoardPosition response)
        {
            if(_userScore == null)
            {
                // Created once and then overwritten by Set on every reply before it is shown, so
                // the placeholder id and zero values never reach the label.
                _userScore = new ScoresListEntry(string.Empty, 0, Env.localUser.name, 0);
            }

            _userScore.Set(GameServer.userId, response.position.position, Env.localUser.name, response.position.scores);
            ShowUserScores();
        }

        void FillScoresList()
        {
            _scoresListController.ClearList();
            foreach (var score in _scores)
            {
                ScoresListElement item = _scoresListController.AddElementToListFromResources("ListElements/ScoresListElement") as ScoresListElement;
                if (item != null)
                {
                    item.SetValues(score.position, score.name, score.scores, null);
                    // The user's own row is found by comparing ids with GameServer.userId and is
                    // drawn in green.
                    if (score.id == GameServer.userId)
                    {
                    	item.SetLineColor(Color.green);
                    }
                }
            }

            _scoresListController.scrollPanel.ScrollToTop();

            // An empty reply shows the "no one played" label instead of a bare list.
            if (_scores.Count <= 0)
                _noOnePlayedYetLabel.IsVisible = true;
            else
                _noOnePlayedYetLabel.IsVisible = false;

            // The waiting popup opened in LoadScores is closed here, after the list is drawn.
            ShowWaitingPopup(false);
        }

        void ShowUserScores()
        {
			string positionStr = dfLanguageManager.Localize("POSITION");
            string scoresStr = dfLanguageManager.Localize("SCORES");
			_userScoresLabel.Text = string.Format("{0}: {1} {2}: {3}", positionStr, _userScore.position, scoresStr, _userScore.scores);
        }

        void UpdateCaption(ScoresType type)
        {
            string scoresType = dfLanguageManager.Localize("DAILY");
			string ratingsStr = dfLanguageManager.Localize("RAITINGS");
			string topStr = dfLanguageManager.Localize("TOP");
			
            switch (type)
            {
                case ScoresType.Daily:
                    scoresType = dfLanguageManager.Localize("DAILY");
                break;
                case ScoresType.Weekly:
                    scoresType = dfLanguageManager.Localize("WEEKLY");
                break;
                case ScoresType.Monthly:
                    scoresType = dfLanguageManager.Localize("MONTHLY");
                break;
                default:
                break;
            }
            
            // For the weekly tab this gives "WEEKLY RAITINGS TOP 10", with each word localized;
            // the DAILY default stays for Other.
            _scoresCaptionLabel.Text = string.Format("{0} {1} {2} {3}", scoresType, ratingsStr, topStr, _maxTop);
        }

        [BindToComponentEvent("SelectedIndexChanged", typeof(dfTabstrip), "RatingsTabstrip")]
        void OnTabStripIndexChanged(dfControl control, int index)
        {
            // Indexes 0, 1 and 2 map to daily, weekly and monthly; any other index loads nothing.
            if (index == 0)
            {
                UpdateScoresUI(ScoresType.Daily);
            }

            if (index == 1)
            {
                UpdateScoresUI(ScoresType.Weekly);
            }

            if (index == 2)
            {
                UpdateScoresUI(ScoresType.Monthly);
            }
        }

        void UpdateScoresUI(ScoresType type)
        {
            // The list and user requests run at the same time, and their replies can arrive in
            // either order because they write to separate labels.
            LoadScores(type);
            LoadUserScores(type);
            UpdateCaption(type);
        }

        void ShowWaitingPopup(bool show)
        {
            // Only one waiting popup is kept open; a show request while one exists does nothing.
            if (show && _loadingPopup == null)
            {
                _loadingPopup = PopUps.ShowWaitingPopup(dfLanguageManager.Localize("Loading"));
            }

            // Close destroys the popup, and a destroyed popup compares equal to null, so a later load
            // opens a new one.
            if (!show && _loadingPopup != null)
            {
                _loadingPopup.Close();
            }
        }

        [BindToControlMouseDown("BackButton")]
        void BackButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            ExitToMainMenu();
        }

        private void ExitToMainMenu()
        {
            // Returns to the main UI within the current scene, unlike the post-match exit, which
            // disconnects and loads another scene.
            Env.gui.CloseAllUIWindows();
            Env.gui.mainUI.Show ();  
        }
    }

    /// <summary>
    /// Row data for one leaderboard entry; id is compared with GameServer.userId to highlight the
    /// local user.
    /// </summary>
    public class ScoresListEntry
    {
        public int position;
        public string name;
        public int scores;
        public string id;

        public ScoresListEntry(string id, int pos, string char_name, int score)
        {
            position = pos;
            name = char_name;
            scores = score;
            this.id = id;
        }

        /// <summary>
        /// Overwrites all four fields, which lets one entry be reused across tab switches.
        /// </summary>
        public void Set(string id, int pos, string char_name, int score)
        {
            position = pos;
            name = char_name;
            scores = score;
            this.id = id;
        }
    }
}
