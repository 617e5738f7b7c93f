// Stand-in for the AdMob interstitial plugin (full-screen ad): a requested ad loads at once; showing it
// prints "[ad] interstitial shown" on standard output and the ad is dismissed on the next frame
// (DidDismissScreen), after the caller has finished reacting to Show.
using System;
using UnityEngine;

public static class AdMobInterstitial
{
    public static event Action DidDismissScreen;

    private static bool requested;
    private static bool loaded;

    public static void Configure(string appId)
    {
    }

    public static void Request()
    {
        requested = true;
    }

    public static void Load()
    {
        loaded = requested;
    }

    public static bool IsLoaded()
    {
        return loaded;
    }

    public static void Show()
    {
        if (!loaded)
            return;
        loaded = false;
        Console.WriteLine("[ad] interstitial shown");
        new GameObject("AdMobInterstitial").AddComponent<AdScreen>();
    }

    public static void Reload()
    {
        Request();
        Load();
    }

    // The ad on screen: closed by the player on the frame after it was shown.
    private class AdScreen : MonoBehaviour
    {
        void Update()
        {
            Destroy(gameObject);
            if (DidDismissScreen != null)
                DidDismissScreen();
        }
    }
}
