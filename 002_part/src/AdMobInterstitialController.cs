/*
 * Prepares a full-screen interstitial ad once deserialization finishes, if ads are enabled. The
 * static ShowInterstitial can be called from anywhere. It shows the ad only when ads are enabled,
 * the gameplay threshold is passed and an ad is loaded, and it pauses all audio while the ad is
 * up. Dismissal resumes audio and reloads the next ad. OnDestroy removes both subscriptions.
 */
using UnityEngine;

public class AdMobInterstitialController : MonoBehaviour
{
    private static string m_appId = "YOUR_ADMOB_APP_ID";

	void Awake () {
        GameController.OnDeserializationFinished += OnDeserializationFinished;
	}
    void OnDestroy () {
        GameController.OnDeserializationFinished -= OnDeserializationFinished;
        AdMobInterstitial.DidDismissScreen -= DidDismissScreen;
    }
    private static bool AdsEnabled() {
        return !(AdSettings.AdsDisabled || UserProfile.GetAdsDisabled());
    }
    public void OnDeserializationFinished()
    {
        Initialize();
    }
    public void Initialize()
    {
        if (AdsEnabled())
        {
            AdMobInterstitial.Configure(m_appId);
            AdMobInterstitial.Request();
            AdMobInterstitial.Load();

            AdMobInterstitial.DidDismissScreen += DidDismissScreen;
        }
    }
    public static void ShowInterstitial()
    {

        Debug.Log("Number of gameplays in settings = " + AdSettings.NumberOfGameplaysToEnable + " number of gameplauys in user profile = " + UserProfile.GetGameplayCount());
        Debug.Log("Ad settings ads disabled" + AdSettings.AdsDisabled);
        Debug.Log("user profile ads disabled" + UserProfile.GetAdsDisabled());

        if (AdsEnabled() && AdSettings.NumberOfGameplaysToEnable < UserProfile.GetGameplayCount() && AdMobInterstitial.IsLoaded())
        {
            AdMobInterstitial.Show();
            // Audio stays paused while the ad covers the screen; DidDismissScreen unpauses it.
            AudioListener.pause = true;
        }

    }
    private void DidDismissScreen()
    {
        AudioListener.pause = false;

        if (AdsEnabled())
        {
            // A new ad is prepared only while ads remain enabled.
            AdMobInterstitial.Reload();
        }
    }
    void Start () {
	
	}
	
	void Update () {
	
	}
}
