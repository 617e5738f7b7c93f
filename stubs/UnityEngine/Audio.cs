// Stand-in for the Unity engine (UnityEngine): sound (nothing is heard; a playing clip lasts its
// length in game time) and animations (played by name, with no effect on the scene).
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length;
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        [NoCopy] private float playingUntil = -1f;

        public void Play() { playingUntil = clip == null ? -1f : Time.time + clip.length; }
        public void Stop() { playingUntil = -1f; }
        public bool isPlaying { get { return enabled && gameObject.activeInHierarchy && Time.time < playingUntil; } }
    }

    public static class AudioListener
    {
        public static bool pause;
    }

    public class AnimationState
    {
        public float speed = 1f;
    }

    public class Animation : Behaviour
    {
        [NoCopy] private readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        public AnimationState this[string name]
        {
            get
            {
                if (!states.TryGetValue(name, out AnimationState s)) states[name] = s = new AnimationState();
                return s;
            }
        }
        public bool Play() { return true; }
        public void Stop() { }
    }
}
