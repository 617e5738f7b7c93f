/*
 * Each frame, shows the tube's display speed scaled by the profile's multiplier and rounded to a
 * whole number. The first instance wins, and its value can be read statically through fakedSpeed.
 */
using UnityEngine;
using System;

public class SpeedCounter : MonoBehaviour {
	TubeGenerator tube;

	SpriteText txt;

	public float speedFakeMultiplier = 1.0f;

	/// <summary>
	/// A displaySpeed of 123.6 with a multiplier of 1.5 gives 185.4, shown as "185".
	/// </summary>
	public static string fakedSpeed{ get { return Math.Round(instance.tube.displaySpeed * instance.speedFakeMultiplier, 0).ToString(); } } 

	static SpeedCounter instance;

	void Awake(){
		if(instance != null){
			// Removes only the duplicate component, not its GameObject.
			Destroy(this);
			return;
		}
		
		instance = this;
	
		tube = GameObject.Find("Tube").GetComponent<TubeGenerator>();
		txt = this.GetComponent<SpriteText>();
	}

	void Update (){
		speedFakeMultiplier = UserProfile.speedDisplayMultiplier;
		txt.Text = fakedSpeed;
	}
}
