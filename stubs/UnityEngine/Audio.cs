// Stand-in for Unity's audio: nothing is heard; sources keep their play state, time, volume, pitch and loop,
// and a playing source advances by the frame time until its clip ends. AudioMixer keeps its floats.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; }
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1, pitch = 1;
        [NonSerialized] bool playing;
        [NonSerialized] float position;
        /// <summary>Clips handed to PlayOneShot, oldest first.</summary>
        [NonSerialized] public readonly List<AudioClip> oneShots = new List<AudioClip>();
        public bool isPlaying => playing;
        public float time { get => position; set => position = value; }
        public void Play() { playing = clip != null; }
        public void Stop() { playing = false; position = 0; }
        public void Pause() { playing = false; }
        public void PlayOneShot(AudioClip clip) => oneShots.Add(clip);

        internal static void AdvanceAll()
        {
            foreach (var s in Object.FindObjectsOfType<AudioSource>().Where(s => s.playing && s.enabled))
            {
                s.position += Time.unscaledDeltaTime * Mathf.Abs(s.pitch);
                if (s.position < s.clip.length) continue;
                if (s.loop) s.position %= Mathf.Max(s.clip.length, 0.0001f);
                else s.Stop();
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public bool SetFloat(string name, float value) { floats[name] = value; return true; }
        public bool GetFloat(string name, out float value) => floats.TryGetValue(name, out value);
    }
}
