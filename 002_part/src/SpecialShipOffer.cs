/*
 * Sells removal of ships at a sale price, using the shop item found under "ship". The offer is
 * active only while the item exists, lives are not disabled and the cooldown has passed. Tapping
 * subscribes to the shop's purchase events and buys the item. Both outcomes record stats and
 * unsubscribe, and only a success returns to the main menu.
 */
using UnityEngine;

public class SpecialShipOffer : SpecialOffer
{
	public SpecialShipOffer()
	{
		// Needs ShopController.Instance to be ready; a null result keeps the offer inactive.
		specialOffer = ShopController.Instance.FindSpecialOffer("ship");
	}

	public override bool IsActive (){
		// Once lives are disabled, this offer is never active.
		return specialOffer != null && !UserProfile.GetLivesDisabled() && base.IsActive();
	}
	
	public override void Show(){
		base.Show();
		
		this.SetupSpecialOffer();
		
		GUIController.Instance().inSpecialOffer = true;
		GUIController.Instance().offerType = SpecialOfferType.ERemoveShips;
		GUIController.Instance().ShowSpecialOffer();
	}
	
	private void SetupSpecialOffer(){
		specialOfferPopup.InputDelegate = InputDelegate;
		specialOfferPopup.Price = InApps.FormattedPriceForProduct(specialOffer.saleProductId);
		specialOfferPopup.OldPrice = InApps.FormattedPriceForProduct(specialOffer.productId);
		specialOfferPopup.Icon = "Special_Ship";
		// Shows the price and the buy button and hides the ad button.
		specialOfferPopup.GetForFree = false;
		specialOfferPopup.HideOldItemAmount = true;
		specialOfferPopup.HideAmountGranted = true;
		specialOfferPopup.VioletStickerText = "Save 35%";
		specialOfferPopup.GrantedItemName = "REMOVE SHIPS";
	}
	
	private void InputDelegate(){
		// Subscribing before the purchase starts means a result raised synchronously inside
		// BuySpecialOffer is not missed.
		ShopController.OnSuccessfulPurchase += OnSuccessfulPurchase;
		ShopController.OnFailedPurchase += OnFailedPurchase;
		
		ShopController.Instance.BuySpecialOffer(specialOffer);
	}
	
	private void OnSuccessfulPurchase(){
		GUIController.Instance().inSpecialOffer = false;
		ColliderStats.RecordSpecialOfferPurchaseSucceeded(SpecialOfferType.ERemoveShips);
		GUIController.Instance().MainMenu();
		
		ShopController.OnSuccessfulPurchase -= OnSuccessfulPurchase;
		ShopController.OnFailedPurchase -= OnFailedPurchase;
	}
	
	/// <summary>
	/// A failure keeps the popup open with inSpecialOffer still true.
	/// </summary>
	private void OnFailedPurchase(){
		ColliderStats.RecordSpecialOfferPurchaseFailed(SpecialOfferType.ERemoveShips);
		ShopController.OnSuccessfulPurchase -= OnSuccessfulPurchase;
		ShopController.OnFailedPurchase -= OnFailedPurchase;
	}
}
