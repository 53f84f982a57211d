// Stand-in for GameAnalytics (GA.API.Design / GA.API.Business): logs each event sent.
using UnityEngine;

/// <summary>
/// Events are only logged here; the real SDK sends them to GameAnalytics.
/// </summary>
public static class GA
{
    public static readonly GA_API API = new GA_API();

    public class GA_API
    {
        public readonly DesignEvents Design = new DesignEvents();
        public readonly BusinessEvents Business = new BusinessEvents();
    }

    public class DesignEvents
    {
        public void NewEvent(string eventName) { Debug.Log("GA design " + eventName); }
        public void NewEvent(string eventName, float value) { Debug.Log("GA design " + eventName + " " + value); }
    }

    public class BusinessEvents
    {
        public void NewEvent(string eventName, string currency, int amount) { Debug.Log("GA business " + eventName + " " + amount + " " + currency); }
    }
}
