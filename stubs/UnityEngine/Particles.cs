// Stand-in for UnityEngine's ParticleSystem: a plain holder of its settings and play state, with collision events the host queues; nothing is simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode { Constant, TwoConstants }

    public class ParticleSystem : Component
    {
        internal MinMaxCurve startLifetime = 5f;
        internal MinMaxCurve startSpeed = 5f;
        internal MinMaxCurve startSize = 1f;
        internal bool startSize3D;
        internal float startSizeZMultiplier = 1f;
        internal bool loop = true;
        internal bool emissionEnabled = true;
        internal MinMaxCurve rateOverTime = 10f;
        [NonSerialized] bool playing, paused;
        [NonSerialized] readonly Dictionary<GameObject, List<ParticleCollisionEvent>> collisions = new Dictionary<GameObject, List<ParticleCollisionEvent>>();

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            /// <summary>
            /// Here constant is a separate field, so writing constantMax leaves it unchanged. In
            /// Unity, constant reads and writes constantMax.
            /// </summary>
            public float constant;
            public float constantMin;
            public float constantMax;
            public float curveMultiplier;

            public MinMaxCurve(float constant)
            {
                mode = ParticleSystemCurveMode.Constant;
                this.constant = constant;
                constantMin = constant;
                constantMax = constant;
                curveMultiplier = 1f;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }

            public MinMaxCurve startLifetime { get => ps.startLifetime; set => ps.startLifetime = value; }
            public MinMaxCurve startSpeed { get => ps.startSpeed; set => ps.startSpeed = value; }
            public MinMaxCurve startSize { get => ps.startSize; set => ps.startSize = value; }
            public bool startSize3D { get => ps.startSize3D; set => ps.startSize3D = value; }
            public float startSizeZMultiplier { get => ps.startSizeZMultiplier; set => ps.startSizeZMultiplier = value; }
            public bool loop { get => ps.loop; set => ps.loop = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }

            public bool enabled { get => ps.emissionEnabled; set => ps.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => ps.rateOverTime; set => ps.rateOverTime = value; }
        }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public bool isPlaying => playing && !paused;
        public bool isEmitting => isPlaying && emissionEnabled;

        /// <summary>Particles alive: none, as nothing is simulated.</summary>
        public int particleCount => 0;

        // Like Unity, these act on child systems too unless withChildren is false.
        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Family(withChildren))
            {
                ps.playing = true;
                ps.paused = false;
            }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Family(withChildren)) ps.playing = false;
        }

        ParticleSystem[] Family(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        /// <summary>For the host: particles hit other. Sends OnParticleCollision to both objects' scripts, as Unity does.</summary>
        public void AddCollisionEvent(GameObject other, params ParticleCollisionEvent[] events)
        {
            collisions[other] = new List<ParticleCollisionEvent>(events);
            try
            {
                Engine.Send(gameObject, "OnParticleCollision", other);
                Engine.Send(other, "OnParticleCollision", gameObject);
            }
            finally { collisions.Remove(other); }
        }

        internal int CollisionEventsFor(GameObject other, List<ParticleCollisionEvent> list)
        {
            list.Clear();
            if (other != null && collisions.TryGetValue(other, out var events)) list.AddRange(events);
            return list.Count;
        }
    }

    public struct ParticleCollisionEvent
    {
        // The scripts only count the events, so the hit's details are not kept.
        public ParticleCollisionEvent(Vector3 intersection, Vector3 normal, Vector3 velocity, Component colliderComponent) { }
    }

    public static class ParticlePhysicsExtensions
    {
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> collisionEvents)
            => ps.CollisionEventsFor(go, collisionEvents);
    }
}
