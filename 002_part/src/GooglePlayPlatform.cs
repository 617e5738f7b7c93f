/*
 * Connects the game's IPlatform calls to Unity's Social API, with the Google Play Games plugin
 * activated as the active social platform. The constructor has to run before the other methods,
 * because several of them cast Social.Active to PlayGamesPlatform. SignIn authenticates the player
 * and then loads the player's achievements into m_achievements. ValidateAchievements later uses
 * that cached array to prune the game's own achievement list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using UnityEngine.SocialPlatforms;
using GooglePlayGames;


public class GooglePlayPlatform : IPlatform {

	private bool m_isSignedIn;
	/// <summary>
	/// Stays null until an achievement load returns a non-null array; a later load that returns
	/// null keeps the earlier array.
	/// </summary>
	private IAchievement[] m_achievements;
	
	public GooglePlayPlatform(){
        PlayGamesPlatform.DebugLogEnabled = true;
        // Activate the Google Play Games platform
        PlayGamesPlatform.Activate();

		m_isSignedIn = false;
		m_achievements = null;
	}

	public void AddSignInFailedCallback(Action<bool> Callback){
		PlayGamesPlatform.Instance.Client.AddSignInFailedCallback(Callback);
	}

	public void SignIn(Action<bool> Callback, Action<bool> AchievementsCallback){
		Social.localUser.Authenticate((bool success) =>{
			m_isSignedIn = success;
			
			// The achievements load is requested whether or not authentication succeeded.
			Social.LoadAchievements((IAchievement[] achievements) =>{
				if(achievements != null){
					m_achievements = achievements;
				}

				// Reports true if any load so far has filled the cache, not only this one.
				AchievementsCallback(m_achievements != null);

			});
			
			Callback(success);
		});
	
	}
	
	public void SignOut(){
		m_isSignedIn = false;
        ((PlayGamesPlatform)Social.Active).SignOut();
	}

	public bool IsSignedIn(){
		// Asks the plugin directly rather than reading m_isSignedIn.
		return ((PlayGamesPlatform)Social.Active).IsAuthenticated();
	}
	
	public void ShowAchievements (){
        Social.ShowAchievementsUI();
	}

	public void ShowLeaderboards (){
        Social.ShowLeaderboardUI();
	}
	
	public void UnlockAchievement(string AchievementId){
        // A progress of 100 marks the achievement as complete; the result is ignored.
        Social.ReportProgress(AchievementId, 100, (success) =>
        {

        });
		
	}	
	
	public void ProgressAchievement(string AchievementId, int Progress){
        ((PlayGamesPlatform)Social.Active).IncrementAchievement(AchievementId, Progress, (success) => {});
	}	
	
	public void PostScoreToLeaderboard(int Score, string LeaderboardId){
        Social.ReportScore (Score, LeaderboardId, (success) => {});
	}	

	public void ValidateAchievements(ref List<ColliderAchievement> Achievements){

		if(m_achievements == null){
			return;
		}

		// Maps ids to entries so that each completed platform achievement can find its entry;
		// dict.Add throws ArgumentException if two entries share an AchievementId.
		Dictionary<string, ColliderAchievement> dict = new Dictionary<string, ColliderAchievement>();

		foreach(ColliderAchievement a in Achievements){
			dict.Add(a.AchievementId, a);
		}

		foreach(IAchievement a in m_achievements){
			if(dict.ContainsKey(a.id) && a.completed){
				Achievements.Remove(dict[a.id]);
			}
		}
	}
}
