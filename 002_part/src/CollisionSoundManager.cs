/*
 * Owns the collision audio found among its children by name: one death sound, one coin sound and a
 * growing pool of flyby sources. The coin sound plays through CollisionDetector.OnCoinPicked.
 */
using UnityEngine;
using System.Collections.Generic;

public class CollisionSoundManager : MonoBehaviour
{
    AudioSource deathSound;
    AudioSource coinSound;
    List<AudioSource> collisionSounds = new List<AudioSource>();

    void Awake()
    {
        deathSound = transform.Find("DeathSound").audio;
        foreach (Transform child in transform)
        {
            if(child.name.Contains("ObstacleSound"))
                collisionSounds.Add(child.audio);
        }
        coinSound = transform.Find("CoinSound").audio;
        CollisionDetector.OnCoinPicked += PlayCoinSound;
    }

    /// <summary>
    /// Plays the first idle source in the pool. If every source is busy, it clones one, which
    /// starts playing, and adds the clone so the pool grows under load.
    /// </summary>
    public void PlayFlybySound()
    {
        foreach (AudioSource aS in collisionSounds)
        {
            if (!aS.isPlaying)
            {
                aS.Play();
                return;
            }
        }
        collisionSounds.Add(AddObstacleSoundObject());
    }

    private AudioSource AddObstacleSoundObject()
    {
        // Requires at least one child whose name contains "ObstacleSound" to clone from.
        AudioSource newCollisionSound = Instantiate(collisionSounds[0], transform.position, Quaternion.identity) as AudioSource;
        newCollisionSound.transform.parent = transform;
        newCollisionSound.Play();
        return newCollisionSound;
    }

    public void StopAllFlybySounds()
    {
        foreach (AudioSource aS in collisionSounds)
        {
            if (aS.isPlaying)
            {
                aS.Stop();
            }
        }
    }

    public void PlayDeathSound()
    {
        deathSound.Play();
    }

    private void PlayCoinSound()
    {
        coinSound.Play();
    }
}
