/*
 * Initializes Unity Ads when the component starts, using inspector-set fields.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class InitUnityAds : MonoBehaviour {
    public bool testMode;
    public string iosId;
    public string androidId;

    void Start() {
        // Only androidId is passed as the game ID.
        Advertisement.Initialize(androidId, testMode);
    }
}
