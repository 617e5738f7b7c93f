/*
 * Keeps the player's profile in PlayerPrefs under the fixed keys below: every setter writes at
 * once, and every getter reads with a default, so a new profile gets those defaults without any
 * setup. Changes to coins, ships, unlocked speed and the weekly best go through one saving method
 * each and raise the matching event with the saved value. Ships regenerate on a wall-clock
 * schedule stored as a date string, and every ship read runs RecoverLives first, so a read can
 * itself save. Weekly records are reset lazily by CheckWeek, which each week-dependent getter
 * calls before reading. SetDefaultLivesAmount and SetLifeRecoveryTime must be called before ships
 * are used; until then the default is 0 and nothing recovers.
 */
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The player's saved profile: coins, ships, unlocked speeds, records, purchases and settings,
/// all kept in PlayerPrefs.
/// </summary>
public static class UserProfile
{
	/// <summary>
	/// TimeToString and StringToTime both use this format with the invariant culture, so a saved
	/// clock parses back the same on any device locale.
	/// </summary>
	private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
	/// <summary>
	/// Only the date, so every moment of one week gives the same saved week string.
	/// </summary>
	private const string WeekFormat = "yyyy-MM-dd";

	/// <summary>
	/// Renaming a key orphans the value saved under the old name, and its getter falls back to the
	/// default.
	/// </summary>
	private const string CoinsKey = "Coins";
	private const string LivesKey = "Lives";
	private const string NextLifeTimeKey = "NextLifeTime";
	private const string LivesDisabledKey = "LivesDisabled";
	private const string AdsDisabledKey = "AdsDisabled";
	private const string DoubleCoinsKey = "DoubleCoins";
	private const string GoldenFontKey = "GoldenFont";
	private const string SelectedSpeedKey = "SelectedSpeed";
	private const string MaxUnlockedSpeedKey = "MaxUnlockedSpeed";
	private const string MaxThresholdEverSetKey = "MaxThresholdEverSet";
	private const string MaxReachedSpeedKey = "MaxReachedSpeed";
	private const string WeekKey = "WeekStart";
	private const string MaxSpeedThisWeekKey = "MaxSpeedThisWeek";
	private const string MaxUnsentSpeedThisWeekKey = "MaxUnsentSpeedThisWeek";
	private const string GameplayCountKey = "GameplayCount";
	private const string SoundKey = "SoundEnabled";
	private const string MusicKey = "MusicEnabled";
	private const string SensitivityKey = "Sensitivity";
	private const string TutorialSeenKey = "TutorialSeen";
	private const string FasterTappedKey = "FasterTapped";
	private const string SignInDeclinedKey = "SignInDeclined";
	private const string NickKey = "Nick";
	private const string PlayerIdKey = "PlayerId";

	public delegate void CoinAmountChangedHandler (int coins);

	/// <summary>
	/// Raised after the new total is saved, with that total.
	/// </summary>
	public static event CoinAmountChangedHandler OnCoinAmountChanged;

	public delegate void LivesAmountChangedHandler (int lives);

	public static event LivesAmountChangedHandler OnLivesAmountChanged;

	public delegate void NewSpeedUnlockedHandler (int threshold_index);

	/// <summary>
	/// Raised only when a higher index than the saved one is unlocked.
	/// </summary>
	public static event NewSpeedUnlockedHandler OnNewSpeedUnlocked;

	public delegate void HighscoreReachedHandler ();

	/// <summary>
	/// Raised when a run beats the week's best display value.
	/// </summary>
	public static event HighscoreReachedHandler OnHighscoreReached;

	public delegate void WeekChangedHandler ();

	/// <summary>
	/// Raised by CheckWeek when it resets the weekly records, never on the first start.
	/// </summary>
	public static event WeekChangedHandler OnWeekChanged;

	// Multiplies a tube speed into the number shown to the player; set from the settings.
	public static float speedDisplayMultiplier = 1f;

	/// <summary>
	/// With 0, RecoverLives returns the saved count unchanged and never starts the clock.
	/// </summary>
	private static int defaultLivesAmount = 0;
	/// <summary>
	/// Seconds between recovered ships; each step of the recovery clock adds this many.
	/// </summary>
	private static int lifeRecoveryTime = 0;
	/// <summary>
	/// Coins picked up in the current run; not saved, so it is lost when the app closes.
	/// </summary>
	private static int ingameCoinCounter = 0;

	// Runs on the first use of the profile, which is in the scripts' Awake (GUIController,
	// ShopController, LeaderboardsController), so before any run starts or anything is bought.
	static UserProfile ()
	{
		// Subscribed once for the class's lifetime and never removed, so every started run is
		// counted.
		GameController.OnGameStarted += OnGameStarted;
		ShopController.OnGoldenFontBought += OnGoldenFontBought;
	}

	private static void OnGameStarted (int start_speed_threshold)
	{
		// Read-modify-write: a new profile counts from 0 and each run start adds 1.
		PlayerPrefs.SetInt (GameplayCountKey, GetGameplayCount () + 1);
	}

	private static void OnGoldenFontBought ()
	{
		PlayerPrefs.SetInt (GoldenFontKey, 1);
	}

	#region Speeds

	/// <summary>
	/// Example: speed 12.34 with multiplier 10 gives 123.4, shown as 123; Math.Round rounds halves
	/// to even, so 12.25 × 10 = 122.5 shows as 122.
	/// </summary>
	public static int DisplayValueForSpeed (float speed)
	{
		// The same rounding as SpeedCounter, so this is the number shown during a run.
		return (int)Math.Round (speed * speedDisplayMultiplier, 0);
	}

	public static float SpeedForDisplayValue (int display_value)
	{
		// The inverse without rounding: 123 with multiplier 10 gives 12.3. The multiplier must not
		// be 0.
		return display_value / speedDisplayMultiplier;
	}

	public static float SpeedValueForIndex (int index)
	{
		// A threshold below the tube's starting speed is raised to it: threshold 8 with
		// startingSpeed 10 gives 10. The index must lie within GameController.instance.thresholds.
		return Mathf.Max (GameController.instance.thresholds [index], GameController.instance.Tube.startingSpeed);
	}

	public static int SpeedDisplayValueForIndex (int index)
	{
		return DisplayValueForSpeed (SpeedValueForIndex (index));
	}

	public static int MinSpeedIndex ()
	{
		return 0;
	}

	public static int MaxSpeedIndex ()
	{
		// An empty thresholds list gives -1.
		return GameController.instance.thresholds.Count - 1;
	}

	public static int MaxUnlockedSpeedIndex ()
	{
		// A new profile has index 0 unlocked.
		return PlayerPrefs.GetInt (MaxUnlockedSpeedKey, 0);
	}

	public static int MaxUnlockedSpeedDisplayValue ()
	{
		return SpeedDisplayValueForIndex (MaxUnlockedSpeedIndex ());
	}

	public static void SpeedThresholdUnlocked (int index)
	{
		// A repeated or lower index does nothing, so the saved value only grows.
		if (index > MaxUnlockedSpeedIndex ()) {
			PlayerPrefs.SetInt (MaxUnlockedSpeedKey, index);
			if (OnNewSpeedUnlocked != null) {
				OnNewSpeedUnlocked (index);
			}
		}
	}

	public static int SelectedSpeedIndex ()
	{
		return PlayerPrefs.GetInt (SelectedSpeedKey, 0);
	}

	public static void SetSelectedSpeed (int index)
	{
		// Saved as given, with no check against the thresholds' range or the unlocked index.
		PlayerPrefs.SetInt (SelectedSpeedKey, index);
	}

	public static int GetMaxTresholdEverSet ()
	{
		return PlayerPrefs.GetInt (MaxThresholdEverSetKey, 0);
	}

	public static void SetMaxTresholdEverSet (int index)
	{
		// Keeps the maximum like SpeedThresholdUnlocked, but raises no event.
		if (index > GetMaxTresholdEverSet ()) {
			PlayerPrefs.SetInt (MaxThresholdEverSetKey, index);
		}
	}

	#endregion

	#region Records

	public static float MaxReachedSpeed ()
	{
		return PlayerPrefs.GetFloat (MaxReachedSpeedKey, 0f);
	}

	public static void SaveSpeedReached (float speed)
	{
		// The all-time record compares raw speeds, while the weekly best compares rounded display
		// values, so a run can beat one without beating the other.
		if (speed > MaxReachedSpeed ()) {
			PlayerPrefs.SetFloat (MaxReachedSpeedKey, speed);
		}

		int displayValue = DisplayValueForSpeed (speed);
		// This call runs CheckWeek first, so in a new week the best is already reset to 0 before
		// the comparison, and the first run above 0 that week counts as a highscore.
		if (displayValue > MaxSpeedThisWeekDisplayValue ()) {
			// A new weekly best waits in the unsent value until the leaderboard sends it.
			PlayerPrefs.SetInt (MaxSpeedThisWeekKey, displayValue);
			PlayerPrefs.SetInt (MaxUnsentSpeedThisWeekKey, displayValue);
			if (OnHighscoreReached != null) {
				OnHighscoreReached ();
			}
		}
	}

	public static int MaxSpeedThisWeekDisplayValue ()
	{
		CheckWeek ();
		return PlayerPrefs.GetInt (MaxSpeedThisWeekKey, 0);
	}

	public static int MaxUnsentSpeedThisWeekDisplayValue ()
	{
		CheckWeek ();
		return PlayerPrefs.GetInt (MaxUnsentSpeedThisWeekKey, 0);
	}

	public static void SaveMaxUnsentSpeedThisWeek (int display_value)
	{
		CheckWeek ();
		// Overwrites without comparing, unlike SaveSpeedReached, so the unsent value can go down.
		PlayerPrefs.SetInt (MaxUnsentSpeedThisWeekKey, display_value);
	}

	public static string StringToEndOfWeek ()
	{
		CheckWeek ();
		DateTime now = DateTime.Now;
		// Example: on Wednesday 15:00 the week ends next Monday 00:00, 4 days 9 hours away, shown
		// as H:105 M:00 s:00, because TotalHours folds the days into the hours.
		TimeSpan left = StartOfWeek (now).AddDays (7) - now;
		return string.Format ("H:{0} M:{1:00} s:{2:00}", (int)left.TotalHours, left.Minutes, left.Seconds);
	}

	public static int GetGameplayCount ()
	{
		return PlayerPrefs.GetInt (GameplayCountKey, 0);
	}

	// A week starts on Monday 00:00 local time.
	private static DateTime StartOfWeek (DateTime time)
	{
		// DayOfWeek counts Sunday as 0, so adding 6 mod 7 maps Monday to 0 and Sunday to 6;
		// Wednesday (3) steps back 2 days.
		int daysSinceMonday = ((int)time.DayOfWeek + 6) % 7;
		return time.Date.AddDays (-daysSinceMonday);
	}

	/// <summary>
	/// When the saved week is not the current one, the week's records start again from 0. The
	/// first start only saves the week.
	/// </summary>
	private static void CheckWeek ()
	{
		// The invariant culture keeps the string the same on every locale, so a locale change does
		// not look like a new week.
		string week = StartOfWeek (DateTime.Now).ToString (WeekFormat, CultureInfo.InvariantCulture);
		string savedWeek = PlayerPrefs.GetString (WeekKey, string.Empty);
		if (savedWeek == week) {
			return;
		}

		PlayerPrefs.SetString (WeekKey, week);
		// An empty saved week means no week was ever checked, so there is nothing to reset and no
		// event.
		if (savedWeek == string.Empty) {
			return;
		}

		// The unsent value is cleared too, so after a week change both weekly getters report 0
		// until a run is saved.
		PlayerPrefs.SetInt (MaxSpeedThisWeekKey, 0);
		PlayerPrefs.SetInt (MaxUnsentSpeedThisWeekKey, 0);
		if (OnWeekChanged != null) {
			OnWeekChanged ();
		}
	}

	#endregion

	#region Coins

	public static int GetCoins ()
	{
		return PlayerPrefs.GetInt (CoinsKey, 0);
	}

	public static void AddCoins (int amount)
	{
		// A negative amount subtracts with no floor at 0, unlike PayCoins.
		SaveCoins (GetCoins () + amount);
	}

	public static bool PayCoins (int amount)
	{
		int coins = GetCoins ();
		// When the total is short, nothing is saved and no event is raised; paying exactly the
		// total leaves 0.
		if (coins < amount) {
			return false;
		}

		SaveCoins (coins - amount);
		return true;
	}

	public static void CoinCollected ()
	{
		// With double coins bought, each pickup adds 2 to both the run counter and the saved
		// total.
		int amount = GetDoubleCoinsEnabled () ? 2 : 1;
		ingameCoinCounter += amount;
		AddCoins (amount);
	}

	public static int GetIngameCoinCounter ()
	{
		return ingameCoinCounter;
	}

	public static void ResetIngameCoinCounter ()
	{
		ingameCoinCounter = 0;
	}

	private static void SaveCoins (int coins)
	{
		// Every coin write in this class goes through here, so OnCoinAmountChanged always reports
		// the saved total.
		PlayerPrefs.SetInt (CoinsKey, coins);
		if (OnCoinAmountChanged != null) {
			OnCoinAmountChanged (coins);
		}
	}

	#endregion

	#region Lives

	public static void SetDefaultLivesAmount (int amount)
	{
		defaultLivesAmount = amount;
	}

	public static void SetLifeRecoveryTime (int seconds)
	{
		lifeRecoveryTime = seconds;
	}

	public static int GetLives ()
	{
		// Reading the count can save: RecoverLives adds the ships that are due and may start or
		// move the clock.
		return RecoverLives (DateTime.Now);
	}

	public static void AddLives (int amount)
	{
		int lives = RecoverLives (DateTime.Now) + amount;
		// A reward can push the total above the default; reaching the default at all stops the
		// recovery clock.
		if (lives >= defaultLivesAmount) {
			PlayerPrefs.SetString (NextLifeTimeKey, string.Empty);
		}
		SaveLives (lives);
	}

	public static bool SpendLife ()
	{
		// With ships disabled, play is free: nothing is spent or saved.
		if (GetLivesDisabled ()) {
			return true;
		}

		DateTime now = DateTime.Now;
		int lives = RecoverLives (now);
		// 0 or fewer ships refuses the run without saving anything.
		if (lives <= 0) {
			return false;
		}

		// The recovery clock starts when the ships drop below the default and keeps running
		// while they stay below it.
		if (lives - 1 < defaultLivesAmount && PlayerPrefs.GetString (NextLifeTimeKey, string.Empty) == string.Empty) {
			// Example: default 5, 5 ships, recovery 600: spending leaves 4 and the first ship is
			// due in 10 minutes; a second spend before then keeps that due time.
			PlayerPrefs.SetString (NextLifeTimeKey, TimeToString (now.AddSeconds (lifeRecoveryTime)));
		}
		SaveLives (lives - 1);
		return true;
	}

	public static void ResetLives ()
	{
		int lives = RecoverLives (DateTime.Now);
		// Clearing after recovery stops the clock, and Mathf.Max keeps a total already above the
		// default rather than lowering it.
		PlayerPrefs.SetString (NextLifeTimeKey, string.Empty);
		SaveLives (Mathf.Max (lives, defaultLivesAmount));
	}

	public static TimeSpan GetTimeToNextLife ()
	{
		DateTime now = DateTime.Now;
		int lives = RecoverLives (now);
		string nextLifeTime = PlayerPrefs.GetString (NextLifeTimeKey, string.Empty);
		// RecoverLives runs first, so a due time already passed has been counted and moved on
		// before the difference is taken.
		if (GetLivesDisabled () || lives >= defaultLivesAmount || nextLifeTime == string.Empty) {
			return TimeSpan.Zero;
		}

		return StringToTime (nextLifeTime) - now;
	}

	public static void DisableLives ()
	{
		PlayerPrefs.SetInt (LivesDisabledKey, 1);
	}

	public static bool GetLivesDisabled ()
	{
		return PlayerPrefs.GetInt (LivesDisabledKey, 0) == 1;
	}

	/// <summary>
	/// Adds the ships that came due on the saved clock (also while the game was closed) and
	/// returns the amount. A new profile has the default amount.
	/// </summary>
	private static int RecoverLives (DateTime now)
	{
		int lives = PlayerPrefs.GetInt (LivesKey, defaultLivesAmount);
		string nextLifeTime = PlayerPrefs.GetString (NextLifeTimeKey, string.Empty);
		if (lives >= defaultLivesAmount) {
			return lives;
		}

		// Below the default with no clock running, for instance after SetDefaultLivesAmount raised
		// the default, starts a full interval from now instead of granting ships at once.
		if (nextLifeTime == string.Empty) {
			PlayerPrefs.SetString (NextLifeTimeKey, TimeToString (now.AddSeconds (lifeRecoveryTime)));
			return lives;
		}

		DateTime next = StringToTime (nextLifeTime);
		if (next > now) {
			return lives;
		}

		// Example: recovery 600 s, 2 ships, due time 25 minutes ago: the due times at -25, -15 and
		// -5 minutes each add a ship, giving 5; with a default of 7 the clock is saved 5 minutes
		// ahead, and with a default of 5 it stops.
		while (lives < defaultLivesAmount && next <= now) {
			lives++;
			next = next.AddSeconds (lifeRecoveryTime);
		}

		if (lives >= defaultLivesAmount) {
			PlayerPrefs.SetString (NextLifeTimeKey, string.Empty);
		} else {
			// Saving the advanced due time, not now plus the interval, keeps the progress already
			// made toward the next ship.
			PlayerPrefs.SetString (NextLifeTimeKey, TimeToString (next));
		}
		SaveLives (lives);
		return lives;
	}

	// The recovery clock is saved as local time, "yyyy-MM-dd HH:mm:ss"; empty while it is stopped.
	private static string TimeToString (DateTime time)
	{
		return time.ToString (TimeFormat, CultureInfo.InvariantCulture);
	}

	private static DateTime StringToTime (string time)
	{
		// Throws FormatException on any string not in TimeFormat.
		return DateTime.ParseExact (time, TimeFormat, CultureInfo.InvariantCulture);
	}

	private static void SaveLives (int lives)
	{
		// The only write path for the ship count, so OnLivesAmountChanged always carries the saved
		// value.
		PlayerPrefs.SetInt (LivesKey, lives);
		if (OnLivesAmountChanged != null) {
			OnLivesAmountChanged (lives);
		}
	}

	#endregion

	#region Purchases

	public static void DisableAds ()
	{
		PlayerPrefs.SetInt (AdsDisabledKey, 1);
	}

	public static bool GetAdsDisabled ()
	{
		return PlayerPrefs.GetInt (AdsDisabledKey, 0) == 1;
	}

	public static void EnableDoubleCoins ()
	{
		PlayerPrefs.SetInt (DoubleCoinsKey, 1);
	}

	public static bool GetDoubleCoinsEnabled ()
	{
		return PlayerPrefs.GetInt (DoubleCoinsKey, 0) == 1;
	}

	public static bool GetGoldenFontBought ()
	{
		return PlayerPrefs.GetInt (GoldenFontKey, 0) == 1;
	}

	#endregion

	#region Settings and flags

	public static bool IsSoundEnabled ()
	{
		// On for a new profile; any stored value other than 1 reads as off.
		return PlayerPrefs.GetInt (SoundKey, 1) == 1;
	}

	public static void ToggleSound ()
	{
		PlayerPrefs.SetInt (SoundKey, IsSoundEnabled () ? 0 : 1);
	}

	public static bool IsMusicEnabled ()
	{
		return PlayerPrefs.GetInt (MusicKey, 1) == 1;
	}

	public static void ToggleMusic ()
	{
		PlayerPrefs.SetInt (MusicKey, IsMusicEnabled () ? 0 : 1);
	}

	// 0..1 over Pilot.sensitivityRange.
	public static float GetSavedSensitivity ()
	{
		return PlayerPrefs.GetFloat (SensitivityKey, Pilot.defaultSensitivity);
	}

	public static void SetSensitivity (float sensitivity)
	{
		PlayerPrefs.SetFloat (SensitivityKey, sensitivity);
	}

	public static bool WasTutorialSeen ()
	{
		return PlayerPrefs.GetInt (TutorialSeenKey, 0) == 1;
	}

	public static void TutorialSeen ()
	{
		PlayerPrefs.SetInt (TutorialSeenKey, 1);
	}

	public static bool GetFasterTapped ()
	{
		return PlayerPrefs.GetInt (FasterTappedKey, 0) == 1;
	}

	public static void SetFasterTapped ()
	{
		PlayerPrefs.SetInt (FasterTappedKey, 1);
	}

	public static bool HasDeclinedSignIn ()
	{
		return PlayerPrefs.GetInt (SignInDeclinedKey, 0) == 1;
	}

	public static void SetSignInDeclined ()
	{
		PlayerPrefs.SetInt (SignInDeclinedKey, 1);
	}

	#endregion

	#region Player

	public static string GetNick ()
	{
		return PlayerPrefs.GetString (NickKey, string.Empty);
	}

	public static void SetNick (string nick)
	{
		PlayerPrefs.SetString (NickKey, nick);
	}

	public static bool IsPlayerLogged ()
	{
		// An empty nick counts as not logged in, so SetNick with an empty string fails this test.
		return GetNick () != string.Empty;
	}

	// 0 until the leaderboard server has registered the player.
	public static int GetPlayerId ()
	{
		return PlayerPrefs.GetInt (PlayerIdKey, 0);
	}

	public static void SetPlayerId (int id)
	{
		PlayerPrefs.SetInt (PlayerIdKey, id);
	}

	// This build is the Android player.
	public static Leaderboard.Platform GetPlatform ()
	{
		return Leaderboard.Platform.Android;
	}

	#endregion
}
