using System;
using System.Collections.Generic;
using UnityEngine;

public class SpecialOffersManager : MonoBehaviour {

	private List<SpecialOffer> specialOffers;

	private void Awake(){
		// Offers are built only once the shop is available, because their constructors query
		// ShopController.
		ShopController.OnShopAvailable += Initialize;
	}

	private void Initialize(){
			Debug.Log("Special Offers Manager initialize.");
			specialOffers = new List<SpecialOffer>();
			
			//Add the special offers to the dude
			SpecialOffer coinOffer = new SpecialCoinOffer();
			specialOffers.Add (coinOffer);

			SpecialOffer shipOffer = new SpecialShipOffer();
			specialOffers.Add(shipOffer);

			SpecialOffer adOffer = new SpecialAdOffer();
			specialOffers.Add(adOffer);

			// Both ways back to the main menu trigger a pick.
			GameController.OnGameExited += OnMainMenuEntered;
			GUIController.OnSummaryScreenToMainMenuTransition += OnMainMenuEntered;
	}

	private void OnMainMenuEntered(){
		Debug.Log("SpecialOffersManager OnMainMenuEntered");
		
		//sequence through the list of special offers picking one at random.
		//ensures that each offer gets equal probability.
		int[] indices = new int[specialOffers.Count];
		
		//Populate the index array
		for(int i = 0; i < indices.Length; i++){
			indices[i] = i;
		}
		
		//Shuffle the index array
		for(int i = 0; i < indices.Length; i++){
			// The order is randomised so the first active offer found varies. At most one offer is
			// shown per menu entry, and none if no offer is active.
			int rand = UnityEngine.Random.Range(i, indices.Length);
			
			//Swap the 2 indices
			int temp = indices[rand];
			indices[rand] = indices[i];
			indices[i] = temp;
		}
		
		//Save time by short circuiting at the first available offer
		bool shortCircuit = false;
		
		//Go through and fetch the active special offers
		for(int i = 0; i < indices.Length && !shortCircuit; i++){
			SpecialOffer so = specialOffers[indices[i]];
			
			if(so.IsActive()){
				shortCircuit = true;
				so.Show();
			}
		}
	}
}
