/*
 * Drives the one special offer popup. Awake finds child texts, the icon parent and both buttons by
 * fixed paths, and the write-only properties let an offer fill them in. The ad button and the buy
 * button both send input through one handler to the current OnButtonRelease delegate. Setting
 * InputDelegate therefore replaces the previous offer's action. Awake must run before any property
 * is set.
 */
using UnityEngine;

public class SpecialOfferController : MonoBehaviour {
	private SpriteText st_price;
	private SpriteText st_amtGranted;
	private SpriteText st_grantedItemName;
	private SpriteText st_oldPrice;
	private SpriteText st_violetText;
	private SpriteText st_oldAmount;

	private Transform iconParent;
	private Transform icon;

	private GameObject adButton;

	private UIButton btnAdButton;
	private UIButton btnBuyButton;

	public delegate void OnButtonRelease();

	void Awake(){
		st_price = transform.Find("BuyButton/Price").GetComponent<SpriteText>();
		st_amtGranted = transform.Find("AmountGranted").GetComponent<SpriteText>();
		st_grantedItemName = transform.Find("ItemGranted").GetComponent<SpriteText>();
		st_oldPrice = transform.Find("OldPrice").GetComponent<SpriteText>();

		iconParent = transform.Find("IconParent");

		st_violetText = transform.Find("VioletSticker/Text1").GetComponent<SpriteText>();
		st_oldAmount = transform.Find("OldAmountGranted").GetComponent<SpriteText>();

		adButton = transform.Find("AdButton").gameObject;

		btnAdButton = transform.Find("AdButton").GetComponent<UIButton>();
		btnBuyButton = transform.Find("BuyButton").GetComponent<UIButton>();

		btnAdButton.SetInputDelegate(inputDelegate);
		btnBuyButton.SetInputDelegate(inputDelegate);
	}

	public string Price { set { st_price.Text = value; } }
	public string AmountGranted {
		// Setting a value also shows the text and undoes an earlier HideAmountGranted = true, so
		// set HideAmountGranted after this property.
		set { st_amtGranted.gameObject.SetActive(true); st_amtGranted.Text = value; }
	}
	public string GrantedItemName { set { 
			// Any name that contains "COIN" gets a gold glow and every other name gets cyan; for
			// example, "500 COINS" is gold and "FREE SHIPS" is cyan.
			if(value.Contains("COIN")){
				GlowColor = new Color32(254, 193, 0, 255);
			}
			else{
				GlowColor = new Color32(110, 253, 255, 255);
			}
			st_grantedItemName.Text = value; 
	} }
	public string OldPrice { set { st_oldPrice.Text = value; } }
	public string Icon { set { 
			// Destroys the previous icon so that only one icon sits under iconParent.
			if(icon != null){
				Destroy(icon.gameObject);
			}
			// If no resource of that name loads as a Transform, icon becomes null and the next
			// line throws NullReferenceException.
			icon = Instantiate(Resources.Load(value, typeof(Transform)), iconParent.position, Quaternion.identity) as Transform;
			icon.parent = iconParent;
	} }
	public string VioletStickerText { set { st_violetText.Text = value; } } 
	public string OldItemAmount { set { st_oldAmount.Text = value; } } 
	public bool HideOldItemAmount { set { st_oldAmount.gameObject.SetActive(!value); } }
	public bool HideAmountGranted { set { st_amtGranted.gameObject.SetActive(!value); } }
	public bool GetForFree {
		set { 
			// Free offers hide the buy button (the parent of the price text) and the old price and
			// show the ad button; paid offers do the reverse.
			st_price.transform.parent.gameObject.SetActive(!value);
			st_oldPrice.gameObject.SetActive(!value);
			adButton.SetActive(value); 
		}
	}

	private Color GlowColor{
		set{
			// The glow sprites are looked up again on every set.
			PackedSprite[] sprites = transform.Find("Glow/RocketGlow/GlowMidParent").GetComponentsInChildren<PackedSprite>();
			foreach(PackedSprite ps in sprites){
				ps.Color = value;
			}
		}
	}

	private OnButtonRelease onButtonRelease;
	public OnButtonRelease InputDelegate { set { onButtonRelease = value; } }
	
	private void inputDelegate(ref POINTER_INFO info){
		// Only tap and release events fire the action, and nothing happens while no delegate is
		// set.
		if(info.evt == POINTER_INFO.INPUT_EVENT.TAP || info.evt == POINTER_INFO.INPUT_EVENT.RELEASE){
			if(onButtonRelease != null){
				onButtonRelease();
			}
		}
	}
}
