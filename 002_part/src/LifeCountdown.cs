/*
 * Shows a minutes:seconds countdown to the next life on every SpriteText in lifecounters. A
 * coroutine started after deserialization, game over or game exit refreshes it once a second, and
 * starting a game stops it. DisableShipsCounter stops it and removes all four event subscriptions.
 */
using System;
using System.Collections;
using UnityEngine;

public class LifeCountdown : MonoBehaviour {
    public SpriteText[] lifecounters;
	// Use this for initialization
	void Awake () {
        GameController.OnDeserializationFinished += StartCountdown;
        GameController.OnGameOver += StartCountdown;
        GameController.OnGameExited += StartCountdown;
        GameController.OnGameStarted += StopCountdown;
	}

    void StartCountdown() {
        StartCoroutine("Countdown");
    }

    /// <summary>
    /// The unused int parameter lets this match the OnGameStarted event signature and still be
    /// called with no argument.
    /// </summary>
    void StopCountdown(int nothing = 0) {
        StopCoroutine("Countdown");
    }

    private IEnumerator Countdown() {
        TimeSpan timeToLife = UserProfile.GetTimeToNextLife();
        if(timeToLife.Minutes != 0 || timeToLife.Seconds != 0) {
            foreach(SpriteText lc in lifecounters) lc.gameObject.SetActive(true);
        }
        while(true) {
            timeToLife = UserProfile.GetTimeToNextLife();
            if(timeToLife.Minutes == 0 && timeToLife.Seconds == 0) {
                foreach(SpriteText lc in lifecounters) {
                    lc.gameObject.SetActive(false);
                }
                // This only waits one frame and does not end the loop, so the zero text is still
                // written and the countdown keeps polling while the counters are hidden.
                yield return false;
            } else {
                foreach(SpriteText lc in lifecounters) lc.gameObject.SetActive(true);
            }
            foreach(SpriteText st in lifecounters) {
                // For example, 4 minutes 7 seconds shows as "(4:07)".
                st.Text = string.Format("({0}:{1:00})", timeToLife.Minutes, timeToLife.Seconds);
            }
            yield return new WaitForSeconds(1);
        }
    }
    
    public void DisableShipsCounter() {
        StopCountdown();
        GameController.OnDeserializationFinished -= StartCountdown;
        GameController.OnGameOver -= StartCountdown;
        GameController.OnGameExited -= StartCountdown;
        GameController.OnGameStarted -= StopCountdown;
    }
}
