using System;
using System.Collections.Generic;

/// <summary>
/// A social platform (sign-in, achievements, leaderboard) as SocialPlatformController uses it.
/// </summary>
public interface IPlatform {
	void SignIn (Action<bool> Callback, Action<bool> AchievementsCallback);
	void AddSignInFailedCallback (Action<bool> Callback);
	void SignOut ();
	bool IsSignedIn ();
	void ShowAchievements ();
	void ShowLeaderboards ();
	void UnlockAchievement (string AchievementId);
	void PostScoreToLeaderboard (int Score, string LeaderboardId);
	void ValidateAchievements (ref List<ColliderAchievement> Achievements);
}
