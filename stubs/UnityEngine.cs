// Stand-in for the Unity engine: the classes and members that the game's scripts call, and the host's
// loop that runs them. Not an engine: nothing is drawn, simulated or heard.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public virtual string name { get; set; }
		internal bool dead;
		internal virtual bool Alive => !dead;
		public static implicit operator bool(Object obj) => obj != null && obj.Alive;

		public static Object Instantiate(Object original) {
			var source = original as GameObject ?? ((Component)original).gameObject;
			var clone = (GameObject)source.MemberwiseClone();
			clone.name = source.name + "(Clone)";
			clone.prefab = false;
			// Only the object and its components are copied, so the clone has no children; Unity's
			// Instantiate copies the whole hierarchy.
			clone.components = source.components.Select(c => {
				var copy = (Component)c.MemberwiseClone();
				copy.gameObject = clone;
				if (copy is MonoBehaviour behaviour) behaviour.awoken = behaviour.started = false;
				return copy;
			}).ToList();
			GameObject.all.Add(clone);
			clone.Wake();
			return original is GameObject ? clone : clone.components[source.components.IndexOf((Component)original)];
		}
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			var clone = Instantiate(original);
			var transform = (clone as GameObject ?? ((Component)clone).gameObject).transform;
			transform.position = position;
			transform.rotation = rotation;
			return clone;
		}
		public static void Destroy(Object obj) {
			if (!obj) return;
			// Destroyed at once, so it is gone within the same frame; Unity delays the destruction
			// until after the current Update loop.
			obj.dead = true;
			if (obj is GameObject gameObject) {
				GameObject.all.Remove(gameObject);
				foreach (var child in gameObject.transform.Children()) Destroy(child.gameObject);
			} else {
				((Component)obj).gameObject.components.Remove((Component)obj);
			}
		}
	}

	public class GameObject : Object {
		internal static List<GameObject> all = new List<GameObject>();
		internal List<Component> components = new List<Component>();
		bool active = true;
		// A prefab stays out of the scene until it is cloned.
		public bool prefab;

		public GameObject(string name) {
			this.name = name;
			AddComponent<Transform>();
			all.Add(this);
		}
		public Transform transform => (Transform)components[0];
		public Collider2D collider2D => GetComponent<Collider2D>();
		public bool activeSelf => active;
		public bool activeInHierarchy => active && (!transform.parent || transform.parent.gameObject.activeInHierarchy);
		internal bool InScene => this && !prefab && activeInHierarchy;

		public void SetActive(bool value) {
			active = value;
			if (value) Wake();
		}
		public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
		public T AddComponent<T>() where T : Component, new() {
			var component = new T { gameObject = this };
			components.Add(component);
			return component;
		}
		public static GameObject Find(string name) => all.FirstOrDefault(g => g.InScene && g.name == name);

		// Awake runs once, when the behaviour's object is first active in the scene.
		internal void Wake() {
			if (!InScene) return;
			foreach (var behaviour in components.OfType<MonoBehaviour>().Where(b => !b.awoken).ToList()) {
				behaviour.awoken = true;
				behaviour.Call("Awake");
			}
			foreach (var child in transform.Children()) child.gameObject.Wake();
		}
		internal static List<MonoBehaviour> Behaviours() => all.Where(g => g.InScene).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		internal override bool Alive => !dead && gameObject;
		public Transform transform => gameObject.transform;
		public Collider2D collider2D => gameObject.collider2D;
		public Renderer renderer => GetComponent<Renderer>();
		public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
	}

	public class Transform : Component {
		Transform parentTransform;
		public Vector3 localPosition;
		public Quaternion localRotation;

		// Setting the parent keeps the world position and rotation.
		public Transform parent {
			get => parentTransform;
			set {
				var p = position;
				var r = rotation;
				parentTransform = value;
				position = p;
				rotation = r;
			}
		}
		public Vector3 position {
			// Adds the parent's position alone; Unity also applies the parent's rotation and
			// scale.
			get => parent ? parent.position + localPosition : localPosition;
			set => localPosition = parent ? value - parent.position : value;
		}
		public Quaternion rotation {
			// Adds Euler angles instead of combining rotations as Unity does, so it agrees with
			// Unity only when both turn about the same single axis.
			get => parent ? Quaternion.Euler(parent.rotation.eulerAngles + localRotation.eulerAngles) : localRotation;
			set => localRotation = parent ? Quaternion.Euler(value.eulerAngles - parent.rotation.eulerAngles) : value;
		}
		public void Translate(Vector3 translation) {
			position += translation;
		}
		public Transform FindChild(string name) => Children().FirstOrDefault(t => t.name == name);
		internal List<Transform> Children() => GameObject.all.Where(g => g.transform.parent == this).Select(g => g.transform).ToList();
	}

	public class MonoBehaviour : Component {
		internal bool awoken, started;
		static List<(MonoBehaviour owner, IEnumerator routine, float at, int frame)> routines = new List<(MonoBehaviour, IEnumerator, float, int)>();

		internal object Call(string method) => GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
		// Start runs before the behaviour's first Update.
		internal void Begin() {
			if (started) return;
			started = true;
			Call("Start");
		}
		// The coroutine runs at once up to its first yield.
		public void StartCoroutine(IEnumerator routine) {
			// Only WaitForSeconds sets a delay; any other yielded value, a nested IEnumerator
			// included, waits one frame, while Unity waits for a yielded coroutine to finish.
			if (routine.MoveNext()) routines.Add((this, routine, Time.time + ((routine.Current as WaitForSeconds)?.seconds ?? 0), Time.frameCount));
		}
		// By name, the coroutine is found by its iterator's generated class, <Name>d__N.
		public void StartCoroutine(string method) => StartCoroutine((IEnumerator)Call(method));
		public void StopCoroutine(string method) => routines.RemoveAll(r => r.owner == this && r.routine.GetType().Name.StartsWith("<" + method + ">"));
		// Resumes each coroutine whose wait is over; one whose behaviour is gone ends.
		internal static void Resume() {
			foreach (var r in routines.ToList()) {
				if (r.owner && (r.frame == Time.frameCount || Time.time < r.at)) continue;
				routines.Remove(r);
				if (r.owner) r.owner.StartCoroutine(r.routine);
			}
		}
	}

	public class Camera : Component {
		public Color backgroundColor;
		/// <summary>
		/// The first in-scene Camera; Unity's Camera.main is the first enabled camera tagged
		/// MainCamera.
		/// </summary>
		public static Camera main => GameObject.all.Where(g => g.InScene).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c);
	}
	public class Renderer : Component {
		public bool enabled = true;
	}
	public class Collider2D : Component {
		public bool isTrigger;
	}
	public class ParticleSystem : Component {
		public bool isPlaying;
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}
	public class AudioClip : Object {
	}
	public class AudioSource : Component {
		public AudioClip clip;
		public float volume = 1;
		public bool loop, isPlaying;
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		/// <summary>
		/// Does nothing here; Unity plays the clip once, scaled by volumeScale, without replacing
		/// the source's clip.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale) {
		}
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}
		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 left => new Vector3(-1, 0, 0);
		public static Vector3 right => new Vector3(1, 0, 0);
		public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public override string ToString() => FormattableString.Invariant($"({x:0.##}, {y:0.##}, {z:0.##})");
	}
	// A rotation kept as its Euler angles.
	public struct Quaternion {
		public Vector3 eulerAngles;
		public static Quaternion identity => new Quaternion();
		public static Quaternion Euler(Vector3 euler) => new Quaternion { eulerAngles = euler };
	}
	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1) {
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
		public static Color white => new Color(1, 1, 1);
		public static Color black => new Color(0, 0, 0);
		public override string ToString() => FormattableString.Invariant($"RGBA({r:0.##}, {g:0.##}, {b:0.##}, {a:0.##})");
	}

	public class WaitForSeconds {
		internal float seconds;
		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}
	public static class Random {
		static System.Random random = new System.Random();
		public static int Range(int min, int max) => random.Next(min, max);
		public static int RandomRange(int min, int max) => Range(min, max);
	}
	public static class Time {
		// A frame of 1/64 s keeps game time exact in floats.
		public static float deltaTime = 1f / 64;
		public static int frameCount;
		public static float time => frameCount * deltaTime;
	}
	public static class Physics2D {
		/// <summary>
		/// Ignores its arguments; Unity stops collisions between the two layers.
		/// </summary>
		public static void IgnoreLayerCollision(int layer1, int layer2) {
		}
	}

	public static class Application {
		// What the host builds for each level.
		public static Dictionary<int, Action> levels = new Dictionary<int, Action>();
		// Stand-ins that run once a frame, as HOTween, join here.
		public static event Action frame;
		static int levelToLoad = -1;

		public static void LoadLevel(int level) {
			levelToLoad = level;
		}
		// The host's loop: advances game time frame by frame.
		public static void Advance(float seconds) {
			for (int n = (int)Math.Round(seconds / Time.deltaTime); n > 0; n--) {
				Time.frameCount++;
				foreach (var behaviour in GameObject.Behaviours()) {
					if (!behaviour) continue;
					behaviour.Begin();
					behaviour.Call("Update");
				}
				frame?.Invoke();
				MonoBehaviour.Resume();
				if (levelToLoad >= 0) Load();
			}
		}
		// At the end of the frame the scene is destroyed and built anew; all its Awakes come before its Starts.
		static void Load() {
			foreach (var g in GameObject.all.Where(g => !g.prefab).ToList()) Object.Destroy(g);
			levels[levelToLoad]();
			levelToLoad = -1;
			foreach (var g in GameObject.all.ToList()) g.Wake();
			foreach (var behaviour in GameObject.Behaviours()) behaviour.Begin();
		}
	}
}
