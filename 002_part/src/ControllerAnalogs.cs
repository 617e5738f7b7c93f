/// <summary>
/// Selects the stick axis PadController.getAnalog returns; RIGHTY is its default branch.
/// </summary>
public enum ControllerAnalogs {
	LEFTX,
	LEFTY,
	RIGHTX,
	RIGHTY
}
