// Stands in for UnityEngine.ParticleSystem: nothing is emitted; it keeps whether it plays.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        private bool playing;

        public bool isPlaying { get { return playing; } }

        public void Play() { playing = true; }

        public void Stop() { playing = false; }
    }
}
