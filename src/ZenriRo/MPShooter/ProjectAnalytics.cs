/*
 * Static helpers that turn game happenings into analytics events sent through GA.API. Each method
 * builds a colon-separated event name from a fixed category and its arguments with
 * CombineEventName, and most send it as a design event, some with a numeric value. IAPBought
 * instead sends a business event with currency and amount. BattleResult and BattleResultRewards
 * send several events per call.
 */
using UnityEngine;

namespace ZenriRo.MPShooter
{
    public static class ProjectAnalytics
    {
        public enum GameType
        {
            QuickMatch,
            PlayWithFriends
        }

        /// <summary>
        /// Joins the base and each parameter with colons in order: ("match", "matchmake",
        /// "QuickMatch") gives "match:matchmake:QuickMatch". With no parameters the base name is
        /// returned unchanged.
        /// </summary>
        private static string CombineEventName(string baseName, params string[] customParams)
        {
            var evName = baseName;
            if(customParams != null && customParams.Length > 0)
            {
                for(int i=0; i<customParams.Length; i++)
                {
                    evName = string.Format("{0}:{1}", evName, customParams[i]);
                }
            }
            return evName;
        }

        public static void LocalIAPBought(string iapId)
        {
            GA.API.Design.NewEvent(CombineEventName("local_iap", iapId));
        }

        public static void IAPBought(string iapId, string currency, float amount)
        {
            // The amount is multiplied by 100 and cast to int, which truncates; 4.5 becomes 450.
            GA.API.Business.NewEvent(CombineEventName("iap", iapId), currency, (int)(amount * 100));
        }

        public static void RewardedAdView(string network, string rewardItem, int amount)
        {
            // Parameter order matches AdsController.onAdsReward (network, reward type, amount),
            // giving names such as "ad:<network>:energy" with the amount as event value.
            GA.API.Design.NewEvent(CombineEventName("ad", network, rewardItem), amount);
        }

        public static void LaunchMatchmake(GameType gameType)
        {
            // The enum name becomes the last name segment, as in
            // "match:matchmake:PlayWithFriends".
            GA.API.Design.NewEvent(CombineEventName("match", "matchmake", gameType.ToString()));
        }

        public static void StartWatingPlayers()
        {
            GA.API.Design.NewEvent(CombineEventName("match", "wating"));
        }

        public static void StartMatch()
        {
            GA.API.Design.NewEvent(CombineEventName("match", "start"));
        }

        public static void FinishMatch()
        {
            GA.API.Design.NewEvent(CombineEventName("match", "end_match"));
        }
        
        public static void GameNetworkError()
        {
            GA.API.Design.NewEvent(CombineEventName("match", "disconnect"));
        }
        
        public static void LeaveGame()
        {
            GA.API.Design.NewEvent(CombineEventName("match", "leave"));
        }

        public static void SCIncome(string reason, float income)
        {
            GA.API.Design.NewEvent(CombineEventName("sc", "income", reason), income);
        }

        public static void BuyItem(string itemName, float scCost, float hcCost)
        {
            // The item name is the last name segment, and scCost is the event value.
            GA.API.Design.NewEvent(CombineEventName("sc", "spend", "buy", itemName), scCost);
        }

        public static void EnergyConsume(int consumeAmount)
        {
            GA.API.Design.NewEvent(CombineEventName("energy", "spend"), consumeAmount);
        }

        public static void EnergyIncome(string reason, float income)
        {
            GA.API.Design.NewEvent(CombineEventName("energy", "income", reason), income);
        }

        public static void WinReward(string reward)
        {
            GA.API.Design.NewEvent(CombineEventName("winReward", reward));
        }

        public static void UsedButton(string uiGroup, string button)
        {
            GA.API.Design.NewEvent(CombineEventName("buttonUsed", uiGroup, button));
        }

        public static void BattleResult(string winLose, int frags, int deaths)
        {
            // Sends three separate events: the outcome text in the name with no value, then the
            // frag and death counts as values of two fixed names.
            GA.API.Design.NewEvent(CombineEventName("battleResult", "winLose", winLose));
            GA.API.Design.NewEvent(CombineEventName("battleResult", "kills", "frags"), frags);
            GA.API.Design.NewEvent(CombineEventName("battleResult", "kills", "deaths"), deaths);
        }

        public static void BattleResultRewards(int sc, int xp)
        {
            // The sc and xp amounts are sent as values of two separate events under
            // "battleResult:income".
            GA.API.Design.NewEvent(CombineEventName("battleResult", "income", "sc"), sc);
            GA.API.Design.NewEvent(CombineEventName("battleResult", "income", "xp"), xp);
        }
    }
}
