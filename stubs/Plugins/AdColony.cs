// Stand-in for the AdColony SDK (video ads): an ad is always ready; playing one prints it on standard
// output and reports it finished.
using System;

public static class AdColony
{
    public static event Action<bool> OnVideoFinished;

    public static bool IsVideoAvailable()
    {
        return true;
    }

    public static void ShowVideoAd()
    {
        Console.WriteLine("[ad] AdColony video ad played");
        if (OnVideoFinished != null)
            OnVideoFinished(true);
    }
}
