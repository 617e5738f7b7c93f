/// <summary>
/// How a second chance is paid. EInApp is the name ColliderStats uses for Coins: one value.
/// </summary>
public enum SaveMeType {
	Ad,
	Coins,
	EInApp = Coins
}
