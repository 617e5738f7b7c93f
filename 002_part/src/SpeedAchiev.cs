using UnityEngine;

public class SpeedAchiev : ColliderAchievement {

	//Achievement Conditions
	private float m_speedThreshol;	//speed threshold which must be met to pass the condition.

	public SpeedAchiev(string AchievementId, float SpeeThreshold) : base(AchievementId){
		m_speedThreshol = SpeeThreshold;
	}

	//Determine if the player has breadked the speed which is met.
	public override bool IsConditionMet(){
		// Compared against the displayed speed, not the raw tube speed.
		int speed = UserProfile.DisplayValueForSpeed(GameController.instance.Tube.currentSpeed);
		// Strictly greater: at exactly 200, the 200 achievement is not met.
		return speed > m_speedThreshol;
	}
}
