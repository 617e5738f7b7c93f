/*
 * Sells a discounted coin pack, taken from the shop item found under "coin". Show fills the shared
 * popup with the sale price and the regular price. Tapping subscribes to the shop's purchase
 * events and then starts the purchase. Whichever result arrives records stats and removes both
 * handlers. Only a success closes the offer and returns to the main menu.
 */
using UnityEngine;

public class SpecialCoinOffer : SpecialOffer
{
	public SpecialCoinOffer()
	{
		// Needs ShopController.Instance to exist already; a null lookup keeps IsActive false for
		// good.
		specialOffer = ShopController.Instance.FindSpecialOffer("coin");
	}

	public override bool IsActive(){
		return specialOffer != null && base.IsActive();
	}

	public override void Show(){
		base.Show();
		
		this.SetupSpecialOffer();
		
		GUIController.Instance().inSpecialOffer = true;
		GUIController.Instance().offerType = SpecialOfferType.ECoinsPromo;
		GUIController.Instance().ShowSpecialOffer();
	}
	
	private void SetupSpecialOffer(){
		specialOfferPopup.InputDelegate = InputDelegate;
		specialOfferPopup.Price = InApps.FormattedPriceForProduct(specialOffer.saleProductId);
		specialOfferPopup.OldPrice = InApps.FormattedPriceForProduct(specialOffer.productId);
		specialOfferPopup.Icon = "Special_Coins";
		specialOfferPopup.GetForFree = false;
		specialOfferPopup.HideOldItemAmount = true;
		specialOfferPopup.HideAmountGranted = true;
		// The sticker text is fixed and is not computed from the two prices.
		specialOfferPopup.VioletStickerText = "Save 20%";
		specialOfferPopup.GrantedItemName = specialOffer.rewardAmount.ToString() + " COINS";
	}
	
	private void InputDelegate(){
		// The handlers are attached before the purchase starts, so a result raised synchronously
		// inside BuySpecialOffer is still caught.
		ShopController.OnSuccessfulPurchase += OnSuccessfulPurchase;
		ShopController.OnFailedPurchase += OnFailedPurchase;
		
		ShopController.Instance.BuySpecialOffer(specialOffer);
	}
	
	private void OnSuccessfulPurchase(){
		ColliderStats.RecordSpecialOfferPurchaseSucceeded(SpecialOfferType.ECoinsPromo);
		GUIController.Instance().inSpecialOffer = false;
		GUIController.Instance().MainMenu();
		
		ShopController.OnSuccessfulPurchase -= OnSuccessfulPurchase;
		ShopController.OnFailedPurchase -= OnFailedPurchase;
	}
	
	/// <summary>
	/// A failure leaves inSpecialOffer set and the popup showing, so the player can try again.
	/// </summary>
	private void OnFailedPurchase(){
		ColliderStats.RecordSpecialOfferPurchaseFailed(SpecialOfferType.ECoinsPromo);
		ShopController.OnSuccessfulPurchase -= OnSuccessfulPurchase;
		ShopController.OnFailedPurchase -= OnFailedPurchase;
	}
}
