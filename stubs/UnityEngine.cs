// Stand-in for the Unity engine (UnityEngine): not the engine, only the members the game's scripts call,
// plus Host, with which the example and the tests do the engine's part: clear the scene and run frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Web;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;
		public static Vector2 zero = new Vector2 (0, 0);
		public Vector2 (float x, float y) { this.x = x; this.y = y; }
	}

	public struct Vector3
	{
		public float x, y, z;
		public static Vector3 zero = new Vector3 (0, 0, 0);
		public static Vector3 one = new Vector3 (1, 1, 1);
		public Vector3 (float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
	}

	public struct Color
	{
		public float r, g, b, a;
		public static Color white = new Color (1, 1, 1);
		public Color (float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	public struct Bounds
	{
		public Vector3 size;
	}

	public static class Mathf
	{
		public static int Min (int a, int b) { return Math.Min (a, b); }
		public static float Clamp (float value, float min, float max) { return Math.Clamp (value, min, max); }
	}

	public static class Debug
	{
		public static void Log (object message) { Console.WriteLine (message); }
	}

	// The device's screen.
	public static class Screen
	{
		/// <summary>
		/// These are plain writable fields set by the host, unlike Unity, where Screen.width and
		/// Screen.height are read-only and come from the display.
		/// </summary>
		public static int width = 480, height = 320;
	}

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		/// <summary>
		/// This is writable so the host can switch the network, unlike Unity, where
		/// internetReachability is read-only and reported by the device.
		/// </summary>
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		// No browser here: the address is logged.
		public static void OpenURL (string url) { Debug.Log ("OpenURL " + url); }
	}

	public class Object
	{
		internal bool destroyed;
		public virtual string name { get; set; }

		public static implicit operator bool (Object o) { return o != null && !o.destroyed; }

		// Calls a method by name whatever its access, as the engine does; Missing.Value when there is none.
		internal static object Call (object target, string method, object arg = null)
		{
			MethodInfo m = target.GetType ().GetMethod (method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (m == null) {
				return Missing.Value;
			}
			try {
				return m.Invoke (target, m.GetParameters ().Length == 0 ? null : new object[] { arg });
			} catch (TargetInvocationException e) {
				Debug.Log (e.InnerException);
				return null;
			}
		}

		internal virtual void Kill () { destroyed = true; }

		public static Object FindObjectOfType (Type type)
		{
			return GameObject.all.Where (go => go.activeSelf).SelectMany (go => go.components).FirstOrDefault (type.IsInstanceOfType);
		}

		public static void Destroy (Object obj, float delay = 0f) { Host.doomed.Add (new KeyValuePair<double, Object> (Host.time + delay, obj)); }

		public static void DestroyImmediate (Object obj) { obj.Kill (); }

		// A copy of a GameObject and its children, fields pointing inside the original pointing inside the copy; active and awoken.
		public static Object Instantiate (Object original)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object> ();
			// The copy keeps the original's name and is activated even when the original is
			// inactive, unlike Unity, which appends (Clone) to the name and keeps the original's
			// active state; only public fields are copied, whereas Unity also copies serialized
			// private ones.
			GameObject copy = Copy ((GameObject)original, null, map);
			foreach (KeyValuePair<Object, Object> pair in map) {
				if (pair.Value is Component && !(pair.Value is Transform)) {
					foreach (FieldInfo f in pair.Key.GetType ().GetFields (BindingFlags.Instance | BindingFlags.Public)) {
						object value = f.GetValue (pair.Key);
						Object inside;
						f.SetValue (pair.Value, value is Object && map.TryGetValue ((Object)value, out inside) ? inside : value);
					}
				}
			}
			copy.SetActiveRecursively (true);
			return copy;
		}

		static GameObject Copy (GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject (src.name);
			map [src] = go;
			map [src.transform] = go.transform;
			go.transform.position = src.transform.position;
			go.transform.localScale = src.transform.localScale;
			go.transform.parent = parent;
			foreach (Component c in src.components.Where (c => !(c is Transform))) {
				Component n = (Component)Activator.CreateInstance (c.GetType ());
				n.gameObject = go;
				go.components.Add (n);
				map [c] = n;
			}
			foreach (Transform child in src.transform.children) {
				Copy (child.gameObject, go.transform, map);
			}
			return go;
		}
	}

	// Begins inactive; a prefab is a GameObject never activated.
	public class GameObject : Object
	{
		internal static List<GameObject> all = new List<GameObject> ();
		internal List<Component> components = new List<Component> ();
		public Transform transform;
		bool active;

		public GameObject (string name)
		{
			this.name = name;
			transform = AddComponent<Transform> ();
			all.Add (this);
		}

		public bool activeSelf { get { return active; } }

		public T AddComponent<T> () where T : Component, new()
		{
			T c = new T ();
			c.gameObject = this;
			components.Add (c);
			return c;
		}

		public T GetComponent<T> () { return components.OfType<T> ().FirstOrDefault (); }

		public T GetComponentInChildren<T> () { return GetComponentsInChildren<T> ().FirstOrDefault (); }

		public T[] GetComponentsInChildren<T> ()
		{
			// Inactive objects are included, unlike Unity, whose GetComponentsInChildren without
			// includeInactive leaves them out.
			return components.OfType<T> ().Concat (transform.children.SelectMany (t => t.gameObject.GetComponentsInChildren<T> ())).ToArray ();
		}

		public void SendMessage (string method)
		{
			bool received = false;
			foreach (Component c in components.ToArray ()) {
				received |= Call (c, method) != Missing.Value;
			}
			if (!received) {
				Debug.Log ("SendMessage " + method + " has no receiver!");
			}
		}

		// Activating calls Awake on every component of the tree that has not had it.
		public void SetActiveRecursively (bool state)
		{
			foreach (Transform t in GetComponentsInChildren<Transform> ()) {
				t.gameObject.active = state;
			}
			foreach (Component c in state ? GetComponentsInChildren<Component> () : new Component[0]) {
				if (!c.awoken) {
					c.awoken = true;
					Call (c, "Awake");
				}
			}
		}

		internal override void Kill ()
		{
			base.Kill ();
			foreach (Component c in components.ToArray ()) {
				c.Kill ();
			}
			foreach (Transform child in transform.children.ToArray ()) {
				child.gameObject.Kill ();
			}
			transform.parent = null;
			all.Remove (this);
		}
	}

	public class Component : Object
	{
		internal bool awoken, started;
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T> () { return gameObject.GetComponent<T> (); }
		public T GetComponentInChildren<T> () { return gameObject.GetComponentInChildren<T> (); }
		public T[] GetComponentsInChildren<T> () { return gameObject.GetComponentsInChildren<T> (); }

		internal override void Kill ()
		{
			base.Kill ();
			gameObject.components.Remove (this);
		}
	}

	// No rotation here, and a child keeps its own position: positions are in world units.
	public class Transform : Component
	{
		public Vector3 position;
		public Vector3 localScale = Vector3.one;
		internal List<Transform> children = new List<Transform> ();
		Transform _parent;

		public Transform parent {
			get { return _parent; }
			set {
				if (_parent != null) {
					_parent.children.Remove (this);
				}
				if ((_parent = value) != null) {
					value.children.Add (this);
				}
			}
		}

		public void Translate (float x, float y, float z)
		{
			position = new Vector3 (position.x + x, position.y + y, position.z + z);
		}
	}

	public class MonoBehaviour : Component
	{
		public Camera camera { get { return GetComponent<Camera> (); } }

		public Coroutine StartCoroutine (IEnumerator routine) { return Host.Run (this, null, routine); }

		public Coroutine StartCoroutine (string methodName, object value = null)
		{
			return Host.Run (this, methodName, (IEnumerator)Call (this, methodName, value));
		}

		public void StopCoroutine (string methodName)
		{
			foreach (Coroutine r in Host.routines.Where (r => r.owner == this && r.name == methodName)) {
				r.done = true;
			}
		}
	}

	public class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds (float seconds) { this.seconds = seconds; }
	}

	public class Coroutine
	{
		internal MonoBehaviour owner;
		internal string name;
		internal IEnumerator routine;
		internal bool done;
		object wait;
		double until;

		internal bool Ready ()
		{
			if (wait is WaitForSeconds) {
				return Host.time >= until;
			}
			if (wait is Coroutine) {
				return ((Coroutine)wait).done;
			}
			return !(wait is WWW) || ((WWW)wait).isDone;
		}

		// A routine stopped during its own step finishes that step; an exception is logged and ends it.
		internal void Step ()
		{
			try {
				if (!routine.MoveNext ()) {
					done = true;
				} else if ((wait = routine.Current) is WaitForSeconds) {
					until = Host.time + ((WaitForSeconds)wait).seconds;
				}
			} catch (Exception e) {
				Debug.Log (e);
				done = true;
			}
		}
	}

	// The engine's part, called by the host (the example and the tests): load an empty scene, run a frame.
	public static class Host
	{
		static readonly Stopwatch clock = Stopwatch.StartNew ();
		internal static List<Coroutine> routines = new List<Coroutine> ();
		internal static List<KeyValuePair<double, Object>> doomed = new List<KeyValuePair<double, Object>> ();

		internal static double time { get { return clock.Elapsed.TotalSeconds; } }

		internal static Coroutine Run (MonoBehaviour owner, string name, IEnumerator routine)
		{
			Coroutine r = new Coroutine { owner = owner, name = name, routine = routine };
			routines.Add (r);
			r.Step ();
			return r;
		}

		public static void Clear ()
		{
			foreach (GameObject go in GameObject.all.ToArray ()) {
				go.Kill ();
			}
			routines.Clear ();
			doomed.Clear ();
		}

		// Start once for each awoken component, then the coroutines whose wait is over, then the due Destroy calls.
		public static void Frame ()
		{
			foreach (Component c in GameObject.all.Where (go => go.activeSelf).SelectMany (go => go.components).ToArray ()) {
				if (c.awoken && !c.started) {
					c.started = true;
					Object.Call (c, "Start");
				}
			}
			foreach (Coroutine r in routines.ToArray ()) {
				if (!r.owner) {
					r.done = true;
				} else if (!r.done && r.Ready ()) {
					r.Step ();
				}
			}
			routines.RemoveAll (r => r.done);
			foreach (KeyValuePair<double, Object> d in doomed.Where (d => d.Key <= time).ToArray ()) {
				doomed.Remove (d);
				d.Value.Kill ();
			}
		}
	}

	// An orthographic camera looking along +z: screen x and y in pixels from the bottom left, z the distance in front of it.
	public class Camera : Component
	{
		public bool orthographic;
		public float orthographicSize = 5f;

		public float aspect { get { return (float)Screen.width / Screen.height; } }

		/// <summary>
		/// Returns the first active Camera of any kind, unlike Unity, which returns the first
		/// enabled camera tagged MainCamera.
		/// </summary>
		public static Camera main { get { return (Camera)FindObjectOfType (typeof(Camera)); } }

		float pixelsPerUnit { get { return Screen.height / (2f * orthographicSize); } }

		public Vector3 WorldToScreenPoint (Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3 ((p.x - c.x) * pixelsPerUnit + Screen.width / 2f, (p.y - c.y) * pixelsPerUnit + Screen.height / 2f, p.z - c.z);
		}

		public Vector3 ScreenToWorldPoint (Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3 ((p.x - Screen.width / 2f) / pixelsPerUnit + c.x, (p.y - Screen.height / 2f) / pixelsPerUnit + c.y, p.z + c.z);
		}
	}

	public class Mesh : Object
	{
		public Bounds bounds;
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public static class StaticBatchingUtility
	{
		// Nothing to batch without a renderer.
		public static void Combine (GameObject root) { }
	}

	public class AudioSource : Component
	{
		public bool isPlaying;
		public void Play () { isPlaying = true; }
	}

	public class ParticleEmitter : Component
	{
		public bool emit;
	}

	public class AnimationClip : Object
	{
		public float length;
	}

	public class Animation : Component
	{
		public AnimationClip clip;
		public bool isPlaying;
		/// <summary>
		/// Play sets isPlaying for good and ignores the clip's length, unlike Unity, where
		/// isPlaying turns false once the clip has played.
		/// </summary>
		public void Play () { isPlaying = true; }
	}

	// A GET, or a POST of the form, in the background.
	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient ();
		readonly CancellationTokenSource abort = new CancellationTokenSource ();
		volatile bool done;
		public string text, error;

		public WWW (string url) : this (url, null) { }

		public WWW (string url, WWWForm form) { Load (url, form); }

		public bool isDone { get { return done; } }

		async void Load (string url, WWWForm form)
		{
			try {
				HttpResponseMessage r = form == null ? await client.GetAsync (url, abort.Token) : await client.PostAsync (url, new FormUrlEncodedContent (form.fields), abort.Token);
				text = await r.Content.ReadAsStringAsync ();
				if (!r.IsSuccessStatusCode) {
					error = (int)r.StatusCode + " " + r.ReasonPhrase;
				}
			} catch (Exception e) {
				error = e.Message;
			}
			done = true;
		}

		public void Dispose () { abort.Cancel (); }

		public static string EscapeURL (string s) { return HttpUtility.UrlEncode (s); }
	}

	public class WWWForm
	{
		internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>> ();
		public void AddField (string fieldName, string value) { fields.Add (new KeyValuePair<string, string> (fieldName, value)); }
		public void AddField (string fieldName, int i) { AddField (fieldName, i.ToString ()); }
	}
}
