/*
 * A speed achievement that also needs no save-me event during the current game. OnSaveMeCompleted
 * sets the flag and OnGameStarted clears it.
 */
using UnityEngine;

public class SpeedWithoutCrashAchiev : SpeedAchiev {

	private bool m_DidCrash;

	public SpeedWithoutCrashAchiev(string AchievementId, float Speed) : base(AchievementId, Speed){
		m_DidCrash = false;

		// These static event subscriptions are never removed.
		GameController.OnSaveMeCompleted += PlayerDidCrash;
		GameController.OnGameStarted += OnGameStarted;
	}

	public override bool IsConditionMet(){
		return base.IsConditionMet() && !m_DidCrash;
	}

	private void PlayerDidCrash(){
		m_DidCrash = true;
	}

	private void OnGameStarted(int start_speed_threshold){
		m_DidCrash = false;
	}
}
