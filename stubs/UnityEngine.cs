// Stand-in for the Unity engine (UnityEngine, .Events, .UI, .Purchasing): only the members that the game calls.
// A flat scene of live GameObjects, no frame loop, no renderer; prefabs are JSON files under Resources/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;

namespace UnityEngine {
	public class Object {
		internal static readonly List<GameObject> theScene = new List<GameObject>();
		internal bool theDestroyedFlag;
		private string theName;

		public virtual string name {
			get { return theName; }
			set { theName = value; }
		}

		public static bool operator ==(Object a, Object b) {
			bool aNull = ReferenceEquals(a, null) || a.theDestroyedFlag;
			bool bNull = ReferenceEquals(b, null) || b.theDestroyedFlag;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) {
			return !(a == b);
		}

		public override bool Equals(object o) {
			return o is Object other ? this == other : o == null && theDestroyedFlag;
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			var copy = Copy((GameObject)original);
			copy.transform.position = position;
			return copy;
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object {
			var copy = Copy((GameObject)(Object)original);
			copy.transform.SetParent(parent);
			return (T)(Object)copy;
		}

		/// <summary>
		/// Copies the name, tag, layer, component types and children, but not the components' field
		/// values, unlike Unity's Instantiate, which clones them.
		/// </summary>
		private static GameObject Copy(GameObject aOriginal, string aSuffix = "(Clone)") {
			var copy = new GameObject(aOriginal.name + aSuffix) { tag = aOriginal.tag, layer = aOriginal.layer };
			foreach (var c in aOriginal.theComponents.Where(c => c.GetType() != typeof(Transform))) {
				copy.AddComponent(c.GetType());
			}
			foreach (Transform child in aOriginal.transform) {
				Copy(child.gameObject, "").transform.SetParent(copy.transform);
			}
			return copy;
		}

		/// <summary>
		/// Takes effect at once in this stub, unlike Unity, which destroys at the end of the frame.
		/// </summary>
		public static void Destroy(Object aObject) {
			aObject.theDestroyedFlag = true;
			if (aObject is GameObject go) {
				theScene.Remove(go);
				go.transform.SetParent(null);
				foreach (var c in go.theComponents) {
					c.theDestroyedFlag = true;
				}
				foreach (Transform child in go.transform) {
					Destroy(child.gameObject);
				}
			} else if (aObject is Component c) {
				c.gameObject.theComponents.Remove(c);
			}
		}

		/// <summary>
		/// Does nothing in this stub, unlike Unity, which keeps the object across scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object aObject) {
		}

		public static Object FindObjectOfType(Type aType) {
			return FindObjectsOfType<Object>().FirstOrDefault(aType.IsInstanceOfType);
		}

		public static T[] FindObjectsOfType<T>() where T : Object {
			return theScene.ToList().SelectMany(go => new Object[] { go }.Concat(go.theComponents)).OfType<T>().ToArray();
		}
	}

	public class GameObject : Object {
		internal readonly List<Component> theComponents = new List<Component>();
		public string tag = "Untagged";
		public int layer;

		internal GameObject(string aName, bool aInSceneFlag) {
			name = aName;
			AddComponent(typeof(Transform));
			if (aInSceneFlag) {
				theScene.Add(this);
			}
		}

		public GameObject(string aName) : this(aName, true) {
		}

		public Transform transform {
			get { return (Transform)theComponents[0]; }
		}

		public T AddComponent<T>() where T : Component {
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type aType) {
			var c = Attach(aType);
			aType.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
			return c;
		}

		internal Component Attach(Type aType) {
			var c = (Component)Activator.CreateInstance(aType);
			c.gameObject = this;
			if (c is RectTransform rt && theComponents.Count > 0) {
				rt.TakeOver(transform);
				theComponents[0] = rt;
			} else {
				theComponents.Add(c);
			}
			return c;
		}

		public T GetComponent<T>() {
			return theComponents.OfType<T>().FirstOrDefault();
		}

		public static GameObject Find(string aName) {
			return theScene.Find(go => go.name == aName);
		}

		public static GameObject FindWithTag(string aTag) {
			return theScene.Find(go => go.tag == aTag);
		}

		public static GameObject[] FindGameObjectsWithTag(string aTag) {
			return theScene.FindAll(go => go.tag == aTag).ToArray();
		}
	}

	public class Component : Object {
		public GameObject gameObject;

		public Transform transform {
			get { return gameObject.transform; }
		}

		public override string name {
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public T GetComponent<T>() {
			return gameObject.GetComponent<T>();
		}
	}

	public class Behaviour : Component {
	}

	public class MonoBehaviour : Behaviour {
		/// <summary>
		/// Runs the whole routine at once and blocks on each WaitForSecondsRealtime, unlike Unity,
		/// which resumes a coroutine on later frames.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator aRoutine) {
			while (aRoutine.MoveNext()) {
				if (aRoutine.Current is WaitForSecondsRealtime wait) {
					Thread.Sleep(TimeSpan.FromSeconds(wait.seconds));
				}
			}
			return new Coroutine();
		}
	}

	public class ScriptableObject : Object {
	}

	public class Transform : Component, IEnumerable {
		private List<Transform> theChildren = new List<Transform>();
		private Transform theParent;
		public Vector3 position;

		public Transform parent {
			get { return theParent; }
		}

		public int childCount {
			get { return theChildren.Count; }
		}

		public void SetParent(Transform aParent) {
			theParent?.theChildren.Remove(this);
			theParent = aParent;
			aParent?.theChildren.Add(this);
		}

		public Transform GetChild(int aIndex) {
			return theChildren[aIndex];
		}

		public IEnumerator GetEnumerator() {
			return theChildren.ToList().GetEnumerator();
		}

		internal void TakeOver(Transform aOld) {
			var parent = aOld.theParent;
			aOld.SetParent(null);
			SetParent(parent);
			position = aOld.position;
			theChildren = aOld.theChildren;
			theChildren.ForEach(t => t.theParent = this);
		}
	}

	public class RectTransform : Transform {
		public Rect rect { get; set; }
	}

	public class Canvas : Behaviour {
		public int sortingOrder;

		/// <summary>
		/// Fixed at 100, which is Unity's default, whereas Unity lets a canvas change it.
		/// </summary>
		public float referencePixelsPerUnit {
			get { return 100; }
		}
	}

	public class Camera : Behaviour {
		public static Camera main {
			get { return GameObject.FindWithTag("MainCamera")?.GetComponent<Camera>(); }
		}

		/// <summary>
		/// Only subtracts the camera position, unlike Unity, which projects the point through the
		/// camera into pixels.
		/// </summary>
		public Vector3 WorldToScreenPoint(Vector3 aPosition) {
			return aPosition - transform.position;
		}
	}

	public static class RectTransformUtility {
		/// <summary>
		/// Only adds the camera's position, subtracts the rectangle's position and always returns
		/// true; Unity projects through the camera and returns false when the ray misses the
		/// rectangle's plane.
		/// </summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform aRect, Vector2 aScreenPoint, Camera aCamera, out Vector2 aLocalPoint) {
			Vector2 world = aCamera.transform.position, rect = aRect.position;
			aLocalPoint = new Vector2 { x = aScreenPoint.x + world.x - rect.x, y = aScreenPoint.y + world.y - rect.y };
			return true;
		}
	}

	public static class LayerMask {
		public static int NameToLayer(string aName) {
			// Knows only Default (0) and UI (5) and gives -1 for any other name, while Unity also
			// resolves its other built-in and user-defined layers.
			return aName == "Default" ? 0 : aName == "UI" ? 5 : -1;
		}
	}

	public struct Vector2 {
		public static readonly Vector2 zero = new Vector2();
		public float x, y;
	}

	public struct Vector3 {
		public static readonly Vector3 zero = new Vector3();
		public float x, y, z;

		public static Vector3 operator -(Vector3 a, Vector3 b) {
			return new Vector3 { x = a.x - b.x, y = a.y - b.y, z = a.z - b.z };
		}

		public static implicit operator Vector2(Vector3 v) {
			return new Vector2 { x = v.x, y = v.y };
		}
	}

	// Rotations are not modelled: nothing here turns or draws.
	public struct Quaternion {
		public static Quaternion Euler(Vector3 aAngles) {
			return new Quaternion();
		}
	}

	public struct Color {
		public static readonly Color red = new Color { r = 1, a = 1 }, green = new Color { g = 1, a = 1 }, white = new Color { r = 1, g = 1, b = 1, a = 1 };
		public float r, g, b, a;
	}

	public struct Rect {
		public float x, y, width, height;
	}

	public static class Mathf {
		public static int Max(int a, int b) {
			return Math.Max(a, b);
		}
	}

	public static class Random {
		private static readonly System.Random theRandom = new System.Random();

		public static int Range(int aMin, int aMax) {
			return theRandom.Next(aMin, aMax);
		}
	}

	public static class Time {
		private static readonly DateTime theStart = Process.GetCurrentProcess().StartTime;

		public static float unscaledTime {
			get { return (float)(DateTime.Now - theStart).TotalSeconds; }
		}
	}

	/// <summary>
	/// Kept in memory only, so values are lost when the process ends, unlike Unity, which saves
	/// them between runs.
	/// </summary>
	public static class PlayerPrefs {
		private static readonly Dictionary<string, object> thePrefs = new Dictionary<string, object>();

		public static string GetString(string aKey) {
			return thePrefs.TryGetValue(aKey, out var v) ? (string)v : "";
		}

		public static void SetString(string aKey, string aValue) {
			thePrefs[aKey] = aValue;
		}

		public static int GetInt(string aKey, int aDefault) {
			return thePrefs.TryGetValue(aKey, out var v) ? (int)v : aDefault;
		}

		public static void SetInt(string aKey, int aValue) {
			thePrefs[aKey] = aValue;
		}

		public static void DeleteAll() {
			thePrefs.Clear();
		}
	}

	public static class Debug {
		public static void Log(object aMessage) {
			Console.WriteLine(aMessage);
		}

		public static void LogError(object aMessage) {
			Console.Error.WriteLine(aMessage);
		}
	}

	public static class JsonUtility {
		private static readonly JsonSerializerOptions theOptions = new JsonSerializerOptions { IncludeFields = true };

		public static string ToJson(object aObject) {
			return JsonSerializer.Serialize(aObject, aObject.GetType(), theOptions);
		}

		public static T FromJson<T>(string aJson) {
			return JsonSerializer.Deserialize<T>(aJson, theOptions);
		}
	}

	public class TextAsset : Object {
		public string text;
	}

	public static class Resources {
		public static Object Load(string aPath) {
			return Load<Object>(aPath);
		}

		public static T Load<T>(string aPath) where T : Object {
			var file = Path.Combine(AppContext.BaseDirectory, "Resources", aPath + ".json");
			if (!File.Exists(file)) {
				return null;
			}
			if (typeof(T) == typeof(TextAsset)) {
				return (T)(Object)new TextAsset { name = Path.GetFileName(aPath), text = File.ReadAllText(file) };
			}
			var prefab = JsonSerializer.Deserialize<Prefab>(File.ReadAllText(file));
			var go = prefab.Build(Path.GetFileName(aPath));
			foreach (var child in prefab.children) {
				new Prefab { components = child.Value }.Build(child.Key).transform.SetParent(go.transform);
			}
			return go as T;
		}

		private class Prefab {
			public string tag { get; set; } = "Untagged";
			public string[] components { get; set; } = new string[0];
			public Dictionary<string, string[]> children { get; set; } = new Dictionary<string, string[]>();

			public GameObject Build(string aName) {
				var go = new GameObject(aName, false) { tag = tag };
				foreach (var type in components) {
					go.Attach(Type.GetType(type, true));
				}
				return go;
			}
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute {
		/// <summary>
		/// Ignores the type, unlike Unity, which adds the required component when the script is
		/// added.
		/// </summary>
		public RequireComponent(Type aType) {
		}
	}

	public class Coroutine {
	}

	public class WaitForSecondsRealtime {
		public float seconds;

		public WaitForSecondsRealtime(float aSeconds) {
			seconds = aSeconds;
		}
	}

	public class AndroidJavaObject : IDisposable {
		protected readonly Type theType;
		private readonly object theObject;

		private AndroidJavaObject(Type aType, object aObject) {
			theType = aType;
			theObject = aObject;
		}

		protected AndroidJavaObject(string aClassName) : this(Type.GetType(aClassName, true), null) {
		}

		public AndroidJavaObject(string aClassName, params object[] aArgs) : this(aClassName) {
			theObject = Activator.CreateInstance(theType, Unwrap(aArgs));
		}

		public void Call(string aMethod, params object[] aArgs) {
			Call<object>(aMethod, aArgs);
		}

		public T Call<T>(string aMethod, params object[] aArgs) {
			return Wrap<T>(theType.GetMethod(aMethod).Invoke(theObject, Unwrap(aArgs)));
		}

		public T GetStatic<T>(string aField) {
			return Wrap<T>(theType.GetField(aField).GetValue(null));
		}

		public void Dispose() {
		}

		private static object[] Unwrap(object[] aArgs) {
			return aArgs.Select(a => a is AndroidJavaObject j ? j.theObject : a).ToArray();
		}

		private static T Wrap<T>(object aValue) {
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(aValue.GetType(), aValue) : (T)aValue;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject {
		public AndroidJavaClass(string aClassName) : base(aClassName) {
		}
	}
}

namespace UnityEngine.Events {
	public delegate void UnityAction();

	public class UnityEvent {
		private UnityAction theListeners;

		public void AddListener(UnityAction aCall) {
			theListeners += aCall;
		}

		public void Invoke() {
			theListeners?.Invoke();
		}
	}
}

namespace UnityEngine.UI {
	public class Graphic : MonoBehaviour {
		public Color color = Color.white;
	}

	public class Button : MonoBehaviour {
		public readonly Events.UnityEvent onClick = new Events.UnityEvent();
	}
}

namespace UnityEngine.Purchasing {
}
