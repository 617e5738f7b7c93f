/// <summary>
/// Names the menu panels and popups; None means no submenu.
/// </summary>
public enum SubMenuState {
	None,
	Main,
	Settings,
	Shop,
	SaveMe,
	Summary,
	ToFastForYou,
	TournamentInfo,
	TournamentResult,
	SpecOff
}
