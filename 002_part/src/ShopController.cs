/*
 * Runs the in-app shop. Once downloaded data arrives, it parses the ShopItems XML into per-panel
 * item lists, builds a frame for each positioned item and asks the InApps store to validate the
 * product ids. The store's reply marks the shop available and fills in prices. A button release,
 * BuyGoldenFont, BuyUnlocker, BuySpecialOffer or ProcessPendingPurchase puts the chosen item in
 * pendingPurchase and starts a buy, with input blocked behind a loading circle. The InApps
 * transaction callbacks then unblock input, check the returned product id against pendingPurchase
 * and the transaction type, grant coins, lives or a persistent unlock, and refresh the buttons.
 * Owned persistent items are tracked by name, seeded from UserProfile in Awake.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class ShopController : MonoBehaviour {
	
	public delegate void ShopAvailableHandler();
	/// <summary>
	/// Raised after the store answers the product id validation, once prices have been written into
	/// the frames.
	/// </summary>
	public static event ShopAvailableHandler OnShopAvailable;	
	
	public delegate void GoldenFontBoughtHandler();
	/// <summary>
	/// Raised when a GoldenFont purchase or restore is processed; the shop's golden font button is
	/// hidden only when this event has a subscriber.
	/// </summary>
	public static event GoldenFontBoughtHandler OnGoldenFontBought;		
	
	public delegate void UnlockerBoughtHandler();
	public static event UnlockerBoughtHandler OnUnlockerBought;
	
	
	public delegate void DisableAdsBoughtHandler();
	public static event DisableAdsBoughtHandler OnDisableAdsBough;
	
	public delegate void DisableLivesBoughtHandler();
	public static event DisableLivesBoughtHandler OnDisableLivesBought;
	
	// Transaction Delegates
	public delegate void SuccessfulPurchaseHandler();
	/// <summary>
	/// Raised after every completed transaction, including one whose product id fails the check and
	/// grants nothing.
	/// </summary>
	public static event SuccessfulPurchaseHandler OnSuccessfulPurchase;
	
	public delegate void FailedPurchaseHandler();
	/// <summary>
	/// Raised for both failed and canceled transactions, after the alert is shown.
	/// </summary>
	public static event FailedPurchaseHandler OnFailedPurchase;
	
	/// <summary>
	/// One shop entry read from the ShopItems XML. An item with a null position gets no frame and
	/// is skipped by the UI passes; onSale makes saleProductId the id that is bought and priced
	/// instead of productId.
	/// </summary>
	public class ShopItemData
	{	
		public string name;
		public string productId;
		public string position;
		public bool onSale;
		public string saleProductId;
		public string rewardType;
		public int rewardAmount;
		public string icon;
		public bool bestDeal;
		public string saleLabelText;
		public bool specialOffer;
		public string specialOfferType;
		public string shopDescription;
		
		public ShopItemData()
		{
			name = null;
			productId = null;
			position = null;
			onSale = false;
			saleProductId = null;
			rewardType = null;
			rewardAmount = 0;
			icon = null;
			bestDeal = false;
			saleLabelText = null;
			specialOffer = false;
			specialOfferType = null;
			shopDescription = null;			
		}
	}
	
	#region transaction type definition
	/// <summary>
	/// Tells UnlockInputAndCheckTransaction which product id to expect back, and tells
	/// RestoreTransaction whether to look up the restored item itself. It keeps its last value
	/// until a buy or cancel resets it.
	/// </summary>
	enum TransactionType
	{
		ENormalTransaction,
		ESpecialOffer,
		ERestorePurchases
	}
	#endregion
	
	/// <summary>
	/// Maps each panel name from the XML to its items in document order; every lookup below scans
	/// all panels.
	/// </summary>
	private Dictionary<string, List<ShopItemData>> shopItemsInPanels;
	/// <summary>
	/// Every product id and sale product id to validate with the store; the set drops ids shared by
	/// several items.
	/// </summary>
	private HashSet<string> productIdentifiers;	
	/// <summary>
	/// The item whose purchase is in flight. It is set before BuyProduct, which reads its
	/// rewardType, and the transaction callbacks read it to check the returned id and grant the
	/// reward.
	/// </summary>
	private ShopItemData pendingPurchase;
	/// <summary>
	/// Names of owned persistent products; a combined item such as "RemoveAds+RemoveLives" is
	/// stored as its separate parts.
	/// </summary>
	private List<string> boughtPersistentProducts;
	
	/// <summary>
	/// Set to true by a store validation reply and to false by a store error; it gates RefreshShop
	/// and button presses.
	/// </summary>
	private bool shopAvailable = false;
	/// <summary>
	/// The loading circle instance shown during a purchase; DestroyLoading removes it.
	/// </summary>
	private GameObject loading = null;
	
	private TransactionType transactionType = TransactionType.ENormalTransaction;
	
	// Make it publically visibile to allow easier prefab swapping
	public GameObject loadingCircle;
	
	// Cache free rewards buttons
	private UIButton	btnFreeShips;
	private UIButton	btnFreeCoins;
	
	private GameObject freeShips;
	private GameObject freeCoins;
	
	public bool ShopAvailable {
		get { return shopAvailable; }
	}
	
	/// <summary>
	/// Returns the item of the given reward type (case-insensitive) with the smallest rewardAmount
	/// that is at least the requested amount, or null. Example: with coin items of 100, 500 and
	/// 1000 and a request for 300, 100 fails the minimum, 500 is taken and 1000 is not smaller, so
	/// 500 wins. On equal amounts the first one found is kept, because the comparison is strict.
	/// </summary>
	public ShopItemData FindShopItemWithReward(string rewardType, int rewardAmount)
	{		
		ShopItemData foundSIG = null;
		foreach (KeyValuePair<string, List<ShopItemData>> item in shopItemsInPanels)
		{
			foreach (ShopItemData sig in item.Value)
			{
				if (sig.rewardType.Equals(rewardType, System.StringComparison.InvariantCultureIgnoreCase)
					&& sig.rewardAmount >= rewardAmount)
				{
					if (foundSIG == null || foundSIG.rewardAmount > sig.rewardAmount)
					{
						foundSIG = sig;
					}
				}
			}
		}
		
		return foundSIG;
	}
	
	/// <summary>
	/// Returns the last item, scanning panels in order, that is flagged as a special offer and
	/// whose type matches case-insensitively, or null.
	/// </summary>
	public ShopItemData FindSpecialOffer(string specialOfferType)
	{
		ShopItemData foundSIG = null;
		foreach (KeyValuePair<string, List<ShopItemData>> item in shopItemsInPanels)
		{
			foreach (ShopItemData sig in item.Value)
			{
				if (sig.specialOffer && sig.specialOfferType.Equals(specialOfferType, System.StringComparison.InvariantCultureIgnoreCase))
				{
					foundSIG = sig;
				}
			}
		}
		
		return foundSIG;
	}	
	
	/// <summary>
	/// Maps a restored product id back to its item: either a persistent item with that productId or
	/// a special offer with that saleProductId. The last match wins.
	/// </summary>
	private ShopItemData FindPersistentPurchase(string productId)
	{		
		ShopItemData foundSIG = null;
		foreach (KeyValuePair<string, List<ShopItemData>> item in shopItemsInPanels)
		{			
			foreach (ShopItemData sig in item.Value)
			{
				if ((sig.rewardType.Equals("persistent", System.StringComparison.InvariantCultureIgnoreCase) 
					&& sig.productId.Equals(productId, System.StringComparison.InvariantCultureIgnoreCase))
				    || (sig.specialOffer && sig.saleProductId != null 
					&& sig.saleProductId.Equals(productId, System.StringComparison.InvariantCultureIgnoreCase)))
				{					
					foundSIG = sig;
				}
			}
		}
		
		return foundSIG;
	}
	
	/// <summary>
	/// Matches the item name case-insensitively; returns the last match across all panels, or null.
	/// </summary>
	private ShopItemData FindShopItemByName(string name)
	{
		ShopItemData foundSIG = null;
		foreach (KeyValuePair<string, List<ShopItemData>> item in shopItemsInPanels)
		{
			foreach (ShopItemData sig in item.Value)
			{
				if (sig.name.Equals(name, System.StringComparison.InvariantCultureIgnoreCase))
				{
					foundSIG = sig;
				}
			}
		}
		
		return foundSIG;
	}
	
	public void BuyGoldenFont()
	{
		transactionType = TransactionType.ENormalTransaction;
		// A null result leaves nothing pending, and ProcessPendingPurchase then does nothing.
		pendingPurchase = FindShopItemByName("GoldenFont");
		ProcessPendingPurchase();
	}
	
	public void BuyUnlocker()
	{
		transactionType = TransactionType.ENormalTransaction;
		pendingPurchase = FindShopItemByName("UnlockLevels");
		ProcessPendingPurchase();
	}
	
	/// <summary>
	/// Acts only on items flagged as special offers and always buys the saleProductId, whatever
	/// onSale says; ESpecialOffer makes the completion check expect that id too.
	/// </summary>
	public void BuySpecialOffer(ShopItemData specialOfferData)
	{
		if (specialOfferData.specialOffer)
		{
			transactionType = TransactionType.ESpecialOffer;
			pendingPurchase = specialOfferData;
			BuyProduct(specialOfferData.saleProductId);
		}
	}
	
	/// <summary>
	/// Only records the item; the buy starts when ProcessPendingPurchase is called.
	/// </summary>
	public void SetPendingPurchase(ShopItemData shopItem)
	{
		transactionType = TransactionType.ENormalTransaction;
		pendingPurchase = shopItem;
	}
	
	public void CancelPendingPurchase()
	{
		transactionType = TransactionType.ENormalTransaction;
		pendingPurchase = null;
	}
	
	/// <summary>
	/// Buys the sale id when the pending item is on sale, which matches what the completion check
	/// expects for a normal transaction.
	/// </summary>
	public void ProcessPendingPurchase()
	{
		if (pendingPurchase != null)
		{
			string prodId = pendingPurchase.productId;
			if (pendingPurchase.onSale)
			{
				prodId = pendingPurchase.saleProductId;
			}
			
			BuyProduct(prodId);
		}
	}
	
	/// <summary>
	/// Restore mode makes RestoreTransaction find the item for each restored product id instead of
	/// relying on pendingPurchase.
	/// </summary>
	public void RestorePurchases()
	{
		transactionType = TransactionType.ERestorePurchases;
		InApps.RestorePurchases();
	}
	
	// Use this for initialization
	void Awake () 
	{
		// The store handlers are attached here so that replies to the validation and to later buys
		// reach this instance.
		InApps.Configure();
		InApps.DidRecieveResponse += DidRecieveResponse;
		InApps.DidFailWithError += DidFailWithError;
		InApps.CompleteTransaction += CompleteTransaction;
		InApps.FailedTransaction += FailedTransaction;
		InApps.CanceledTransaction += CanceledTransaction;
		InApps.RestoreTransaction += RestoreTransaction;
		
		Instance = this;
		// The collections must exist before OnDataDownloaded runs, since parsing adds to them.
		shopItemsInPanels = new Dictionary<string, List<ShopItemData>>();
		productIdentifiers = new HashSet<string>();
		boughtPersistentProducts = new List<string>();
		DownloadManager.AddDownloadCallback(OnDataDownloaded);
		Debug.Log ("Shop Controller Awake");
		
		// Persistent products already owned are seeded by name so RefreshShop can mark their
		// frames Owned.
		if (UserProfile.GetAdsDisabled())
		{
			boughtPersistentProducts.Add("RemoveAds");
		}
		
		if (UserProfile.GetDoubleCoinsEnabled())
		{
			boughtPersistentProducts.Add("DoubleCoin");
		}
		
		if (UserProfile.GetLivesDisabled())
		{
			boughtPersistentProducts.Add("RemoveLives");
		}
		
		AdColonyController.OnAdAvailabilityChanged += RefreshFreeRewardsButtons;
		
		// Both paths must exist in the scene when this component wakes; the found objects and
		// their buttons are cached for RefreshFreeRewardsButtons.
		freeShips = GameObject.Find("GUICamera/Shop/ShipsPanel/Button");
		freeCoins = GameObject.Find("GUICamera/Shop/CoinsPanel/Button");
		
		btnFreeShips = freeShips.GetComponent<UIButton>();
		btnFreeCoins = freeCoins.GetComponent<UIButton>();
		
		// Leaving for the main menu or starting a game removes any loading circle still shown.
		GUIController.OnMainMenuEntered += OnMainMenuEntered;
		GameController.OnGameStarted += OnGameStarted;
	}
	
	private void OnMainMenuEntered()
	{
		DestroyLoading();
	}
	
	private void OnGameStarted(int ignore)
	{
		DestroyLoading();
	}
	
	private void DestroyLoading()
	{
		if (loading != null)
		{
			Destroy(loading);
			loading = null;
		}		
	}
	
	/// <summary>
	/// The store's validation reply makes the shop available, fills in prices and enables unowned
	/// items, then notifies listeners.
	/// </summary>
	private void DidRecieveResponse(string[] invalidProductIds)
	{
		shopAvailable = true;
		RefreshShop();	
		
		if (OnShopAvailable != null)
		{
			OnShopAvailable();
		}
	}
	
	/// <summary>
	/// With the shop unavailable, RefreshShop returns at once, so frames keep their last state.
	/// </summary>
	private void DidFailWithError(string error)
	{
		shopAvailable = false;
		RefreshShop();		
	}
	
	/// <summary>
	/// The reward is granted only when the returned id matches the pending purchase. The success
	/// event, the clearing of pendingPurchase and the free button refresh happen either way.
	/// </summary>
	private void CompleteTransaction(string productId)
	{
		Debug.Log ("Shop Controller complete transaction");
		if (UnlockInputAndCheckTransaction(productId))
		{
			ProcessPurchase();
			RefreshShop();
		}	
		
		if (OnSuccessfulPurchase != null)
		{
			OnSuccessfulPurchase();
		}
		
		pendingPurchase = null;
		RefreshFreeRewardsButtons();
	}
	
	private void FailedTransaction(string productId)
	{
		Debug.Log ("Shop Controller failed transaction");
		// A mismatched id leaves pendingPurchase in place; the alert and the event follow in every
		// case.
		if (UnlockInputAndCheckTransaction(productId))
		{
			if (pendingPurchase != null)
			{
				pendingPurchase = null;
			}
		}
		
		NativeAlert.Show("Purchase failed", "Your purchase has failed", "OK");
		
		if (OnFailedPurchase != null)
		{
			OnFailedPurchase();
		}
	}
	
	/// <summary>
	/// Handled like a failure, but with a cancel alert.
	/// </summary>
	private void CanceledTransaction(string productId)
	{
		Debug.Log ("Shop Controller failed transaction");
		if (UnlockInputAndCheckTransaction(productId))
		{
			if (pendingPurchase != null)
			{
				pendingPurchase = null;
			}
		}
		
		NativeAlert.Show("Purchase canceled", "You have canceled a purchase", "OK");
		
		if (OnFailedPurchase != null)
		{
			OnFailedPurchase();
		}
	}
	
	private void RestoreTransaction(string productId)
	{
		Debug.Log ("Shop Controller restore transaction");
		// In restore mode the pending item is looked up from the restored id. For a non-empty id,
		// a null result fails the check below, so nothing is granted or shown.
		if (transactionType == TransactionType.ERestorePurchases)
		{
			pendingPurchase = FindPersistentPurchase(productId);
		}
		
		if (UnlockInputAndCheckTransaction(productId))
		{
			// Restored items are always treated as persistent, whatever their rewardType, and are
			// named in the alert.
			ProcessPersistentPurchase();
			RefreshShop();
			NativeAlert.Show("Restore Successful", pendingPurchase.name + " successfully restored!", "OK");
		}
		
		pendingPurchase = null;
		RefreshFreeRewardsButtons();
	}
	
	/// <summary>
	/// Grants by rewardType, compared case-insensitively: coin and life add rewardAmount to the
	/// profile, persistent unlocks by name, and any other type grants nothing.
	/// </summary>
	private void ProcessPurchase()
	{
		Debug.Log ("Shop Controller process purchase");
		if (pendingPurchase.rewardType.Equals("coin", System.StringComparison.InvariantCultureIgnoreCase))
		{
			Debug.Log ("Shop Controller purchase coin");
			UserProfile.AddCoins(pendingPurchase.rewardAmount);
		}
		else if (pendingPurchase.rewardType.Equals("life", System.StringComparison.InvariantCultureIgnoreCase))
		{
			Debug.Log ("Shop Controller purchase life");
			UserProfile.AddLives(pendingPurchase.rewardAmount);
		}
		else if (pendingPurchase.rewardType.Equals("persistent", System.StringComparison.InvariantCultureIgnoreCase))
		{
			Debug.Log ("Shop Controller purchase persistant");
			ProcessPersistentPurchase();
		}
	}
	
	/// <summary>
	/// Applies the unlock named by pendingPurchase.name and raises the matching events.
	/// </summary>
	private void ProcessPersistentPurchase()
	{
		if (pendingPurchase.name.Equals("RemoveLives", System.StringComparison.InvariantCultureIgnoreCase))
		{
			UserProfile.DisableLives();
			if (OnDisableLivesBought != null)
				OnDisableLivesBought();
		} else if(pendingPurchase.name.Equals("DoubleCoin", System.StringComparison.InvariantCultureIgnoreCase)) {
			UserProfile.EnableDoubleCoins();
		} else if(pendingPurchase.name.Equals("RemoveAds", System.StringComparison.InvariantCultureIgnoreCase)) {
			UserProfile.DisableAds();
			if (OnDisableAdsBough != null)
				OnDisableAdsBough();
		} else if(pendingPurchase.name.Equals("RemoveAds+RemoveLives", System.StringComparison.InvariantCultureIgnoreCase)) {
			UserProfile.DisableAds();		
			UserProfile.DisableLives();
			if (OnDisableAdsBough != null)
				OnDisableAdsBough();
			if (OnDisableLivesBought != null)
				OnDisableLivesBought();
		}
		else if(pendingPurchase.name.Equals("GoldenFont", System.StringComparison.InvariantCultureIgnoreCase)) {
			if (OnGoldenFontBought != null)
			{
				GameObject goldenFontButton = GameObject.Find("GUICamera/Shop/ShopPanel/Button");
				goldenFontButton.SetActive(false);
				OnGoldenFontBought();
			}
		}
		else if(pendingPurchase.name.Equals("UnlockLevels", System.StringComparison.InvariantCultureIgnoreCase))
		{
			if (OnUnlockerBought != null)
				OnUnlockerBought();
		}
		
		// Every part of the name is recorded as owned, so "RemoveAds+RemoveLives" adds both
		// RemoveAds and RemoveLives; a name without '+' adds itself. Repeated names can pile up in
		// the list, which Contains tolerates.
		string[] individualProducts = pendingPurchase.name.Split('+');
		foreach (string product in individualProducts)
		{
			boughtPersistentProducts.Add(product);
		}
	}
	
	/// <summary>
	/// Runs first in every transaction callback: it removes the loading circle and unblocks input,
	/// then decides whether the returned id belongs to pendingPurchase. An empty id passes without
	/// checks. Otherwise the expected id is productId, or saleProductId for a normal transaction on
	/// an on-sale item or for a special offer transaction. Example: an on-sale item with productId
	/// A and saleProductId B, bought normally, expects B, so a reply of A returns false.
	/// </summary>
	private bool UnlockInputAndCheckTransaction(string productId)
	{
		DestroyLoading();
		UIManager.instance.blockInput = false;
		
		bool connect = true;
		if (productId.Equals(string.Empty)) {
			return connect;
		}			
		
		Debug.Log(string.Format("ShopController: check Transaction productId {0}", productId));
		
		if (pendingPurchase == null)
		{
			Debug.LogError("ShopController: Pending purchase cannot be null");
			connect = false;
		}		
		
		if (connect)
		{
			Debug.Log ("Transaction type: " + transactionType);			
			string prodId = pendingPurchase.productId;
			if ((transactionType == TransactionType.ENormalTransaction && pendingPurchase.onSale)
			    || (transactionType == TransactionType.ESpecialOffer && pendingPurchase.specialOffer))
			{
				prodId = pendingPurchase.saleProductId;
			}
			
			if(!productId.Equals(prodId, System.StringComparison.InvariantCultureIgnoreCase)) 
			{
				Debug.LogError("ShopController: productId of pending purchase and the one returned from inapp engine cannot be different!");
				Debug.Log("InAppEngine: " + productId);
				Debug.Log("PendingProd: " + prodId);
				connect = false;
			}	
		}
		return connect;
	}
	
	/// <summary>
	/// The order matters. Parsing fills the item lists and the id set, and SetupShop builds frames
	/// named after the items, which RefreshShop later finds. Validation is requested last so the
	/// store reply finds those frames in place.
	/// </summary>
	private void OnDataDownloaded()
	{
		Debug.Log ("Shop Controller OnDataDownloaded");
		DeserializeShopItemsXml();
		SetupShop();
		RefreshFreeRewardsButtons();
		ValidateProductIds();
	}
	
	/// <summary>
	/// Reads each /Shop/ShopPanel element and its ShopItem children. The attributes name,
	/// productId, rewardType and icon must be present, or reading .Value of the null node throws; a
	/// repeated panel name makes Dictionary.Add throw. onSale, saleProductId and rewardAmount are
	/// skipped when empty, while bestDeal and specialOffer, when present, must parse as booleans.
	/// Missing attributes keep the constructor defaults.
	/// </summary>
	private void DeserializeShopItemsXml()
	{
		Debug.Log ("Shop Controller deserialize started");
		XmlDocument xmlDocument = DownloadManager.GetXml("ShopItems");
		Debug.Log ("Shop Controller loaded file");
		XmlNodeList shopPanelNodes = xmlDocument.SelectNodes("/Shop/ShopPanel");
		
		Debug.Log ("Shop Controller found nodes");
		
		foreach (XmlNode node1 in shopPanelNodes)
		{
			string key = node1.Attributes.GetNamedItem("name").Value;
			shopItemsInPanels.Add(key, new List<ShopItemData>());
			XmlNodeList shopItemNodes = node1.SelectNodes("ShopItem");
			foreach (XmlNode node2 in shopItemNodes)
			{
				ShopItemData sig = new ShopItemData();
				sig.name = node2.Attributes.GetNamedItem("name").Value;
				sig.productId = node2.Attributes.GetNamedItem("productId").Value;
				if (node2.Attributes.GetNamedItem("position") != null)
				{
					sig.position = node2.Attributes.GetNamedItem("position").Value;
				}
				if (node2.Attributes.GetNamedItem("onSale") != null &&
				    node2.Attributes.GetNamedItem("onSale").Value != string.Empty)
				{
					sig.onSale = bool.Parse(node2.Attributes.GetNamedItem("onSale").Value);
				}
				if (node2.Attributes.GetNamedItem("saleProductId") != null &&
				    node2.Attributes.GetNamedItem("saleProductId").Value != string.Empty)
				{
					sig.saleProductId = node2.Attributes.GetNamedItem("saleProductId").Value;
				}
				sig.rewardType = node2.Attributes.GetNamedItem("rewardType").Value;
				if (node2.Attributes.GetNamedItem("rewardAmount") != null &&
				    node2.Attributes.GetNamedItem("rewardAmount").Value != string.Empty)
				{
					sig.rewardAmount = int.Parse(node2.Attributes.GetNamedItem("rewardAmount").Value);
				}
				sig.icon = node2.Attributes.GetNamedItem("icon").Value;
				if (node2.Attributes.GetNamedItem("shopDescription") != null)
				{
					sig.shopDescription = node2.Attributes.GetNamedItem("shopDescription").Value;
				}
				if (node2.Attributes.GetNamedItem("bestDeal") != null)
				{
					sig.bestDeal = bool.Parse(node2.Attributes.GetNamedItem("bestDeal").Value);
				}
				if (node2.Attributes.GetNamedItem("saleLabelText") != null)
				{
					sig.saleLabelText = node2.Attributes.GetNamedItem("saleLabelText").Value;
				}
				if (node2.Attributes.GetNamedItem("specialOffer") != null)
				{
					sig.specialOffer = bool.Parse(node2.Attributes.GetNamedItem("specialOffer").Value);
				}
				if (node2.Attributes.GetNamedItem("specialOfferType") != null)
				{
					sig.specialOfferType = node2.Attributes.GetNamedItem("specialOfferType").Value;
				}
				
				
				shopItemsInPanels[key].Add(sig);
			}
		}
		
		CreateProductIdSet();
		
		Debug.Log ("Shop Controller deserialize finished");
	}
	
	/// <summary>
	/// Sale ids are added too, so their prices can be fetched; empty ones are skipped.
	/// </summary>
	private void CreateProductIdSet()
	{
		foreach (KeyValuePair<string, List<ShopItemData>> item in shopItemsInPanels)
		{
			foreach (ShopItemData sig in item.Value)
			{
				productIdentifiers.Add(sig.productId);
				
				if (sig.saleProductId != null && sig.saleProductId != string.Empty)
				{
					productIdentifiers.Add(sig.saleProductId);
				}
			}			
		}		
	}
	
	private void ValidateProductIds()
	{
		InApps.ValidateProductIds(productIdentifiers);			
	}
	
	/// <summary>
	/// Builds a ShopFrame prefab at GUICamera/Shop/&lt;panel&gt;/&lt;position&gt; for each
	/// positioned item, shifted -0.5 on z and parented to that anchor. Each frame is renamed to the
	/// item name so RefreshShop and OnButtonRelease can find it; its button starts disabled until
	/// prices arrive.
	/// </summary>
	private void SetupShop()
	{
		if (UserProfile.GetGoldenFontBought())
		{
			GameObject goldenFontButton = GameObject.Find("GUICamera/Shop/ShopPanel/Button");
			goldenFontButton.SetActive(false);
		}
		
		GameObject prefab = Resources.Load("ShopFrame", typeof(GameObject)) as GameObject;
		
		// The two fixed frames in ShopPanel route presses to the free ships and free coins
		// handlers instead of to a purchase.
		ShopItem InitFreeShipsItem = GameObject.Find("GUICamera/Shop/ShopPanel/Item1/ShopFrame").GetComponent<ShopItem>();
		InitFreeShipsItem.inputDelegate = GUIController.Instance().FreeShips;
		
		ShopItem InitFreeCoinsItem = GameObject.Find("GUICamera/Shop/ShopPanel/Item2/ShopFrame").GetComponent<ShopItem>();
		InitFreeCoinsItem.inputDelegate = GUIController.Instance().FreeCoins;
		
		foreach (KeyValuePair<string, List<ShopItemData>> item in shopItemsInPanels)
		{
			string panelName = item.Key;
			
			foreach (ShopItemData sig in item.Value)
			{
				if (sig.position != null)
				{
					string path = 
						string.Format("GUICamera/Shop/{0}/{1}", panelName, sig.position);
					GameObject pos = GameObject.Find(path);
					Vector3 vec = pos.transform.position + new Vector3(0.0f,0.0f,-0.5f);
					GameObject go = Instantiate(prefab, vec, prefab.transform.rotation) as GameObject;
					go.transform.parent = pos.transform;
					ShopItem item1 = go.GetComponent<ShopItem>();
					item1.name = sig.name;
					
					// Persistent items show one description line; others show the amount and the
					// description. This comparison is case-sensitive, unlike the other rewardType
					// checks.
					if (sig.rewardType.CompareTo("persistent") == 0)
					{
						item1.singleText = sig.shopDescription;
					}
					else
					{
						item1.quantity = sig.rewardAmount.ToString();
						item1.itemName = sig.shopDescription;
					}
					item1.icon = sig.icon;
					item1.price = "N/A";
					item1.showBestPriceSticker = sig.bestDeal;
					item1.inputDelegate = OnButtonRelease;
					item1.button.SetControlState(UIButton.CONTROL_STATE.DISABLED);
				}
			}
		}
	}
	
	/// <summary>
	/// Sets the two fixed free reward frames and the cached panel buttons from ad availability.
	/// With an ad, coins are enabled, and ships are enabled unless lives are disabled, in which
	/// case the ships frame shows Disabled. Without an ad, all of them are disabled and hidden.
	/// </summary>
	public void RefreshFreeRewardsButtons()
	{
		if (AdColonyController.HasAd())
		{
			UIButton btnTmpFreeShips = 
				GameObject.Find("GUICamera/Shop/ShopPanel/Item1/ShopFrame/Button").GetComponent<UIButton>();
						
			UIButton btnTmpFreeCoins= 
				GameObject.Find("GUICamera/Shop/ShopPanel/Item2/ShopFrame/Button").GetComponent<UIButton>();			

			btnTmpFreeShips.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			
			freeCoins.SetActive(true);
			btnFreeCoins.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			btnTmpFreeCoins.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			
			
			if (UserProfile.GetLivesDisabled())
			{
				btnTmpFreeShips.SetControlState(UIButton.CONTROL_STATE.DISABLED);
				freeShips.SetActive(false);
				GameObject.Find("GUICamera/Shop/ShopPanel/Item1/ShopFrame").GetComponent<ShopItem>().price = "Disabled";
				btnFreeShips.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			}
			else
			{
				btnTmpFreeShips.SetControlState(UIButton.CONTROL_STATE.NORMAL);
				freeShips.SetActive(true);
				btnFreeShips.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			}
		}
		else 
		{
			UIButton btnTmpFreeShips = 
				GameObject.Find("GUICamera/Shop/ShopPanel/Item1/ShopFrame/Button").GetComponent<UIButton>();
			
			UIButton btnTmpFreeCoins= 
				GameObject.Find("GUICamera/Shop/ShopPanel/Item2/ShopFrame/Button").GetComponent<UIButton>();
			
			freeShips.SetActive(false);
			freeCoins.SetActive(false);
			
			btnTmpFreeShips.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			btnTmpFreeShips.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			btnFreeShips.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			btnFreeCoins.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			btnTmpFreeCoins.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			
			if (UserProfile.GetLivesDisabled())
			{
				GameObject.Find("GUICamera/Shop/ShopPanel/Item1/ShopFrame").GetComponent<ShopItem>().price = "Disabled";
			}
		}
	}
	
	/// <summary>
	/// Writes store prices and button states into every positioned frame.
	/// </summary>
	private void RefreshShop()
	{	
		if (!shopAvailable)
		{			
			return;
		}
		
		foreach (KeyValuePair<string, List<ShopItemData>> item in shopItemsInPanels)
		{			
			foreach (ShopItemData sig in item.Value)
			{
				if (sig.position != null)
				{
					// Frames are found by the item name given in SetupShop, so items need unique
					// names.
					GameObject go = GameObject.Find(sig.name);
					ShopItem item1 = go.GetComponent<ShopItem>();
					string prodId = sig.productId;
					if (sig.onSale)
					{
						prodId = sig.saleProductId;
					}
					item1.price = InApps.FormattedPriceForProduct(prodId);

					if (sig.saleLabelText != null)
					{
						item1.saleLabelText = sig.saleLabelText;
					}	
					
					// notBought holds when no part is owned, and bought holds when all parts are.
					// For "RemoveAds+RemoveLives" with only RemoveAds owned, both are false, so
					// the frame is disabled and shows Unavailable.
					string[] individualProducts = sig.name.Split('+');
					
					bool notBought = true;
					bool bought = true;
					
					foreach (string product in individualProducts)
					{
						Debug.Log(product);
						notBought &= !boughtPersistentProducts.Contains(product);					
						bought &= boughtPersistentProducts.Contains(product);
					}
					
					if (notBought)
					{
						//enable
						item1.button.SetControlState(UIButton.CONTROL_STATE.NORMAL);
					} else
					{
						//disable
						item1.button.SetControlState(UIButton.CONTROL_STATE.DISABLED);
						
						//set desc
						if (bought)
						{
							item1.price = "Owned";
						}
						else
						{
							item1.price = "Unavailable";
						}
					}
					
					// Life items stay disabled once RemoveLives is owned, overriding the state set
					// above; this rewardType comparison is case-sensitive.
					if (sig.rewardType == "life" && boughtPersistentProducts.Contains("RemoveLives"))
					{
						item1.button.SetControlState(UIButton.CONTROL_STATE.DISABLED);
						item1.price = "Disabled";
					}
				}
			}
		}
		Debug.Log("Refresh shop end");
	}
	
	
	/// <summary>
	/// Handler for purchase frames; productName is the frame's name, which SetupShop set to the
	/// item name. Presses before the store replies are ignored.
	/// </summary>
	void OnButtonRelease(string productName) 
	{		
        if (shopAvailable)
		{
			string prodName = productName;
	        Debug.Log(string.Format("OnButtonRelease with name:{0}", name));
			
			ShopItemData foundSIG = null;
			foreach (KeyValuePair<string, List<ShopItemData>> item in shopItemsInPanels)
			{
				foreach (ShopItemData sig in item.Value)
				{
					if (prodName.Equals(sig.name, System.StringComparison.InvariantCultureIgnoreCase))
					{
						foundSIG = sig;
						// The break leaves only the current panel, so a match in a later panel
						// replaces an earlier one.
						break;
					}
				}
			}
			
			if (foundSIG != null)
			{
				transactionType = TransactionType.ENormalTransaction;
				string prodId = foundSIG.productId;
				if (foundSIG.onSale)
				{
					prodId = foundSIG.saleProductId;
				}
				
				pendingPurchase = foundSIG;
				BuyProduct(prodId);
			}
		}
    }
	
	/// <summary>
	/// Blocks input and replaces any loading circle with a new one at the GUI camera's x and y, at
	/// z -0.999, until a transaction callback unblocks input. pendingPurchase must be set first,
	/// because it decides whether the store treats the product as consumable, which holds for every
	/// rewardType other than persistent.
	/// </summary>
	private void BuyProduct(string pid)
	{
		UIManager.instance.blockInput = true;
		GameObject go = GameObject.Find("GUICamera");
		Vector3 vec = new Vector3(go.transform.position.x, go.transform.position.y, -0.999f);
		DestroyLoading();
		loading = Instantiate(loadingCircle, vec, Quaternion.identity) as GameObject;
		bool consumable = !pendingPurchase.rewardType.Equals("persistent", System.StringComparison.InvariantCultureIgnoreCase);
		
		InApps.BuyProduct(pid, consumable);
	}
	
	/// <summary>
	/// Set in Awake.
	/// </summary>
	public static ShopController Instance;
}
