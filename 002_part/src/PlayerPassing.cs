/*
 * During a game, shows the leaderboard entry the player is chasing and a progress bar toward it.
 * Setup runs on the frame after a game starts and picks an opponent above the player's current
 * score. Update refreshes progress each frame and, once that score is passed, stores it in
 * lastScore and picks the next one. When no opponent qualifies, the whole object is deactivated.
 */
using UnityEngine;
using System.Collections;

public class PlayerPassing : MonoBehaviour {
    Leaderboard ld;
    TubeGenerator tube;
    SpriteText opponentName;
    SpriteText myName;
    UIProgressBar progressBar;
    Score currentOpp;
    public float minTimeToChosenPlayer = 10; // after beating a player that is close in time, me and the next player can be emceed initially, therefore also syncronize
    int lastScore; 

    // Use this for initialization
    void Start () {
        ld = LeaderboardsController.instance.Leaderboard;
        tube = GameObject.Find("Tube").GetComponent<TubeGenerator>();
        // Keeps Update from running before Setup has chosen an opponent.
        enabled = false;

        GameController.OnGameStarted += OnGameStarted;
        GameController.OnGameExited += OnGameEnded;
        GameController.OnGameOver += OnGameEnded;

        myName = transform.Find("Down/MeNickLabel").GetComponent<SpriteText>();
        opponentName = transform.Find("TheirsNickLabel").GetComponent<SpriteText>();
        progressBar = transform.Find("Down/CompetitionProgressBar").GetComponent<UIProgressBar>();
	}

    void OnDestroy () {
        GameController.OnGameStarted -= OnGameStarted;
        GameController.OnGameExited -= OnGameEnded;
        GameController.OnGameOver -= OnGameEnded;
    }
	
    public void OnGameStarted(int ignore) {
        gameObject.SetActive(true);
        StartCoroutine(DelaySetup());
    }

    IEnumerator DelaySetup() {
        yield return 0;
        Setup();
    }

    public void Setup() {
        enabled = true;
        currentOpp = ChooseNewOpponent();
        if(currentOpp != null) {
            ShowChosenOpponent(currentOpp);
        } else {
            OnNoOpponentLeft();
        }
        lastScore = UserProfile.DisplayValueForSpeed(tube.displaySpeed);
        myName.Text = UserProfile.GetNick();
    }

    public void OnGameEnded() {
        enabled = false;
        currentOpp = null;
    }

	void Update () {
        // The passed score becomes lastScore, so the next bar measures progress from there.
        if(currentOpp != null && UpdateCurrentOpp()) {
            lastScore = currentOpp.score;
            currentOpp = ChooseNewOpponent();
            if(currentOpp != null) {
                ShowChosenOpponent(currentOpp);
            } else {
                OnNoOpponentLeft();
            }
        }
	}

    // returns true if passed or dead
    bool UpdateCurrentOpp() {
        float startSpeed = UserProfile.SpeedForDisplayValue(currentOpp.score - lastScore);
        float targetSpeed = UserProfile.SpeedForDisplayValue(currentOpp.score);
        // Progress is one minus the remaining speed gap over the whole gap. If the gap from
        // lastScore is 10 speed units and 4 remain, progress is 0.6.
        float timeToBeat = targetSpeed - tube.displaySpeed;
        float progress = 1 - 1 * timeToBeat / startSpeed;
        SetProgress(progress);
        if(timeToBeat <= 0) return true;
        return false;
    }

    Score ChooseNewOpponent() {
        float acceleration = tube.acceleration;
        int current_time = UserProfile.DisplayValueForSpeed(tube.displaySpeed);
        // Starts one row above the row where the current score would sit.
        int next_ld_pos = ld.PositionForMyScore(current_time) - 1; // the row just above my current score; my own row is skipped
        float timeForDeath = 0;

        // Walks toward index 0, skipping rows the player would reach too soon and the player's own
        // row. Index 0 is taken without that timing check.
        while(next_ld_pos > 0) {
            Score opponent = ld[next_ld_pos];
            float opponent_real_speed = UserProfile.SpeedForDisplayValue(opponent.score);
            // Seconds until the speed reaches the opponent's: a gap of 20 at acceleration 2 gives
            // 10, which equals the default minimum and is kept.
            timeForDeath = (opponent_real_speed - tube.UnpausedSpeed) / acceleration;
            if(timeForDeath < minTimeToChosenPlayer || opponent.IsMe) --next_ld_pos;
            else break;
        }
        if(next_ld_pos >= 0) {
            Score opp = ld[next_ld_pos];
            // Entries with a negative id, the player's own row, or a score not above the current
            // one give no opponent.
            if(opp.playerId < 0 || opp.IsMe || opp.score <= current_time) return null;
            return opp;
        }
        return null;
    }

    void SetProgress(float factor) {
        progressBar.Value = factor;
    }

    void ShowChosenOpponent(Score opponent){
        string opp_name = opponent.name;
        opponentName.Text = opp_name;
    }

    void OnNoOpponentLeft() {
        gameObject.SetActive(false);
    }
}
