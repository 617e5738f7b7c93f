/*
 * Presents one shop frame: write-only properties push text, icons and stickers into its child
 * objects, and a release or tap on its button calls the assigned delegate with this GameObject's
 * name.
 */
using UnityEngine;

public class ShopItem : MonoBehaviour {
	
	public delegate void OnButtonRelease(string productName);
	
	public Transform	_iconParent;
	public SpriteText _price;
	public SpriteText _name;
	public SpriteText _quantity;
	
	public SpriteText _salesSticerText;
	public SpriteText _singleText;
	
	public GameObject _bestPriceSticker;
	public GameObject _saleSticker;
	
	public UIButton		_button;
	private OnButtonRelease onButtonRelease;
	
	public UIButton button {
		get {
			return _button;
		}	
	}
	
	public string icon {
		set {
			// Each assignment loads the named resource and adds another icon under _iconParent.
			Transform icon = Instantiate(Resources.Load(value, 
				                                           typeof(Transform)), 
				_iconParent.transform.position, 
				Quaternion.identity) as Transform;
			icon.parent = _iconParent;
		}
	}
	
	public string quantity {
		set {
			_quantity.Text = value;
		}	
	}
	
	public string itemName {
		set {
			_name.Text = value;
		}		
	}
	
	public string price {
		set {
			_price.Text = value;
		}		
	}
	
	public bool showBestPriceSticker {
		set {
			_bestPriceSticker.SetActive(value);
		}
	}
	
	public string saleLabelText {
		set {
			// Setting any text also shows the sale sticker.
			_saleSticker.SetActive(true);
			_salesSticerText.Text = value;
		}
	}
	
	public string singleText {
		set {
			// Hides the quantity and name in favour of one line.
			_quantity.gameObject.SetActive(false);
			_name.gameObject.SetActive(false);
			_singleText.gameObject.SetActive(true);
			_singleText.Text = value;
		}
	}
	
	public OnButtonRelease inputDelegate {
		set {
			onButtonRelease = value;
		}	
		
	}

	/// <summary>
	/// Without an assigned delegate, presses do nothing.
	/// </summary>
	void InputDelegate(ref POINTER_INFO info)
	{
		if (info.evt == POINTER_INFO.INPUT_EVENT.RELEASE
			|| info.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			if (onButtonRelease != null)
			{
				onButtonRelease(this.name);
			}
		}
	}
	
	/// <summary>
	/// Camera.main needs a SoundParent/MenuConfirm child for the click sound.
	/// </summary>
	void Awake() {
		_button.SetInputDelegate(InputDelegate);
		_button.soundOnClick = 
			Camera.main.transform.Find("SoundParent/MenuConfirm").audio;
	}
	
	/// <summary>
	/// Marks the icon anchor in the editor.
	/// </summary>
	void OnDrawGizmos()
	{
		EditorHelpers.DrawCrossHair(_iconParent.position, 0.1f, Color.magenta);
	}
	
}
