/*
 * Offers extra free lives for watching an ad. The offer needs an available ad and lives that are
 * not disabled, and the cooldown applies only while the player still has lives. Tapping the popup
 * plays the ad; when the ad ends, stats are recorded and the main menu returns.
 */
using UnityEngine;

public class SpecialAdOffer : SpecialOffer
{
	public SpecialAdOffer()
	{
		Debug.Log("SpecialAdOffer constructor.");
	}

	public override bool IsActive(){
		bool isActive = AdColonyController.HasAd() && !UserProfile.GetLivesDisabled();

		// With zero lives the cooldown is skipped, so the offer can reappear right after it was
		// last shown.
		if(UserProfile.GetLives() > 0){
			isActive &= base.IsActive();
		}
		
		return isActive;
	}

	public override void Show(){
		base.Show();

		this.SetupSpecialOffer();

		GUIController.Instance().inSpecialOffer = true;
		GUIController.Instance().offerType = SpecialOfferType.EAdsPromo;
		GUIController.Instance().ShowSpecialOffer();
	}
	
	private void SetupSpecialOffer(){
		AdColonyController.SpecialFreeLivesForAd();

		specialOfferPopup.InputDelegate = InputDelegate;
		specialOfferPopup.Icon = "Special_Ship";
		specialOfferPopup.GetForFree = true;
		specialOfferPopup.HideOldItemAmount = false;
		specialOfferPopup.OldItemAmount = AdSettings.freeLivesAmount.ToString();
		specialOfferPopup.AmountGranted = AdSettings.specialFreeLivesAmount.ToString();
		// Integer division: 10 special lives over 5 normal gives amt 2 and "Gain 200%", while 7
		// over 5 truncates to 1 and "Gain 100%"; a freeLivesAmount of zero throws
		// DivideByZeroException.
		int amt = AdSettings.specialFreeLivesAmount / AdSettings.freeLivesAmount;
		specialOfferPopup.VioletStickerText = "Gain " + (amt*100).ToString() + "%";
		specialOfferPopup.GrantedItemName = "FREE SHIPS";
	}

	private void InputDelegate(){
		// Subscribed once however often the offer is tapped; removed in OnAdFinished.
		AdColonyController.OnAdFinished -= OnAdFinished;
		AdColonyController.OnAdFinished += OnAdFinished;

		AdColonyController.PlayAd();
	}

	private void OnAdFinished(){
		ColliderStats.RecordSpecialAdOfferUsed();
		GUIController.Instance().inSpecialOffer = false;
		GUIController.Instance().MainMenu();

		AdColonyController.OnAdFinished -= OnAdFinished;
	}
}
