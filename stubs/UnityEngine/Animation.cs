// Stands in for the legacy UnityEngine.Animation: no animation engine; it records which clip plays
// and plays queued clips once the current clip's length (when known) has passed.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        /// <summary>Seconds; clips without a length play until stopped or replaced.</summary>
        public float length = float.PositiveInfinity;
    }

    public sealed class AnimationState
    {
        public string name { get; internal set; }
    }

    public sealed class Animation : Behaviour
    {
        public AnimationClip clip;
        [SerializeField] private List<AnimationClip> clips = new List<AnimationClip>();
        private List<string> queue = new List<string>();
        private string current;
        private float ends;

        public void AddClip(AnimationClip clip, string newName)
        {
            clips.Add(new AnimationClip { name = newName, length = clip.length });
        }

        private void Begin(string name)
        {
            AnimationClip c = clips.Find(x => x.name == name) ?? (clip != null && clip.name == name ? clip : null);
            current = name;
            ends = Time.time + (c != null ? c.length : float.PositiveInfinity);
        }

        /// <summary>Moves through finished clips to the one playing now.</summary>
        private void Advance()
        {
            while (current != null && Time.time >= ends)
            {
                current = null;
                if (queue.Count > 0)
                {
                    Begin(queue[0]);
                    queue.RemoveAt(0);
                }
            }
        }

        /// <summary>Plays the default clip.</summary>
        public bool Play()
        {
            return clip != null && Play(clip.name);
        }

        /// <summary>Stops other clips and plays this one.</summary>
        public bool Play(string animation)
        {
            queue.Clear();
            Begin(animation);
            return true;
        }

        /// <summary>Plays after the current clip ends.</summary>
        public AnimationState PlayQueued(string animation)
        {
            Advance();
            if (current == null) Begin(animation);
            else queue.Add(animation);
            return new AnimationState { name = animation };
        }

        public void Stop()
        {
            current = null;
            queue.Clear();
        }

        public bool isPlaying { get { Advance(); return current != null; } }

        public bool IsPlaying(string name) { Advance(); return current == name; }
    }
}
