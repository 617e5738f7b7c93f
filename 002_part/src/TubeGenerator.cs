using UnityEngine;

/// <summary>
/// The tube's speed. A run starts at the chosen threshold's speed and gains acceleration per
/// second up to maxSpeed; the tube stands still while paused or in save-me and moves at the
/// starting speed in the menus. displaySpeed keeps the run's last value after it ends.
/// </summary>
public class TubeGenerator : MonoBehaviour {
	public float acceleration;
	public float startingSpeed;
	public float maxSpeed;
	public float height = 100f;

	public float currentSpeed { get; private set; }
	public float UnpausedSpeed { get { return currentSpeed; } }
	public float speed { get; private set; }
	public float displaySpeed { get; private set; }

	void Awake () {
		GameController.OnGameStarted += OnGameStarted;
	}

	void OnGameStarted (int speed_threshold) {
		currentSpeed = Mathf.Min(UserProfile.SpeedValueForIndex(speed_threshold), maxSpeed);
		speed = currentSpeed;
		displaySpeed = currentSpeed;
	}

	void Update () {
		switch (GameController.instance.gameState) {
		case GameState.InGame:
			currentSpeed = Mathf.Min(currentSpeed + acceleration * Time.deltaTime, maxSpeed);
			speed = currentSpeed;
			displaySpeed = currentSpeed;
			GameController.instance.CheckSpeedThreshold();
			break;
		case GameState.PauseMenu:
		case GameState.SaveMe:
			speed = 0f;
			break;
		default:
			speed = startingSpeed;
			break;
		}
	}
}
