// Stand-in for Unity's ParticleSystem: modules write through to the system's kept settings; nothing is simulated or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Each module is a small struct that points at the system's State object, so a setter called
    /// on a module copy writes straight into the system. Play and Stop only set a flag and pass it
    /// to child systems, and nothing is emitted or simulated, unlike in Unity.
    /// </summary>
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemScalingMode { Hierarchy, Local }
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemShapeType { Sphere = 0, Cone = 4 }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoConstants }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors }

    public partial class ParticleSystemRenderer : Renderer { }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public partial class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode; public float constantMin, constantMax, curveMultiplier; public AnimationCurve curve;
            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; curveMultiplier = 1; curve = null; }
            public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1; curve = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { mode = ParticleSystemCurveMode.Curve; constantMin = constantMax = 0; curveMultiplier = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode; public Color colorMin, colorMax; public Gradient gradient;
            public MinMaxGradient(Color color) { mode = ParticleSystemGradientMode.Color; colorMin = colorMax = color; gradient = null; }
            public MinMaxGradient(Color min, Color max) { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; gradient = null; }
            public MinMaxGradient(Gradient gradient) { mode = ParticleSystemGradientMode.Gradient; colorMin = colorMax = Color.white; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }
        public struct Burst
        {
            public float time; public short minCount, maxCount;
            public Burst(float time, short count) { this.time = time; minCount = maxCount = count; }
        }

        internal class State
        {
            public float duration = 5f, gravityModifier; public bool loop = true, playOnAwake = true; public int maxParticles = 1000;
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local; public ParticleSystemSimulationSpace simulationSpace;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, startRotation = 0f, rateOverTime = 10f, limit = 1f, size = 1f, rotZ = 0f;
            public MinMaxGradient startColor = Color.white, colorOverLifetime = Color.white;
            public Burst[] bursts = new Burst[0];
            public bool limitOn, sizeOn, colorOn, rotOn; public float dampen;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone; public float radius = 1f;
            public ParticleSystem owner;
            /// <summary>
            /// This is a shallow copy, so a clone shares the template's AnimationCurve and Gradient
            /// objects and burst array. Changing one of them in place shows in both systems, while
            /// Unity's Instantiate gives the clone its own copies.
            /// </summary>
            public State Copy() => (State)MemberwiseClone();
        }
        State st = new State();
        // Clones made by Instantiate share the template's State until they first touch it.
        internal State s { get { if (st.owner != this) { st = st.Copy(); st.owner = this; } return st; } }
        bool playing;

        public struct MainModule
        {
            internal State s;
            public float duration { get => s.duration; set => s.duration = value; }
            public float gravityModifier { get => s.gravityModifier; set => s.gravityModifier = value; }
            public bool loop { get => s.loop; set => s.loop = value; }
            public bool playOnAwake { get => s.playOnAwake; set => s.playOnAwake = value; }
            public int maxParticles { get => s.maxParticles; set => s.maxParticles = value; }
            public ParticleSystemScalingMode scalingMode { get => s.scalingMode; set => s.scalingMode = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => s.simulationSpace; set => s.simulationSpace = value; }
            public MinMaxCurve startLifetime { get => s.startLifetime; set => s.startLifetime = value; }
            public MinMaxCurve startSpeed { get => s.startSpeed; set => s.startSpeed = value; }
            public MinMaxCurve startSize { get => s.startSize; set => s.startSize = value; }
            public MinMaxCurve startRotation { get => s.startRotation; set => s.startRotation = value; }
            public MinMaxGradient startColor { get => s.startColor; set => s.startColor = value; }
        }
        public struct EmissionModule
        {
            internal State s;
            public MinMaxCurve rateOverTime { get => s.rateOverTime; set => s.rateOverTime = value; }
            public void SetBursts(Burst[] bursts) => s.bursts = (Burst[])bursts.Clone();
        }
        public struct ShapeModule
        {
            internal State s;
            public ParticleSystemShapeType shapeType { get => s.shapeType; set => s.shapeType = value; }
            public float radius { get => s.radius; set => s.radius = value; }
        }
        public struct LimitVelocityOverLifetimeModule
        {
            internal State s;
            public bool enabled { get => s.limitOn; set => s.limitOn = value; }
            public float dampen { get => s.dampen; set => s.dampen = value; }
            public MinMaxCurve limit { get => s.limit; set => s.limit = value; }
        }
        public struct SizeOverLifetimeModule
        {
            internal State s;
            public bool enabled { get => s.sizeOn; set => s.sizeOn = value; }
            public MinMaxCurve size { get => s.size; set => s.size = value; }
        }
        public struct ColorOverLifetimeModule
        {
            internal State s;
            public bool enabled { get => s.colorOn; set => s.colorOn = value; }
            public MinMaxGradient color { get => s.colorOverLifetime; set => s.colorOverLifetime = value; }
        }
        public struct RotationOverLifetimeModule
        {
            internal State s;
            public bool enabled { get => s.rotOn; set => s.rotOn = value; }
            public MinMaxCurve z { get => s.rotZ; set => s.rotZ = value; }
        }
        public MainModule main => new MainModule { s = s };
        public EmissionModule emission => new EmissionModule { s = s };
        public ShapeModule shape => new ShapeModule { s = s };
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime => new LimitVelocityOverLifetimeModule { s = s };
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule { s = s };
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule { s = s };
        public RotationOverLifetimeModule rotationOverLifetime => new RotationOverLifetimeModule { s = s };

        void Awake() { if (s.playOnAwake) Play(); }
        void OnDisable() => Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        /// <summary>
        /// Children are started with withChildren false, because GetComponentsInChildren already
        /// returns every descendant system at any depth.
        /// </summary>
        public void Play(bool withChildren = true)
        {
            playing = true;
            if (withChildren) foreach (var c in Kids()) c.Play(false);
        }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            playing = false;
            if (withChildren) foreach (var c in Kids()) c.Stop(false, stopBehavior);
        }
        IEnumerable<ParticleSystem> Kids()
        {
            foreach (var c in GetComponentsInChildren<ParticleSystem>()) if (c != this) yield return c;
        }
    }
}
