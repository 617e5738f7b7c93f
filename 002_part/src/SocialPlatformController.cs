using UnityEngine;
using System.Collections.Generic;

public class SocialPlatformController : MonoBehaviour {

	//An instance to the platform you wish to use.
	private IPlatform m_platform;

	//Achievements for the top ship speeds
	private List<ColliderAchievement> m_achievements;

	//Leaderboard id
	private static string LEADEARBOARD_ID = "YOUR_LEADERBOARD_ID";

	//Awake is called before the game is loaded
	private void Awake(){		
		//setup the platform
		#if UNITY_ANDROID

		m_platform = new GooglePlayPlatform();

		#else

		Debug.Log("Platform not supported");

		#endif

		//Check for when the game is over. It will recieve a score from the GameController upon the game exiting.
		GameController.OnGameOverWithScore += SubmitScore;

		//setup achievements

		m_achievements = new List<ColliderAchievement>();

		m_achievements.Add(new SpeedAchiev("YOUR_ACHIEVEMENT_ID_SPEED_200", 200));
		m_achievements.Add(new SpeedAchiev("YOUR_ACHIEVEMENT_ID_SPEED_300", 300));
		m_achievements.Add(new SpeedAchiev("YOUR_ACHIEVEMENT_ID_SPEED_400", 400));
		m_achievements.Add(new SpeedAchiev("YOUR_ACHIEVEMENT_ID_SPEED_500", 500));
		m_achievements.Add(new SpeedAchiev("YOUR_ACHIEVEMENT_ID_SPEED_600", 600));
		m_achievements.Add(new SpeedAchiev("YOUR_ACHIEVEMENT_ID_SPEED_700", 700));
		m_achievements.Add(new SpeedAchiev("YOUR_ACHIEVEMENT_ID_SPEED_800", 800));
		m_achievements.Add(new SpeedAchiev("YOUR_ACHIEVEMENT_ID_SPEED_900", 900));
		m_achievements.Add(new SpeedAchiev("YOUR_ACHIEVEMENT_ID_SPEED_1000", 1000));
		m_achievements.Add(new SpeedAchiev("YOUR_ACHIEVEMENT_ID_SPEED_1100", 1100));
		m_achievements.Add(new SpeedAchiev("YOUR_ACHIEVEMENT_ID_SPEED_1200", 1200));
		m_achievements.Add(new SpeedAchiev("YOUR_ACHIEVEMENT_ID_SPEED_1300", 1300));

		m_achievements.Add(new SpeedWithoutCrashAchiev("YOUR_ACHIEVEMENT_ID_NO_CRASH_200", 200));
		m_achievements.Add(new SpeedWithoutCrashAchiev("YOUR_ACHIEVEMENT_ID_NO_CRASH_300", 300));
		m_achievements.Add(new SpeedWithoutCrashAchiev("YOUR_ACHIEVEMENT_ID_NO_CRASH_400", 400));
		m_achievements.Add(new SpeedWithoutCrashAchiev("YOUR_ACHIEVEMENT_ID_NO_CRASH_500", 500));
		m_achievements.Add(new SpeedWithoutCrashAchiev("YOUR_ACHIEVEMENT_ID_NO_CRASH_600", 600));
		m_achievements.Add(new SpeedWithoutCrashAchiev("YOUR_ACHIEVEMENT_ID_NO_CRASH_700", 700));
		m_achievements.Add(new SpeedWithoutCrashAchiev("YOUR_ACHIEVEMENT_ID_NO_CRASH_800", 800));
		m_achievements.Add(new SpeedWithoutCrashAchiev("YOUR_ACHIEVEMENT_ID_NO_CRASH_900", 900));
		m_achievements.Add(new SpeedWithoutCrashAchiev("YOUR_ACHIEVEMENT_ID_NO_CRASH_1000", 1000));
		m_achievements.Add(new SpeedWithoutCrashAchiev("YOUR_ACHIEVEMENT_ID_NO_CRASH_1100", 1100));
		m_achievements.Add(new SpeedWithoutCrashAchiev("YOUR_ACHIEVEMENT_ID_NO_CRASH_1200", 1200));
		m_achievements.Add(new SpeedWithoutCrashAchiev("YOUR_ACHIEVEMENT_ID_NO_CRASH_1300", 1300));
	}

	//Start is called before the first frame update
	private void Start(){
		//If the player hasn't declined to signin before, ask again.
		if(!UserProfile.HasDeclinedSignIn()){
			SignIn();
		}
	}

	private void Update(){
		if(m_platform == null){
			return;
		}

		//If the player is in game, check if the conditions for any achievements are met. Unlock them if so.
		if(GameController.instance.gameState == GameState.InGame){
			foreach(ColliderAchievement a in m_achievements){
				if(a.IsConditionMet()){
					m_platform.UnlockAchievement(a.AchievementId);
				}
			}
		}
	}

	//Is the user signed in?
	public bool IsSignedIn(){
		if(m_platform != null){
			return m_platform.IsSignedIn();
		}

		return false;
	}

	//Attempt to log into the social platform
	public void SignIn(){
		if(m_platform != null){
			m_platform.SignIn((bool success) =>{
				GetComponent<GUIController>().InitializeSignInButtons(false, true);	//Enables the sign out button.

				//If the platform could not be logged into, remember that the sign in was declined.
				if(!success){
					UserProfile.SetSignInDeclined();
				}
			},

			(bool achievemenstLoaded) =>{
				//Remove any of the unlocked achievements in order to save time.
				m_platform.ValidateAchievements(ref m_achievements);
			});

			m_platform.AddSignInFailedCallback((bool failed) => {

				//If the sign in failed, remember it and show the sign in button again.
				if(failed){
					UserProfile.SetSignInDeclined();
					GetComponent<GUIController>().InitializeSignInButtons(true, false);	//Enables the sign in button
				}
			});
		}
	}	

	//Sign out the user.
	public void SignOut(){
		if(m_platform != null){
			m_platform.SignOut();
		}
	}

	//Show the achievements.
	public void ShowAchievements(){
		if(m_platform != null){

			//If the user is not signed in, sign in.
			if(!m_platform.IsSignedIn()){
				//If the user is not signed in, sign in.
				SignIn();
			}
			else{
				m_platform.ShowAchievements();
			}
		}
	}

	//Show the leaderboards
	public void ShowLeaderboards(){
		if(m_platform != null){
			//If the user is not signed in, sign in. 
			if(!m_platform.IsSignedIn()){
				SignIn();
			}
			else{
				m_platform.ShowLeaderboards();
			}
		}
	}

	//Post a highscore to the leaderboard
	private void SubmitScore(int score){
		if(m_platform != null){

			//Only post scores for signed in users
			if(m_platform.IsSignedIn()){
				//Post the displayed speed.
				m_platform.PostScoreToLeaderboard((int)(score), LEADEARBOARD_ID);
			}
		}
	}
}
