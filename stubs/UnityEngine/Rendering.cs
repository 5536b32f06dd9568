// Stand-in for rendering-side components in namespace UnityEngine (CoreModule, AnimationModule, ParticleSystemModule):
// Camera, Animator and ParticleSystem. Nothing is drawn or animated; they keep the state scripts set so it can be read.
// Also the UnityEngine.Animations namespace (the code only has its `using`; Axis marks it).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField] Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        [SerializeField] RenderTexture m_TargetTexture;

        /// <summary>The first enabled camera tagged "MainCamera", as in Unity (null if there is none).</summary>
        public static Camera main => EngineLoop.AllObjects(false).Where(g => g.CompareTag("MainCamera"))
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
        public Color backgroundColor { get => m_BackgroundColor; set => m_BackgroundColor = value; }
        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }
    }


    /// <summary>Keeps the parameters, triggers and the state played, so hosts and tests can see what the scripts asked
    /// for; there is no controller graph, so triggers stay set until ResetTrigger.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly List<string> triggerLog = new List<string>();
        [SerializeField] float m_Speed = 1f;
        [SerializeField] bool m_KeepAnimatorStateOnDisable;
        string m_State;
        float m_StateTime;

        public float speed { get => m_Speed; set => m_Speed = value; }
        public bool keepAnimatorStateOnDisable { get => m_KeepAnimatorStateOnDisable; set => m_KeepAnimatorStateOnDisable = value; }


        public void SetTrigger(string name) { parameters[name] = true; triggerLog.Add(name); }
        public void ResetTrigger(string name) => parameters.Remove(name);
        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetInteger(string name, int value) => parameters[name] = value;

        public void Play(string stateName) => Play(stateName, -1, 0f);
        public void Play(string stateName, int layer) => Play(stateName, layer, 0f);
        public void Play(string stateName, int layer, float normalizedTime) { m_State = stateName; m_StateTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime; }

    }

    public sealed class ParticleSystem : Component
    {
        public enum MinMaxGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }

        public struct MinMaxGradient
        {
            public MinMaxGradientMode mode;
            public Color color;
            public Color colorMin;
            public Color colorMax;
            public MinMaxGradient(Color color) { mode = MinMaxGradientMode.Color; this.color = color; colorMin = colorMax = color; }
            public MinMaxGradient(Color min, Color max) { mode = MinMaxGradientMode.TwoColors; color = max; colorMin = min; colorMax = max; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        /// <summary>Writes through to its particle system, as Unity's module structs do.</summary>
        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public MinMaxGradient startColor { get => system.m_StartColor; set => system.m_StartColor = value; }
            public bool loop { get => system.m_Loop; set => system.m_Loop = value; }
            public bool playOnAwake { get => system.m_PlayOnAwake; set => system.m_PlayOnAwake = value; }
        }

        MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        bool m_Loop = true;
        bool m_PlayOnAwake = true;
        bool m_Playing;
        bool m_Paused;
        bool m_Touched;

        public MainModule main => new MainModule(this);
        /// <summary>Playing after Play, or from the start when playOnAwake, while the object is active.</summary>
        public bool isPlaying => gameObject.activeInHierarchy && !m_Paused && (m_Touched ? m_Playing : m_PlayOnAwake);
        public bool isPaused => m_Paused;

        public void Play() => Play(true);
        public void Play(bool withChildren) => Each(withChildren, p => { p.m_Touched = true; p.m_Playing = true; p.m_Paused = false; });
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => Each(withChildren, p => { p.m_Touched = true; p.m_Playing = false; p.m_Paused = false; });
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) => Each(withChildren, p => { p.m_Touched = true; p.m_Paused = true; });
        public void Clear() { }
        void Each(bool withChildren, Action<ParticleSystem> a)
        {
            if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) a(p);
            else a(this);
        }
    }
}

namespace UnityEngine.Animations
{
    [Flags]
    public enum Axis { None = 0, X = 1, Y = 2, Z = 4 }
}
