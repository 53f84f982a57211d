// Stand-in for Unity Ads (UnityEngine.Advertisements): ready once initialised; a shown video reports
// Advertisement.testResult (Finished unless a test set another result).
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public bool pause;
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        /// <summary>What a shown video reports; a test may set Skipped or Failed.</summary>
        public static ShowResult testResult = ShowResult.Finished;
        static bool _initialized;

        public static void Initialize(string appId, bool testMode)
        {
            Debug.Log("Unity Ads initialized: " + appId + (testMode ? " (test mode)" : ""));
            _initialized = true;
        }

        public static bool isReady(string zone)
        {
            return _initialized;
        }

        public static void Show(string zone, ShowOptions options)
        {
            Debug.Log("Unity Ads shows " + zone);
            if (options != null && options.resultCallback != null)
                options.resultCallback(testResult);
        }
    }
}
