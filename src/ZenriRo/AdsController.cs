/*
 * Wraps Unity Ads for the game. Init spawns the InitUnityAds prefab from Resources and raises
 * onAdsInited right after instantiation, not on a later callback. ShowVideoAd plays the rewarded
 * video zone when it is ready. OnAdCompleted raises onAdsReward only for a finished view, and
 * failed or skipped views raise nothing.
 */
using UnityEngine;
using System;
using UnityEngine.Advertisements;

namespace ZenriRo
{
    public static class AdsController
    {
        public static event Action onAdsInited;
        public static event Action<string, string, int> onAdsReward;

        public static void Init()
        {
            Debug.Log("Start AdsController.Init() ...");
            var go = Resources.Load<GameObject>("Ads/InitUnityAds");
            GameObject.Instantiate(go);
            if (onAdsInited != null)
                onAdsInited();
        }

        public static bool ShowVideoAd()
        {
            Debug.Log("AdsController.ShowAd()");
			 
            // Returns false without showing anything when the zone has no ad ready, so callers can
            // tell nothing was shown.
            if (Advertisement.isReady("rewardedVideoZone"))
            {
                Advertisement.Show("rewardedVideoZone", new ShowOptions { pause = false, resultCallback = OnAdCompleted });
                return true;
            }
            return false;
        }

        private static void OnAdCompleted(ShowResult result)
        {
            Debug.Log("OnAdCompleted " + result);
            string adType = "energy";

            switch (result)
            {
                case ShowResult.Failed:
                    break;
                case ShowResult.Skipped:
                    break;
                // The reward event carries a fixed network label, the "energy" reward type and an
                // amount of 1.
                case ShowResult.Finished:
                    if (onAdsReward != null)
                        onAdsReward("UntiyAds", adType, 1);
                    break;
            }
        }
    }
}
