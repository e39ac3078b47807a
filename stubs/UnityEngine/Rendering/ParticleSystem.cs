// Stand-in for the Unity engine (not Unity's code): ParticleSystem, the modules the code uses and their enums (no particles are simulated).
namespace UnityEngine
{
    public enum ParticleSystemGradientMode
    {
        Color = 0,
        Gradient = 1,
        TwoColors = 2,
        TwoGradients = 3,
        RandomColor = 4
    }

    public enum ParticleSystemScalingMode
    {
        Local = 1
    }

    public sealed class ParticleSystem : Component
    {
        private MinMaxCurve mStartSize;
        private MinMaxGradient mStartColor;
        private ParticleSystemScalingMode mScalingMode = ParticleSystemScalingMode.Local;
        private float mSimulationSpeed = 1f;
        private bool mEmissionEnabled = true;
        private Vector3 mShapeScale = new Vector3(1f, 1f, 1f);

        // Modules are views onto the system, as in Unity: setting a value on a copy of a module
        // changes the system.
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);

        // The stand-in holds no particles, so there is nothing to stop, remove or advance.
        public void Stop()
        {
        }

        public void Clear()
        {
        }

        public void Simulate(float t)
        {
        }

        public struct MainModule
        {
            private readonly ParticleSystem mSystem;

            internal MainModule(ParticleSystem system)
            {
                mSystem = system;
            }

            public MinMaxCurve startSize { get => mSystem.mStartSize; set => mSystem.mStartSize = value; }
            public MinMaxGradient startColor { get => mSystem.mStartColor; set => mSystem.mStartColor = value; }
            public ParticleSystemScalingMode scalingMode => mSystem.mScalingMode;
            public float simulationSpeed { get => mSystem.mSimulationSpeed; set => mSystem.mSimulationSpeed = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem mSystem;

            internal EmissionModule(ParticleSystem system)
            {
                mSystem = system;
            }

            public bool enabled { get => mSystem.mEmissionEnabled; set => mSystem.mEmissionEnabled = value; }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem mSystem;

            internal ShapeModule(ParticleSystem system)
            {
                mSystem = system;
            }

            public Vector3 scale { get => mSystem.mShapeScale; set => mSystem.mShapeScale = value; }
        }

        public struct MinMaxCurve
        {
            public float constantMin { get; set; }
            public float constantMax { get; set; }
        }

        public struct MinMaxGradient
        {
            // Two gradients, picked between at random per particle.
            public MinMaxGradient(Gradient min, Gradient max)
            {
                this = default;
                mode = ParticleSystemGradientMode.TwoGradients;
                gradientMin = min;
                gradientMax = max;
            }

            public ParticleSystemGradientMode mode { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Gradient gradientMin { get; set; }
            public Gradient gradientMax { get; set; }

            // As in Unity, the single colour and single gradient are the max slots.
            public Color color { get => colorMax; set => colorMax = value; }
            public Gradient gradient { get => gradientMax; set => gradientMax = value; }
        }
    }
}
