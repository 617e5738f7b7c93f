/*
 * Spins an obstacle around its local z axis, fills its pickup slots with coins, and plays a flyby
 * sound about half a second before it reaches the player. Configure must be called after spawning,
 * because it sets the rotation, spin speed and tube that Update and the sound coroutine use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Obstacle : MonoBehaviour
{
	private const float soundStartOffset = 0.5f;
	private float rotationSpeed;
	public Transform[] pickupSlots;
	public string[] coinsPrefabs = new string[]{"Coin", "Coin_big", "Coin_mid"};
	public TubeGenerator tube;

	public void Configure(ObstacleDefinition od, float time_to_player_arrival, TubeGenerator incomingTube)
	{
		float rotation = od.RandomRotation();
		rotationSpeed = od.RandomRotationSpeed();

		// Shift the rotation by a value for the time it will take to reach the player
		float rot = rotation - time_to_player_arrival * rotationSpeed;
		transform.localRotation = Quaternion.Euler(0f, 0f, rot);
		
		foreach (PickupDefinition pd in od.pickups)
		{
			SpawnPickup(pd);
		}

		tube = incomingTube;
		StartCoroutine(WaitAndPlaySound());
	}

	void SpawnPickup(PickupDefinition pd)
	{
		int slotIndex = pd.slotIndex;
		PickupType pt = pd.pickupType;

		// Out-of-range or empty slots are skipped. Only the Coin type creates an instance, using a
		// random name from coinsPrefabs.
		if (0 <= slotIndex && slotIndex < pickupSlots.Length)
		{
			Transform slot = pickupSlots[slotIndex];
			if (slot != null)
			{

				GameObject pickupInstance = null;
				switch (pt)
				{
					case PickupType.Coin:
						pickupInstance = Instantiate(Resources.Load(coinsPrefabs[Random.Range(0, coinsPrefabs.Length)], typeof(GameObject))) as GameObject;
						break;
				}
				if (pickupInstance)
				{
					pickupInstance.transform.parent = slot;
					pickupInstance.transform.localPosition = Vector3.zero;
					pickupInstance.transform.localScale = Vector3.one;
					pickupInstance.transform.localRotation = Quaternion.identity;
				}
			}
		}
	}

	private void Update()
	{
		// Spinning stops while the game is paused.
		if (GameController.IsGamePaused()) return;

		// rotate
		float dt = Time.deltaTime;
		float dr = rotationSpeed * dt;
		RotateBy(dr);
	}

	private void RotateBy(float dr)
	{
		Quaternion r = transform.localRotation;
		r = Quaternion.Euler(0, 0, r.eulerAngles.z + dr);
		transform.localRotation = r;
	}

	IEnumerator WaitAndPlaySound()
	{
		// Waits until 0.5 s before the predicted arrival, then checks again because speed may have
		// changed meanwhile. If arrival is still more than 0.5 s away, a fresh wait starts and
		// this coroutine ends.
		float timeout = ObstacleSpawner.TimeToReachDistance(transform.position.z, tube.speed, tube.acceleration, tube.maxSpeed) - soundStartOffset;
		yield return new WaitForSeconds(timeout);

		if (ObstacleSpawner.TimeToReachDistance(transform.position.z, tube.speed, tube.acceleration, tube.maxSpeed) > soundStartOffset)
		{
			StartCoroutine(WaitAndPlaySound());
			yield return false;
			yield break;
		}

		// The sound plays only if a CollisionSoundManager is found under the main camera and is
		// active.
		CollisionSoundManager soundManager = Camera.main.GetComponentInChildren(typeof(CollisionSoundManager)) as CollisionSoundManager;
		if (soundManager != null && soundManager.gameObject.activeInHierarchy)
		{
			soundManager.PlayFlybySound();
		}
	}
}
