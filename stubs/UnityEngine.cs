// Stand-in for the Unity engine (not rebuilt): only the members that src/ and example/ call, running
// the scripts as Unity runs them: one loaded scene, frames, coroutines and circle collisions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public string name;
		internal bool destroyed;

		// A destroyed object equals null, as in Unity.
		public static bool operator == (Object a, Object b) {
			return a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals (a, b);
		}
		public static bool operator != (Object a, Object b) { return !(a == b); }
		public static implicit operator bool (Object o) { return o != null; }

		/// <summary>
		/// The original must be a GameObject here; Unity also clones from a component and returns
		/// the copy's matching component.
		/// </summary>
		public static Object Instantiate (Object original, Vector3 position, Quaternion rotation) {
			var map = new Dictionary<object, object> ();
			var clone = ((GameObject)original).Clone (map, null);
			// A reference that points inside the original points inside the clone.
			foreach (var c in map.Values.OfType<Component> ())
				for (var t = c.GetType (); t != typeof (Component); t = t.BaseType)
					foreach (var f in t.GetFields (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (f.GetValue (c) is Object o && map.TryGetValue (o, out var n))
							f.SetValue (c, n);
			clone.name = original.name + "(Clone)";
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			return clone;
		}

		// The object and its children go at the end of the frame.
		public static void Destroy (Object obj) { Engine.doomed.Add ((GameObject)obj); }

		// Active objects, or components of active objects, in the loaded scene.
		public static T[] FindObjectsOfType<T> () where T : Object {
			var live = GameObject.scene.Where (g => g.live).ToList ();
			return live.OfType<T> ().Concat (live.SelectMany (g => g.components.OfType<T> ())).ToArray ();
		}
	}

	public class GameObject : Object {
		internal static List<GameObject> scene = new ();
		internal List<Component> components = new ();
		internal bool active = true, prefab;
		public string tag = "Untagged";
		public Transform transform;

		public GameObject (string name) {
			this.name = name;
			transform = AddComponent<Transform> ();
			scene.Add (this);
		}

		public bool activeSelf { get { return active; } }

		internal bool live {
			get { return active && !destroyed && (transform.parent == null ? !prefab : transform.parent.gameObject.live); }
		}

		public void SetActive (bool value) { active = value; }

		public T GetComponent<T> () { return components.OfType<T> ().FirstOrDefault (); }

		/// <summary>
		/// No Awake or OnEnable is called on the new component here, unlike Unity; Start waits for
		/// the next Engine.Frame.
		/// </summary>
		public T AddComponent<T> () where T : Component, new() {
			var c = new T { gameObject = this };
			components.Add (c);
			return c;
		}

		/// <summary>
		/// A method that no component has is skipped silently here; Unity's default SendMessage
		/// logs an error when nothing receives it.
		/// </summary>
		public void SendMessage (string methodName, object value = null) {
			foreach (var c in components.ToArray ())
				c.Call (methodName, value);
		}

		/// <summary>
		/// Only an exact name matches here; Unity's GameObject.Find also takes a slash-separated
		/// path.
		/// </summary>
		public static GameObject Find (string name) {
			return FindObjectsOfType<GameObject> ().FirstOrDefault (g => g.name == name);
		}

		/// <summary>
		/// An unknown tag gives an empty array here, unlike Unity, which throws for a tag that is
		/// not defined.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag (string tag) {
			return FindObjectsOfType<GameObject> ().Where (g => g.tag == tag).ToArray ();
		}

		internal GameObject Clone (Dictionary<object, object> map, Transform parent) {
			var g = new GameObject (name) { tag = tag, active = active };
			map [this] = g;
			map [transform] = g.transform;
			g.transform.localPosition = transform.localPosition;
			g.transform.localRotation = transform.localRotation;
			g.transform.localScale = transform.localScale;
			g.transform.parent = parent;
			foreach (var c in components.Skip (1)) {
				var n = (Component)c.Clone ();
				n.gameObject = g;
				n.started = false;
				g.components.Add (n);
				map [c] = n;
			}
			foreach (var child in transform.children)
				child.gameObject.Clone (map, g.transform);
			return g;
		}

		/// <summary>
		/// No OnDestroy or OnDisable reaches the components here, unlike Unity.
		/// </summary>
		internal void Kill () {
			destroyed = true;
			scene.Remove (this);
			foreach (var c in components)
				c.destroyed = true;
			foreach (var child in transform.children)
				child.gameObject.Kill ();
		}
	}

	public class Component : Object {
		public GameObject gameObject;
		internal bool started;

		public Transform transform { get { return gameObject.transform; } }
		public string tag { get { return gameObject.tag; } }

		public T GetComponent<T> () { return gameObject.GetComponent<T> (); }
		internal object Clone () { return MemberwiseClone (); }

		// Inactive objects get no calls; an exception is logged and ends the call.
		internal void Call (string methodName, object value = null) {
			var m = GetType ().GetMethod (methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (m != null && gameObject.live)
				Engine.Run (() => m.Invoke (this, m.GetParameters ().Length == 0 ? null : new [] { value }));
		}
	}

	public class Transform : Component {
		public Vector3 localPosition, localScale = new Vector3 (1, 1, 1);
		public Quaternion localRotation = Quaternion.identity;
		internal List<Transform> children = new ();
		Transform parentTransform;

		// Keeps the local position, rotation and scale.
		public Transform parent {
			get { return parentTransform; }
			set {
				parentTransform?.children.Remove (this);
				parentTransform = value;
				value?.children.Add (this);
			}
		}

		public Vector3 position {
			get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
			set { localPosition = parent == null ? value : Quaternion.Inverse (parent.rotation) * (value - parent.position); }
		}

		public Quaternion rotation {
			get { return parent == null ? localRotation : parent.rotation * localRotation; }
			set { localRotation = parent == null ? value : Quaternion.Inverse (parent.rotation) * value; }
		}

		public Vector3 up { get { return rotation * Vector3.up; } }

		public Transform FindChild (string name) { return children.Find (c => c.gameObject.name == name); }
		public Transform GetChild (int index) { return children [index]; }
	}

	public class MonoBehaviour : Component {
		public void StartCoroutine (IEnumerator routine) { Engine.Resume (this, routine); }
		public void StopAllCoroutines () { Engine.routines.RemoveAll (r => r.owner == this); }
	}

	public class WaitForSeconds {
		internal float seconds;

		public WaitForSeconds (float seconds) { this.seconds = seconds; }
	}

	public static class Time {
		/// <summary>
		/// Fixed at 0.02 s per frame here, with FixedUpdate run exactly once per frame; in Unity
		/// deltaTime varies with the frame rate.
		/// </summary>
		public const float deltaTime = 0.02f, fixedDeltaTime = deltaTime;
	}

	public static class Random {
		static System.Random random = new System.Random ();

		public static int Range (int min, int max) { return random.Next (min, max); }
	}

	public static class Mathf {
		public const float Rad2Deg = (float)(180 / Math.PI);

		public static float Atan2 (float y, float x) { return (float)Math.Atan2 (y, x); }
	}

	public struct Vector3 {
		public float x, y, z;
		public static readonly Vector3 left = new Vector3 (-1, 0), up = new Vector3 (0, 1), forward = new Vector3 (0, 0, 1);

		public Vector3 (float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }

		public float magnitude { get { return (float)Math.Sqrt (x * x + y * y + z * z); } }

		public static Vector3 operator + (Vector3 a, Vector3 b) { return new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator - (Vector3 a, Vector3 b) { return new Vector3 (a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator - (Vector3 a) { return new Vector3 (-a.x, -a.y, -a.z); }
		public static Vector3 operator * (Vector3 a, float d) { return new Vector3 (a.x * d, a.y * d, a.z * d); }

		public static Vector3 Cross (Vector3 a, Vector3 b) {
			return new Vector3 (a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		// The direction turns by the angle and the length goes linearly from a to b.
		public static Vector3 Slerp (Vector3 a, Vector3 b, float t) {
			t = Math.Clamp (t, 0, 1);
			float ma = a.magnitude, mb = b.magnitude;
			if (ma == 0 || mb == 0)
				return a + (b - a) * t;
			Vector3 u = a * (1 / ma), v = b * (1 / mb);
			double angle = Math.Atan2 (Cross (u, v).magnitude, u.x * v.x + u.y * v.y + u.z * v.z);
			if (angle < 1e-6 || angle > Math.PI - 1e-6)
				return a + (b - a) * t;
			return (u * (float)Math.Sin ((1 - t) * angle) + v * (float)Math.Sin (t * angle)) * (float)((ma + (mb - ma) * t) / Math.Sin (angle));
		}

		public override string ToString () { return $"({x:F2}, {y:F2}, {z:F2})"; }
	}

	public struct Quaternion {
		public float x, y, z, w;
		public static readonly Quaternion identity = new Quaternion (0, 0, 0, 1);

		public Quaternion (float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		// Degrees; z is turned first, then x, then y.
		public static Quaternion Euler (Vector3 euler) {
			return Axis (new Vector3 (0, 1), euler.y) * Axis (new Vector3 (1, 0), euler.x) * Axis (Vector3.forward, euler.z);
		}

		static Quaternion Axis (Vector3 axis, float degrees) {
			var s = (float)Math.Sin (degrees * Math.PI / 360);
			return new Quaternion (axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos (degrees * Math.PI / 360));
		}

		public Vector3 eulerAngles {
			get {
				return new Vector3 (Degrees (Math.Asin (Math.Clamp (2 * (w * x - y * z), -1, 1))),
					Degrees (Math.Atan2 (2 * (x * z + w * y), 1 - 2 * (x * x + y * y))),
					Degrees (Math.Atan2 (2 * (x * y + w * z), 1 - 2 * (x * x + z * z))));
			}
		}

		static float Degrees (double radians) { return ((float)(radians * 180 / Math.PI) + 360) % 360; }
		public static Quaternion Inverse (Quaternion q) { return new Quaternion (-q.x, -q.y, -q.z, q.w); }

		public static Quaternion operator * (Quaternion a, Quaternion b) {
			return new Quaternion (a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
				a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator * (Quaternion q, Vector3 v) {
			Vector3 u = new Vector3 (q.x, q.y, q.z), t = Vector3.Cross (u, v) * 2;
			return v + t * q.w + Vector3.Cross (u, t);
		}
	}

	public class Camera : Component {
		public static Camera main {
			get { return FindObjectsOfType<Camera> ().FirstOrDefault (c => c.tag == "MainCamera"); }
		}
	}

	public enum ForceMode2D { Force, Impulse }

	/// <summary>
	/// No gravity or drag acts on velocity here, whereas Unity's bodies fall with a gravity scale
	/// of 1 by default.
	/// </summary>
	public class Rigidbody2D : Component {
		public float mass = 1;
		public Vector3 velocity;

		// The force turns with the body's angle about z.
		public void AddRelativeForce (Vector3 force, ForceMode2D mode) {
			var f = Quaternion.Euler (new Vector3 (0, 0, transform.rotation.eulerAngles.z)) * force * (1 / mass);
			velocity += f * (mode == ForceMode2D.Impulse ? 1 : Time.deltaTime);
		}
	}

	public class CircleCollider2D : Component {
		public float radius = 0.5f;
	}

	public class Collision2D {
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
	}

	public struct RaycastHit {
		public Vector3 point;
	}

	public static class Physics {
		// The stand-in has no 3D colliders, so a ray finds nothing.
		public static bool Raycast (Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
	}

	public enum KeyCode { Space = 32 }

	public static class Application {
		public static string loadedLevelName { get; private set; }

		public static void LoadLevel (string name) {
			foreach (var g in GameObject.scene.ToArray ())
				g.Kill ();
			loadedLevelName = name;
			Engine.Scenes [name] ();
		}

		// No browser here: the address is logged.
		public static void OpenURL (string url) { Debug.Log ("OpenURL " + url); }

		/// <summary>
		/// Only OnApplicationQuit is sent; unlike Unity, nothing stops and the objects stay live.
		/// </summary>
		public static void Quit () {
			foreach (var g in Object.FindObjectsOfType<GameObject> ())
				g.SendMessage ("OnApplicationQuit");
		}
	}

	public static class Debug {
		public static void Log (object message) { Console.WriteLine (message); }
	}

	// The host's side, which Unity keeps to itself: the scenes it registers, its prefabs and the frame.
	public static class Engine {
		public static readonly Dictionary<string, Action> Scenes = new ();
		internal static List<GameObject> doomed = new ();
		internal static List<(MonoBehaviour owner, IEnumerator routine, double wake)> routines = new ();
		static HashSet<(CircleCollider2D, CircleCollider2D)> contacts = new ();
		static double now;

		// A prefab is kept out of the scene; Instantiate puts its clones in.
		public static GameObject Prefab (string name) { return new GameObject (name) { prefab = true }; }

		public static void Frame () {
			now += Time.deltaTime;
			var behaviours = Object.FindObjectsOfType<MonoBehaviour> ();
			foreach (var b in behaviours.Where (b => !b.started)) {
				b.started = true;
				b.Call ("Start");
			}
			foreach (var b in behaviours)
				b.Call ("FixedUpdate");
			foreach (var body in Object.FindObjectsOfType<Rigidbody2D> ())
				body.transform.position += body.velocity * Time.deltaTime;
			Collide (Object.FindObjectsOfType<CircleCollider2D> ());
			foreach (var b in behaviours)
				b.Call ("Update");
			var due = routines.FindAll (r => r.wake < now);
			routines.RemoveAll (r => r.wake < now);
			foreach (var r in due.Where (r => r.owner != null))
				Resume (r.owner, r.routine);
			foreach (var g in doomed)
				g.Kill ();
			doomed.Clear ();
		}

		// Circles that meet, one of them on a body, get OnCollisionEnter2D once a contact.
		static void Collide (CircleCollider2D[] colliders) {
			var touching = new HashSet<(CircleCollider2D, CircleCollider2D)> ();
			for (int i = 0; i < colliders.Length; i++)
				for (int j = i + 1; j < colliders.Length; j++) {
					CircleCollider2D a = colliders [i], b = colliders [j];
					var d = a.transform.position - b.transform.position;
					d.z = 0;
					if ((a.GetComponent<Rigidbody2D> () || b.GetComponent<Rigidbody2D> ()) && d.magnitude < a.radius + b.radius
						&& touching.Add ((a, b)) && !contacts.Contains ((a, b))) {
						a.gameObject.SendMessage ("OnCollisionEnter2D", new Collision2D { gameObject = b.gameObject });
						b.gameObject.SendMessage ("OnCollisionEnter2D", new Collision2D { gameObject = a.gameObject });
					}
				}
			contacts = touching;
		}

		// Runs to the next yield: null waits a frame, WaitForSeconds waits game time.
		internal static void Resume (MonoBehaviour owner, IEnumerator routine) {
			Run (() => {
				if (routine.MoveNext ())
					routines.Add ((owner, routine, now + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
			});
		}

		internal static void Run (Action call) {
			try {
				call ();
			} catch (Exception e) {
				Debug.Log ((e as TargetInvocationException)?.InnerException ?? e);
			}
		}
	}
}
