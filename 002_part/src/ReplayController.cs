/*
 * Drives Everyplay recording from game events: recording starts with a thumbnail at game start,
 * pauses and resumes with the game, and stops at delayed game over or exit. At game over the
 * thumbnail from the last reported file path is loaded. The recording methods return early on
 * single-core devices or Android, and Awake hides the summary screen's replay button there.
 */
using UnityEngine;


public class ReplayController : MonoBehaviour 
{
	private static string thumbnailPath;
	/// <summary>
	/// Set in Awake; the last created instance receives the thumbnail load callbacks.
	/// </summary>
	private static ReplayController instance;

	private void Awake()
	{
		instance = this;

		// Static events, removed again in OnDestroy so a destroyed instance is no longer called.
		GameController.OnGameStarted += OnGameStarted;
		GameController.OnGamePaused += OnGamePaused;
		GameController.OnDelayedGameOver += OnGameOver;
		GameController.OnGameExited += OnGameExited;

		Everyplay.SharedInstance.SetThumbnailWidth(100);
		Everyplay.SharedInstance.ThumbnailReadyAtFilePath += ThumbnailReadyAtFilePath;
		Everyplay.SharedInstance.SetDisableSingleCoreDevices(true);

		GameObject replayBtn = GameObject.Find("GUICamera/SummaryScreen/But_Replay");
		GameObject replayBackground = GameObject.Find("GUICamera/SummaryScreen/ReplayButtonBackground");

		if(DeviceDisabled())
		{
			replayBtn.SetActive(false);
			replayBackground.SetActive(false);
		}
	}

	private void OnDestroy()
	{
		GameController.OnGameStarted -= OnGameStarted;
		GameController.OnGamePaused -= OnGamePaused;
		GameController.OnDelayedGameOver -= OnGameOver;
		GameController.OnGameExited -= OnGameExited;
		Everyplay.SharedInstance.ThumbnailReadyAtFilePath -= ThumbnailReadyAtFilePath;
	}

	private void OnGameStarted(int startSpeedThreshold)
	{
		if(DeviceDisabled()) return;

		StartRecording();
		TakeScreenShot();
	}

	private void OnGamePaused(bool gamePaused)
	{
		if(DeviceDisabled()) return;

		if(gamePaused)
		{
			if(IsRecording()) PauseRecording();
		}
		else
		{
			// Resumes only when a paused recording exists, then takes a fresh thumbnail.
			if(IsPaused()) 
			{
				ResumeRecording();
				TakeScreenShot();
			}
		}
	}

	private void OnGameOver()
	{
		if(DeviceDisabled()) return;

		StopRecording();
		Debug.Log("Generate thumbnail");
		// Uses the path last given to ThumbnailReadyAtFilePath; the success and error callbacks
		// only log.
		Everyplay.SharedInstance.LoadThumbnailFromFilePath(thumbnailPath, instance.ThumbnailSuccess, instance.ThumbnailError);
	}

	private void OnGameExited()
	{
		if(DeviceDisabled()) return;

		StopRecording();
	}

	private void ThumbnailReadyAtFilePath(string filePath) 
	{
		if(DeviceDisabled()) return;

		Debug.Log("Thumbnail ready!");
		thumbnailPath = filePath;
	}

	void ThumbnailSuccess(Texture2D tex)
	{
		if(DeviceDisabled()) return;

		Debug.Log("Thumbnail success");
		Debug.Log("Texture height " + tex.height);
		Debug.Log("Texture width " + tex.width);
	}

	void ThumbnailError(string error)
	{
		if(DeviceDisabled()) return;

		Debug.Log("Thumbnail error " + error);
	}
	
	public static void TakeScreenShot()
	{
		if(DeviceDisabled()) return;

		Everyplay.SharedInstance.TakeThumbnail();
	}
	
	public static bool IsRecording()
	{
		if(DeviceDisabled()) return false;

		return Everyplay.SharedInstance.IsRecording();
	}
	
	public static bool IsPaused()
	{
		if(DeviceDisabled()) return false;

		return Everyplay.SharedInstance.IsPaused();
	}
	
	public static void StartRecording()
	{
		if(DeviceDisabled()) return;

		// An ongoing recording is stopped first, so each game gets a new recording.
		if(IsRecording()) StopRecording();
		Everyplay.SharedInstance.StartRecording();
		
	}
	
	public static void PauseRecording()
	{
		if(DeviceDisabled()) return;

		Everyplay.SharedInstance.PauseRecording();
		
	}
	public static void ResumeRecording()
	{
		if(DeviceDisabled()) return;

		Everyplay.SharedInstance.ResumeRecording();
		
	}
	
	public static void StopRecording()
	{
		if(DeviceDisabled()) return;

		Everyplay.SharedInstance.StopRecording();
	}

	public static void ShareReplay()
	{
		if(DeviceDisabled()) return;

		if(Everyplay.SharedInstance.IsRecording())
			Everyplay.SharedInstance.StopRecording();
		TubeGenerator tube = GameObject.Find("Tube").GetComponent<TubeGenerator>();
		// Tags the shared video with the tube's display speed as its score.
		Everyplay.SharedInstance.SetMetadata("score", UserProfile.DisplayValueForSpeed(tube.displaySpeed));
		Everyplay.SharedInstance.ShowSharingModal();
	}

	public static void ShowReplayHUB()
	{
		Everyplay.SharedInstance.Show();
	}

	private static bool DeviceDisabled()
	{
		return Everyplay.SharedInstance.IsSingleCoreDevice() || Application.platform == RuntimePlatform.Android;
	}
}
