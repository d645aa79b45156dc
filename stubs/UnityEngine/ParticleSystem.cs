// Stand-in for the Unity engine's ParticleSystem (UnityEngine): an emitter's settings; no particles are simulated, so it holds none.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public bool enableEmission = true;
        public float startLifetime = 5f;
        public float startSize = 1f;
        public Color startColor = Color.white;

        public int particleCount { get { return 0; } }

        public int GetParticles(Particle[] particles) { return 0; }

        public void SetParticles(Particle[] particles, int size) { }

        public struct Particle
        {
            public Color32 color;
        }
    }
}
