using System;

/// <summary>
/// Plays video ads through AdColony. The caller first chooses what the next ad pays; the reward
/// is given only after the ad has played, then OnAdFinished is raised.
/// </summary>
public static class AdColonyController {
	public static event Action OnAdAvailabilityChanged;
	public static event Action OnAdFinished;

	private static bool adReady;
	private static Action reward;

	static AdColonyController () {
		AdColony.OnVideoFinished += OnVideoFinished;
	}

	/// <summary>
	/// Readiness is learnt when asked, so a change is raised from here.
	/// </summary>
	public static bool HasAd () {
		bool ready = AdColony.IsVideoAvailable();
		if (ready != adReady) {
			adReady = ready;
			if (OnAdAvailabilityChanged != null)
				OnAdAvailabilityChanged();
		}
		return ready;
	}

	public static void SaveMeForAd () {
		reward = () => GUIController.instance.OnSaveMeCostPaid();
	}

	public static void FreeCoinsForAd () {
		reward = () => UserProfile.AddCoins(AdSettings.freeCoinsAmount);
	}

	public static void FreeLivesForAd () {
		reward = () => UserProfile.AddLives(AdSettings.freeLivesAmount);
	}

	public static void SpecialFreeLivesForAd () {
		reward = () => UserProfile.AddLives(AdSettings.specialFreeLivesAmount);
	}

	public static void PlayAd () {
		AdColony.ShowVideoAd();
	}

	private static void OnVideoFinished (bool played) {
		Action paid = reward;
		reward = null;
		if (played) {
			if (paid != null)
				paid();
			if (OnAdFinished != null)
				OnAdFinished();
		}
		HasAd();
	}
}
