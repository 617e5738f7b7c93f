/// <summary>
/// The kinds of pickup; Coin is the only value declared.
/// </summary>
public enum PickupType {
	Coin
}
