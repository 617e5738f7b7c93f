/*
 * Runs the game's top-level state machine and applies the downloaded settings. Awake registers
 * OnDataDownloaded with DownloadManager. When data arrives during Loading, the state becomes
 * MainMenu and DeserializeSettingXml copies the Settings XML into static fields of other classes
 * and into this object's threshold and colour lists. From there, StartGame, PauseGame, ResumeGame,
 * OnHitObstacle, ContinueAfterSaveMe, EndGame and QuitGame each move currentGameState only from
 * one expected state and raise a static event, and otherwise log a warning. CheckSpeedThreshold
 * fires OnSpeedThresholdChanged, which this object also handles by fading the tube and obstacle
 * materials to that threshold's colours.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using System;
using System.Globalization;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. IsGamePaused and IsGameRunning read it, so they need Awake to have run first.
    /// </summary>
    public static GameController instance;

    // Events:
    // ===============

    public delegate void StartGameHandler(int start_speed_threshold);
    public delegate void PauseHandler(bool gamePaused);
    public delegate void SaveMeStartHandler();
    public delegate void SaveMeCompleteHandler();
    public delegate void GameOverHandler();
    public delegate void GameOverWithScoreHandler(int currentDisplaySpeed);
    public delegate void DelayedGameOverHandler();
    public delegate void GameExitHandler();
    public delegate void ThresholdChangeHandler(int threshold_index);
    public delegate void DeserializationFinishedHandler();

    /// <summary>
    /// The events are static, so subscribers need no reference to this object. Each raise is
    /// guarded by a null check because an event with no subscribers is null.
    /// </summary>
    public static event StartGameHandler OnGameStarted;
    public static event PauseHandler OnGamePaused;
    public static event SaveMeStartHandler OnSaveMeStarted;
    public static event SaveMeCompleteHandler OnSaveMeCompleted;
    public static event GameOverHandler OnGameOver;
    public static event GameOverWithScoreHandler OnGameOverWithScore;
    public static event DelayedGameOverHandler OnDelayedGameOver;
    public static event GameExitHandler OnGameExited;
    /// <summary>
    /// Raised both by CheckSpeedThreshold during a run and by ChangeStartingSpeed from the menu.
    /// Awake subscribes ThresholdReached to it.
    /// </summary>
    public static event ThresholdChangeHandler OnSpeedThresholdChanged;
    /// <summary>
    /// Raised partway through DeserializeSettingXml: after the Ads section, but before tournament
    /// rewards and the initial material colours are set.
    /// </summary>
    public static event DeserializationFinishedHandler OnDeserializationFinished;

    private TubeGenerator tube;
    public TubeGenerator Tube
    {
        get { return tube; }
    }

    // Score thresholds
    public List<float> thresholds = new List<float>();
    // Color for each threshold
    public List<Color> colors = new List<Color>();
    /// <summary>
    /// Each threshold node appends one entry to thresholds and to each of the four colour lists in
    /// the same pass.
    /// </summary>
    public List<Color> obstacleBaseColors = new List<Color>();
    public List<Color> obstacleTexColors = new List<Color>();
    public List<Color> obstacleOutlineColors = new List<Color>();

    /// <summary>
    /// Boxed ints, one per child of the SaveMe node, in document order.
    /// </summary>
    public ArrayList saveMeCosts = new ArrayList();

    /// <summary>
    /// Index of the next threshold that CheckSpeedThreshold will test. StartGame sets it one past
    /// the starting threshold.
    /// </summary>
    private int nextSpeedThreshold = 0;

    private SpriteText settingsXmlText;

    /// <summary>
    /// Changed only by the transition methods below, each of which checks the current value before
    /// moving it.
    /// </summary>
    private GameState currentGameState;
    public GameState gameState
    {
        get { return currentGameState; }
    }

    /// <summary>
    /// Registering the download callback here means OnDataDownloaded, and through it
    /// DeserializeSettingXml, runs when DownloadManager reports data. The tube and settingsXmlText
    /// are looked up here because deserialization writes to both.
    /// </summary>
    void Awake()
    {
        instance = this;
        DownloadManager.AddDownloadCallback(OnDataDownloaded);

        // Because this subscribes to the static event, every threshold change, whether from a run
        // or from ChangeStartingSpeed, also starts the colour fade.
        OnSpeedThresholdChanged += ThresholdReached;

        // Find tube generator component
        tube = GameObject.Find("Tube").GetComponent<TubeGenerator>();

        Application.targetFrameRate = 60;
        Debug.Log("GameController.Awake(), local folder is " + Application.persistentDataPath);

        // The path is relative to this object's transform. The label shows the settings version
        // attribute when the XML has one.
        settingsXmlText = transform.Find("MainMenu/settings_ver").GetComponent<SpriteText>();
    }

    /// <summary>
    /// Deserialize all the data inside xml file and fill class fields with that data
    /// </summary>
    void DeserializeSettingXml()
    {
        // Sections are read by position, not by name. The root's children must come in the order
        // general, Pilot, speed thresholds, SaveMe, Lives, Ads and an optional Tournament, since
        // each step only moves to NextSibling.
        System.Xml.XmlDocument xmlDoc = DownloadManager.GetXml("Settings");
        System.Xml.XmlNode root = xmlDoc.DocumentElement;
        System.Xml.XmlNode settings = root.FirstChild;

        // Decimals are read with a point whatever the device's culture, and a missing required
        // attribute makes GetNamedItem return null, so the next .Value throws.
        tube.acceleration = float.Parse(settings.Attributes.GetNamedItem("Acceleration").Value, CultureInfo.InvariantCulture);
        tube.startingSpeed = float.Parse(settings.Attributes.GetNamedItem("StartSpeed").Value, CultureInfo.InvariantCulture);
        tube.maxSpeed = float.Parse(settings.Attributes.GetNamedItem("MaxSpeed").Value, CultureInfo.InvariantCulture);
        UserProfile.speedDisplayMultiplier = float.Parse(settings.Attributes.GetNamedItem("SpeedDisplayMultiplier").Value, CultureInfo.InvariantCulture);
        // version is optional; without it the label keeps its current text.
        if (settings.Attributes.GetNamedItem("version") != null)
        {
            settingsXmlText.Text = settings.Attributes.GetNamedItem("version").Value;
        }

        settings = settings.NextSibling;    // Pilot
        Pilot.sensitivityRange.x = float.Parse(settings.Attributes.GetNamedItem("Min").Value, CultureInfo.InvariantCulture);
        Pilot.sensitivityRange.y = float.Parse(settings.Attributes.GetNamedItem("Max").Value, CultureInfo.InvariantCulture);
        // The Default attribute is passed to GUIController.CountDefaultSensitivity together with
        // the range just read, so Min and Max are parsed first.
        Pilot.defaultSensitivity = GUIController.CountDefaultSensitivity(Pilot.sensitivityRange,
            float.Parse(settings.Attributes.GetNamedItem("Default").Value, CultureInfo.InvariantCulture));

        Pilot.intertia = float.Parse(settings.Attributes.GetNamedItem("Inertia").Value, CultureInfo.InvariantCulture);
        // Called only after the range, default and inertia have been set.
        GUIController.GetSavedSensitivity();

        settings = settings.NextSibling;    // Speed thresholds

        colors.Clear();
        thresholds.Clear();
        // Each child is one speed threshold: its val plus four colours, each given as
        // comma-separated 0-255 components. Only the first three components are read. For example,
        // "255,128,0" gives r 1, g about 0.502, b 0 and an opaque alpha of 1.
        foreach (System.Xml.XmlNode node in settings)
        {
            thresholds.Add(float.Parse(node.Attributes.GetNamedItem("val").Value, CultureInfo.InvariantCulture));

            // Set threshold colors
            string[] colorStr = node.Attributes.GetNamedItem("color").Value.Split(',');
            Color color = new Color();
            color.r = float.Parse(colorStr[0], CultureInfo.InvariantCulture) / 255;
            color.g = float.Parse(colorStr[1], CultureInfo.InvariantCulture) / 255;
            color.b = float.Parse(colorStr[2], CultureInfo.InvariantCulture) / 255;
            color.a = 1f;
            colors.Add(color);

            // Set obstacle material colors, for each threshold
            colorStr = node.Attributes.GetNamedItem("obstacleBaseColor").Value.Split(',');
            color = new Color();
            color.r = float.Parse(colorStr[0], CultureInfo.InvariantCulture) / 255;
            color.g = float.Parse(colorStr[1], CultureInfo.InvariantCulture) / 255;
            color.b = float.Parse(colorStr[2], CultureInfo.InvariantCulture) / 255;
            color.a = 1f;
            obstacleBaseColors.Add(color);

            colorStr = node.Attributes.GetNamedItem("obstacleTexColor").Value.Split(',');
            color = new Color();
            color.r = float.Parse(colorStr[0], CultureInfo.InvariantCulture) / 255;
            color.g = float.Parse(colorStr[1], CultureInfo.InvariantCulture) / 255;
            color.b = float.Parse(colorStr[2], CultureInfo.InvariantCulture) / 255;
            color.a = 1f;
            obstacleTexColors.Add(color);

            colorStr = node.Attributes.GetNamedItem("obstacleOutlineColor").Value.Split(',');
            color = new Color();
            color.r = float.Parse(colorStr[0], CultureInfo.InvariantCulture) / 255;
            color.g = float.Parse(colorStr[1], CultureInfo.InvariantCulture) / 255;
            color.b = float.Parse(colorStr[2], CultureInfo.InvariantCulture) / 255;
            color.a = 1f;
            obstacleOutlineColors.Add(color);
        }

        settings = settings.NextSibling;    // SaveMe

        GUIController.saveMeTimeout = float.Parse(settings.Attributes.GetNamedItem("Timeout").Value, CultureInfo.InvariantCulture);
        // Integers and booleans use the default Parse overloads. bool.Parse accepts only true or
        // false, in any letter case, and throws on anything else.
        GUIController.maxSaveMeIndex = int.Parse(settings.Attributes.GetNamedItem("Count").Value);
        GUIController.saveMeWithAdAllowed = bool.Parse(settings.Attributes.GetNamedItem("AdsAllowed").Value);
        GUIController.saveMeWithAdInterval = int.Parse(settings.Attributes.GetNamedItem("AdsInterval").Value);
        // Each child adds one cost to saveMeCosts, in document order.
        foreach (System.Xml.XmlNode node in settings)
        {
            int cost = int.Parse(node.Attributes.GetNamedItem("cost").Value);
            saveMeCosts.Add(cost);
        }

        settings = settings.NextSibling;    // Lives
        UserProfile.SetDefaultLivesAmount(int.Parse(settings.Attributes.GetNamedItem("StartingLives").Value));
        UserProfile.SetLifeRecoveryTime(int.Parse(settings.Attributes.GetNamedItem("RecoveryTime").Value));

        settings = settings.NextSibling;    // Ads
        AdSettings.AdsDisabled = bool.Parse(settings.Attributes.GetNamedItem("AdsDisabled").Value);
        AdSettings.NumberOfGameplaysToEnable = int.Parse(settings.Attributes.GetNamedItem("NumberOfGameplaysToEnable").Value);
        // Derived rather than read: SaveMe-for-ads counts as disabled whenever the SaveMe section
        // does not allow ads.
        AdSettings.SaveMeForAdsDisabled = !GUIController.saveMeWithAdAllowed;
        // Each Ads attribute from here on is optional, and an absent one leaves the current
        // AdSettings value untouched.
        if (settings.Attributes.GetNamedItem("FreeCoinsAmount") != null)
        {
            AdSettings.freeCoinsAmount = int.Parse(settings.Attributes.GetNamedItem("FreeCoinsAmount").Value);
        }
        if (settings.Attributes.GetNamedItem("FreeLivesAmount") != null)
        {
            AdSettings.freeLivesAmount = int.Parse(settings.Attributes.GetNamedItem("FreeLivesAmount").Value);
        }
        if (settings.Attributes.GetNamedItem("SpecialFreeShipsAmount") != null)
        {
            AdSettings.specialFreeLivesAmount = int.Parse(settings.Attributes.GetNamedItem("SpecialFreeShipsAmount").Value);
        }
        if (settings.Attributes.GetNamedItem("SpecialOfferCooldown") != null)
        {
            // Splits the seconds into hours, minutes and seconds. For example, 3725 gives 62
            // minutes and 5 seconds, then 1 hour and 2 minutes, so 1:02:05. TimeSpan accepts
            // out-of-range parts such as 60 minutes, so 3600 still totals one hour.
            int timeSpanSeconds = int.Parse(settings.Attributes.GetNamedItem("SpecialOfferCooldown").Value);
            int minutes = 0;
            int hours = 0;
            if(timeSpanSeconds > 60)
            {
                minutes = timeSpanSeconds / 60;
                timeSpanSeconds = timeSpanSeconds % 60;
                if(minutes > 60)
                {
                    hours = minutes / 60;
                    minutes = minutes % 60;
                }
            }
            AdSettings.specialOfferCooldown = new TimeSpan(hours, minutes, timeSpanSeconds);
        }
        if (settings.Attributes.GetNamedItem("IsPremium") != null)
        {
            AdSettings.isPremium = bool.Parse(settings.Attributes.GetNamedItem("IsPremium").Value);
            // Premium turns off ads and lives, then hides the Ships and Shop radio buttons.
            // Disabling each renderer and collider stops them from being drawn or hit by raycasts,
            // both for their children and for the two buttons themselves.
            if (AdSettings.isPremium)
            {
                UserProfile.DisableAds();
                UserProfile.DisableLives();

                // The shop objects are looked up by scene path only on the premium branch.
                Transform shop = GameObject.Find("GUICamera/Shop").GetComponent<Transform>();
                Transform shipsRadiobutton = shop.Find("Radiobuttons/Ships");
                Transform shopRadiobutton = shop.Find("Radiobuttons/Shop");

                foreach (Transform child in shipsRadiobutton)
                {
                    if (child.renderer != null)
                    {
                        child.renderer.enabled = false;
                    }
                    if (child.collider != null)
                    {
                        child.collider.enabled = false;
                    }
                }

                foreach (Transform child in shopRadiobutton)
                {
                    if (child.renderer != null)
                    {
                        child.renderer.enabled = false;
                    }
                    if (child.collider != null)
                    {
                        child.collider.enabled = false;
                    }
                }

                shipsRadiobutton.renderer.enabled = false;
                shipsRadiobutton.collider.enabled = false;
                shopRadiobutton.renderer.enabled = false;
                shopRadiobutton.collider.enabled = false;

                // Swaps both the world position and the parent of the coins button and the
                // shop-panel button, so each takes the other's place and then moves with its new
                // panel.
                Transform coinsButton = shop.Find("CoinsPanel/Button");
                Transform shopPanelButton = shop.Find("ShopPanel/Button");
                Vector3 tmp = coinsButton.position;
                coinsButton.position = shopPanelButton.position;
                shopPanelButton.position = tmp;
                Transform parentTmp = coinsButton.parent;
                coinsButton.parent = shopPanelButton.parent;
                shopPanelButton.parent = parentTmp;
            }
        }

        // Listeners run here, before the Tournament section is read and before the starting
        // colours are applied below.
        if (OnDeserializationFinished != null)
            OnDeserializationFinished();

        settings = settings.NextSibling;    // Tournament

        // Unlike the earlier sections, Tournament may be absent; without it no rewards are passed
        // to LeaderboardsController.
        if (settings != null)
        {
            // Each child's value attribute becomes one reward, in document order. The 10 is only
            // the initial capacity.
            System.Collections.ArrayList places = new System.Collections.ArrayList(10);
            foreach (System.Xml.XmlNode node in settings)
            {
                int cost = int.Parse(node.Attributes.GetNamedItem("value").Value);
                places.Add(cost);
            }
            LeaderboardsController.instance.SetTournamentRewards(places);
        }

        // Check current threshold color
        int speed_index = UserProfile.SelectedSpeedIndex();
        speed_index = Mathf.Clamp(speed_index, 0, thresholds.Count - 1);
        SwitchShaderInRuntime ssir = tube.GetComponent<SwitchShaderInRuntime>();
        CurveGenerator cg = tube.GetComponent<CurveGenerator>();
        Material tube_material = ssir.runtimeMaterial;
        Material obstacle_material = cg.obstacleMaterial;
        Material obstacle_outline_material = cg.obstacleOutlineMaterial;
        tube_material.SetColor("_Color", colors[speed_index]);
        obstacle_material.SetColor("_BaseColor", obstacleBaseColors[speed_index]);
        obstacle_material.SetColor("_TexColor", obstacleTexColors[speed_index]);
        obstacle_outline_material.SetColor("_TexColor", obstacleOutlineColors[speed_index]);
    }

    /// <summary>
    /// This function is used to observe current speed
    /// when speed reaches currentThreshold, slowmotion effect triggers
    /// </summary>
    public void CheckSpeedThreshold()
    {
        // Once the last threshold has been passed, there is nothing left to test.
        if (nextSpeedThreshold >= thresholds.Count)
            return;

        // Tests one threshold per call, so a speed that jumps past two thresholds unlocks them on
        // consecutive calls. E.g. with thresholds 0, 100 and 200 after StartGame(1),
        // nextSpeedThreshold is 2. Once displaySpeed exceeds 200, index 2 is unlocked and
        // announced, leaving 3, after which calls return early.
        if (tube.displaySpeed > thresholds[nextSpeedThreshold])
        {
            UserProfile.SpeedThresholdUnlocked(nextSpeedThreshold);

            if(OnSpeedThresholdChanged != null)
                OnSpeedThresholdChanged(nextSpeedThreshold);
            nextSpeedThreshold++;
        }
    }

    /// <summary>
    /// Used to change the color before the start of the game. For restarting the game use GameController.ThresholdReached
    /// </summary>
    /// <param name="speed_threshold">Threshold index</param>
    public static void ChangeStartingSpeed(int speed_threshold)
    {
        // Only raises the event; the state machine and nextSpeedThreshold are untouched. The
        // listener ThresholdReached clamps the index before using it.
        if (OnSpeedThresholdChanged != null)
            OnSpeedThresholdChanged(speed_threshold);
    }

    /// <summary>
    /// Fades all four material colours from their current values to the chosen threshold's colours,
    /// so a fade interrupted halfway starts the next one from the in-between colour.
    /// </summary>
    IEnumerator InterpolateColor(int speed_threshold)
    {
        // Clamping makes an out-of-range index show the first or last threshold's colours.
        speed_threshold = Mathf.Clamp(speed_threshold, 0, thresholds.Count - 1);
        SwitchShaderInRuntime ssir = tube.GetComponent<SwitchShaderInRuntime>();
        CurveGenerator cg = tube.GetComponent<CurveGenerator>();
        Material tube_material = ssir.runtimeMaterial;
        Material obstacle_material = cg.obstacleMaterial;
        Material obstacle_outline_material = cg.obstacleOutlineMaterial;
        Color curr_tube_color = tube_material.GetColor("_Color");
        Color curr_obstacle_base_color = obstacle_material.GetColor("_BaseColor");
        Color curr_obstacle_tex_color = obstacle_material.GetColor("_TexColor");
        Color curr_obstacle_outline_color = obstacle_outline_material.GetColor("_TexColor");
        Color dest_tube_color = colors[speed_threshold];
        Color dest_obstacle_base_color = obstacleBaseColors[speed_threshold];
        Color dest_obstacle_tex_color = obstacleTexColors[speed_threshold];
        Color dest_obstacle_outline_colot = obstacleOutlineColors[speed_threshold];
        float ipFactor = 0f;
        while (ipFactor < 1f)
        {
            // The factor rises by deltaTime times 2, so the fade takes about half a second; the
            // last frame writes a factor of at least 1, the target colour (Lerp clamps it).
            ipFactor += Time.deltaTime * 2f;
            tube_material.SetColor("_Color", Color.Lerp(curr_tube_color, dest_tube_color, ipFactor));
            obstacle_material.SetColor("_BaseColor", Color.Lerp(curr_obstacle_base_color,
                dest_obstacle_base_color, ipFactor));
            obstacle_material.SetColor("_TexColor", Color.Lerp(curr_obstacle_tex_color,
                dest_obstacle_tex_color, ipFactor));
            obstacle_outline_material.SetColor("_TexColor", Color.Lerp(curr_obstacle_outline_color,
                dest_obstacle_outline_colot, ipFactor));

            // Yields so that each step happens on a new frame.
            yield return 0;
        }
    }

    private void ThresholdReached(int tres)
    {
        // Stopping by name ends a fade that is still running. This works because the fade is also
        // started by name, so an earlier fade does not keep writing the materials alongside the
        // new one.
        StopCoroutine("InterpolateColor");
        StartCoroutine("InterpolateColor", tres);
    }

    /// <summary>
    /// Moves from MainMenu to InGame. nextSpeedThreshold is set one past the chosen start because
    /// that threshold is already reached, and the start index is passed on to OnGameStarted
    /// listeners.
    /// </summary>
    public void StartGame(int speed_threshold)
    {
        if (currentGameState == GameState.MainMenu)
        {
            currentGameState = GameState.InGame;
            nextSpeedThreshold = speed_threshold + 1;
            UserProfile.ResetIngameCoinCounter();

            if(OnGameStarted != null)
                OnGameStarted(speed_threshold);
        }
        else
            Debug.LogWarning("StartGame called in unexpected state: " + currentGameState);
    }

    /// <summary>
    /// Guard against downloading data later then when the game is starting
    /// Important for loading leaderboards
    /// </summary>
    public void OnDataDownloaded()
    {
        // Deserialization runs only when data arrives during Loading; later callbacks only log a
        // warning. The state is set to MainMenu before deserializing, so OnDeserializationFinished
        // listeners already see MainMenu.
        if(currentGameState == GameState.Loading)
        {
            currentGameState = GameState.MainMenu;
            DeserializeSettingXml();
            // Leaderboards are enabled only after the settings are applied, and only for a
            // logged-in player.
            if (UserProfile.IsPlayerLogged())
                LeaderboardsController.instance.SetEnabled(true);
        }
        else
            Debug.LogWarning("OnDataDownloaded called in unexpected state: " + currentGameState);
    }

    /// <summary>
    /// Pause and resume both raise OnGamePaused: true on entering PauseMenu and false on returning
    /// to InGame.
    /// </summary>
    public void PauseGame()
    {
        if (currentGameState == GameState.InGame)
        {
            currentGameState = GameState.PauseMenu;

            if (OnGamePaused != null)
                OnGamePaused(true);
        }
        else
            Debug.LogWarning("PauseGame called in unexpected state: " + currentGameState);
    }

    public void ResumeGame()
    {
        if (currentGameState == GameState.PauseMenu)
        {
            currentGameState = GameState.InGame;

            if (OnGamePaused != null)
                OnGamePaused(false);
        }
        else
            Debug.LogWarning("ResumeGame called in unexpected state: " + currentGameState);
    }

    /// <summary>
    /// Chooses pause or resume from the current state. Any other state, SaveMe included, only logs
    /// a warning.
    /// </summary>
    public void TogglePause()
    {
        if (currentGameState == GameState.InGame)
            PauseGame();
        else if (currentGameState == GameState.PauseMenu)
            ResumeGame();
        else
            Debug.LogWarning("TogglePause called in unexpected state: " + currentGameState);
    }

    /// <summary>
    /// Leaving a run is allowed only from the pause menu, and OnGameExited listeners get no score,
    /// unlike with EndGame.
    /// </summary>
    public void QuitGame()
    {
        if (currentGameState == GameState.PauseMenu)
        {
            currentGameState = GameState.MainMenu;

            if (OnGameExited != null)
                OnGameExited();
        }
        else
            Debug.LogWarning("QuitGame called in unexpected state: " + currentGameState);
    }

    /// <summary>
    /// Hitting an obstacle does not end the run. It enters SaveMe, from which ContinueAfterSaveMe
    /// resumes play or EndGame finishes it.
    /// </summary>
    public void OnHitObstacle()
    {
        if(currentGameState == GameState.InGame)
        {
            currentGameState = GameState.SaveMe;

            if (OnSaveMeStarted != null)
                OnSaveMeStarted();
        }
        else
            Debug.LogWarning("ShowSaveMe called in unexpected state: " + currentGameState);
    }

    public void ContinueAfterSaveMe()
    {
        if(currentGameState == GameState.SaveMe)
        {
            currentGameState = GameState.InGame;

            if (OnSaveMeCompleted != null)
                OnSaveMeCompleted();
        }
        else
            Debug.LogWarning("ContinueAfterSaveMe called in unexpected state: " + currentGameState);
    }

    /// <summary>
    /// Ends a run only from SaveMe. The state becomes MainMenu before any event fires.
    /// OnGameOverWithScore gets the tube's display speed converted by
    /// UserProfile.DisplayValueForSpeed, OnGameOver follows, and OnDelayedGameOver comes 0.2 s
    /// later.
    /// </summary>
    public void EndGame()
    {
        if(currentGameState == GameState.SaveMe)
        {
            currentGameState = GameState.MainMenu;
            
            if (OnGameOverWithScore != null)
                OnGameOverWithScore(UserProfile.DisplayValueForSpeed(tube.displaySpeed));

            if (OnGameOver != null)
            {
                OnGameOver();
            }

            // The coroutine runs on this object, so the delayed event fires only while this
            // GameObject stays active.
            StartCoroutine("DelayedGameOver");
        }
        else
            Debug.LogWarning("EndGame called in unexpected state: " + currentGameState);
    }

    IEnumerator DelayedGameOver()
    {
        yield return new WaitForSeconds(0.2f);

        if(OnDelayedGameOver != null)
            OnDelayedGameOver();
    }

    /// <summary>
    /// SaveMe counts as paused, as well as PauseMenu. Both helpers read the static instance.
    /// </summary>
    public static bool IsGamePaused()
    {
        return (instance.gameState == GameState.PauseMenu || instance.gameState == GameState.SaveMe);
    }

    public static bool IsGameRunning()
    {
        return (instance.gameState == GameState.InGame);
    }
}
