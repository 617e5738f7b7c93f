/*
 * Base class for timed offers. An offer counts as active once more than cooldownTime has passed
 * since it was last shown, and Show restarts that clock. Every offer shares the popup controller
 * that the constructor finds by scene path.
 */
using System;
using UnityEngine;

public abstract class SpecialOffer
{
	protected TimeSpan cooldownTime;
	protected DateTime lastShownTime;
	
	protected ShopController.ShopItemData specialOffer;
	protected SpecialOfferController specialOfferPopup;

	public SpecialOffer()
	{
		// Starting the clock at construction means no offer becomes active until one cooldown
		// after it is created.
		lastShownTime = DateTime.Now;
		cooldownTime = AdSettings.specialOfferCooldown;

		specialOfferPopup = GameObject.Find("GUICamera/SpecialOffer").GetComponent<SpecialOfferController>();
	}
	
	//Determine if the offer is active
	public virtual bool IsActive(){	
		TimeSpan diff = DateTime.Now - lastShownTime;
		
		Debug.Log("SpecialOffer last shown time: " + lastShownTime.ToString());
		Debug.Log("SpecialOffer now: " + DateTime.Now.ToString());
		Debug.Log("SpecialOffer diff: " + diff.ToString());
		
		Debug.Log("SpecialOffer IsActive? " + (diff > cooldownTime));
		
		// The comparison is strict, so a difference exactly equal to the cooldown still counts as
		// inactive.
		return diff > cooldownTime;
	}

	//Provide a way to display the offfer
	public virtual void Show(){
		lastShownTime = DateTime.Now;
	}
}
