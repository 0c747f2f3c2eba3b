// Stands in for UnityEngine.AudioClip, AudioListener and AudioSource: no sound output; a source
// is playing from Play until Stop, or until its clip's length has passed when it does not loop.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        [SerializeField] private float seconds;

        public float length { get { return seconds; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, seconds = (float)lengthSamples / frequency };
        }
    }

    public sealed class AudioListener : Behaviour
    {
        /// <summary>The global volume: 0 mutes everything.</summary>
        public static float volume { get; set; } = 1f;
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip audioClip;
        [SerializeField] private bool looping;
        [SerializeField] private float vol = 1f;
        private float playEnds = float.NegativeInfinity;
        private float oneShotEnds = float.NegativeInfinity;

        public AudioClip clip { get { return audioClip; } set { audioClip = value; } }
        public bool loop { get { return looping; } set { looping = value; } }

        /// <summary>Clamped to 0..1.</summary>
        public float volume
        {
            get { return vol; }
            set { vol = value < 0f ? 0f : (value > 1f ? 1f : value); }
        }

        /// <summary>The volume of the last one-shot played, for the host to show; not in Unity.</summary>
        public float oneShotVolume { get; private set; }

        public bool isPlaying
        {
            get { return Time.time < playEnds || Time.time < oneShotEnds; }
        }

        public void Play()
        {
            playEnds = clip == null ? float.NegativeInfinity : (loop ? float.PositiveInfinity : Time.time + clip.length);
        }

        /// <summary>Plays the clip once over whatever plays; loop does not apply.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            oneShotEnds = System.Math.Max(oneShotEnds, Time.time + clip.length);
            oneShotVolume = volumeScale;
        }

        public void Stop()
        {
            playEnds = oneShotEnds = float.NegativeInfinity;
        }

        /// <summary>Plays a clip from a temporary object at a point; the object is destroyed when the clip ends.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.Play();
            Destroy(go, clip != null ? clip.length : 0f);
        }
    }
}
