// Stand-in for the Unity engine's value types and built-in components (UnityEngine, UnityEngine.AI,
// UnityEngine.Audio): plain, state only. Audio records what plays and for how long, lights and materials
// keep their values, a NavMeshAgent moves straight toward its destination, Physics.Linecast tests the
// segment against enabled BoxColliders, and an AssetBundle hands out blank placeholders named after
// the asset asked for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 back => new Vector3(0, 0, -1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 right => new Vector3(1, 0, 0);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => MathF.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && this == v;
        public override int GetHashCode() => (x, y, z).GetHashCode();
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        internal static Vector3 Unscale(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
        public static float Angle(Vector3 a, Vector3 b) =>
            MathF.Acos(Math.Clamp(Dot(a.normalized, b.normalized), -1f, 1f)) * Mathf.Rad2Deg;
        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDelta)
        {
            Vector3 d = target - current;
            return d.magnitude <= maxDelta ? target : current + d.normalized * maxDelta;
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float half = angle * Mathf.Deg2Rad / 2f;
            Vector3 n = axis.normalized * MathF.Sin(half);
            return new Quaternion(n.x, n.y, n.z, MathF.Cos(half));
        }

        public static Quaternion Euler(float x, float y, float z) =>
            AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);

        public static Quaternion LookRotation(Vector3 forward)
        {
            Vector3 f = forward.normalized;
            float yaw = MathF.Atan2(f.x, f.z) * Mathf.Rad2Deg;
            float pitch = -MathF.Asin(Math.Clamp(f.y, -1f, 1f)) * Mathf.Rad2Deg;
            return Euler(pitch, yaw, 0f);
        }

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.x, q.y, q.z);
            Vector3 t = 2f * Vector3.Cross(u, v);
            return v + q.w * t + Vector3.Cross(u, t);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color red => new Color(1, 0, 0);
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180f;
        public const float Rad2Deg = 180f / MathF.PI;
        public static float Clamp(float v, float min, float max) => Math.Clamp(v, min, max);
        public static int Clamp(int v, int min, int max) => Math.Clamp(v, min, max);
        public static float Clamp01(float v) => Math.Clamp(v, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float MoveTowards(float current, float target, float maxDelta) =>
            Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
    }

    /// <summary>Seeded and deterministic: the same InitState gives the same draws; neighbouring seeds give unrelated ones.</summary>
    public static class Random
    {
        private static ulong state;
        public static void InitState(int seed) => state = (ulong)seed;

        // SplitMix64
        private static ulong Next()
        {
            ulong z = state += 0x9E3779B97F4A7C15UL;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            return z ^ (z >> 31);
        }

        /// <summary>
        /// The 24 high bits divided by 2^24 never reach 1, so this value and Range(float) never
        /// give their upper end, unlike Unity, where both ends are included.
        /// </summary>
        public static float value => (Next() >> 40) / 16777216f;
        public static float Range(float min, float max) => min + (max - min) * value;
        public static int Range(int min, int max) => max <= min ? min : min + (int)(Next() % (ulong)(max - min));
        public static Vector3 insideUnitSphere => new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)).normalized * value;
    }

    public static class Physics
    {
        /// <summary>True where the segment crosses an enabled BoxCollider (axis-aligned, at its world position).</summary>
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = -1) =>
            Object.FindObjectsOfType<BoxCollider>().Any(b => b.enabled && b.Crosses(start, end));
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal bool Crosses(Vector3 a, Vector3 b)
        {
            Vector3 half = Vector3.Scale(size, transform.lossyScale) / 2f, c = transform.position + center;
            float enter = 0f, exit = 1f;
            float[] from = { a.x - c.x, a.y - c.y, a.z - c.z }, delta = { b.x - a.x, b.y - a.y, b.z - a.z }, ext = { half.x, half.y, half.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(delta[i]) < 1e-6f) { if (Math.Abs(from[i]) > ext[i]) return false; continue; }
                float t1 = (-ext[i] - from[i]) / delta[i], t2 = (ext[i] - from[i]) / delta[i];
                enter = Math.Max(enter, Math.Min(t1, t2));
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            return enter <= exit;
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public Vector3 velocity;
        /// <summary>
        /// Adds the force to velocity at once, as Unity's ForceMode.VelocityChange would; Unity's
        /// default ForceMode.Force scales it by the fixed time step and divides by mass.
        /// </summary>
        public void AddForce(Vector3 force) => velocity += force;
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public class Camera : Behaviour { }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public float speed = 1f;
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
        }
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        /// <summary>
        /// A plain array of shared materials here; in Unity, reading materials makes per-renderer
        /// copies, so a change through it affects only that renderer.
        /// </summary>
        public Material[] materials = new Material[0];
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class RectTransform : Component { }
    public class CanvasRenderer : Component { }

    public class AudioClip : Object
    {
        /// <summary>A blank clip: silent, one second long.</summary>
        public float length = 1f;
    }

    public enum AudioSourceCurveType { CustomRolloff }

    public class AnimationCurve
    {
        /// <summary>
        /// Keys are discarded here; Unity adds them to the curve and returns the new key's index.
        /// </summary>
        public void AddKey(float time, float value) { }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, spatialBlend, maxDistance = 500f, time;
        public bool loop, playOnAwake = true, bypassEffects, bypassListenerEffects, bypassReverbZones;
        public AudioMixerGroup outputAudioMixerGroup;
        /// <summary>Every clip this source has played, in order.</summary>
        public readonly List<AudioClip> played = new List<AudioClip>();
        private float playingUntil = -1f;
        private bool looping;

        public bool isPlaying => isActiveAndEnabled && (looping || Time.time < playingUntil);

        /// <summary>
        /// Records the clip even on a disabled or inactive source, which Unity refuses to play,
        /// though isPlaying still reads false for it.
        /// </summary>
        public void Play()
        {
            if (!clip) return;
            played.Add(clip);
            looping = loop;
            playingUntil = Time.time + clip.length - time;
        }

        public void PlayOneShot(AudioClip oneShot)
        {
            if (!oneShot) return;
            played.Add(oneShot);
            playingUntil = Math.Max(playingUntil, Time.time + oneShot.length);
        }

        public void Stop()
        {
            looping = false;
            playingUntil = -1f;
        }

        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) { }
    }

    public class AssetBundle : Object
    {
        private readonly Dictionary<(string, Type), Object> assets = new Dictionary<(string, Type), Object>();

        /// <summary>
        /// Only checks that the file exists; Unity reads the bundle and also gives null for a file
        /// that is not a valid bundle.
        /// </summary>
        public static AssetBundle LoadFromFile(string path) =>
            File.Exists(path) ? new AssetBundle { name = Path.GetFileName(path) } : null;

        /// <summary>The art is missing: each asset is a blank placeholder named after it, the same one for the same path.</summary>
        public T LoadAsset<T>(string path) where T : Object
        {
            // Never gives null here; Unity's LoadAsset gives null for a name the bundle does not
            // hold.
            if (!assets.TryGetValue((path, typeof(T)), out Object asset))
            {
                string assetName = Path.GetFileNameWithoutExtension(path);
                asset = typeof(T) == typeof(GameObject) ? Engine.Prefab(assetName) : (Object)Activator.CreateInstance(typeof(T));
                asset.name = assetName;
                assets[(path, typeof(T))] = asset;
            }
            return (T)asset;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, AudioMixerGroup> groups = new Dictionary<string, AudioMixerGroup>();
        /// <summary>
        /// Always true, creating the name if new; Unity gives false and changes nothing for a name
        /// that is not an exposed parameter.
        /// </summary>
        public bool SetFloat(string name, float value) { floats[name] = value; return true; }
        public bool GetFloat(string name, out float value) => floats.TryGetValue(name, out value);
        public AudioMixerGroup[] FindMatchingGroups(string path)
        {
            if (!groups.TryGetValue(path, out AudioMixerGroup group)) groups[path] = group = new AudioMixerGroup { name = path };
            return new[] { group };
        }
    }
}

namespace UnityEngine.AI
{
    public class NavMeshPath { }
    public struct NavMeshHit { }
    public class NavMeshObstacle : Behaviour { }

    /// <summary>Moves straight toward its destination at speed each frame.</summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f, acceleration = 8f, angularSpeed = 120f;
        public Vector3 velocity;
        public Vector3 destination;
        private bool hasDestination;

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            hasDestination = true;
            return true;
        }

        public bool Warp(Vector3 position)
        {
            transform.position = position;
            hasDestination = false;
            return true;
        }

        /// <summary>
        /// Leaves path untouched and always reports success; Unity fills path and returns false
        /// when no path can be found.
        /// </summary>
        public bool CalculatePath(Vector3 target, NavMeshPath path) => true;

        private void Update()
        {
            Vector3 from = transform.position;
            if (hasDestination) transform.position = Vector3.MoveTowards(from, destination, speed * Time.deltaTime);
            velocity = (transform.position - from) / Time.deltaTime;
        }
    }
}
