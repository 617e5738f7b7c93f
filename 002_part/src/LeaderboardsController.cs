using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Random = UnityEngine.Random;

// Controls the server communications for the Leaderboards

public class LeaderboardsController : MonoBehaviour {
    // When debug is on, LB will log about it's state in the Debug Console
    public static bool LEADERBOARD_DEBUG = true;

    // Enables/Disables pivoting the leaderboard on the player
    public static bool centeringOnMeEnabled = true;

    // The server URL
    public const string LEADERBOARDS_URL = "http://stats.example/apkdata/index3.php";
    
    // The key used to sign the packages sent to the server
    private const string PRIVATE_KEY = "YOUR_PRIVATE_KEY";

	
	// Server API calls name definitions
    private const string CALL_REGISTER_PLAYER = "newUser";
    private const string CALL_SUBMIT_SCORE = "newScore";
    private const string CALL_DOWNLOAD_SCORES = "getTopScore";
    private const string CALL_DOWNLOAD_USER_SCORE = "getUserScore";
    private const string CALL_DOWNLOAD_SCORES_TO_PASS = "getScoresToPass";
    private const string CALL_DOWNLOAD_TOP10 = "getTop10";
    private const string CALL_CONNECT_SOCIAL = "setSocialID";
    private const string CALL_UPLOAD_USER_FLAGS = "setAddData";
    private const string CALL_DOWNLOAD_USER_FLAGS = "getAddData";

    /// <summary>
    /// Set in Awake. PlayerPassing reads the Leaderboard through this in its Start, so this object
    /// must have run Awake before then.
    /// </summary>
    public static LeaderboardsController instance;

    // Holds and processes the leaderboard data and provides current status
    private Leaderboard leaderboard;

    // The GUI component of the leaderboards. Namely it's the panel with high scores.
    private LeaderboardGUI gui;

    // If network communication error occurs wait for this much time before retrying
    public int registrationRetryDelay = 60; // seconds

    // How many scores in total to download from the server
    public int scoreSegmentLength = 100;

    // How many scores to pass to be visible in the leaderboard
    public int numberOfScoresToPass = 100;

    // Time to wait after a failed network communication before trying again
    public float networkRetryCooldown = 60f; // seconds

    // Denotes if the leaderboard is currently able to communicate with the server
    private bool isEnabled = false;

    // Denotes whether to update the scores when the leaderboards get foreground
    public bool needToRefreshScores = false;

    // Correct submission checks
    private bool scoreSubmissionInProgress = false;
    /// <summary>
    /// Each flag is set before its coroutine starts and cleared once the request returns, whatever
    /// the outcome. StopDownloads clears all three, because a stopped coroutine never reaches that
    /// point.
    /// </summary>
    private bool registrationInProgress = false;
    private bool scoreDownloadInProgress = false;

    // If it's monday don't download scores view directly - but the results of the previous contest
    private bool needToDownloadTournamentResults = false;

    // If it's the beginning of a new game - get scores to pass to show in the top 5
    private bool needToDownloadScoresToPass = true;

    // Holds the player results of last contest
    private ArrayList tournamentResults = null;

    // Rewards for being in top10 at the end of a contest
    private ArrayList tournamentRewards = null;

    // Timer until communication continues after communication issue
    private float networkCooldownTimer = 0;

    // Timer until it's acceptable to submit the score after last submition failed
    private float scoreSubmissionCooldownTimer = 0;

    // Holds the name of this particular Leaderboard set in the server
    private const string LEADERBOARD_NAME = "Collider1";

    // Holds the name of ther saved PlayerPrefs flag denoting wether a new week just began
    private const string NEW_WEEK_FLAG = "NewWeek";

    //Passing stats
    public delegate void ScoreDownloadFailedHandler();
    /// <summary>
    /// Raised by the my-position, page and scores-to-pass downloads, both when the server rejects
    /// the call and when the request itself fails.
    /// </summary>
    public static event ScoreDownloadFailedHandler OnScoreDownloadFailed;

    public delegate void TournamentResultsDownloadedHandler();
    /// <summary>
    /// Raised only after a response with ok set to 1, once the results are parsed and the persisted
    /// new-week flag is reset.
    /// </summary>
    public static event TournamentResultsDownloadedHandler OnTournamentResultsDownloaded;

    public delegate void TournamentRewardsDownloadedHandler();
    /// <summary>
    /// Raised every time SetTournamentRewards is called, including with a null list.
    /// </summary>
    public static event TournamentRewardsDownloadedHandler OnTournamentRewardsDownloaded;

    public Leaderboard Leaderboard {
        get { return leaderboard; }
    }

    // ----- Main methods -----

    void Awake() {
        instance = this;

        // Init needed objects
        leaderboard = new Leaderboard();
        // Update and the coroutines call gui without a null check, so a LeaderboardGUI must exist
        // under this object.
        gui = GetComponentInChildren<LeaderboardGUI>();

        // Register to the game events
        GameController.OnGameStarted += OnGameStarted;
        GameController.OnGameOver += OnGameOver;
        ShopController.OnGoldenFontBought += OnGoldenFontBought;

        UserProfile.OnWeekChanged += OnWeekChanged;
        // The new-week flag lives in PlayerPrefs, so a week change seen before quitting still
        // triggers the results download on the next launch. It is cleared only after a successful
        // download.
        needToDownloadTournamentResults = (PlayerPrefs.GetInt(NEW_WEEK_FLAG, 0) == 1);
    }

    private void OnGoldenFontBought() {
        // Uploads the re-encoded flags so the server gets the new golden font state.
        SubmitUserFlags();
    }

    #region Events
    // ----- Events -----
    // Public method - to be used by the parent
    // Switches the LB to ACTIVE or NOT ACTIVE state
    // In ACTIVE state the LB attempts to communicate with the server
    // In NOT_ACTIVE state the LB will NOT attempt to communicate with the server
    public void SetEnabled(bool e) {
        isEnabled = e;
        // Enabling also asks for a refresh. Disabling drops any pending refresh request.
        needToRefreshScores = e;
        leaderboard.ScoreAt(0); // will force the score to recalculate it's position. Also strips the old player if it's needed.
    }

    // Event handler - handles situation when the player starts the game
    public void OnGameStarted(int ignored) {
        // Every running request is abandoned when a game starts. Registration and submission are
        // repeated from the main menu, because their conditions in Update still hold.
        StopDownloads();
    }

    // Event handler - handles situation when the player ends the game
    public void OnGameOver() {
        centeringOnMeEnabled = true;
        leaderboard.ClearDownloadQueue();
        needToRefreshScores = true;
        leaderboard.ScoreAt(0); // will force the score to recalculate it's position. Also strips the old player if it's needed.
        // A negative timer cancels any pending retry wait, so the next enabled Update goes
        // straight to the refresh.
        networkCooldownTimer = -1;
    }
    #endregion

    // ----- Other methods -----

    // Update is just for efficient timer implementation
    private void Update() {
        // While disabled, both cooldowns are frozen as well.
        if (!isEnabled) return;

        // Substract the cooldowns until they are done, before another attempt to send/receive data related to leaderboards.
        if (scoreSubmissionCooldownTimer > 0) {
            // This cooldown only blocks submission. It keeps running while the network cooldown
            // below blocks everything else.
            scoreSubmissionCooldownTimer -= Time.deltaTime;
        }

        if (networkCooldownTimer > 0) {
            networkCooldownTimer -= Time.deltaTime;
            // Returning here also skips every download until the network cooldown ends.
            return;
        }

        // Registration and submission only ever start from the main menu.
        if (GameController.instance.gameState == GameState.MainMenu) {
            // If player is not registered, register him
            if (!registrationInProgress && UserProfile.GetPlayerId() == 0 && UserProfile.IsPlayerLogged()) {
                RegisterNewPlayer(UserProfile.GetNick());
                gui.ShowLoading();
            }

            // IF it's time to submit new score - do so
            if (!scoreSubmissionInProgress && scoreSubmissionCooldownTimer <= 0 && UserProfile.GetPlayerId() != 0 && UserProfile.MaxUnsentSpeedThisWeekDisplayValue() > 0) {
                int score = UserProfile.MaxUnsentSpeedThisWeekDisplayValue();
                SubmitScore(score);
                gui.ShowLoading();
            }
        }

        // If it's time to download the score do that
        if (!registrationInProgress && !scoreSubmissionInProgress && !scoreDownloadInProgress) {

            // At most one download starts per frame, in this priority: tournament results, own
            // position, scores to pass, then queued positions. The scores-to-pass branch is the
            // only one not limited to the main menu.
            if (needToDownloadTournamentResults && GameController.instance.gameState == GameState.MainMenu) {
                DownloadTournamentResults();
            } else if (needToRefreshScores && GameController.instance.gameState == GameState.MainMenu) {
                // Cleared before the request, so a failed download is not retried every frame.
                needToRefreshScores = false;
                DownloadMyPosition();
                gui.ShowLoading();
            } else if (needToDownloadScoresToPass) {
                DownloadScoresToPass();
                // Starts true and nothing here sets it back, so this download runs once per
                // controller lifetime.
                needToDownloadScoresToPass = false;
            } else if (leaderboard.positionsQueuedForDownload.Count > 0 && GameController.instance.gameState == GameState.MainMenu) {
                // Takes the most recently queued position.
                int score_to_download = (int)leaderboard.positionsQueuedForDownload[leaderboard.positionsQueuedForDownload.Count - 1];
                DownloadScoreAt(score_to_download);
            }
        }
    }

    // ---- Client - Server Commands API ----

    // Registers new player locally and remotely
    public void RegisterNewPlayer(string player_name) {
        // A second call while a registration is pending is ignored.
        if (registrationInProgress) {
            return;
        }
        registrationInProgress = true;

        // If it's the first time here - set the name directly
        if (!UserProfile.IsPlayerLogged()) {
            // Update only registers players who are already logged in. For other callers the nick
            // is stored locally before the request goes out.
            UserProfile.SetNick(player_name);
        }

        StartCoroutine(CRRegisterPlayer(player_name));
    }

    // Submits new score to the leaserboards community
    // (does not force the leaderboard to re-download new scores as this is done automatically during the next requestScoresRefresh!)
    public void SubmitScore(int score) {
        if (scoreSubmissionInProgress) {
            return;
        }
        scoreSubmissionInProgress = true;

        StartCoroutine(CRSubmitScore(score));
    }

    // Stops submit/download scores
    public void StopDownloads() {
        StopAllCoroutines();
        leaderboard.positionsQueuedForDownload.Clear();
        // A stopped registration or submission is made again from the main menu.
        registrationInProgress = false;
        scoreSubmissionInProgress = false;
        scoreDownloadInProgress = false;
        needToRefreshScores = false;
        gui.HideLoading();
    }

    public void DownloadMyPosition() {
        if (scoreDownloadInProgress) {
            return;
        }
        scoreDownloadInProgress = true;

        StartCoroutine(CRDownloadMyScore());
    }

    public void DownloadScoresFromMine() {
        // Asks for the server page that contains the player's own row.
        DownloadScoreAt(leaderboard.MyScoreIndex);
    }

    public void DownloadScoresFromTop() {
        DownloadScoreAt(0);
    }

    // Downloads the scores from the leaderboards community starting from a specific point (position)
    // (the server limits the number of downloaded scores to a certain amount. This amount is specified in scoreSegmentsLength variable)
    public void DownloadScoreAt(int position_to_download) {
        if (scoreDownloadInProgress) {
            return;
        }
        scoreDownloadInProgress = true;

        // Download must be positive
        position_to_download = Mathf.Max(0, position_to_download);

        // To which server page is the requested score
        int page_to_start_download_from = position_to_download / scoreSegmentLength;

        StartCoroutine("CRDownloadScores", page_to_start_download_from);
    }

    public void DownloadScoresToPass() {
        if (scoreDownloadInProgress) {
            return;
        }
        scoreDownloadInProgress = true;

        StartCoroutine("CRDownloadScoresToPass");
    }

    // ---- Script core logic ----

    // Registers new player to the leaderboard community remotely
    IEnumerator CRRegisterPlayer(string player_name) {
        if(LEADERBOARD_DEBUG) Debug.Log("Attempting to register player: " + player_name);

        // Build json data to send
        JSONObject json_data = new JSONObject(JSONObject.Type.OBJECT);
        json_data.AddField("player_name", player_name);
        // Registration already carries the encoded platform and golden font flags.
        json_data.AddField("add_data", EncodeFlags(GetUserFlags()));
        // The id is still 0 here, so BuildPackage leaves player_id out of this package.
        JSONObject json = BuildPackage(json_data, CALL_REGISTER_PLAYER);

        // Send the request
        WWW www = SendRequest(json);

        // Wait patiently while the request is on his way
        yield return www;
        
        // Mark registration as complete
        registrationInProgress = false;
        // Set whether or not the registration succeeded.
        needToRefreshScores = true;
        gui.HideLoading();

        // Handle the response
        if (www.error == null) {
            // Remove analytics html and parse J.Son
            JSONObject json_response = new JSONObject(RemoveAnalytics(www.text));

            // Parse the response
            if (json_response["ok"].n == 1) {
                // count is the total number of scores on the server and updates the remote
                // leaderboard size.
                int score_count = Mathf.RoundToInt(json_response["count"].n);
                leaderboard.SetRemoteLeaderboardsSize(score_count);

                // The id arrives as a string. Int32.Parse throws on a non-numeric value, and the
                // in-progress flag was already cleared above.
                int player_id = Int32.Parse(json_response["data"]["player_id"].str);
                if (LEADERBOARD_DEBUG) Debug.Log("Player registered successfully. Assigned id: " + player_id);
                UserProfile.SetPlayerId(player_id);
            } else { // The slackers at the server have just replied "Hoyuck."
                // No cooldown is set on a rejection. Update tries to register again on the next
                // main-menu frame while the id is still 0.
                if (LEADERBOARD_DEBUG) Debug.LogError("Player registration rejected by server: " + RemoveAnalytics(www.text));
            }
        } else { // Damn, something went wrong.
            // A network failure pauses all leaderboard traffic for networkRetryCooldown seconds.
            networkCooldownTimer = networkRetryCooldown;
            if (LEADERBOARD_DEBUG) Debug.LogError("Player registration request failed with error: " + www.error);
        }
    }

    // Sends current score to the leaderboards community
    // (does not force the leaderboard to re-download new scores as this is done automatically during the next requestScoresRefresh!)
    IEnumerator CRSubmitScore(int score) {
        // Build and send the request
        JSONObject json_data = new JSONObject(JSONObject.Type.OBJECT);
        json_data.AddField("player_score", score);
        JSONObject json = BuildPackage(json_data, CALL_SUBMIT_SCORE);
        WWW www = SendRequest(json);

        // Wait for the request to complete        
        yield return www;
        scoreSubmissionInProgress = false;
        gui.HideLoading();

        // Handle the response
        if (www.error == null) {
            // Remove analytics html and parse J.Son
            JSONObject json_response = new JSONObject(RemoveAnalytics(www.text));

            // REMEMBER!!! If the submit wasn't accepted - $.count won't be there!
            if (json_response.HasField("ok") && json_response["ok"].n == 1) {
                if (LEADERBOARD_DEBUG) Debug.Log("Score submitted successfully: " + RemoveAnalytics(www.text));
                // Read only after the ok check, because a rejected submit carries no count.
                int score_count = Mathf.RoundToInt(json_response["count"].n);

                leaderboard.SetRemoteLeaderboardsSize(score_count);
                // Zeroing the unsent score stops Update from submitting it again.
                UserProfile.SaveMaxUnsentSpeedThisWeek(0);
            } else {
                if (LEADERBOARD_DEBUG) Debug.Log("Server refused to save score: " + RemoveAnalytics(www.text));
                // On a rejection only submission waits. Downloads continue, and the same unsent
                // score is sent again after the cooldown.
                scoreSubmissionCooldownTimer = networkRetryCooldown;
            }
            // A refresh is requested after an accepted submit and after a rejected one.
            needToRefreshScores = true;
        } else {
            networkCooldownTimer = networkRetryCooldown;
            if (LEADERBOARD_DEBUG) Debug.LogWarning("Score submission request failed with error: " + www.error);

            // DownloadScoreAt does not check the network cooldown, so this download starts
            // immediately unless another is already in flight.
            DownloadScoresFromMine();
        }
    }

    // Downloads the scores around the player's own score
    IEnumerator CRDownloadMyScore()
    {
        // Create JSON to send
        JSONObject json_data = new JSONObject(JSONObject.Type.OBJECT);
        // Asks for 20 rows around the player rather than a page from the top.
        json_data.AddField("relative", 1); // 0 - top10, 1 - relative to p.Id
        json_data.AddField("limit", 20);
        json_data.AddField("page", 0);
        json_data.AddField("offset", 0);
        // Sends the weekly best, which includes scores already submitted, unlike the unsent value
        // used by submission.
        json_data.AddField("player_score", UserProfile.MaxSpeedThisWeekDisplayValue()); // p.Id
        JSONObject json = BuildPackage(json_data, CALL_DOWNLOAD_USER_SCORE);

        // Send the request
        WWW www = SendRequest(json);
         
        // Wait for the request to complete
        yield return www;
        scoreDownloadInProgress = false;
        // The loading indicator hides whatever the outcome.
        gui.HideLoading();

        // Handle the response
        if (www.error == null) { // cool. 
            if (LEADERBOARD_DEBUG) Debug.Log(RemoveAnalytics(www.text));

            // Remove analytics html and parse J.Son
            JSONObject json_response = new JSONObject(RemoveAnalytics(www.text));

            if (json_response["ok"].n == 1) { // Jolly good, I say
                if (LEADERBOARD_DEBUG) Debug.Log("My score downloaded correctly");
                int score_count = Mathf.RoundToInt(json_response["count"].n);

                leaderboard.SetRemoteLeaderboardsSize(score_count);
                ParseMyScore(json_response);
            } else { // Never trust servers response, there might be a trick
                if (LEADERBOARD_DEBUG) Debug.LogWarning("My scores download failed, server reported error: " + RemoveAnalytics(www.text));
                if(OnScoreDownloadFailed != null) { OnScoreDownloadFailed(); }
            }
        } else { // The server didn't like our request
            if (LEADERBOARD_DEBUG) Debug.LogWarning("My score download request ( sl=" + scoreSegmentLength + ") failed with error: " + www.error);
            if (OnScoreDownloadFailed != null) { OnScoreDownloadFailed(); }
        }
    }

    // Downloads scores from the leaderboards community
    // (the server limits the number of downloaded scores to a certain amount. This amount is specified in scoreSegmentsLength variable)
    IEnumerator CRDownloadScores(int page) {
        // Create JSON to send
        JSONObject json_data = new JSONObject(JSONObject.Type.OBJECT);
        json_data.AddField("relative", 0); // 0 - top10, 1 - relative to p.Id
        // Page size and page index must agree with the page computed in DownloadScoreAt.
        json_data.AddField("limit", scoreSegmentLength);
        json_data.AddField("page", page);
        json_data.AddField("offset", 0);
        JSONObject json = BuildPackage(json_data, CALL_DOWNLOAD_SCORES);

        // Send the request
        WWW www = SendRequest(json);
         
        // Wait for the request to complete
        yield return www;
        scoreDownloadInProgress = false;

        // Handle the response
        if (www.error == null) { // cool. 
            if(LEADERBOARD_DEBUG) Debug.Log(RemoveAnalytics(www.text));

            // Remove analytics html and parse J.Son
            JSONObject json_response = new JSONObject(RemoveAnalytics(www.text));

            if(json_response["ok"].n == 1) { // Jolly good, I say
                if(LEADERBOARD_DEBUG) Debug.Log("Scores downloaded correctly");
                int score_count = Mathf.RoundToInt(json_response["count"].n);

                leaderboard.SetRemoteLeaderboardsSize(score_count);
                ParseDownloadedScores(json_response);
            } else { // Never trust servers response, there might be a trick
                if(LEADERBOARD_DEBUG) Debug.LogWarning("Scores download failed, server reported error: " + RemoveAnalytics(www.text));
                if(OnScoreDownloadFailed != null) { OnScoreDownloadFailed(); }
            }
        } else { // The server didn't like our request
            if(LEADERBOARD_DEBUG) Debug.LogWarning("Score download request (page="+ page + ", sl=" + scoreSegmentLength + ") failed with error: " + www.error);
            if (OnScoreDownloadFailed != null) { OnScoreDownloadFailed(); }
        }
    }

    // Downloads the scores the player has to pass from the leaderboards community
    IEnumerator CRDownloadScoresToPass() {
        // Create JSON to send
        JSONObject json_data = new JSONObject(JSONObject.Type.OBJECT);
        json_data.AddField("relative", 0); // 0 - top10, 1 - relative to p.Id
        // numberOfScoresToPass rows from the top of the board.
        json_data.AddField("limit", numberOfScoresToPass);
        json_data.AddField("page", 0);
        json_data.AddField("offset", 0);
        JSONObject json = BuildPackage(json_data, CALL_DOWNLOAD_SCORES_TO_PASS);

        // Send the request
        WWW www = SendRequest(json);

        // Wait for the request to complete
        yield return www;
        scoreDownloadInProgress = false;

        // Handle the response
        if (www.error == null) { // cool. 
            // Remove analytics html and parse J.Son
            JSONObject json_response = new JSONObject(RemoveAnalytics(www.text));

            if (json_response["ok"].n == 1) { // Jolly good, I say
                if (LEADERBOARD_DEBUG) Debug.Log("Scores to pass downloaded correctly");
                int score_count = Mathf.RoundToInt(json_response["count"].n);

                leaderboard.SetRemoteLeaderboardsSize(score_count);
                // Passing false adds these rows without overwriting the scores already held.
                ParseDownloadedScores(json_response, false);
            } else { // Never trust servers response, there might be a trick
                if (LEADERBOARD_DEBUG) Debug.LogWarning("Scores to pass download failed, server reported error: " + RemoveAnalytics(www.text));
                if (OnScoreDownloadFailed != null) { OnScoreDownloadFailed(); }
            }
        } else { // The server didn't like our request
            if (LEADERBOARD_DEBUG) Debug.LogWarning("Scores to pass download request failed with error: " + www.error);
            if (OnScoreDownloadFailed != null) { OnScoreDownloadFailed(); }
        }
    }

    public void OnWeekChanged() {
        // The PlayerPrefs copy lets the pending download survive a restart.
        needToDownloadTournamentResults = true;
        PlayerPrefs.SetInt(NEW_WEEK_FLAG, 1);
    }

    void DownloadTournamentResults() {
        if (scoreDownloadInProgress) {
            return;
        }
        scoreDownloadInProgress = true;

        StartCoroutine("CRDownloadTournamentResults");
    }

    IEnumerator CRDownloadTournamentResults() {
        // Create JSON to send
        JSONObject json_data = new JSONObject(JSONObject.Type.OBJECT);
        JSONObject json = BuildPackage(json_data, CALL_DOWNLOAD_TOP10);

        // Send the request
        WWW www = SendRequest(json);

        // Wait for the request to complete
        yield return www;
        // Cleared even on failure, so a failed fetch is not retried in this session. The persisted
        // flag stays at 1, and Awake sets this again on the next launch.
        needToDownloadTournamentResults = false;
        scoreDownloadInProgress = false;

        // Handle the response
        if (www.error == null) { // cool. 
            if(LEADERBOARD_DEBUG) Debug.Log(www.text);

            // Remove analytics html and parse J.Son
            JSONObject json_response = new JSONObject(RemoveAnalytics(www.text));

            if(json_response["ok"].n == 1) { // Jolly good, I say
                if(LEADERBOARD_DEBUG) Debug.Log("Tournament results downloaded correctly");
                int score_count = Mathf.RoundToInt(json_response["count"].n);

                leaderboard.SetRemoteLeaderboardsSize(score_count);
                ParseDownloadedTournamentResults(json_response);
                // The persisted flag is cleared only here, after the results were parsed.
                PlayerPrefs.SetInt(NEW_WEEK_FLAG, 0);
                if(OnTournamentResultsDownloaded != null) { OnTournamentResultsDownloaded(); }
            } else { // Never trust servers response, there might be a trick
                if(LEADERBOARD_DEBUG) Debug.LogWarning("Tournament results download failed, server reported error: " + RemoveAnalytics(www.text));
            }
        } else if(LEADERBOARD_DEBUG) { // The server didn't like our request
            Debug.LogWarning("Tournament results download request failed with error: " + www.error);
        }
    }

    // Parses the downloaded scores (the server can return some crazy shit, sometimes)
    private void ParseDownloadedScores(JSONObject json_scores, bool overwrite_old = true) {
        leaderboard.AddScores(json_scores, overwrite_old);
    }

    // Parses the downloaded scores (the server can return some crazy shit, sometimes)
    private void ParseMyScore(JSONObject json_score) {
        Debug.Log(json_score);
        JSONObject jsonData = json_score["data"];
        // An empty or missing data list leaves both the scores and the download queue untouched.
        if(jsonData && jsonData.Count > 0) {
            leaderboard.AddScores(json_score, true, true);
            leaderboard.ClearDownloadQueue();
        }
    }

    // Parses the downloaded scores (the server can return some crazy shit, sometimes)
    private void ParseDownloadedTournamentResults(JSONObject json_scores) {
        // Sized for a top-10 list, but it grows if the server returns more rows.
        tournamentResults = new ArrayList(10);
        
        // Parse typical json array
        JSONObject jsonData = json_scores["data"];
        foreach(JSONObject score in jsonData.list)
        {
            Score s = new Score(score);
            tournamentResults.Add(s);
        }
    }

    public bool HasNewTournamentResults() {
        // Stays true until GrantAndClearTournamentResults runs.
        return (tournamentResults != null);
    }

    public ArrayList GetTournamentResults() {
        return tournamentResults;
    }
    
    /// <summary>
    /// Requires tournamentResults to be set. If the player is listed, tournamentRewards must also
    /// be set. Positions beyond the reward list get the last reward; for example, with rewards 500,
    /// 300 and 100, index 1 earns 300 and index 5 earns 100. An unlisted player earns nothing. The
    /// results are always cleared afterwards.
    /// </summary>
    public void GrantAndClearTournamentResults() {
        int myID = UserProfile.GetPlayerId();
        int my_position = -1;
        int reward = 0;

        for(int i = 0; i < tournamentResults.Count; i++) {
            Score s = (Score) tournamentResults[i];
            if(myID == s.playerId) {
                my_position = i;
                break;
            }
        }
        
        if(my_position >= 0) {
            if(tournamentRewards.Count > my_position) {
                reward = (int)tournamentRewards[my_position];
            } else if(tournamentRewards.Count > 0) {
                reward = (int)tournamentRewards[tournamentRewards.Count - 1];
            }
            
            if(reward > 0) {
                UserProfile.AddCoins(reward);
            }
        }

        tournamentResults = null;
    }

    public void SetTournamentRewards(ArrayList rewards) {
        tournamentRewards = rewards;
        if(OnTournamentRewardsDownloaded != null) {
            OnTournamentRewardsDownloaded();
        }
    }

    public ArrayList GetTournamentRewards() {
        return tournamentRewards;
    }

    public UserFlags GetUserFlags() {
        Leaderboard.Platform platform = UserProfile.GetPlatform();
        bool hasGoldenFont = UserProfile.GetGoldenFontBought();
        return new UserFlags(platform, hasGoldenFont);
    }

    public void SubmitUserFlags() {
        Leaderboard.Platform platform = UserProfile.GetPlatform();
        bool hasGoldenFont = UserProfile.GetGoldenFontBought();

        // Encode the platform (as a letter) and the golden font flag (1/0) in a string
        string encodedFlags = EncodeFlags(platform, hasGoldenFont);
        StartCoroutine("CRUploadUserFlags", encodedFlags);
    }

    public static string EncodeFlags(UserFlags flags) {
        return EncodeFlags(flags.platform, flags.goldenFont);
    }

    public static string EncodeFlags(Leaderboard.Platform platform, bool has_golden_font) {
        // Enum value 0 becomes 'A' and 1 becomes 'B'. For example, value 2 with the golden font
        // gives "C1".
        int platform_value = (int)platform + 65;
        string encodedPlatform = string.Format("{0}", (char)(platform_value));
        string encodedGoldenFont = string.Format("{0}", (has_golden_font) ? "1" : "0");
        return encodedPlatform + encodedGoldenFont;
    }

    public static UserFlags DecodeFlags(string encoded_flags) {
        // A null or empty string yields a default UserFlags. A one-character string leaves
        // goldenFont false.
        UserFlags user_flags = new UserFlags();

        if(encoded_flags != null) {
            if(encoded_flags.Length > 0) {
                Leaderboard.Platform platform = Leaderboard.Platform.Windows;
                try {
                    // Inverse of EncodeFlags: 'A' gives 0. A character outside the enum range
                    // yields a value with no named member.
                    platform = (Leaderboard.Platform)(encoded_flags[0] - 65);
                } catch (System.FormatException e) { 
                    if(LEADERBOARD_DEBUG) Debug.Log("error: " + e.ToString()); 
                }
                user_flags.platform = platform;
            }

            if(encoded_flags.Length > 1) {
                string encodedGoldenFont = encoded_flags.Substring(1, 1);
                bool goldenFont = false;
                try {
                    // Only "1" means true. A non-digit is logged, and the value stays false.
                    goldenFont = Int32.Parse(encodedGoldenFont) == 1;
                } catch (System.FormatException e) { 
                    if(LEADERBOARD_DEBUG) Debug.Log("error: " + e.ToString()); 
                }
                user_flags.goldenFont = goldenFont;
            }
        }

        return user_flags;
    }

    IEnumerator CRUploadUserFlags(string user_flags)
    {
        // Create JSON to send
        JSONObject json_data = new JSONObject(JSONObject.Type.OBJECT);
        json_data.AddField("add_data", user_flags);
        JSONObject json = BuildPackage(json_data, CALL_UPLOAD_USER_FLAGS);

        // Send the request
        WWW www = SendRequest(json);

        // Wait for the request to complete
        yield return www;

        // Handle the response
        if (www.error == null) { // cool. 
            // Remove analytics html and parse J.Son
            JSONObject json_response = new JSONObject(RemoveAnalytics(www.text));

            if (json_response["ok"].n == 1) { // Jolly good, I say
                if (LEADERBOARD_DEBUG) Debug.Log("User flags uploaded correctly");
                int score_count = Mathf.RoundToInt(json_response["count"].n);

                leaderboard.SetRemoteLeaderboardsSize(score_count);
            } else { // Never trust servers response, there might be a trick
                if (LEADERBOARD_DEBUG) Debug.LogWarning("User flags upload rejected by server, reported error: " + RemoveAnalytics(www.text));
            }
        } else if (LEADERBOARD_DEBUG) { // The server didn't like our request
            Debug.LogWarning("User flags upload request failed with error: " + www.error);
        }
    }

    // Put the player data and the apk name into the package
    private JSONObject BuildPackage(JSONObject data_to_include, string server_call, string leaderboard_name = LEADERBOARD_NAME) {
        // Construct the request
        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
        // player_id is left out until the server has assigned an id.
        if (UserProfile.GetPlayerId() != 0) {
            json.AddField("player_id", UserProfile.GetPlayerId());
        }

        json.AddField("apk", leaderboard_name);
        json.AddField("data", data_to_include);
        // The hash covers only the fields added before this line, in insertion order. "call" is
        // added afterwards and is not signed. Moving any AddField across this line changes the
        // signature.
        SignPackage(json); // add the hash

        json.AddField("call", server_call);
        return json;
    }

    // Sends a package to the server
    private WWW SendRequest(JSONObject json) {

        string actual = json.Print(false);
        if(LEADERBOARD_DEBUG) Debug.Log(actual);
        // Passing a body makes WWW send a POST with the UTF-8 JSON.
        WWW www = new WWW(LEADERBOARDS_URL, System.Text.Encoding.UTF8.GetBytes(actual));
        return www;
    }

    // Adds signature to the package, allowing the server to treat the package as valid
    private void SignPackage(JSONObject json) {
        string packageSignature = CreatePackageSignature(json);
        json.AddField("hash", packageSignature);
    }

    // Creates package siganture given the PRIVATE_KEY
    private string CreatePackageSignature(JSONObject json) {
        string packageFootprint = BuildPackageFootprint(json);
        string packageSignature = GetSHA256Hash(packageFootprint);
        return packageSignature;
    }

    // Builds the package footprint
    private string BuildPackageFootprint(JSONObject json) {
        // Field names are not included, only values in insertion order. For example, player_id 42,
        // apk Collider1 and data {"x":1} give the key followed by 42Collider1{"x":1}.
        string packageFootprint = PRIVATE_KEY;			// Add the private key first
        for (int i = 0; i < json.list.Count; i++) {		// Then for each package node (in ascending order) obtain it's value and concatenate the string
            JSONObject o = json.list[i];
            switch (o.type) {							// According to the data type ofcourse
                case JSONObject.Type.OBJECT:
                    packageFootprint += o.Print(false);
                    break;
                case JSONObject.Type.NUMBER:
                    // Numbers are truncated to int before signing, so a fractional value is signed
                    // by its integer part.
                    packageFootprint += string.Format("{0}", (int)o.n);
                    break;
                case JSONObject.Type.STRING:
                    packageFootprint += o.str;
                    break;
                default:
                    // Fields of other types are left out of the hash but are still sent.
                    if (LEADERBOARD_DEBUG) Debug.LogError("Leaderboards: Error while creating package footprint. Unsupported JSON node type: " + o.type);
                    break;
            }
        }
        return packageFootprint;
    }

    // Obtains SHA256 Hash, of a given string
    // Usefull for making signatures
    public static string GetSHA256Hash(string string_to_hash) {
        // First we need to convert the string into bytes, which
        // means using a text encoder.
        byte[] message = Encoding.UTF8.GetBytes(string_to_hash);

        // Create a new instance of the SHA256 object to do the work.
        SHA256Managed hashString = new SHA256Managed();

        // With the message byte array provided,
        // we run it through the .NET's ComputeHash function.  This 
        // returns an array of bytes that represent the hashed
        // value of the input.
        byte[] hashValue = hashString.ComputeHash(message);

        // Now we need to convert that byte[] array into a string. Using 
        // string.Format and iterating through the hash value's bytes does
        // the trick just right, particularly if we use the X2 formatter
        // (that means convert into HEX with 2 digits padded to 0).
        string hex = string.Empty;
        foreach (byte x in hashValue) {
            // Lowercase hex, two digits per byte, 64 characters in all.
            hex += string.Format("{0:x2}", x);
        }

        // And now we have our hash.
        return hex;
    }

    // Removes the <!- part of the www response that is used for the ananytics
    // (i think it was in the index.php that is used as the leaderboard auto redriect)
    public static string RemoveAnalytics(string www_text) {
        // Everything from the first "<!-" to the end is dropped. Text without it comes back
        // unchanged.
        int index = www_text.IndexOf("<!-");
        if (index >= 0)
            return www_text.Substring(0, index);
        else
            return www_text;
    }
}

/// <summary>
/// The default value has goldenFont false and the platform enum's zero value.
/// </summary>
public struct UserFlags {
    public bool goldenFont;
    public Leaderboard.Platform platform;

    public UserFlags(Leaderboard.Platform platform_, bool golden_font) {
        goldenFont = golden_font;
        platform = platform_;
    }
}
