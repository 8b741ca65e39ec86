// Stand-in for the Unity engine (UnityEngine), not Unity: a plain scene of game objects and
// components, a frame runner (Engine) and the few engine services the game's scripts call.
// Nothing is drawn or played. Only what src/ and example/ use is here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		string _name;
		internal bool destroyed;
		internal virtual bool dead => destroyed;
		public virtual string name { get => _name; set => _name = value; }

		/// <summary>
		/// Only a GameObject can be cloned here; any other object fails the cast, whereas Unity
		/// also clones a component's object and returns the copied component.
		/// </summary>
		public static T Instantiate<T>(T original) where T : Object => (T)(Object)Engine.Clone((GameObject)(Object)original);
		// Deferred to the end of the frame, as in the engine.
		public static void Destroy(Object obj) => Engine.pendingDestroy.Add((GameObject)obj);

		// A destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b) => (a is null || a.dead) ? (b is null || b.dead) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => o != null;
		public override bool Equals(object o) => base.Equals(o);
		public override int GetHashCode() => base.GetHashCode();
	}

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true, asset;
		public string tag = "Untagged";
		public Transform transform { get; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) {
			this.name = name;
			transform = new Transform { gameObject = this };
			components.Add(transform);
			Engine.roots.Add(this);
		}

		public bool activeSelf => active;
		public bool activeInHierarchy => active && (transform.parent is null ? !asset && !destroyed : transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value) {
			bool was = activeInHierarchy;
			active = value;
			if (was != activeInHierarchy) Engine.Notify(this, value);
		}

		public T AddComponent<T>() where T : Component, new() {
			var c = new T { gameObject = this };
			components.Add(c);
			if (c is MonoBehaviour b && activeInHierarchy) Engine.Wake(b);
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => Engine.Tree(this).Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
		/// <summary>
		/// An undefined tag gives null here, where Unity throws.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) => Engine.roots.SelectMany(Engine.Tree).FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		internal override bool dead => gameObject.dead;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class Behaviour : Component {
		bool _enabled = true;
		public bool enabled {
			get => _enabled;
			set {
				if (_enabled == value) return;
				_enabled = value;
				if (this is MonoBehaviour b && Engine.awoken.Contains(b) && gameObject.activeInHierarchy) Engine.Send(b, value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public class MonoBehaviour : Behaviour {
		/// <summary>
		/// Returns nothing here, where Unity returns a Coroutine handle.
		/// </summary>
		public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
	}

	public sealed class Transform : Component {
		Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Vector3 position {
			// Only adds the parents' offsets; rotation and scale are ignored, unlike in Unity.
			get => _parent is null ? localPosition : _parent.position + localPosition;
			set => localPosition = _parent is null ? value : value - _parent.position;
		}

		// Setting the parent keeps the world position.
		public Transform parent {
			get => _parent;
			set { var world = position; Attach(value); position = world; }
		}

		internal void Attach(Transform p) {
			if (_parent is null) Engine.roots.Remove(gameObject); else _parent.children.Remove(this);
			_parent = p;
			if (p is null) Engine.roots.Add(gameObject); else p.children.Add(this);
		}

		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		/// <summary>
		/// Matches direct children by exact name only; Unity's lookup also takes a path such as
		/// "a/b".
		/// </summary>
		public Transform FindChild(string name) => children.FirstOrDefault(c => c.name == name);
	}

	// A box: center and size, its bounds following the object's world position.
	public class Collider : Component {
		public Vector3 center, size;
		/// <summary>
		/// Ignores rotation and scale, which Unity's collider bounds include, and no collision
		/// messages are ever sent, unlike Unity's physics.
		/// </summary>
		public Bounds bounds => new Bounds { center = transform.position + center, extents = size * 0.5f };
	}

	public struct Bounds {
		public Vector3 center, extents;
		public Vector3 min => center - extents;
		public Vector3 max => center + extents;
	}

	public class Camera : Behaviour { public float orthographicSize = 5.0f; }
	public class AudioListener : Behaviour { }
	/// <summary>
	/// Play and Stop only set isPlaying; nothing sounds and time is never advanced, unlike in
	/// Unity.
	/// </summary>
	public class AudioSource : Behaviour {
		public float time;
		public bool isPlaying { get; private set; }
		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 one => new Vector3(1, 1, 1);
		public static Vector3 up => new Vector3(0, 1, 0);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float k) => new Vector3(a.x * k, a.y * k, a.z * k);
	}

	public struct Quaternion {
		public float w;
		public static Quaternion identity => new Quaternion { w = 1 };
	}

	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white => new Color(1, 1, 1);
		public static Color green => new Color(0, 1, 0);
	}

	public static class Mathf {
		public const float PI = (float)Math.PI;
		public static float Floor(float f) => (float)Math.Floor(f);
		public static float Ceil(float f) => (float)Math.Ceiling(f);
		public static float Pow(float f, float p) => (float)Math.Pow(f, p);
		public static float Sign(float f) => f >= 0 ? 1 : -1;
		public static float Sin(float f) => (float)Math.Sin(f);
		public static int Min(int a, int b) => Math.Min(a, b);
		public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
	}

	public static class Time {
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
	}

	public static class Random {
		internal static System.Random source = new System.Random();
		public static int Range(int min, int max) => source.Next(min, max);
		/// <summary>
		/// The top end is never returned here, though Unity's float Range includes it.
		/// </summary>
		public static float Range(float min, float max) => min + (float)source.NextDouble() * (max - min);
	}

	public enum KeyCode { Escape }

	public static class Input {
		public static bool GetKeyDown(KeyCode key) => Engine.keysDown.Contains(key);
		// Host side: the key is down during the next frame.
		public static void Press(KeyCode key) => Engine.pressed.Add(key);
	}

	public static class PlayerPrefs {
		internal static readonly Dictionary<string, int> values = new Dictionary<string, int>();
		public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) ? v : defaultValue;
		public static void SetInt(string key, int value) => values[key] = value;
		/// <summary>
		/// Does nothing: values live in memory for the run only, where Unity writes them to
		/// storage.
		/// </summary>
		public static void Save() { }
	}

	public class TextAsset : Object { public string text; }

	public static class Resources {
		internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

		// A registered prefab, else a TextAsset read from Resources/ beside the program, else null.
		public static Object Load(string path, Type systemTypeInstance = null) {
			// The requested type is not checked; Unity loads only an asset of that type, and a
			// mismatch here throws in Load<T>'s cast instead of giving null.
			if (prefabs.TryGetValue(path, out var prefab)) return prefab;
			var file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			return File.Exists(file) ? new TextAsset { text = File.ReadAllText(file) } : null;
		}
		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

		// Host side: registers a prefab, kept out of the scene.
		public static void Add(string name, GameObject prefab) {
			prefab.transform.parent = null;
			Engine.roots.Remove(prefab);
			prefab.asset = true;
			prefabs[name] = prefab;
		}
	}

	public static class Debug {
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogError(object message) => Console.Error.WriteLine(message);
		/// <summary>
		/// Draws nothing, unlike Unity, which shows the line in the editor's scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
	}

	public static class Application {
		/// <summary>
		/// Only prints the address; Unity hands it to the system to open.
		/// </summary>
		public static void OpenURL(string url) => Console.WriteLine("Open URL: " + url);
	}

	public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	public class WaitForEndOfFrame { }
	public class WaitForSeconds {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	// Sign-in stand-in: signs in at once, keeps the best score reported per board.
	public static class Social {
		public static readonly SocialPlatforms.LocalUser localUser = new SocialPlatforms.LocalUser();
		internal static readonly Dictionary<string, long> boards = new Dictionary<string, long>();
		public static void ReportScore(long score, string board, Action<bool> callback) {
			boards[board] = Math.Max(score, boards.TryGetValue(board, out var best) ? best : score);
			callback(true);
		}
		public static void ShowLeaderboardUI() {
			foreach (var b in boards) Console.WriteLine("Leaderboard " + b.Key + ": best " + b.Value);
		}
		public static long BestScore(string board) => boards.TryGetValue(board, out var best) ? best : 0;
	}

	// Device stand-in: records what set* and putExtra set, prints the intent startActivity gets.
	public class AndroidJavaObject {
		readonly string className;
		readonly List<string> values = new List<string>();
		public AndroidJavaObject(string className) { this.className = className; }
		public T Call<T>(string method, params object[] args) {
			values.Add(method == "putExtra" ? args[0] + "=" + args[1] : method.Substring(3).ToLower() + "=" + args[0]);
			return (T)(object)this;
		}
		public void Call(string method, params object[] args) => Console.WriteLine(className + "." + method + ": " + string.Join("; ", ((AndroidJavaObject)args[0]).values));
	}

	public class AndroidJavaClass : AndroidJavaObject {
		public AndroidJavaClass(string className) : base(className) { }
		// Intent constants follow Android's naming: ACTION_X is android.intent.action.X, EXTRA_X android.intent.extra.X.
		public T GetStatic<T>(string field) => (T)(field == "currentActivity" ? new AndroidJavaObject("currentActivity")
			: (object)("android.intent." + field.Substring(0, field.IndexOf('_')).ToLower() + "." + field.Substring(field.IndexOf('_') + 1)));
	}

	// Host side: the engine's frame loop, called by example/ and the tests.
	public static class Engine {
		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static readonly List<GameObject> pendingDestroy = new List<GameObject>();
		internal static readonly HashSet<MonoBehaviour> awoken = new HashSet<MonoBehaviour>(), started = new HashSet<MonoBehaviour>();
		internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
		static readonly List<Routine> routines = new List<Routine>();
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

		class Routine { public MonoBehaviour owner; public IEnumerator steps; public float wakeAt; }

		// One frame: Start once, then Update, of each enabled behaviour on an active object; the
		// coroutines and tweens; the deferred destroys.
		public static void Frame(float deltaTime) {
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			keysDown.Clear();
			keysDown.UnionWith(pressed);
			pressed.Clear();
			var live = roots.ToArray().SelectMany(Tree).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray();
			foreach (var b in live) if (Runs(b) && started.Add(b)) Send(b, "Start");
			foreach (var b in live) if (Runs(b) && started.Contains(b)) Send(b, "Update");
			foreach (var r in routines.ToArray()) {
				if (!r.owner.gameObject.activeInHierarchy) routines.Remove(r);
				else if (Time.time >= r.wakeAt && !Step(r)) routines.Remove(r);
			}
			iTween.Step(deltaTime);
			foreach (var g in pendingDestroy.ToArray()) {
				if (g.transform.parent is null) roots.Remove(g); else g.transform.parent.children.Remove(g.transform);
				foreach (var d in Tree(g)) d.destroyed = true;
			}
			pendingDestroy.Clear();
		}

		// Empties the scene, the prefabs, PlayerPrefs and the stand-ins' state.
		public static void Reset() {
			foreach (var g in roots.Concat(Resources.prefabs.Values).SelectMany(Tree).ToArray()) g.destroyed = true;
			roots.Clear();
			Resources.prefabs.Clear();
			PlayerPrefs.values.Clear();
			pendingDestroy.Clear();
			awoken.Clear();
			started.Clear();
			pressed.Clear();
			keysDown.Clear();
			routines.Clear();
			Time.time = 0;
			Social.localUser.authenticated = false;
			Social.boards.Clear();
			Advertisements.Advertisement.Reset();
			ChartboostSDK.Chartboost.Reset();
			StartApp.StartAppWrapper.Reset();
			GoogleMobileAds.Api.BannerView.created.Clear();
			Billing.Store.Reset();
			iTween.Reset();
		}

		internal static IEnumerable<GameObject> Tree(GameObject g) => new[] { g }.Concat(g.transform.children.SelectMany(c => Tree(c.gameObject)));
		static bool Runs(MonoBehaviour b) => !b.dead && b.enabled && b.gameObject.activeInHierarchy;

		internal static void Wake(MonoBehaviour b) {
			if (awoken.Add(b)) Send(b, "Awake");
			if (b.enabled) Send(b, "OnEnable");
		}

		// Awake and OnEnable, or OnDisable, of the behaviours on g and its active children.
		internal static void Notify(GameObject g, bool on) {
			foreach (var b in g.components.OfType<MonoBehaviour>().ToArray()) {
				if (on) Wake(b);
				else if (b.enabled && awoken.Contains(b)) Send(b, "OnDisable");
			}
			foreach (var c in g.transform.children.ToArray()) if (c.gameObject.active) Notify(c.gameObject, on);
		}

		// Messages are found by name, public or not.
		internal static void Send(MonoBehaviour b, string message) {
			var key = (b.GetType(), message);
			if (!messages.TryGetValue(key, out var m)) {
				for (var t = b.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				messages[key] = m;
			}
			m?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
		}

		internal static void StartCoroutine(MonoBehaviour owner, IEnumerator steps) {
			var r = new Routine { owner = owner, steps = steps };
			if (Step(r)) routines.Add(r);
		}

		static bool Step(Routine r) {
			if (!r.steps.MoveNext()) return false;
			// Any other yield, WaitForEndOfFrame included, resumes on the next frame, while Unity
			// resumes WaitForEndOfFrame at the end of the current one.
			r.wakeAt = r.steps.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
			return true;
		}

		// A copy of the object with its components (the public fields of the game's, all of the
		// engine's) and children, named "<name>(Clone)", woken as the engine wakes a new object.
		internal static GameObject Clone(GameObject original) {
			var copy = Copy(original);
			copy.name = original.name + "(Clone)";
			if (copy.activeInHierarchy) Notify(copy, true);
			return copy;
		}

		static GameObject Copy(GameObject original) {
			var g = new GameObject(original.name) { tag = original.tag, active = original.active };
			g.transform.localPosition = original.transform.localPosition;
			g.transform.localRotation = original.transform.localRotation;
			g.transform.localScale = original.transform.localScale;
			foreach (var c in original.components.Where(c => !(c is Transform))) {
				var n = (Component)Activator.CreateInstance(c.GetType());
				n.gameObject = g;
				for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (f.IsPublic || t.Assembly == typeof(Engine).Assembly) f.SetValue(n, f.GetValue(c));
				g.components.Add(n);
			}
			foreach (var child in original.transform.children) Copy(child.gameObject).transform.Attach(g.transform);
			return g;
		}
	}
}

namespace UnityEngine.SocialPlatforms {
	public class LocalUser {
		public bool authenticated { get; internal set; }
		public void Authenticate(Action<bool> callback) {
			authenticated = true;
			// Succeeds at once without contacting any platform, unlike Unity's, which runs the
			// active social platform's sign-in.
			callback(true);
		}
	}
}
