/*
 * Switches this object's AudioSource between menu and in-game music on GameController's start,
 * exit and game-over events. The menu clip starts playing in Awake; a disabled source gets the new
 * clip but is not played.
 */
using UnityEngine;

public class MusicPlayer : MonoBehaviour
{
    public AudioClip menuMusic;
    public AudioClip ingameMusic;

    private void Awake()
    {
        GameController.OnGameStarted += IngameMusic;
        GameController.OnGameExited += MenuMusic;
        GameController.OnGameOver += MenuMusic;

        audio.clip = menuMusic;
        audio.Play();
    }

    public void MenuMusic()
    {
        audio.clip = menuMusic;
        if (audio.enabled)
        {
            audio.Play();
        }
    }

    private void IngameMusic(int ignoreThis)
    {
        audio.clip = ingameMusic;
        if (audio.enabled)
        {
            audio.Play();
        }
    }
}
