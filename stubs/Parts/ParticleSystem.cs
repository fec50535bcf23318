// Stand-in for the engine's ParticleSystem: counts particles, each living its start lifetime;
// emission over time adds them while the system plays. The modules write through to the system.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only the constant and two-constant modes exist in this stub; the engine also has curve
    /// modes, so Evaluate here never reads a curve.
    /// </summary>
    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        TwoConstants = 3
    }

    /// <summary>
    /// Only the single-color and two-color modes exist in this stub, unlike the engine, which also
    /// has gradient and random-color modes.
    /// </summary>
    public enum ParticleSystemGradientMode
    {
        Color = 0,
        TwoColors = 2
    }

    public class ParticleSystem : Component
    {
        static readonly List<ParticleSystem> s_Systems = new List<ParticleSystem>();

        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] ParticleSystemCurveMode m_Mode;
            [SerializeField] float m_ConstantMin;
            [SerializeField] float m_ConstantMax;

            public MinMaxCurve(float constant)
            {
                m_Mode = ParticleSystemCurveMode.Constant;
                m_ConstantMin = constant;
                m_ConstantMax = constant;
            }

            public MinMaxCurve(float min, float max)
            {
                m_Mode = ParticleSystemCurveMode.TwoConstants;
                m_ConstantMin = min;
                m_ConstantMax = max;
            }

            /// <summary>The constant, or a random value between the two constants.</summary>
            internal float Evaluate()
            {
                return m_Mode == ParticleSystemCurveMode.TwoConstants ? Random.Range(m_ConstantMin, m_ConstantMax) : m_ConstantMax;
            }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] ParticleSystemGradientMode m_Mode;
            [SerializeField] Color m_ColorMin;
            [SerializeField] Color m_ColorMax;

            public MinMaxGradient(Color color)
            {
                m_Mode = ParticleSystemGradientMode.Color;
                m_ColorMin = color;
                m_ColorMax = color;
            }

            public MinMaxGradient(Color min, Color max)
            {
                m_Mode = ParticleSystemGradientMode.TwoColors;
                m_ColorMin = min;
                m_ColorMax = max;
            }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        public struct MainModule
        {
            readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system) { m_System = system; }

            public MinMaxCurve startLifetime { get { return m_System.m_StartLifetime; } set { m_System.m_StartLifetime = value; } }
            public MinMaxGradient startColor { get { return m_System.m_StartColor; } set { m_System.m_StartColor = value; } }
            public int maxParticles { get { return m_System.m_MaxParticles; } set { m_System.m_MaxParticles = value; } }
            public bool playOnAwake { get { return m_System.m_PlayOnAwake; } set { m_System.m_PlayOnAwake = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get { return m_System.m_EmissionEnabled; } set { m_System.m_EmissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return m_System.m_RateOverTime; } set { m_System.m_RateOverTime = value; } }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem m_System;

            internal ShapeModule(ParticleSystem system) { m_System = system; }

            public Vector3 position { get { return m_System.m_ShapePosition; } set { m_System.m_ShapePosition = value; } }
        }

        public struct ForceOverLifetimeModule
        {
            readonly ParticleSystem m_System;

            internal ForceOverLifetimeModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get { return m_System.m_ForceEnabled; } set { m_System.m_ForceEnabled = value; } }
            public MinMaxCurve x { get { return m_System.m_ForceX; } set { m_System.m_ForceX = value; } }
            public MinMaxCurve z { get { return m_System.m_ForceZ; } set { m_System.m_ForceZ = value; } }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem m_System;

            internal VelocityOverLifetimeModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get { return m_System.m_VelocityEnabled; } set { m_System.m_VelocityEnabled = value; } }
        }

        [SerializeField] MinMaxCurve m_StartLifetime = new MinMaxCurve(5f);
        [SerializeField] MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        [SerializeField] int m_MaxParticles = 1000;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] bool m_EmissionEnabled = true;
        [SerializeField] MinMaxCurve m_RateOverTime = new MinMaxCurve(10f);
        [SerializeField] Vector3 m_ShapePosition;
        /// <summary>
        /// The force and velocity settings are only stored: particles here have no position or
        /// motion, while the engine moves its particles by these modules.
        /// </summary>
        [SerializeField] bool m_ForceEnabled;
        [SerializeField] MinMaxCurve m_ForceX;
        [SerializeField] MinMaxCurve m_ForceZ;
        [SerializeField] bool m_VelocityEnabled;

        // Remaining lifetime of each live particle.
        readonly List<float> m_Particles = new List<float>();
        bool m_Playing;
        bool m_WasActive;
        float m_EmitCarry;

        public ParticleSystem()
        {
            s_Systems.Add(this);
        }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public ForceOverLifetimeModule forceOverLifetime { get { return new ForceOverLifetimeModule(this); } }
        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }

        public int particleCount { get { return m_Particles.Count; } }
        public bool isPlaying { get { return m_Playing; } }

        public void Emit(int count)
        {
            for (int i = 0; i < count && m_Particles.Count < m_MaxParticles; i++)
                m_Particles.Add(m_StartLifetime.Evaluate());
        }

        /// <summary>
        /// Starts only this system, whereas the engine's Play, Stop and Clear also act on child
        /// particle systems by default.
        /// </summary>
        public void Play()
        {
            m_Playing = true;
        }

        /// <summary>Stops emitting; live particles run out their lifetimes.</summary>
        public void Stop()
        {
            m_Playing = false;
            m_EmitCarry = 0f;
        }

        public void Clear()
        {
            m_Particles.Clear();
        }

        /// <summary>Ages the particles by dt, then emits rateOverTime × dt while playing.</summary>
        void Simulate(float dt)
        {
            for (int i = m_Particles.Count - 1; i >= 0; i--)
            {
                m_Particles[i] -= dt;
                if (m_Particles[i] <= 0f)
                    m_Particles.RemoveAt(i);
            }
            if (m_Playing && m_EmissionEnabled)
            {
                m_EmitCarry += m_RateOverTime.Evaluate() * dt;
                int count = (int)m_EmitCarry;
                m_EmitCarry -= count;
                Emit(count);
            }
        }

        /// <summary>
        /// Called by the frame loop: a system on a GameObject that has just become active starts
        /// playing if it plays on awake; systems on active GameObjects simulate.
        /// </summary>
        internal static void StepAll(float dt)
        {
            s_Systems.RemoveAll(s => s == null);
            foreach (ParticleSystem system in s_Systems.ToArray())
            {
                bool active = system.gameObject.activeInHierarchy;
                if (active && !system.m_WasActive && system.m_PlayOnAwake)
                    system.Play();
                system.m_WasActive = active;
                if (active)
                    system.Simulate(dt);
            }
        }
    }
}
