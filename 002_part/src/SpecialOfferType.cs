/// <summary>
/// EAdOffer is the name ColliderStats uses for EAdsPromo: one value.
/// </summary>
public enum SpecialOfferType {
	ECoinsPromo,
	ERemoveShips,
	EAdsPromo,
	EAdOffer = EAdsPromo
}
