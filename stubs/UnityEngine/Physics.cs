// Stand-in for Unity's physics, audio, animation and particle types (no Unity code): they hold their
// values; nothing is heard or drawn. AudioSource.isPlaying is true from Play until the clip's length
// has passed. Simulated: triggers, from the world bounds of colliders (Physics.Step, each frame after
// LateUpdate), the fall of a Rigidbody under gravity (Physics.Fall, just before), and Animation's time
// and clip events. Not simulated: no other force moves a Rigidbody, solid colliders never collide (no
// OnCollision messages), raycasts and sweeps hit nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	[Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }
	[Flags] public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }
	public enum ForceMode { Force, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
	public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

	public class Collider : Component {
		bool _enabled = true;
		public bool enabled { get { return _enabled; } set { _enabled = value; } }
		public bool isTrigger;
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
		public virtual Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
		public PhysicMaterial material, sharedMaterial;
		public bool Raycast(Ray ray, out RaycastHit hit, float distance) { hit = new RaycastHit(); return false; }
	}
	public class BoxCollider : Collider {
		public Vector3 center, size = Vector3.one;
		/// <summary>
		/// The box is scaled by lossyScale but rotation is ignored, so a turned box keeps its
		/// unrotated extents; Unity's Collider.bounds is the world-space box around the rotated
		/// collider.
		/// </summary>
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale)); } }
	}
	public class SphereCollider : Collider {
		public Vector3 center;
		public float radius = 0.5f;
		/// <summary>
		/// Only lossyScale.x scales the radius here; Unity scales a sphere collider's radius by the
		/// largest absolute axis of the scale.
		/// </summary>
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.one * 2f * radius * transform.lossyScale.x); } }
	}
	public class CapsuleCollider : Collider {
		public Vector3 center;
		public float radius = 0.5f, height = 2f;
		public int direction = 1;
		public override Bounds bounds {
			get {
				Vector3 size = Vector3.one * 2f * radius;
				size[direction] = Mathf.Max(height, 2f * radius);
				return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale));
			}
		}
	}
	public class PhysicMaterial : Object {}

	public class Rigidbody : Component {
		public Vector3 velocity;
		public float mass = 1f, drag, angularDrag = 0.05f;
		public bool useGravity = true, isKinematic, freezeRotation, detectCollisions = true;
		public RigidbodyConstraints constraints;
		public RigidbodyInterpolation interpolation;
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
		/// <summary>
		/// The velocity changes at once, using Time.deltaTime; Unity applies forces at the next
		/// physics step over the fixed timestep. ForceMode.Acceleration also falls into the last
		/// branch and is divided by mass, whereas Unity ignores mass for Acceleration. Example:
		/// mass 2, Acceleration (0, 10, 0), deltaTime 0.1 adds (0, 0.5, 0) here but (0, 1, 0) in
		/// Unity.
		/// </summary>
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { velocity += mode == ForceMode.Impulse || mode == ForceMode.VelocityChange ? force / (mode == ForceMode.Impulse ? mass : 1f) : force * Time.deltaTime / mass; }
		public void AddForce(float x, float y, float z) { AddForce(new Vector3(x, y, z)); }
		public RaycastHit[] SweepTestAll(Vector3 direction) { return new RaycastHit[0]; }
		public RaycastHit[] SweepTestAll(Vector3 direction, float distance) { return new RaycastHit[0]; }
	}

	public struct RaycastHit {
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
	}

	public class Collision {
		public Collider collider;
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
	}

	public static class Physics {
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		public static bool Raycast(Ray ray, out RaycastHit hit) { hit = new RaycastHit(); return false; }
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int layerMask = -1) { hit = new RaycastHit(); return false; }
		public static bool Raycast(Vector3 origin, Vector3 direction, float distance = Mathf.Infinity, int layerMask = -1) { return false; }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance = Mathf.Infinity, int layerMask = -1) { hit = new RaycastHit(); return false; }

		// Each active Rigidbody that is not kinematic and uses gravity gains gravity's velocity and is
		// moved by its velocity, except along a position axis its constraints freeze.
		internal static void Fall() {
			// This steps once per frame with Time.deltaTime and never reads drag; Unity integrates
			// gravity at the fixed timestep and slows a body by its drag.
			foreach (Rigidbody body in Active<Rigidbody>().Where(b => b.useGravity && !b.isKinematic).ToArray()) {
				Vector3 v = body.velocity + gravity * Time.deltaTime;
				for (int axis = 0; axis < 3; axis++)
					if (((int)body.constraints & (int)RigidbodyConstraints.FreezePositionX << axis) != 0) v[axis] = 0f;
				body.velocity = v;
				body.position += v * Time.deltaTime;
			}
		}

		// The live components of a type on active objects.
		static IEnumerable<T> Active<T>() where T : Component { return Scene.Live().Where(g => g.activeInHierarchy).SelectMany(g => g.Live().OfType<T>()); }

		// The pairs of colliders that overlapped at the last step.
		static HashSet<Tuple<Collider, Collider>> _touching = new HashSet<Tuple<Collider, Collider>>();

		// Pairs the enabled colliders of active objects where one is a trigger and one has a Rigidbody
		// (not the same one), and sends OnTriggerEnter, Stay and Exit as their bounds start to
		// overlap, go on overlapping and part. A pair that lost a collider is forgotten silently.
		internal static void Step() {
			Collider[] all = Active<Collider>().Where(c => c.enabled).ToArray();
			Bounds[] bounds = all.Select(c => c.bounds).ToArray();
			Rigidbody[] bodies = all.Select(c => c.attachedRigidbody).ToArray();
			HashSet<Tuple<Collider, Collider>> now = new HashSet<Tuple<Collider, Collider>>();
			for (int i = 0; i < all.Length; i++)
				for (int j = i + 1; j < all.Length; j++)
					if ((all[i].isTrigger || all[j].isTrigger) && (bodies[i] != null || bodies[j] != null) && bodies[i] != bodies[j] && bounds[i].Intersects(bounds[j]))
						now.Add(Tuple.Create(all[i], all[j]));
			HashSet<Collider> live = new HashSet<Collider>(all);
			foreach (var pair in _touching.Where(p => !now.Contains(p) && live.Contains(p.Item1) && live.Contains(p.Item2)).ToArray()) Send(pair, "OnTriggerExit");
			foreach (var pair in now) Send(pair, _touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
			_touching = now;
		}
		static void Send(Tuple<Collider, Collider> pair, string message) {
			Send(pair.Item1, pair.Item2, message);
			Send(pair.Item2, pair.Item1, message);
		}
		// To the collider's object, and to its Rigidbody's object where that is another one.
		static void Send(Collider to, Collider other, string message) {
			if (!to || !other || !to.enabled || !to.gameObject.activeInHierarchy) return;
			to.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
			Rigidbody body = to.attachedRigidbody;
			if (body != null && body.gameObject != to.gameObject) body.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
		}
	}

	public enum AudioRolloffMode { Logarithmic, Linear, Custom }

	public class AudioClip : Object {
		public float length;
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1f, pitch = 1f, minDistance = 1f, maxDistance = 500f, panLevel = 1f, pan, dopplerLevel = 1f;
		public bool loop, mute, playOnAwake = true, ignoreListenerVolume, ignoreListenerPause, bypassEffects;
		public int priority = 128;
		public AudioRolloffMode rolloffMode;
		float _startedAt = -1f, _pausedTime = -1f;
		public float time {
			get { return _startedAt < 0f ? 0f : _pausedTime >= 0f ? _pausedTime : Elapsed(); }
			set { if (_startedAt >= 0f) _startedAt = Time.unscaledTime - value; }
		}
		/// <summary>
		/// Elapsed time ignores pitch; in Unity pitch scales playback speed, so the time and the
		/// moment isPlaying turns false move with it.
		/// </summary>
		float Elapsed() { float t = Time.unscaledTime - _startedAt; return loop && clip != null && clip.length > 0f ? t % clip.length : t; }
		public bool isPlaying {
			get {
				if (_startedAt < 0f || _pausedTime >= 0f || clip == null) return false;
				return loop || Time.unscaledTime - _startedAt < clip.length;
			}
		}
		public void Play() { _startedAt = Time.unscaledTime; _pausedTime = -1f; }
		/// <summary>
		/// delay is ignored and playback starts now; Unity first waits that many samples, counted
		/// at 44100 Hz.
		/// </summary>
		public void Play(ulong delay) { Play(); }
		public void Stop() { _startedAt = -1f; _pausedTime = -1f; }
		public void Pause() { if (isPlaying) _pausedTime = time; }
	}

	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public class AnimationClip : Object {
		public float length = 1f, frameRate = 60f;
		public WrapMode wrapMode;
		public AnimationEvent[] events = new AnimationEvent[0];
	}
	public class AnimationEvent {
		public float time;
		public string functionName;
	}
	public class AnimationState {
		public AnimationClip clip;
		public string name;
		public float speed = 1f, time, weight = 1f;
		public bool enabled;
		public WrapMode wrapMode;
		public int layer;
		public float length { get { return clip != null ? clip.length : 0f; } }
		public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
	}

	// Holds its clips and plays one in time while enabled (Step, each frame between Update and
	// LateUpdate): the clip's events are sent as their time passes; at its end a clip that loops
	// wraps, one that does not stops. Sample does nothing (nothing is drawn).
	public class Animation : Behaviour, IEnumerable {
		public AnimationClip clip;
		public AnimationClip[] clips = new AnimationClip[0];
		public WrapMode wrapMode;
		readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();
		string _playing;
		public AnimationState this[string name] { get { return State(name); } }
		AnimationState State(string name) {
			AnimationState s;
			if (!_states.TryGetValue(name, out s)) {
				AnimationClip c = clips.Concat(new[] { clip }).FirstOrDefault(x => x != null && x.name == name);
				if (c == null) return null;
				_states[name] = s = new AnimationState { name = name, clip = c, wrapMode = c.wrapMode };
			}
			return s;
		}
		public bool isPlaying { get { return _playing != null; } }
		public bool IsPlaying(string name) { return _playing == name; }
		public bool Play() { return clip != null && Play(clip.name); }
		public bool Play(string name) { AnimationState s = State(name); if (s == null) return false; _playing = name; s.enabled = true; return true; }
		/// <summary>
		/// mode is ignored: one clip plays at a time here, so any Play stops advancing the previous
		/// clip whatever its layer, while Unity's StopSameLayer leaves clips on other layers
		/// playing.
		/// </summary>
		public bool Play(string name, PlayMode mode) { return Play(name); }
		public void Stop() { if (_playing != null) Stop(_playing); }
		public void Stop(string name) { if (_playing != name) return; _playing = null; State(name).time = 0f; }
		public void Rewind() { foreach (AnimationState s in _states.Values) s.time = 0f; }
		public void Rewind(string name) { AnimationState s = State(name); if (s != null) s.time = 0f; }
		public void Sample() {}
		public IEnumerator GetEnumerator() { return clips.Where(c => c != null).Select(c => State(c.name)).ToArray().GetEnumerator(); }

		internal void Step() {
			AnimationState s = _playing != null ? State(_playing) : null;
			if (s == null) return;
			float from = s.time, to = from + Time.deltaTime * s.speed;
			// Only WrapMode.Loop wraps; PingPong and ClampForever end like Once, with time reset
			// to 0 and the clip stopped, while Unity plays PingPong back and forth and holds
			// ClampForever on its last frame while still playing.
			bool ends = to >= s.length, loops = (s.wrapMode == WrapMode.Default ? wrapMode : s.wrapMode) == WrapMode.Loop;
			s.time = !ends ? to : loops && s.length > 0f ? to - s.length : 0f;
			if (ends && !loops) _playing = null;
			foreach (AnimationEvent e in s.clip.events)
				if (e.time >= from && (e.time < to || ends) || ends && loops && e.time < s.time) SendMessage(e.functionName);
		}
	}

	public class ParticleSystem : Component {
		public struct Particle { public Vector3 position, velocity; public float lifetime, startLifetime, size, rotation; public Color32 color; }
		public bool loop = true, playOnAwake = true;
		public float duration = 5f, startDelay, startLifetime = 5f, startSpeed = 5f, startSize = 1f, playbackSpeed = 1f, emissionRate = 10f, time;
		public bool enableEmission = true;
		bool _playing;
		Particle[] _particles = new Particle[0];
		public int particleCount { get { return _particles.Length; } }
		public bool isPlaying { get { return _playing; } }
		/// <summary>
		/// Play only sets the flag: no particles are emitted and time never advances, so
		/// particleCount changes only through SetParticles and Clear, unlike Unity, which emits at
		/// emissionRate while playing.
		/// </summary>
		public void Play() { _playing = true; }
		/// <summary>
		/// withChildren is ignored here and in Stop(bool); when it is true Unity also plays or
		/// stops the particle systems on child objects.
		/// </summary>
		public void Play(bool withChildren) { _playing = true; }
		public void Stop() { _playing = false; }
		public void Stop(bool withChildren) { _playing = false; }
		public void Pause() { _playing = false; }
		public void Clear() { _particles = new Particle[0]; }
		public int GetParticles(Particle[] particles) { int n = Math.Min(particles.Length, _particles.Length); Array.Copy(_particles, particles, n); return n; }
		public void SetParticles(Particle[] particles, int size) { _particles = particles.Take(size).ToArray(); }
	}
}
