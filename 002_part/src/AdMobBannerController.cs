/*
 * Drives a banner ad from game events. After deserialization finishes and ads are enabled, it
 * configures and requests the banner, hides it at once, and waits for the received-ad callback
 * that stores the banner size. Game start, game over and game exit all call Show, which reveals
 * the banner only after enough gameplays and a received ad, then raises OnAdBannerShown with that
 * size. Hide reverses this and raises OnAdBannerHidden, and orientation changes reconfigure the
 * banner in the matching size.
 */
using UnityEngine;

public class AdMobBannerController : MonoBehaviour
{
    public delegate void AdBannerShownHandler(float width, float height);
    public static event AdBannerShownHandler OnAdBannerShown;
    public delegate void AdBannerHiddenHandler();
    public static event AdBannerHiddenHandler OnAdBannerHidden;
    /// <summary>
    /// Keeps Show and Hide from repeating the native call and their events; Show sets it, while
    /// Hide and an orientation change clear it.
    /// </summary>
    private bool bannerShown = false;
    /// <summary>
    /// Set by the received-ad callback; until then Show does nothing.
    /// </summary>
    private bool adRecieved = false;

    /// <summary>
    /// Size reported by the last received ad, passed to OnAdBannerShown listeners; being static, it
    /// is shared by every instance.
    /// </summary>
    private static float m_width = 0.0f;
    private static float m_height = 0.0f;

    private static string m_appId = "YOUR_ADMOB_APP_ID";

	void Awake()
    {
        // Game exit is routed to the same handler as game over, so both try to show the banner.
        GameController.OnDeserializationFinished += OnDeserializationFinished;
        GameController.OnGameOver                += OnGameOver;
        GameController.OnGameStarted             += OnGameStarted;
        GameController.OnGameExited              += OnGameOver;
	}
    private static bool AdsEnabled()
    {
        // Ads count as enabled only when neither the global setting nor the player's profile turns
        // them off.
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
            string adBannerType = GetAdBannerSize();

            Vector2 pAnchoring = new Vector2(0.0f, 1.0f);
            Vector2 pMargins = new Vector2(0.0f, 1.0f);

            Debug.Log("AdMob sent screen size " + Screen.width + " " + Screen.height);
            AdMobBanner.ConfigureBanner(m_appId, adBannerType, pAnchoring, pMargins);
            AdMobBanner.RequestBanner();
            // The banner is requested but kept hidden so it appears only when Show decides.
            AdMobBanner.HideBanner();

            AdMobBanner.DidRecieveAd += DidRecieveAd;

            ShopController.OnDisableAdsBough += OnDisableAdsBought;

            ScreenOrientationChecker.OnScreenOrientationChange += OnScreenOrientationChange;
        }
    }
    public void Show()
    {
        if (AdsEnabled())
        {
            Debug.Log("Ad Mob Banner Show numGamplays set " + AdSettings.NumberOfGameplaysToEnable + " user profile count " + UserProfile.GetGameplayCount());

            // The comparison is strict: with a threshold of 0 the banner needs at least one
            // recorded gameplay, and with 3 it needs four.
            if (AdSettings.NumberOfGameplaysToEnable < UserProfile.GetGameplayCount() && !bannerShown && adRecieved)
            {
                bannerShown = true;

                AdMobBanner.ShowBanner();

                if (OnAdBannerShown != null)
                {
                    OnAdBannerShown(m_width, m_height);
                }
            }
        }
    }
    public void Hide()
    {
        if (bannerShown)
        {
            bannerShown = false;
            AdMobBanner.HideBanner();
            if (OnAdBannerHidden != null)
            {
                OnAdBannerHidden();
            }
        }
    }
    private void OnScreenOrientationChange()
    {
        if (AdsEnabled())
        {
            string adBannerType = GetAdBannerSize();

            Vector2 pAnchoring = new Vector2(0.0f, 1.0f);
            Vector2 pMargins = new Vector2(0.0f, 1.0f);

            Debug.Log("AdMob sent screen size " + Screen.width + " " + Screen.height);
            AdMobBanner.ConfigureBanner(m_appId, adBannerType, pAnchoring, pMargins);
            AdMobBanner.RequestBanner();
            AdMobBanner.HideBanner();

            // HideBanner was just called, so clearing the flag lets the next Show reveal the
            // reconfigured banner.
            bannerShown = false;
        }

    }
    private void OnDisableAdsBought()
    {
        Hide();
    }
    /// <summary>
    /// Stores the size that later Show calls report, and marks an ad as available.
    /// </summary>
    private void DidRecieveAd(float width, float height)
    {
        Debug.Log("AdMobBannerController did recieve ad width " + width + ", height " + height);
        m_width = width;
        m_height = height;
        adRecieved = true;
    }
    private void OnGameOver()
    {
        Debug.Log("AdMob show ad banner");
        Show();
    }
    private void OnGameStarted(int irrelevant)
    {
        Show();
    }
    /// <summary>
    /// Only the landscape orientations choose the landscape size; portrait, upside-down and any
    /// other value keep the portrait size.
    /// </summary>
    private string GetAdBannerSize() {
        string adBannerSize = "AD_BANNER_PORTRAIT";
        if (Screen.orientation == ScreenOrientation.LandscapeLeft ||
            Screen.orientation == ScreenOrientation.LandscapeRight ||
            Screen.orientation == ScreenOrientation.Landscape) {
            adBannerSize = "AD_BANNER_LANDSCAPE";
        }
        
        return adBannerSize;
    }
}
