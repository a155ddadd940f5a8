// Stand-in for the game engine's built-in components and assets: colliders, character controller,
// animator (clips with animation events, given by the host), audio and particles (printed to the
// console, as there is no sound card and no renderer), renderer, camera, curves and gradients.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A sphere at its object's position, for the trigger messages.</summary>
    public abstract class Collider : Behaviour
    {
        internal abstract float Radius { get; }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal override float Radius => radius;
    }

    /// <summary>Moves its object and keeps it on the ground plane.</summary>
    public class CharacterController : Collider
    {
        public float radius = 0.5f;
        internal override float Radius => radius;

        public Vector3 velocity { get; private set; }

        public void Move(Vector3 motion)
        {
            var from = transform.position;
            var to = from + motion;
            to.y = Math.Max(to.y, 0);
            transform.position = to;
            velocity = (to - from) / Time.deltaTime;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity => new Vector3(0, -9.81f, 0);
    }

    /// <summary>
    /// Parameters, and clips that stand in for the engine's animations: setting a clip's trigger plays
    /// it, and its events call the public method of that name on the scripts of this object.
    /// </summary>
    public class Animator : Behaviour
    {
        private class Clip
        {
            public int trigger;
            public float length;
            public bool loop;
            public string[] events;
        }

        private readonly List<Clip> clips = new List<Clip>();
        [NonSerialized] private readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        [NonSerialized] private Clip playing;
        [NonSerialized] private float clipTime;

        public float speed = 1;

        public static int StringToHash(string name)
        {
            unchecked
            {
                var hash = (int)2166136261;
                foreach (var c in name)
                {
                    hash = (hash ^ c) * 16777619;
                }
                return hash;
            }
        }

        /// <summary>Host: a clip played by the trigger, with events spaced evenly over it.</summary>
        public Animator AddClip(string trigger, float length, bool loop, params string[] events)
        {
            clips.Add(new Clip { trigger = StringToHash(trigger), length = length, loop = loop, events = events });
            return this;
        }

        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            var current = parameters.TryGetValue(id, out var old) ? (float)old : 0f;
            parameters[id] = current + (value - current) * Math.Min(1f, deltaTime / Math.Max(dampTime, deltaTime));
        }

        public void SetBool(int id, bool value) => parameters[id] = value;

        /// <summary>Stops the clip that plays and plays the trigger's clip, if it has one.</summary>
        public void SetTrigger(int id)
        {
            playing = clips.FirstOrDefault(c => c.trigger == id);
            clipTime = 0;
        }

        public void ResetTrigger(int id) => parameters.Remove(id);

        internal override void Tick()
        {
            var clip = playing;
            if (clip == null)
            {
                return;
            }
            float from = clipTime, to = clipTime + Time.deltaTime * speed;
            while (true)
            {
                for (var i = 0; i < clip.events.Length; i++)
                {
                    var at = clip.length * (i + 0.5f) / clip.events.Length;
                    if (at > from && at <= to)
                    {
                        foreach (var behaviour in gameObject.components.OfType<MonoBehaviour>().ToArray())
                        {
                            Engine.Send(behaviour, clip.events[i]);
                        }
                        if (playing != clip)
                        {
                            return;
                        }
                    }
                }
                if (to < clip.length)
                {
                    clipTime = to;
                    return;
                }
                if (!clip.loop)
                {
                    playing = null;
                    return;
                }
                from = 0;
                to -= clip.length;
            }
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip) => Console.WriteLine($"[sound] {clip?.name}");

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => Console.WriteLine($"[sound] {clip?.name}");
    }

    public class ParticleSystem : Component
    {
        public void Play() => Console.WriteLine($"[particle] {name} at {transform.position}");
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public Material[] materials = new Material[0];
    }

    public class Camera : Behaviour { }

    public class Sprite : Object { }

    public class Texture : Object { }

    public class GUIStyle { }

    public struct Keyframe
    {
        public float time, value;

        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    /// <summary>Linear between the keys the host gives; no keys give 0.</summary>
    public class AnimationCurve
    {
        private readonly Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) => this.keys = keys;

        public float Evaluate(float time)
        {
            if (keys.Length == 0)
            {
                return 0;
            }
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            for (var i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    var t = (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time);
                    return keys[i - 1].value + (keys[i].value - keys[i - 1].value) * t;
                }
            }
            return keys[keys.Length - 1].value;
        }
    }

    /// <summary>Colours spaced evenly from 0 to 1.</summary>
    public class Gradient
    {
        public Color[] colors = { Color.white };

        internal Color Evaluate(float time)
        {
            if (colors.Length < 2)
            {
                return colors.Length == 0 ? Color.white : colors[0];
            }
            var position = Mathf.Clamp(time, 0, 1) * (colors.Length - 1);
            var index = Math.Min((int)position, colors.Length - 2);
            return Color.Lerp(colors[index], colors[index + 1], position - index);
        }
    }
}
