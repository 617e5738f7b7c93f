/// <summary>
/// The game's phase; TubeGenerator stops the tube in PauseMenu and SaveMe.
/// </summary>
public enum GameState {
	Loading,
	MainMenu,
	InGame,
	PauseMenu,
	SaveMe
}
