// A plain stand-in for Unity's ParticleSystem: playing state and the module settings kept as state, no
// particles. Play and Stop reach the child systems too, as in Unity; a system that does not loop counts
// as playing for its duration.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        [SerializeField] private float duration = 5f;
        [SerializeField] private bool loop = true;
        [SerializeField] private float shapeRadius = 1f;
        private bool playing;
        private float playTime;

        public bool isPlaying => playing && (loop || Time.time - playTime < duration);

        public MainModule main => new MainModule(this);

        public ShapeModule shape => new ShapeModule(this);

        public void Play()
        {
            foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>(true))
            {
                system.playing = true;
                system.playTime = Time.time;
            }
        }

        public void Stop()
        {
            foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>(true))
            {
                system.playing = false;
            }
        }

        // The modules are views onto their system: setting a copy's property changes the system.
        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public float duration
            {
                get => system.duration;
                set => system.duration = value;
            }

            public bool loop
            {
                get => system.loop;
                set => system.loop = value;
            }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public float radius
            {
                get => system.shapeRadius;
                set => system.shapeRadius = value;
            }
        }
    }
}
