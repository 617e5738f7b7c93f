/*
 * Drives the game's menus and popups from one MonoBehaviour. Awake finds each UI node by hierarchy
 * path, subscribes to static events of GameController, UserProfile, ShopController, the ad banner
 * and the leaderboards, and then runs the section initializers. Panels are switched by moving them
 * either to local origin or 100 units to the right, and the static subMenuState records which one
 * is in front. A crash starts the save-me flow: a camera zoom plus a timed popup. Paying with
 * coins, an ad or a shop purchase resumes the run, while a timeout or dismissal ends it.
 * Coroutines are started by name so other handlers can stop them by name, and save-me outcomes,
 * coin-pack purchases and speed taps raise static events for listeners outside this class.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Meant to exist once per scene; the static instance field and several static members assume a
/// single live object.
/// </summary>
public class GUIController : MonoBehaviour
{
	/// <summary>
	/// Seconds the save-me camera zoom takes. SaveMeTransition divides elapsed time by it, so with
	/// 1 the zoom factor reaches 1 after one second.
	/// </summary>
	private const float saveMeTransitionDuration = 1f;

	[HideInInspector] public SpriteText LeaderboardTimeout;
	/// <summary>
	/// Counterpart of LeaderboardTimeout on the leaderboard info panel; CRUpdateTimeToTournamentEnd
	/// writes the same countdown string to both.
	/// </summary>
	private SpriteText leaderboardTimeoutInInfo;

	/// <summary>
	/// Set by the first Awake to run; a later instance only logs a warning, and this field keeps
	/// pointing at the first one.
	/// </summary>
	public static GUIController instance;

	private Transform hud;
	private Transform mainMenu;
	private Transform ingameMenu;
	private Transform lockedPanel;
	private Transform leaderboardPanel;
	private Transform settingsPopup;


	private GameController gc;

	//main menu
	private SpriteText startingSpeed;
	private SpriteText lockedSpeedText;
	private SpriteText lockedPanelGoBackText;
	private SpriteText speedText;
	private UIButton btnSlower;
	private UIButton btnFaster;
	private UIButton btnPlay;
	private SpriteText coinAmountMainMenu;
	private SpriteText coinAmountSaveMe;
	private SpriteText coinAmountGainedSummary;

	private SpriteText shipCounter;
	private SpriteText shipPlayCounter;
	private SpriteText shipSummaryPlayCounter;

	private GameObject shipCounterNode;
	private GameObject shipCounterPlayNode;
	private GameObject shipCounterReplayNode;

	private SpriteText saveMeCoinCost;

	private UIRadioBtn radioButtonLives;
	private UIRadioBtn radioButtonShop;
	private UIRadioBtn radioButtonCoins;

	/// <summary>
	/// Captured in Awake from the speed label's initial color, before any locking greys it, so
	/// SetSpeedLocked can restore the original look.
	/// </summary>
	private Color activeTextColor;

	/// <summary>
	/// Which panel or popup is in front. It is written by the show methods and exposed read-only
	/// through currentSubmenuState; being static, it is shared rather than kept per instance.
	/// </summary>
	private static SubMenuState subMenuState = SubMenuState.None;

	private LeaderboardGUI leaderboardGui;
	private SpriteText leaderboardMyAndTopScoreText;
	/// <summary>
	/// True while the leaderboard shows the player's own score; the toggle button's label then
	/// offers the other view.
	/// </summary>
	private bool showingMyScore = true;
	/// <summary>
	/// Set when the summary screen opens. MainMenu clears it only when it actually raises
	/// OnSummaryScreenToMainMenuTransition, so with no subscribers the flag stays set.
	/// </summary>
	private bool summaryScreenVisited = false;

	public string LeaderboardTimeoutTxt = "H:14 M:34 s:23";
	public string LeaderboardTimeoutDisabledTxt = "INACTIVE";

	public string TutorialText = "Drag to steer";

	public delegate void MainMenuEnteredHandler ();

	public static event MainMenuEnteredHandler OnMainMenuEntered;

	public static SubMenuState currentSubmenuState { get { return subMenuState; } }

	private int currentSpeedThresholdIndex = 0;

	public delegate void SaveMeCoinPackCanceledHandler (int saveMeLevel);

	public static event SaveMeCoinPackCanceledHandler OnSaveMeCoinPackCanceled;

	public delegate void SaveMeCoinPackPurchaseFailedHandler (int saveMeLevel);

	public static event SaveMeCoinPackPurchaseFailedHandler OnSaveMeCoinPackPurchaseFailed;

	public delegate void SaveMeCoinPackPurchaseSuccessHandler (int saveMeLevel);

	public static event SaveMeCoinPackPurchaseSuccessHandler OnSaveMeCoinPackPurchasedSuccess;

	public delegate void SaveMeDismissedHandler (int saveMeLevel, SaveMeType type);

	public static event SaveMeDismissedHandler OnSaveMeDismissed;

	public delegate void SaveMeTimedOutHandler (int saveMeLevel, SaveMeType type);

	public static event SaveMeTimedOutHandler OnSaveMeTimedOut;

	public delegate void SaveMeUsedHandler (int saveMeLevel);

	public static event SaveMeUsedHandler OnSaveMeUsed;

	public delegate void SaveMeWithAdUsedHandler (int saveMeLevel);

	public static event SaveMeWithAdUsedHandler OnSaveMeWithAdUsed;

	public delegate void SummaryScreenToMainMenuHandeler ();

	public static event SummaryScreenToMainMenuHandeler OnSummaryScreenToMainMenuTransition;

	/// <summary>
	/// Seconds the player has to answer a save-me popup before ProceedSaveMe counts a timeout and
	/// ends the game.
	/// </summary>
	public static float saveMeTimeout = 1f;
	/// <summary>
	/// Number of save-me popups allowed per run. The call after the last one, e.g. the ninth with
	/// 8, ends the game instead of showing a popup.
	/// </summary>
	public static int maxSaveMeIndex = 8;
	/// <summary>
	/// The ad-paid save-me is offered only on popup indexes divisible by this value; any value
	/// below 2 allows it on every popup.
	/// </summary>
	public static int saveMeWithAdInterval = 2;

	public static GUIController Instance ()
	{
		return instance;
	}

	/// <summary>
	/// Every lookup uses a fixed hierarchy path, so renaming or moving a scene object makes the
	/// matching Find return null and the chained GetComponent throw. MainMenu, registered here as a
	/// download callback, reads fields that only the Initialize calls below assign.
	/// </summary>
	private void Awake ()
	{
		if (instance == null) {
			instance = this;
		} else {
			Debug.LogWarning ("GUIController.Awake(): multiple instances of GUIController exists or GUIController.Awake() was called multiple times!)");
		}

		//find references to panels
		hud = transform.Find ("HUD");
		mainMenu = transform.Find ("MainMenu");
		ingameMenu = transform.Find ("InGameMenu");

		//main menu
		startingSpeed = transform.Find ("MainMenu/Center/StartingSpeed").GetComponent<SpriteText> ();

		btnSlower = transform.Find ("MainMenu/Center/But_Slower").GetComponent<UIButton> ();
		btnFaster = transform.Find ("MainMenu/Center/But_Faster").GetComponent<UIButton> ();
		btnPlay = transform.Find ("MainMenu/Center/But_Play").GetComponent<UIButton> ();

		settingsPopup = transform.Find ("SettingsPopup");
		lockedPanel = transform.Find ("MainMenu/Center/LockedPanel");
		lockedPanelGoBackText = lockedPanel.Find ("LeftFrame/GoBack/Text").GetComponent<SpriteText> ();
		leaderboardPanel = transform.Find ("MainMenu/Center/Leaderboard");
		leaderboardGui = leaderboardPanel.GetComponent<LeaderboardGUI> ();
		leaderboardMyAndTopScoreText = mainMenu.Find ("Center/But_MyAndTopScore/Info").GetComponent<SpriteText> ();
		LeaderboardTimeout = transform.Find ("MainMenu/Center/WeeklyFrame/WeeklyTimeout").GetComponent<SpriteText> ();
		leaderboardTimeoutInInfo = transform.Find ("LBInfoPanel/WeeklyFrame/WeeklyTimeout").GetComponent<SpriteText> ();
		lockedSpeedText = lockedPanel.transform.Find ("Locked").GetComponent<SpriteText> ();
		speedText = transform.Find ("MainMenu/Center/StartingSpeed").GetComponent<SpriteText> ();

		//Coins
		coinAmountMainMenu = transform.Find ("Counters/CoinsCounter/CoinsCounter").GetComponent<SpriteText> ();
		coinAmountGainedSummary = transform.Find ("SummaryScreen/WindowUpper/Coins/CoinsCounter").GetComponent<SpriteText> ();
		
		coinAmountSaveMe = transform.Find ("SaveMe/Coins").GetComponent<SpriteText> ();

		//Ships
		shipCounter = transform.Find ("Counters/ShipsCounter/ShipsCounter").GetComponent<SpriteText> ();
		shipPlayCounter = transform.Find ("MainMenu/Center/But_Play/Lives/LivesCounter").GetComponent<SpriteText> ();
		shipSummaryPlayCounter = transform.Find ("SummaryScreen/But_PlayAgain/Lives/LivesCounter").GetComponent<SpriteText> ();

		//Save Me
		saveMeCoinCost = transform.Find ("SaveMe/Frame/But_Repair/CoinsVersion/price").GetComponent<SpriteText> ();

		shipCounterNode = transform.Find ("Counters/ShipsCounter").gameObject;
		shipCounterPlayNode = transform.Find ("MainMenu/Center/But_Play/Lives").gameObject;
		shipCounterReplayNode = transform.Find ("SummaryScreen/But_PlayAgain/Lives").gameObject;

		// Read here, before SetSpeedLocked can grey the label, so it holds the scene's original
		// color.
		activeTextColor = speedText.Color;

		gc = GetComponent<GameController> ();
		
		DownloadManager.AddDownloadCallback (MainMenu); // wait before first download, because we need to know player name
		DownloadManager.AddDownloadCallback (OnDataDownloaded);
		
		// MainMenu is reached both through the download callback and whenever GameController
		// reports that the game was exited.
		GameController.OnGameExited += MainMenu;
		GameController.OnGamePaused += PauseMenu;
		UserProfile.OnCoinAmountChanged += RefreshCoinCounters;
		UserProfile.OnLivesAmountChanged += RefreshShipCounters;
		ShopController.OnDisableLivesBought += DisableLives;
		ShopController.OnUnlockerBought += OnUnlockerBought;
		
		InitializeMainMenu ();
		InitializeSummaryScreen ();
		InitializeSensitivityBars ();
		InitializeSaveMePopup ();
		InitializeLogin ();
		InitializeShop ();
		InitializeAudioSettings ();
		InitializeSpeedChanging ();
		InitializeLoading ();
		InitializeHudMoving ();
		InitializeInfoPanel ();
		InitializeSpecialOfferPopup ();
		InitTournamentResults ();
		NativeAlert.Configure ();
		
		XmlVersionInit ();
		
		SetSignInButtons ();
		InitializeSignInButtons ();
		
		// Applies a lives-disabled state already saved in the profile; a later purchase reaches
		// DisableLives through ShopController.OnDisableLivesBought.
		if (UserProfile.GetLivesDisabled ()) {
			DisableLives ();
		}
	}

	/// <summary>
	/// Starts the countdown refresh only once downloaded data is available; the coroutine loops for
	/// the object's lifetime.
	/// </summary>
	private void OnDataDownloaded ()
	{
		StartCoroutine ("CRUpdateTimeToTournamentEnd");
	}

	//share replay screenshot
	public void Replay ()
	{
		ReplayController.ShareReplay ();
	}
	
	//show replay hub
	public void ReplayHUB ()
	{
		ReplayController.ShowReplayHUB ();
	}

	#region Computed properties

	private bool saveMeUsingAd = false;

	/// <summary>
	/// The setter switches the repair button between its ad and coin variants by activating one
	/// child and deactivating the other. It must not run before InitializeSaveMePopup has found
	/// both children.
	/// </summary>
	public bool SaveMeUsingAd {
		get { return saveMeUsingAd; }
		set {
			saveMeUsingAd = value;
			adsVersion.SetActive (value);
			coinsVersion.SetActive (!value);
		}
	}

	#endregion
	#region SAVE ME

	/// <summary>
	/// Save-me popups shown in the current run; Play resets it to 0. It is incremented before use,
	/// so the first popup is index 1 and costs saveMeCosts[0].
	/// </summary>
	private int currentSaveMeIndex = 0;

	private Transform saveMe;
	private ProgressCircle progressCircle;
	private UIButton saveMeButton;
	private UIProgressBar saveMeProgressBar;

	// ...um.. faking two functions in one object since we are lazy
	private GameObject adsVersion;
	private GameObject coinsVersion;
	private SpriteText currentSaveMeLabel;
	private SpriteText maxSaveMeLabel;

	/// <summary>
	/// When false, ShowSaveMePopup never offers the ad variant, whatever the ad availability.
	/// </summary>
	public static bool saveMeWithAdAllowed = false;

	private void InitializeSaveMePopup ()
	{
		saveMe = transform.Find ("SaveMe");

		GameController.OnSaveMeStarted += OnSaveMeStarted;
		progressCircle = saveMe.Find ("Frame/ProgressCircle/VanishingCake").GetComponent<ProgressCircle> ();
		saveMeButton = saveMe.Find ("Frame/But_Repair").GetComponent<UIButton> ();
		adsVersion = saveMeButton.transform.Find ("AdsVersion").gameObject;
		coinsVersion = saveMeButton.transform.Find ("CoinsVersion").gameObject;
		
		currentSaveMeLabel = saveMe.Find ("Frame/CurrentLabel").GetComponent<SpriteText> ();
		maxSaveMeLabel = saveMe.transform.Find ("Frame/MaxLabel").GetComponent<SpriteText> ();

		saveMeProgressBar = saveMe.Find ("Frame/ProgressBar").GetComponent<UIProgressBar> ();

		// Starts in the coin variant; ShowSaveMePopup decides the variant again for each popup.
		SaveMeUsingAd = false;
	}

	/// <summary>
	/// Elapsed zoom time, reset in OnSaveMeStarted so each save-me zooms out from 120 degrees
	/// again.
	/// </summary>
	private float saveMeTransitionTimer = 0f;

	/// <summary>
	/// Entry point from GameController.OnSaveMeStarted. The zoom starts before ShowSaveMePopup so
	/// that, if the popup is skipped and the game ended at once, that method can stop the zoom by
	/// name.
	/// </summary>
	public void OnSaveMeStarted ()
	{
		saveMeTransitionTimer = 0f;
		StartCoroutine ("SaveMeTransition");
		ShowSaveMePopup ();
	}

	/// <summary>
	/// Widens the main camera from 120 toward 160 degrees over saveMeTransitionDuration. The 0.3
	/// power makes the zoom fast at first and slow at the end: halfway through, 0.5^0.3 ≈ 0.81
	/// gives about 152.5 degrees. The exit paths below stop it by name and put the field of view
	/// back at 120.
	/// </summary>
	public IEnumerator SaveMeTransition ()
	{
		while (saveMeTransitionTimer < saveMeTransitionDuration) {
			// Yielding before adding deltaTime means the loop can overshoot the duration by one
			// frame, so the last factor may slightly exceed 1.
			yield return 0;
			saveMeTransitionTimer += Time.deltaTime;
			float factor = saveMeTransitionTimer / saveMeTransitionDuration;
			factor = Mathf.Pow (factor, 0.3f);
			Camera.main.fieldOfView = 120f + 40f * factor;
		}
	}

	/// <summary>
	/// Decides for each crash whether the player can be saved and how. The ad option needs the
	/// flag, a ready ad and the interval rule. The coin option needs a cost the balance covers. The
	/// game ends instead once all maxSaveMeIndex saves are used, or when no ad, shop or coins could
	/// pay.
	/// </summary>
	public void ShowSaveMePopup ()
	{
		currentSaveMeIndex++;
		//check conditions for showing ad
		bool adCheck = AdColonyController.HasAd ();
		bool getSaveMeFromAd = saveMeWithAdAllowed && // is saving with ad allowed for this transition
			adCheck && // is there an ad ready
			(saveMeWithAdInterval < 2 || currentSaveMeIndex % saveMeWithAdInterval == 0); // save with ad once every 2 times
		
		//check conditions for spending coins
		int cost = 100000000;
		// Costs are indexed from 0 while currentSaveMeIndex starts at 1, hence the minus one here
		// and in the other cost lookups.
		if (currentSaveMeIndex - 1 < GameController.instance.saveMeCosts.Count) {
			cost = (int)GameController.instance.saveMeCosts [currentSaveMeIndex - 1];
		}
		bool canPayWithCoins = (cost <= UserProfile.GetCoins ());
		
		//decide whether to show Save Me
		if (currentSaveMeIndex - 1 == maxSaveMeIndex ||
			(!getSaveMeFromAd && !ShopController.Instance.ShopAvailable && !canPayWithCoins)) {
			//no reason to continue, end game immediately
			StopCoroutine ("SaveMeTransition");
			Camera.main.fieldOfView = 120f;
			gc.EndGame ();
			return;
		}

		subMenuState = SubMenuState.SaveMe;

		SaveMeUsingAd = getSaveMeFromAd;
		maxSaveMeLabel.Text = "/" + maxSaveMeIndex.ToString ();
		// Fraction of allowed saves used; e.g. the third save of 8 fills 0.375 of the bar.
		saveMeProgressBar.Value = (float)currentSaveMeIndex / (float)maxSaveMeIndex;
		currentSaveMeLabel.Text = currentSaveMeIndex.ToString ();
		saveMeButton.controlIsEnabled = true;

		// Showing means moving to local origin, and hiding means shifting 100 units right, the
		// show/hide pattern used throughout this class.
		saveMe.localPosition = Vector3.zero;

		RefreshCoinCounters ();
		RefreshSaveMeCost ();
		// Started by name with the timeout as its argument, so SaveMe, DismissSaveMe and the
		// purchase callbacks can end it with StopCoroutine("ProceedSaveMe"). Unity stops
		// coroutines by name only when they were started by name.
		StartCoroutine ("ProceedSaveMe", saveMeTimeout);
	}
	
	/// <summary>
	/// Countdown for the open popup. The circle starts full and loses deltaTime/saveMeTimeout each
	/// frame, so it empties as timeout reaches 0. Running out counts as a timeout: the event
	/// reports the index and variant, then the popup hides and the game ends.
	/// </summary>
	private IEnumerator ProceedSaveMe (float timeout)
	{
		progressCircle.progress = 1f;
		while (timeout > 0f) {
			timeout -= Time.deltaTime;
			progressCircle.progress -= Time.deltaTime / saveMeTimeout;
			yield return 0;
		}

		if (OnSaveMeTimedOut != null) {
			var saveMeType = saveMeUsingAd ? SaveMeType.Ad : SaveMeType.Coins;
			OnSaveMeTimedOut (currentSaveMeIndex, saveMeType);
		}

		saveMe.localPosition = (Vector3.right * 100);
		saveMeButton.controlIsEnabled = false;

		StopCoroutine ("SaveMeTransition");
		Camera.main.fieldOfView = 120f;
		gc.EndGame ();
	}

	/// <summary>
	/// Shows the coin price for the current index; without a cost entry the label keeps its
	/// previous text.
	/// </summary>
	public void RefreshSaveMeCost ()
	{
		bool costExists = GameController.instance.saveMeCosts.Count > currentSaveMeIndex - 1;
		if (costExists) {
			int cost = (int)GameController.instance.saveMeCosts [currentSaveMeIndex - 1];
			saveMeCoinCost.Text = string.Format ("{0}", cost);
		}
	}

	/// <summary>
	/// Handler of the repair button. In the ad variant it stops the timer and hands over to the ad
	/// controller. In the coin variant it pays and continues when the balance covers the cost.
	/// Otherwise, with the shop available, it halts the timer and offers the missing coins. When
	/// neither applies, nothing happens and the countdown keeps running.
	/// </summary>
	public void SaveMe ()
	{
		if (SaveMeUsingAd) {
			StopCoroutine ("ProceedSaveMe");
			AdColonyController.SaveMeForAd ();
			AdColonyController.PlayAd ();
		} else {
			bool costExists = GameController.instance.saveMeCosts.Count > currentSaveMeIndex - 1;
			if (costExists) {
				int cost = (int)GameController.instance.saveMeCosts [currentSaveMeIndex - 1];
				if (UserProfile.PayCoins (cost)) {
					//use payed save me
					StopCoroutine ("ProceedSaveMe");
					OnSaveMeCostPaid ();
				} else if (ShopController.Instance.ShopAvailable) {
					//set new pending purchase
					StopCoroutine ("ProceedSaveMe");
					// Shortfall to cover; e.g. a cost of 50 with 20 coins searches for a coin item
					// by the amount 30.
					int amount = cost - UserProfile.GetCoins ();
					ShopController.ShopItemData data = ShopController.Instance.FindShopItemWithReward ("coin", amount);
					ShopController.Instance.SetPendingPurchase (data);

					// The answer arrives in StartSaveMeTimerCoroutine, which either restarts the
					// countdown or proceeds with the purchase.
					NativeAlert.OnAlertViewDidDismissWithButtonIndex += StartSaveMeTimerCoroutine;
					NativeAlert.Show ("Out of coins", "Do you want to buy " + data.shopDescription + " (" + data.rewardAmount + " coins)?", 
						"Cancel", "Buy");
				}
			}
		}
	}

	/// <summary>
	/// Completes a save. It raises the ad or coin event according to the current variant, hides the
	/// popup, ends the zoom, and lets GameController resume the run.
	/// </summary>
	public void OnSaveMeCostPaid ()
	{
		if (saveMeUsingAd) {
			if (OnSaveMeWithAdUsed != null) {
				OnSaveMeWithAdUsed (currentSaveMeIndex);
			}
		} else {
			if (OnSaveMeUsed != null) {
				OnSaveMeUsed (currentSaveMeIndex);
			}
		}

		saveMe.localPosition = (Vector3.right * 100);
		StopCoroutine ("SaveMeTransition");
		Camera.main.fieldOfView = 120f;
		gc.ContinueAfterSaveMe ();
	}

	/// <summary>
	/// The player declined the save. The dismissal is reported with its variant, then the timer
	/// stops and the game ends as after a timeout, but without the timeout event.
	/// </summary>
	public void DismissSaveMe ()
	{
		if (OnSaveMeDismissed != null) {
			var type = saveMeUsingAd ? SaveMeType.Ad : SaveMeType.Coins;
			OnSaveMeDismissed (currentSaveMeIndex, type);
		}

		StopCoroutine ("ProceedSaveMe");
		saveMe.localPosition = (Vector3.right * 100);
		StopCoroutine ("SaveMeTransition");
		Camera.main.fieldOfView = 120f;
		gc.EndGame ();
	}

	//dismiss dialog callback for payed save me
	private void StartSaveMeTimerCoroutine (NativeAlert.ButtonClicked button)
	{
		Debug.Log ("StartSaveMeTimerCoroutine");

		switch (button) {
		case NativeAlert.ButtonClicked.ButtonCancel:
			ShopController.Instance.CancelPendingPurchase ();
			StartCoroutine ("ProceedSaveMe", saveMeTimeout);
			if (OnSaveMeCoinPackCanceled != null) {
				OnSaveMeCoinPackCanceled (currentSaveMeIndex);
			}
			break;
		case NativeAlert.ButtonClicked.ButtonOK:
			ShopController.OnSuccessfulPurchase += OnSuccessfulPurchase;
			ShopController.OnFailedPurchase += OnFailedPurchase;
			ShopController.Instance.ProcessPendingPurchase ();
			break;
		}
	}

	/// <summary>
	/// Both handlers are detached first so later, unrelated shop purchases do not reach the save-me
	/// flow. The bought coins are then spent on the cost; if they still fall short, the countdown
	/// restarts in full.
	/// </summary>
	private void OnSuccessfulPurchase ()
	{
		if (OnSaveMeCoinPackPurchasedSuccess != null) {
			OnSaveMeCoinPackPurchasedSuccess (currentSaveMeIndex);
		}

		ShopController.OnSuccessfulPurchase -= OnSuccessfulPurchase;
		ShopController.OnFailedPurchase -= OnFailedPurchase;
		int cost = (int)GameController.instance.saveMeCosts [currentSaveMeIndex - 1];
		if (UserProfile.PayCoins (cost)) {
			StopCoroutine ("ProceedSaveMe");
			OnSaveMeCostPaid ();
		} else {
			StartCoroutine ("ProceedSaveMe", saveMeTimeout);
		}
	}

	/// <summary>
	/// Reports the failure, detaches both handlers, and gives the player a fresh full countdown.
	/// </summary>
	private void OnFailedPurchase ()
	{
		if (OnSaveMeCoinPackPurchaseFailed != null) {
			OnSaveMeCoinPackPurchaseFailed (currentSaveMeIndex);
		}

		ShopController.OnSuccessfulPurchase -= OnSuccessfulPurchase;
		ShopController.OnFailedPurchase -= OnFailedPurchase;
		StartCoroutine ("ProceedSaveMe", saveMeTimeout);
	}

	#endregion

	#region audio controlls

	private Renderer sfxOffSign;
	private Renderer sfxInGame;
	private Renderer musicOffSign;
	private Renderer musicInGame;
	private GameObject soundsHolder;

	/// <summary>
	/// Reads the stored sound and music settings once and mirrors them on both off-sign icons, in
	/// the settings popup and the in-game menu. Effects are switched by activating the SoundParent
	/// object under the main camera; music by enabling the main camera's audio source.
	/// </summary>
	private void InitializeAudioSettings ()
	{
		soundsHolder = GameObject.Find ("Main Camera/SoundParent");

		sfxOffSign = transform.Find ("SettingsPopup/But_Sounds/OffSign").renderer;
		sfxInGame = transform.Find ("InGameMenu/WindowUpper/But_Sounds/OffSign").renderer;
		bool sfxSetting = UserProfile.IsSoundEnabled ();
		sfxOffSign.enabled = !sfxSetting;
		sfxInGame.enabled = !sfxSetting;
		soundsHolder.SetActive (sfxSetting);

		musicOffSign = transform.Find ("SettingsPopup/But_Music/OffSign").renderer;
		musicInGame = transform.Find ("InGameMenu/WindowUpper/But_Music/OffSign").renderer;
		bool musicSetting = UserProfile.IsMusicEnabled ();
		Camera.main.audio.enabled = musicSetting;
		musicOffSign.enabled = !musicSetting;
		musicInGame.enabled = !musicSetting;
	}

	/// <summary>
	/// Flips the stored setting and then re-reads it, so the icons always follow the profile rather
	/// than local state. When music comes back on, the camera's source is also told to play.
	/// </summary>
	public void MusicToggle ()
	{
		UserProfile.ToggleMusic ();
		bool musicSetting = UserProfile.IsMusicEnabled ();
		musicOffSign.enabled = !musicSetting;
		musicInGame.enabled = !musicSetting;
		Camera.main.audio.enabled = musicSetting;

		if (musicSetting) {
			Camera.main.audio.Play ();
		}
	}

	public void SoundToggle ()
	{
		UserProfile.ToggleSound ();
		bool sfxSetting = UserProfile.IsSoundEnabled ();
		sfxOffSign.enabled = !sfxSetting;
		sfxInGame.enabled = !sfxSetting;
		soundsHolder.SetActive (sfxSetting);
	}
	#endregion
	
	#region Level selection
	
	/// <summary>
	/// Keeps the coin and ship counter group, which MainMenu shows and Play hides for the length of
	/// a run.
	/// </summary>
	private void InitializeMainMenu ()
	{
		counters = transform.Find ("Counters").gameObject;
		GameObject achBut = transform.Find ("SettingsPopup/But_Achievements").gameObject;
		GameObject leadBut = transform.Find ("SettingsPopup/But_Leaderboards").gameObject;
	}
	#endregion

	#region main menu

	private GameObject counters;

	/// <summary>
	/// Switches to the main menu. It hides the HUD, in-game menu, settings, summary, shop, info
	/// panel, special offer and tournament results, reloads the chosen starting speed and both
	/// counters, and resets the pilot controls. It then may show an interstitial, opens waiting
	/// tournament results, and raises its events.
	/// </summary>
	public void MainMenu ()
	{
		subMenuState = SubMenuState.Main;

		Camera.main.GetComponent<Pilot> ().ResetControls ();
		// Hidden panels are shifted 100 units right rather than deactivated, so their components
		// keep running while off-screen.
		hud.localPosition = (Vector3.right * 100);
		mainMenu.localPosition = Vector3.zero;
		ingameMenu.localPosition = (Vector3.right * 100);
		settingsPopup.localPosition = (Vector3.right * 100);
		summaryScreen.localPosition = (Vector3.right * 100);

		shop.localPosition = (Vector3.right * 100);
		lbInfoPanel.localPosition = (Vector3.right * 100);

		// Restores the speed saved in the profile; RefreshStartingSpeed then writes it back and
		// re-evaluates the locked state.
		currentSpeedThresholdIndex = UserProfile.SelectedSpeedIndex ();

		RefreshStartingSpeed ();
		RefreshCoinCounters ();
		RefreshShipCounters ();

		hiscorePanel.animation.Stop ();
		counters.SetActive (true);

		specialOfferPopup.localPosition = (Vector3.right * 100);
		specialOfferAnim.Stop ();
		
		AnimateSpeedChangingButtonIfNeeded ();
		AdMobInterstitialController.ShowInterstitial ();

		tournamentResultsPanel.localPosition = (Vector3.right * 100);
		// The results panel is hidden first and shown again only when new results exist, which
		// then sets subMenuState to TournamentResult after Main was set above.
		ShowTournamentResultsIfAvailable ();
		if (OnMainMenuEntered != null) {
			OnMainMenuEntered ();
		}

		// Returning to the main menu while a special offer was open counts as dismissing it; the
		// stored offerType is reported before the flag is cleared.
		if (inSpecialOffer) {
			OnSpecialOfferDismissed (offerType);
			inSpecialOffer = false;
		}

		if (summaryScreenVisited) {
			if (OnSummaryScreenToMainMenuTransition != null) {
				summaryScreenVisited = false;
				OnSummaryScreenToMainMenuTransition ();
			}
		}

		// Resets the leaderboard toggle to the own-score state, whose button label offers TOP.
		showingMyScore = true;
		leaderboardMyAndTopScoreText.Text = "TOP";

	}

	/// <summary>
	/// Confirmation goes through a native alert; ApplicationKill handles its dismissal and quits
	/// only on the OK (Quit) button.
	/// </summary>
	public void QuitApplication ()
	{
		NativeAlert.OnAlertViewDidDismissWithButtonIndex += ApplicationKill;
		NativeAlert.Show ("Close Game", "Are you sure you want to quit the game?", "Cancel", "Quit");
	}


	private void ApplicationKill (NativeAlert.ButtonClicked button)
	{
		switch (button) {
		case NativeAlert.ButtonClicked.ButtonCancel:
			break;
		case NativeAlert.ButtonClicked.ButtonOK:
			Application.Quit ();
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Starts a run when a life can be spent, or when the DebugItems object's ignoreZeroLives flag
	/// is set. Without lives it opens the shop on the ships tab instead. An object named DebugItems
	/// must exist in the scene, because it is looked up on every call.
	/// </summary>
	public void Play ()
	{
		subMenuState = SubMenuState.None;
		RefreshShipCounters ();
		bool debugIgnoreZeroLives = GameObject.Find ("DebugItems").GetComponent<DebugItems> ().ignoreZeroLives;
		if (UserProfile.SpendLife () || debugIgnoreZeroLives) {
			mainMenu.localPosition = (Vector3.right * 100);
			hud.localPosition = Vector3.zero;
			StopCoroutine ("SaveMeTransition");
			
			Camera.main.fieldOfView = 120f;
			
			// The run starts no faster than the highest unlocked speed: with index 5 selected and
			// 3 unlocked, it starts at 3.
			gc.StartGame (Mathf.Min (currentSpeedThresholdIndex, UserProfile.MaxUnlockedSpeedIndex ()));

			summaryScreen.localPosition = (Vector3.right * 100);
			// A new run starts with no save-me used, so its first crash shows popup 1 with cost
			// saveMeCosts[0].
			currentSaveMeIndex = 0;
			counters.SetActive (false);

			// The very first run shows TutorialText at half animation speed instead of the
			// starting speed, then marks the tutorial as seen.
			if (UserProfile.WasTutorialSeen ()) {
				SpeedInfoText ("STARTED AT SPEED", UserProfile.SpeedDisplayValueForIndex (currentSpeedThresholdIndex).ToString (), 1f);
			} else {
				SpeedInfoText (string.Empty, TutorialText, 0.5f);
				UserProfile.TutorialSeen ();
			}
		} else {
			ShowShop ();
			ShipsPanel ();
			radioButtonLives.Value = true;
		}
	}

	/// <summary>
	/// Sets both labels of the HUD speed banner and replays its NewSpeedInfo clip at animSpeed;
	/// e.g. 0.5 plays the clip at half speed.
	/// </summary>
	public void SpeedInfoText (string info, string speedValue, float animSpeed = 1f)
	{
		speedValueText.Text = speedValue;
		speedInfoText.Text = info;
		speedValueText.animation ["NewSpeedInfo"].speed = animSpeed;
		speedValueText.animation.Play ();
	}

	/////////////////////////////////
	//in Game Menu
	/////////////////////////////////
	public void PauseMenu (bool show)
	{
		// Handler of GameController.OnGamePaused: true shows the in-game menu, false hides it.
		if (show) {
			ingameMenu.localPosition = Vector3.zero;
		} else {
			ingameMenu.localPosition = (Vector3.right * 100);
		}
	}

	/// <summary>
	/// Resets the camera zoom like the other exit paths before handing the quit to GameController.
	/// </summary>
	public void Quit ()
	{
		StopCoroutine ("SaveMeTransition");
		Camera.main.fieldOfView = 120f;
		gc.QuitGame ();
	}


	public void Settings ()
	{
		subMenuState = SubMenuState.Settings;
		settingsPopup.localPosition = Vector3.zero;
	}


	public void Pause ()
	{
		gc.TogglePause ();
	}

	/////////////////////////////////
	//game controller
	/////////////////////////////////
	void OnApplicationPause (bool isApplicationInBackground)
	{
		// Unity passes false when the application returns to the foreground; a game that was
		// running is then put into its paused state.
		if (!isApplicationInBackground && gc.gameState == GameState.InGame) {
			gc.PauseGame ();
		}
	}

	

	#endregion

	#region speed changing

	private SpriteText speedValueText;
	private SpriteText speedInfoText;

	private void InitializeSpeedChanging ()
	{
		// Finds the HUD speed banner and its inner label, and hooks speed unlocks so they are
		// announced on that banner.
		speedValueText = transform.Find ("HUD/Center/NewSpeedInfo").GetComponent<SpriteText> ();
		speedInfoText = speedValueText.transform.Find ("speed").GetComponent<SpriteText> ();
		UserProfile.OnNewSpeedUnlocked += SpeedUnlocked;
	}

	/// <summary>
	/// The single place that applies currentSpeedThresholdIndex. It saves the index and tells
	/// GameController, prints the display value, and enables each arrow only while a neighbouring
	/// index exists. It locks the menu when the index lies above the highest unlocked one, e.g.
	/// index 4 with 3 unlocked.
	/// </summary>
	private void RefreshStartingSpeed ()
	{
		UserProfile.SetSelectedSpeed (currentSpeedThresholdIndex);
		GameController.ChangeStartingSpeed (currentSpeedThresholdIndex);

		float speedDisplayValue = UserProfile.SpeedDisplayValueForIndex (currentSpeedThresholdIndex);

		// The display value is truncated to an integer, so 12.9 shows as 12.
		startingSpeed.Text = string.Format ("{0}", (int)speedDisplayValue);
	

		btnSlower.controlIsEnabled = currentSpeedThresholdIndex - 1 >= UserProfile.MinSpeedIndex ();
		btnFaster.controlIsEnabled = currentSpeedThresholdIndex + 1 <= UserProfile.MaxSpeedIndex ();

		if (currentSpeedThresholdIndex >= UserProfile.MaxUnlockedSpeedIndex () + 1) {
			SetSpeedLocked (true);
		} else {
			SetSpeedLocked (false);
		}

		RefreshShipCounters ();
	}

	/// <summary>
	/// The locked state swaps the leaderboard for the locked panel, greys and disables Play and
	/// hides Play's first child, and writes the disabled text into the timeout label. It also greys
	/// all sprites and texts under that label's parent, the label included. Unlocking reverses each
	/// step and restores the speed label's original color.
	/// </summary>
	public void SetSpeedLocked (bool isLocked)
	{
		if (isLocked) {
			subMenuState = SubMenuState.ToFastForYou;
			lockedPanel.localPosition = Vector3.zero;
			leaderboardPanel.localPosition = (Vector3.right * 100);
			btnPlay.Color = Color.grey;
			btnPlay.controlIsEnabled = false;
			btnPlay.transform.GetChild (0).gameObject.SetActive (false);
			LeaderboardTimeout.Text = LeaderboardTimeoutDisabledTxt;

			// set to grey rest of the leaderboard
			SetColorsToSprites (LeaderboardTimeout.transform.parent.GetComponentsInChildren<SpriteRoot> (), Color.grey);

			// set to grey rest of the leaderboard text
			SetColorsToSpriteText (LeaderboardTimeout.transform.parent.GetComponentsInChildren<SpriteText> (), Color.grey);

			speedText.Color = Color.grey;
			lockedSpeedText.Text = UserProfile.SpeedDisplayValueForIndex (currentSpeedThresholdIndex) + " LOCKED";
			lockedPanelGoBackText.Text = "GO BACK TO\nSPEED " + UserProfile.SpeedDisplayValueForIndex (UserProfile.MaxUnlockedSpeedIndex ());
		} else {
			// Only ToFastForYou falls back to Main, so a different open panel keeps its state when
			// the speed becomes playable.
			if (subMenuState == SubMenuState.ToFastForYou) {
				subMenuState = SubMenuState.Main;
			}

			lockedPanel.localPosition = (Vector3.right * 100);
			leaderboardPanel.localPosition = Vector3.zero;
			btnPlay.Color = Color.white;
			btnPlay.controlIsEnabled = true;
			btnPlay.transform.GetChild (0).gameObject.SetActive (true);
			LeaderboardTimeout.Text = UserProfile.StringToEndOfWeek ();
			LeaderboardTimeout.Color = Color.white;

			// set original color to the leaderboard
			SetColorsToSprites (LeaderboardTimeout.transform.parent.GetComponentsInChildren<SpriteRoot> (), Color.white);

			// set original color to the leaderboard text
			SetColorsToSpriteText (LeaderboardTimeout.transform.parent.GetComponentsInChildren<SpriteText> (), Color.white);

			speedText.Color = activeTextColor;
		}
	}

	/// <summary>
	/// Button on the locked panel: jumps to the highest unlocked speed, which always leaves the
	/// menu unlocked.
	/// </summary>
	public void GoBackToMaxUnlockedTreshold ()
	{
		currentSpeedThresholdIndex = UserProfile.MaxUnlockedSpeedIndex ();
		RefreshStartingSpeed ();
	}

	/// <summary>
	/// Steps one index up when one exists and records it with SetMaxTresholdEverSet. Once the
	/// recorded maximum equals the highest unlocked index, the button's hint animation stops;
	/// AnimateSpeedChangingButtonIfNeeded plays it while the unlocked maximum is higher. The
	/// refresh and the event happen even when already at the top.
	/// </summary>
	public void SetFaster ()
	{
		if (currentSpeedThresholdIndex + 1 <= UserProfile.MaxSpeedIndex ()) {
			currentSpeedThresholdIndex++;
			UserProfile.SetMaxTresholdEverSet (currentSpeedThresholdIndex);
			if (UserProfile.GetMaxTresholdEverSet () == UserProfile.MaxUnlockedSpeedIndex ()) {
				btnFaster.animation.Stop ();
			}
		}
		RefreshStartingSpeed ();
		if (OnSetFasterTapped != null) {
			OnSetFasterTapped ();
		}
	}

	/// <summary>
	/// Steps one index down when above the minimum; the refresh runs either way.
	/// </summary>
	public void SetSlower ()
	{
		if (currentSpeedThresholdIndex - 1 >= UserProfile.MinSpeedIndex ()) {
			currentSpeedThresholdIndex--;
		}
		RefreshStartingSpeed ();
	}
	
	/// <summary>
	/// Announces an unlock on the HUD using the highest unlocked display value rather than the
	/// argument.
	/// </summary>
	private void SpeedUnlocked (int speed)
	{
		SpeedInfoText ("NEW SPEED UNLOCKED",
					   UserProfile.MaxUnlockedSpeedDisplayValue ().ToString (), 1f);
	}

	public void AnimateSpeedChangingButtonIfNeeded ()
	{
		if (UserProfile.MaxUnlockedSpeedIndex () > UserProfile.GetMaxTresholdEverSet ()) {
			btnFaster.animation.Play ();
		}
	}

	private void SetColorsToSprites (SpriteRoot[] sprites, Color color)
	{
		foreach (SpriteRoot sprite in sprites) {
			sprite.Color = color;
		}
	}

	private void SetColorsToSpriteText (SpriteText[] texts, Color color)
	{
		foreach (SpriteText text in texts) {
			text.Color = color;
		}
	}

	public delegate void SetFasterTappedHandler ();

	public static event SetFasterTappedHandler OnSetFasterTapped;


	#endregion

	#region Sensitivity bars
	/// <summary>
	/// Static so the static GetSavedSensitivity can reach them; InitializeSensitivityBars must have
	/// run before that method is called.
	/// </summary>
	private static UISlider sensitivitySlider;
	private static UISlider settingsSensitivitySlider;
	private static UISlider summaryScreenSensitivitySlider;

	private void InitializeSensitivityBars ()
	{
		sensitivitySlider = transform.Find ("InGameMenu/WindowLower/Slider").GetComponent<UISlider> ();
		settingsSensitivitySlider = settingsPopup.Find ("Slider").GetComponent<UISlider> ();
		summaryScreenSensitivitySlider = transform.Find ("SummaryScreen/WindowLower/Slider").GetComponent<UISlider> ();

		sensitivitySlider.AddInputDelegate (InputDelegate);
		settingsSensitivitySlider.AddInputDelegate (InputDelegate);
		summaryScreenSensitivitySlider.AddInputDelegate (InputDelegate);
	}

	/// <summary>
	/// Shared by all three sliders. On release, the value of the slider whose knob was let go is
	/// stored, and GetSavedSensitivity then copies it back into all three so they agree.
	/// </summary>
	void InputDelegate (ref POINTER_INFO info)
	{
		// we only upatde the slider on finger up or drag up
		if (info.evt == POINTER_INFO.INPUT_EVENT.RELEASE ||
			info.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF) {
			UIScrollKnob knob = (UIScrollKnob)info.targetObj;
			UISlider slider = knob.GetSlider ();
			UserProfile.SetSensitivity (slider.Value);
			GetSavedSensitivity ();
		}
	}

	/// <summary>
	/// Pushes the stored slider value into the three sliders and maps it linearly onto
	/// Pilot.sensitivityRange. With range (0.5, 2), a stored 0.4 gives 0.4 × 1.5 + 0.5 = 1.1.
	/// </summary>
	public static void GetSavedSensitivity ()
	{
		float sensitivity = UserProfile.GetSavedSensitivity ();
		sensitivitySlider.Value = sensitivity;
		settingsSensitivitySlider.Value = sensitivity;
		summaryScreenSensitivitySlider.Value = sensitivity;
		Pilot.sensitivity = sensitivity * (Pilot.sensitivityRange.y - Pilot.sensitivityRange.x) + Pilot.sensitivityRange.x;
	}

	/// <summary>
	/// Inverse of that mapping: turns a raw pilot sensitivity back into a slider value; e.g. 1.1 in
	/// range (0.5, 2) gives 0.4.
	/// </summary>
	public static float CountDefaultSensitivity (Vector2 range, float rawSensitivity)
	{
		return (rawSensitivity - range.x) / (range.y - range.x);
	}

	#endregion

	#region shop

	/// <summary>
	/// Hides the main menu, HUD and summary and records the Shop state; which tab is visible is
	/// left to the panel methods or OpenShopOnTab.
	/// </summary>
	public void ShowShop ()
	{
		subMenuState = SubMenuState.Shop;
		shop.localPosition = Vector3.zero;
		mainMenu.localPosition = (Vector3.right * 100);
		hud.localPosition = (Vector3.right * 100);
		summaryScreen.localPosition = (Vector3.right * 100);
	}

	private Transform shop;
	private Transform coinsPanel;
	private Transform shipsPanel;
	private Transform shopPanel;

	private void InitializeShop ()
	{
		shop = transform.Find ("Shop");
		coinsPanel = shop.Find ("CoinsPanel");
		shipsPanel = shop.Find ("ShipsPanel");
		shopPanel = shop.Find ("ShopPanel");				

		radioButtonLives = shop.Find ("Radiobuttons/Ships").GetComponent<UIRadioBtn> ();
		radioButtonShop = shop.Find ("Radiobuttons/Shop").GetComponent<UIRadioBtn> ();
		radioButtonCoins = shop.Find ("Radiobuttons/Coins").GetComponent<UIRadioBtn> ();

		// Premium builds hide the ships and shop tabs and remove their colliders, so they can't be
		// tapped.
		if (AdSettings.isPremium) {
			radioButtonLives.renderer.enabled = false;
			radioButtonLives.collider.enabled = false;
			radioButtonShop.renderer.enabled = false;
			radioButtonShop.collider.enabled = false;

			// swap the 'coins' and 'shop' buttons
			var coinsButton = transform.Find ("Shop/CoinsPanel/Button");
			var shopButton = transform.Find ("Shop/ShopPanel/Button");
			var tmpPos = coinsButton.position;
			coinsButton.position = shopButton.position;
			shopButton.position = tmpPos;
		}
	}

	/// <summary>
	/// Each of the three panel methods shows one shop panel and shifts the other two away. None of
	/// them touches the radio buttons; OpenShopOnTab sets those.
	/// </summary>
	public void CoinsPanel ()
	{
		coinsPanel.localPosition = Vector3.zero;
		shipsPanel.localPosition = (Vector3.right * 100);
		shopPanel.localPosition = (Vector3.right * 100);
	}

	public void ShipsPanel ()
	{
		shipsPanel.localPosition = Vector3.zero;
		coinsPanel.localPosition = (Vector3.right * 100);
		shopPanel.localPosition = (Vector3.right * 100);
	}

	public void ShopPanel ()
	{
		shopPanel.localPosition = Vector3.zero;
		coinsPanel.localPosition = (Vector3.right * 100);
		shipsPanel.localPosition = (Vector3.right * 100);
	}

	/// <summary>
	/// Ignores its argument and forwards to the parameterless version.
	/// </summary>
	public void FreeCoins (string nothing)
	{
		FreeCoins ();
	}

	/// <summary>
	/// Asks before playing an ad, using the singular word when the amount is exactly 1.
	/// FreeCoinsCallback plays the ad only on OK and only if one is ready.
	/// </summary>
	public void FreeCoins ()
	{
		NativeAlert.OnAlertViewDidDismissWithButtonIndex += FreeCoinsCallback;
		string coinsString = "coins";
		if (AdSettings.freeCoinsAmount == 1) {
			coinsString = "coin";
		}
		NativeAlert.Show ("Get free coins", 
			"Watch ad and recieve " + AdSettings.freeCoinsAmount + " free " + coinsString,
			"Cancel",
			"Watch Ad");
	}

	private void FreeCoinsCallback (NativeAlert.ButtonClicked button)
	{
		switch (button) {
		case NativeAlert.ButtonClicked.ButtonCancel:
			break;
		case NativeAlert.ButtonClicked.ButtonOK:
			if (AdColonyController.HasAd ()) {
				AdColonyController.FreeCoinsForAd ();
				AdColonyController.PlayAd ();
			}
			break;
		default:
			break;
		}
	}

	public void FreeShips (string nothing)
	{
		FreeShips ();
	}

	/// <summary>
	/// Same flow as FreeCoins, but the reward is lives and the answer goes to FreeShipsCallback.
	/// </summary>
	public void FreeShips ()
	{
		NativeAlert.OnAlertViewDidDismissWithButtonIndex += FreeShipsCallback;
		string shipsString = "ships";
		if (AdSettings.freeLivesAmount == 1) {
			shipsString = "ship";
		}
		NativeAlert.Show ("Get free ships", 
			"Watch ad and recieve " + AdSettings.freeLivesAmount + " free " + shipsString,
			"Cancel",
			"Watch Ad");
	}

	private void FreeShipsCallback (NativeAlert.ButtonClicked button)
	{
		switch (button) {
		case NativeAlert.ButtonClicked.ButtonCancel:
			break;
		case NativeAlert.ButtonClicked.ButtonOK:
			if (AdColonyController.HasAd ()) {
				AdColonyController.FreeLivesForAd ();
				AdColonyController.PlayAd ();
			}
			break;
		default:
			break;
		}
	}

	public void BuyUnlock ()
	{
		ShopController.Instance.BuyUnlocker ();
	}

	public void AddCoins ()
	{
		OpenShopOnTab (ShopTab.Coins);
	}

	public void AddShips ()
	{
		OpenShopOnTab (ShopTab.Ship);
	}

	/// <summary>
	/// Selects the panel and its radio button, then ShowShop brings the shop forward. A tab value
	/// outside the three cases opens the shop on whichever panel was shown last.
	/// </summary>
	public void OpenShopOnTab (ShopTab shopTab)
	{
		switch (shopTab) {
		case ShopTab.Coins:
			CoinsPanel ();
			radioButtonCoins.Value = true;
			break;
		case ShopTab.Ship:
			ShipsPanel ();
			radioButtonLives.Value = true;
			break;
		case ShopTab.Shop:
			ShopPanel ();
			radioButtonShop.Value = true;
			break;
		}

		ShowShop ();
	}

	/// <summary>
	/// Purchase confirmation; OnBuyGoldenFontPopupDismissed starts the purchase only for the Buy
	/// button.
	/// </summary>
	public void GoldenFont ()
	{
		NativeAlert.Show ("Buy Golden Font", 
			"This purchase will ensure that every player will see you in the leaderboards. " +
			"Your nick will appear golden in everyone's game!",
			"Cancel",
			"Buy");
		NativeAlert.OnAlertViewDidDismissWithButtonIndex += OnBuyGoldenFontPopupDismissed;
	}

	void OnBuyGoldenFontPopupDismissed (NativeAlert.ButtonClicked button)
	{
		switch (button) {
		case NativeAlert.ButtonClicked.ButtonCancel:
			break;

		case NativeAlert.ButtonClicked.ButtonOK:
			ShopController.Instance.BuyGoldenFont ();
			break;
		}
	}

	/// <summary>
	/// An unlocker opens the last threshold index, e.g. index 5 when there are 6 thresholds; the
	/// refresh then re-evaluates the locked state.
	/// </summary>
	private void OnUnlockerBought ()
	{
		Debug.Log ("Unlocker Bought " + (GameController.instance.thresholds.Count - 1));
		UserProfile.SpeedThresholdUnlocked (GameController.instance.thresholds.Count - 1);
		RefreshStartingSpeed ();
	}

	public void RestorePurchases ()
	{
		ShopController.Instance.RestorePurchases ();
	}

	#endregion

	#region summary screen

	private TubeGenerator tube;

	private Transform summaryScreen;
	private Transform lowerPart;
	private Transform hiscorePanel;
	private SpriteText speedValue;
	private SpriteText unlockedSpeedInfo;
	private SpriteText textPosition;

	/// <summary>
	/// Hooks the summary to game over. The unlock label appears when a speed is unlocked during a
	/// run and is hidden again at each game start.
	/// </summary>
	private void InitializeSummaryScreen ()
	{
		tube = GameObject.Find ("Tube").GetComponent<TubeGenerator> ();
		summaryScreen = transform.Find ("SummaryScreen");
		lowerPart = summaryScreen.Find ("WindowUpper/LowerPart");
		hiscorePanel = summaryScreen.Find ("WindowUpper/HidePart_ifNoHiscore");
		speedValue = lowerPart.Find ("SpeedValue").GetComponent<SpriteText> ();
		unlockedSpeedInfo = lowerPart.Find ("UnlockInfo").GetComponent<SpriteText> ();

		GameController.OnGameOver += SummaryScreen;
		GameController.OnGameStarted += ClearUnlockedSpeedInfo;
		UserProfile.OnNewSpeedUnlocked += UnlockedSpeedInfo;
	}

	/// <summary>
	/// The high-score check reads the stored maximum before SaveSpeedReached stores this run's
	/// speed. A new high score shows and animates its panel and resets lives. The starting speed is
	/// refreshed from the profile. The coins gained this run are displayed before the run counter
	/// is reset, an order that must be kept.
	/// </summary>
	public void SummaryScreen ()
	{
		bool newHiScore = (tube.displaySpeed > UserProfile.MaxReachedSpeed ());
		UserProfile.SaveSpeedReached (tube.displaySpeed);

		summaryScreen.localPosition = Vector3.zero;		

		speedValue.Text = SpeedCounter.fakedSpeed;

		if (newHiScore) {
			hiscorePanel.gameObject.SetActive (true);
			hiscorePanel.animation.Play ();
			UserProfile.ResetLives ();
		} else {
			hiscorePanel.gameObject.SetActive (false);
		}

		currentSpeedThresholdIndex = UserProfile.SelectedSpeedIndex ();

		RefreshStartingSpeed ();

		coinAmountGainedSummary.Text = string.Format ("{0}", UserProfile.GetIngameCoinCounter ());
		UserProfile.ResetIngameCoinCounter ();

		summaryScreenVisited = true;
		subMenuState = SubMenuState.Summary;
	}

	private void UnlockedSpeedInfo (int nothing)
	{
		unlockedSpeedInfo.gameObject.SetActive (true);
		unlockedSpeedInfo.Text = UserProfile.MaxUnlockedSpeedDisplayValue ().ToString ();
	}

	private void ClearUnlockedSpeedInfo (int nothing)
	{
		unlockedSpeedInfo.gameObject.SetActive (false);
	}

	#endregion

	#region Login

	private Transform loginPopup;
	private UIButton loginButton;
	private UITextField nickField;

	/// <summary>
	/// When no player is logged in, the login popup is shown with OK disabled until ValidateNick
	/// accepts enough characters. Both commit and focus loss route to OnDefocus.
	/// </summary>
	private void InitializeLogin ()
	{
		loginPopup = transform.Find ("Login");
		loginButton = loginPopup.Find ("Frame/But_OK").GetComponent<UIButton> ();
		nickField = loginPopup.Find ("TextField").GetComponent<UITextField> ();
		nickField.AddValidationDelegate (ValidateNick);
		nickField.AddFocusDelegate (OnFocus);
		nickField.AddCommitDelegate (OnDefocus);
		nickField.OnFocusLost += new UITextField.FocusLostHandler (OnDefocus);

		if (!UserProfile.IsPlayerLogged ()) {
			loginPopup.localPosition = Vector3.zero;
			loginButton.controlIsEnabled = false;
		}
	}

	/// <summary>
	/// Runs on each edit and returns the filtered text to the field. Any character other than an
	/// ASCII letter, digit, space, dot, underscore or # is removed, e.g. "ab!c" becomes "abc". OK
	/// is enabled only from three characters up.
	/// </summary>
	public string ValidateNick (UITextField field, string text, ref int position)
	{
		text = Regex.Replace (text, "[^A-Za-z0-9 ._#]", string.Empty);
		if (text.Length > 2) {
			loginButton.controlIsEnabled = true;
		} else {
			loginButton.controlIsEnabled = false;
		}

		return text;
	}

	/// <summary>
	/// Hides the popup, stores the field content as the nick, stops the caret and enables
	/// leaderboards.
	/// </summary>
	public void SetNick ()
	{
		loginPopup.localPosition = (Vector3.right * 100);
		UserProfile.SetNick (nickField.Content);
		StopCoroutine ("BlinkCaret");
		LeaderboardsController.instance.SetEnabled (true);
	}

	/// <summary>
	/// Guards against starting a second caret coroutine when focus events repeat.
	/// </summary>
	private bool m_blinkCarretRunning = false;
	/// <summary>
	/// Set when editing ends; the next focus then clears the field before typing resumes.
	/// </summary>
	private bool m_comitted = false;

	private void OnFocus (UITextField field)
	{
		if (m_comitted) {
			int position = 0;
			// SetInputText takes the caret position by reference; 0 places the caret at the start
			// of the now empty text.
			field.SetInputText (string.Empty, ref position);
			m_comitted = false;
		}

		if (!m_blinkCarretRunning) {
			StartCoroutine ("BlinkCaret", field.transform);
			m_blinkCarretRunning = true;
		}

		// Raises the popup by 2.25 units while the field has focus; OnDefocus puts it back at
		// origin.
		loginPopup.localPosition = Vector3.up * 2.25f;
	}

	private void OnDefocus (IKeyFocusable field)
	{
		loginPopup.localPosition = Vector3.zero;
		StopCoroutine ("BlinkCaret");
		m_blinkCarretRunning = false;
		m_comitted = true;
	}

	/// <summary>
	/// We don't have access to the cursor so we have to fake it by removing it and placing it again
	/// </summary>
	private IEnumerator BlinkCaret (Transform field)
	{
		// Finds the caret by its child name once, then toggles its renderer every half second
		// until StopCoroutine("BlinkCaret") ends the endless loop.
		Transform caret = field.Find ("TextField - caret");
		while (true) {
			caret.renderer.enabled = !caret.renderer.enabled;
			yield return new WaitForSeconds (0.5f);
		}
	}

	#endregion

	#region disable lives

	/// <summary>
	/// Hides all ship counters: the three container nodes, their labels, the LifeCountdown display
	/// and the summary's Lives node.
	/// </summary>
	private void DisableLives ()
	{
		shipCounterNode.SetActive (false);
		shipCounterPlayNode.SetActive (false);
		shipCounterReplayNode.SetActive (false);
		
		shipCounter.gameObject.SetActive (false);
		shipPlayCounter.gameObject.SetActive (false);
		shipSummaryPlayCounter.gameObject.SetActive (false);
		
		GetComponent<LifeCountdown> ().DisableShipsCounter ();
		summaryScreen.Find ("Lives").gameObject.SetActive (false);
	}

	public void RefreshCoinCounters ()
	{
		RefreshCoinCounters (UserProfile.GetCoins ());
	}

	/// <summary>
	/// The main-menu and save-me coin labels are always written together from the same amount.
	/// </summary>
	public void RefreshCoinCounters (int new_coin_amount)
	{
		coinAmountMainMenu.Text = string.Format ("{0}", new_coin_amount);
		coinAmountSaveMe.Text = string.Format ("{0}", new_coin_amount);
	}

	public void RefreshShipCounters ()
	{
		RefreshShipCounters (UserProfile.GetLives ());
	}

	/// <summary>
	/// With lives disabled the counters are hidden instead of written. The two play-button labels
	/// put an inline RGBA(...) color tag before the word "left".
	/// </summary>
	public void RefreshShipCounters (int new_ship_amount)
	{
		if (UserProfile.GetLivesDisabled ()) {
			DisableLives ();
			return;
		}

		shipCounter.Text = string.Format ("{0}", new_ship_amount);
		shipPlayCounter.Text = string.Format ("{0} RGBA(0.65,0.65,0.65,1) left", new_ship_amount);
		shipSummaryPlayCounter.Text = string.Format ("{0} RGBA(0.65,0.65,0.65,1) left", new_ship_amount);
	}

	#endregion

	#region Loading screen

	private Transform loadingScreen;

	/// <summary>
	/// The loading screen is destroyed, not hidden, once GameController finishes deserializing, so
	/// loadingScreen is unusable after that.
	/// </summary>
	private void InitializeLoading ()
	{
		loadingScreen = transform.Find ("Shortbreak");
		GameController.OnDeserializationFinished += HideLoading;
	}

	private void HideLoading ()
	{
		Destroy (loadingScreen.gameObject);
	}

	#endregion

	#region Ads Feature

	/// <summary>
	/// This function controls the ad move hud down and move hud up and the competition bar width
	/// </summary>
	private void InitializeHudMoving ()
	{
		// Caches the HUD parts that move with the ad banner. Shown events reach the two-argument
		// MoveHud and hidden events reach the parameterless one.
		speedCounter = transform.Find ("HUD/Center/BackgroundParent/Background");
		downLeftSide = transform.Find ("HUD/Left/Down");
		competitionBar = downLeftSide.Find ("CompetitionProgressBar").GetComponent<UIProgressBar> ();

		AdMobBannerController.OnAdBannerShown += MoveHud;
		AdMobBannerController.OnAdBannerHidden += MoveHud;
	}

	private Transform speedCounter;
	private Transform downLeftSide;
	private UIProgressBar competitionBar;

	/// <summary>
	/// Lifts the speed counter and the lower-left HUD by the banner height in world units and
	/// shortens the competition bar by the same amount; e.g. a 1-unit banner leaves a width of 8 of
	/// 9.
	/// </summary>
	private void MoveHud (float width, float height)
	{
		Debug.Log ("Move hud up, (width, height): (" + width + ", " + height + ")");
		float fnHeight = NormalizedPixelsToWorld (height);
		speedCounter.localPosition = Vector3.up * fnHeight;
		downLeftSide.localPosition = Vector3.up * (fnHeight);
		competitionBar.width = 9f - fnHeight;
	}

	/// <summary>
	/// A normalized height is a fraction of the screen, and an orthographic camera sees 2 ×
	/// orthographicSize world units vertically. Size 5 and 0.1 therefore give 1 unit. This uses the
	/// Camera on this object.
	/// </summary>
	private float NormalizedPixelsToWorld (float normalizedPixels)
	{		
		return 2f * camera.orthographicSize * normalizedPixels;
	}

	/// <summary>
	/// When the banner is hidden, the HUD parts go back to their base positions and the bar returns
	/// to its full width of 9.
	/// </summary>
	private void MoveHud ()
	{
		MoveHud (0f, 0f);
		competitionBar.width = 9f;
	}

	#endregion

	#region Info panel

	private Transform lbInfoPanel;

	private void InitializeInfoPanel ()
	{
		lbInfoPanel = transform.Find ("LBInfoPanel");
	}

	public void ShowLeaderboardInfoPanel ()
	{
		// Replaces the main menu with the leaderboard info panel and records the TournamentInfo
		// state.
		subMenuState = SubMenuState.TournamentInfo;
		mainMenu.localPosition = (Vector3.right * 100);
		lbInfoPanel.localPosition = Vector3.zero;
	}

	/// <summary>
	/// The label always names the view the button switches to: TOP while the own score shows, ME
	/// while top scores show.
	/// </summary>
	public void ToggleMyAndTopScore ()
	{
		showingMyScore = !showingMyScore;
		if (showingMyScore) {
			leaderboardGui.ShowMyScore ();
			leaderboardMyAndTopScoreText.Text = "TOP";
		} else {
			leaderboardGui.ShowTopScores ();
			leaderboardMyAndTopScoreText.Text = "ME";
		}
	}

	#endregion

	#region Special Offer Popup

	private Transform specialOfferPopup;
	private SpriteText specialOfferTitle;
	private Animation specialOfferAnim;

	public bool inSpecialOffer;
	public SpecialOfferType offerType;
	public Material goldenFontMaterial;

	private void InitializeSpecialOfferPopup ()
	{
		specialOfferPopup = transform.Find ("SpecialOffer");
		specialOfferTitle = specialOfferPopup.Find ("PopupTitle").GetComponent<SpriteText> ();
		specialOfferAnim = specialOfferPopup.Find ("Glow").animation;
	}

	/// <summary>
	/// Puts the player's nick after an inline RGBA color tag so it renders in its own color,
	/// records the SpecOff state and starts the glow animation.
	/// </summary>
	public void ShowSpecialOffer ()
	{
		subMenuState = SubMenuState.SpecOff;
		specialOfferPopup.localPosition = Vector3.zero;
		specialOfferTitle.Text = "SPECIAL OFFER\nFOR YOU RGBA(1.0,0.76,0.0,1.0)" + UserProfile.GetNick () + "!";
		specialOfferAnim.Play ();
	}

	/// <summary>
	/// Swaps the material of the given text's renderer for goldenFontMaterial, which has to be
	/// assigned in the Inspector.
	/// </summary>
	public void GoldenFont (SpriteText st)
	{
		st.renderer.material = goldenFontMaterial;
	}

	public delegate void SpecialOfferDismissedHandler (SpecialOfferType offerType);

	public static event SpecialOfferDismissedHandler OnSpecialOfferDismissed;

	#endregion

	#region Tournament

	private Transform tournamentResultsPanel;
	private Transform[] tournamentResultsRows;
	private SpriteText weeklyBonusMain;
	private SpriteText weeklyBonus01;
	private SpriteText weeklyBonus02;
	private SpriteText weeklyBonus03;
	private SpriteText weeklyBonus04;

	/// <summary>
	/// Only the results panel is optional: without LBRewadsPanel the row array stays null. The five
	/// bonus labels are found without a null check.
	/// </summary>
	void InitTournamentResults ()
	{
		LeaderboardsController.OnTournamentRewardsDownloaded += HandleOnTournamentRewardsDownloaded;
		LeaderboardsController.OnTournamentResultsDownloaded += HandleOnTournamentResultsDownloaded;
		weeklyBonusMain = transform.Find ("MainMenu/Center/WeeklyFrame/WeeklyBonus").GetComponent<SpriteText> ();
		weeklyBonus01 = transform.Find ("LBInfoPanel/frame/WeeklyBonus_01").GetComponent<SpriteText> ();
		weeklyBonus02 = transform.Find ("LBInfoPanel/frame/WeeklyBonus_02").GetComponent<SpriteText> ();
		weeklyBonus03 = transform.Find ("LBInfoPanel/frame/WeeklyBonus_03").GetComponent<SpriteText> ();
		weeklyBonus04 = transform.Find ("LBInfoPanel/frame/WeeklyBonus_04").GetComponent<SpriteText> ();
		

		tournamentResultsPanel = transform.Find ("LBRewadsPanel");
		if (tournamentResultsPanel != null) {
			// Row i shows results[i], so the panel has room for ten results.
			tournamentResultsRows = new Transform[] {
				tournamentResultsPanel.Find ("Position_01"),
				tournamentResultsPanel.Find ("Position_02"),
				tournamentResultsPanel.Find ("Position_03"),
				tournamentResultsPanel.Find ("Position_04"),
				tournamentResultsPanel.Find ("Position_05"),
				tournamentResultsPanel.Find ("Position_06"),
				tournamentResultsPanel.Find ("Position_07"),
				tournamentResultsPanel.Find ("Position_08"),
				tournamentResultsPanel.Find ("Position_09"),
				tournamentResultsPanel.Find ("Position_10"),
			};
		}
		
	}

	/// <summary>
	/// Results that arrive while the main menu is on screen are shown at once; otherwise MainMenu
	/// shows them on its next entry.
	/// </summary>
	void HandleOnTournamentResultsDownloaded ()
	{
		if (GameController.instance.gameState == GameState.MainMenu &&
			mainMenu.localPosition == Vector3.zero) {
			ShowTournamentResultsIfAvailable ();
		}
	}

	/// <summary>
	/// At least four rewards are needed; with fewer, an error is logged and the old labels stay.
	/// The main-menu bonus and the first info row both show the first reward.
	/// </summary>
	void HandleOnTournamentRewardsDownloaded ()
	{
		ArrayList rewards = LeaderboardsController.instance.GetTournamentRewards ();
		if (rewards.Count < 4) {
			Debug.LogError ("Downloaded tournament rewards contain too few values (found " + rewards.Count + ")");
			return;
		}
		weeklyBonusMain.Text = string.Format ("+{0}", rewards [0]);
		weeklyBonus01.Text = string.Format ("+{0}", rewards [0]);
		weeklyBonus02.Text = string.Format ("+{0}", rewards [1]);
		weeklyBonus03.Text = string.Format ("+{0}", rewards [2]);
		weeklyBonus04.Text = string.Format ("+{0}", rewards [3]);
	}

	/// <summary>
	/// Fills one row per result; when results outnumber rewards, the remaining rows reuse the last
	/// reward, e.g. 4 rewards for 10 results give rows 5 to 10 rewards[3]. The results are granted
	/// and cleared only after the panel is shown. Nothing happens when either list is null or
	/// empty.
	/// </summary>
	void ShowTournamentResultsIfAvailable ()
	{
		if (LeaderboardsController.instance.HasNewTournamentResults ()) {
			ArrayList rewards = LeaderboardsController.instance.GetTournamentRewards ();
			ArrayList results = LeaderboardsController.instance.GetTournamentResults ();
			if (rewards != null && results != null && results.Count > 0 && rewards.Count > 0) {
				for (int i = 0; i < results.Count; i++) {
					int reward = 0;
					if (rewards.Count > i) {
						reward = (int)rewards [i];
					} else {
						reward = (int)rewards [rewards.Count - 1];
					}
					SetTournamentResultsRowContents (tournamentResultsRows [i], (Score)results [i], i, reward);
				}
				subMenuState = SubMenuState.TournamentResult;
				tournamentResultsPanel.localPosition = Vector3.zero;
				LeaderboardsController.instance.GrantAndClearTournamentResults ();
			}
		}
	}

	/// <summary>
	/// Shows the icon for the score's platform, a 1-based rank, a frame when the row belongs to the
	/// local player, and reward text only for positive rewards. Concatenating the Color writes its
	/// RGBA(...) form as an inline color tag: a custom color for ranks 1 to 3, white below.
	/// </summary>
	void SetTournamentResultsRowContents (Transform row, Score score, int position, int reward)
	{
		row.Find ("And").gameObject.SetActive (score.platform == Leaderboard.Platform.Android);
		row.Find ("App").gameObject.SetActive (score.platform == Leaderboard.Platform.IOS);

		row.Find ("Index").GetComponent<SpriteText> ().Text = string.Format ("{0}", position + 1);
		row.Find ("MeFrame").gameObject.SetActive (score.playerId == UserProfile.GetPlayerId ());
		row.Find ("Name").GetComponent<SpriteText> ().Text = score.name;
		row.Find ("Score").GetComponent<SpriteText> ().Text = string.Format ("{0}", score.score);
		if (reward > 0) {
			row.Find ("Reward").GetComponent<SpriteText> ().Text = string.Empty +
				(position <= 2 ? new Color (254f / 255f, 198f / 255f, 1f / 255f) : Color.white) +
				string.Format ("+{0}", reward);
		}
	}

	void XmlVersionInit ()
	{
		// Must run before ShowXmlVersion, which writes to this static label.
		xmlVersionLabel = transform.Find ("MainMenu/ver").GetComponent<SpriteText> ();
	}

	public static void ShowXmlVersion (string version)
	{
		xmlVersionLabel.Text = version;
	}

	/// <summary>
	/// Refreshes both countdown labels once a second. While the selected speed is locked it leaves
	/// them untouched, so the disabled text written by SetSpeedLocked stays visible.
	/// </summary>
	private IEnumerator CRUpdateTimeToTournamentEnd ()
	{
		while (true) {
			if (currentSpeedThresholdIndex <= UserProfile.MaxUnlockedSpeedIndex ()) {
				string tempText = UserProfile.StringToEndOfWeek ();
				LeaderboardTimeout.Text = tempText;
				leaderboardTimeoutInInfo.Text = tempText;
			}
			yield return new WaitForSeconds (1f);
		}
	}

	// Helper method to disable renderers and colliders of any gameobject and of all
	// their child objects
	public static void SwitchRenderersAndColliders (Transform parent, bool enable)
	{
		// Sets the parent's own renderer and collider, then each child's, and recurses, so the
		// whole subtree ends in the same state. Objects lacking either component are skipped.
		if (parent.renderer != null) {
			parent.renderer.enabled = enable;
		}
		if (parent.collider != null) {
			parent.collider.enabled = enable;
		}
		foreach (Transform child in parent) {
			if (child.renderer != null) {
				child.renderer.enabled = enable;
			}
			if (child.collider != null) {
				child.collider.enabled = enable;
			}
			SwitchRenderersAndColliders (child, enable);
		}
	}

	private static SpriteText xmlVersionLabel;
	private Transform achievBut;
	private Transform leaderBut;
	private Transform signinBut;

	void SetSignInButtons ()
	{              
		// settingsPopup must already be found; InitializeSignInButtons toggles these three
		// buttons.
		achievBut = settingsPopup.Find ("But_Achievements");
		leaderBut = settingsPopup.Find ("But_Leaderboards");
		signinBut = settingsPopup.Find ("But_SignIn");
	}

	/// <summary>
	/// Inits the sign in buttons state by activating sign out and deactivating sign in button if user
	/// if signed in and vice verse.
	/// It could override it by setting the overwrite parameter to true which is useful when called before
	/// the sign in process as results are undefined at that time
	/// </summary>
	public void InitializeSignInButtons (bool overwrite = false, bool enable = true)
	{
		// By default the current sign-in state decides: signed in shows achievements and
		// leaderboards and hides sign-in, and signed out does the reverse. With overwrite the
		// caller's enable decides instead, with sign-in always the opposite.
		if (!overwrite) {
			if (GetComponent<SocialPlatformController>().IsSignedIn ()) {
				SwitchRenderersAndColliders (achievBut, true);
				SwitchRenderersAndColliders (leaderBut, true);
				SwitchRenderersAndColliders (signinBut, false);
			} else {
				SwitchRenderersAndColliders (achievBut, false);
				SwitchRenderersAndColliders (leaderBut, false);
				SwitchRenderersAndColliders (signinBut, true);
			}
		} else {
			SwitchRenderersAndColliders (achievBut, enable);
			SwitchRenderersAndColliders (leaderBut, enable);
			SwitchRenderersAndColliders (signinBut, !enable);
		}
	}

	#endregion
}
