// Stand-in for the Unity engine (part): what the engine does around the scripts. It is no Unity type;
// the host (example/) and the tests drive it: scenes registered as code, the frame in Unity's order,
// messages by reflection, Instantiate's copy of a hierarchy, destroys and the serializer's defaults.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public static class Engine {
		internal static List<GameObject> objects = new List<GameObject>();
		static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static List<MonoBehaviour> pendingAwake;
		static List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
		static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		internal static string pendingLoad;

		/// <summary>Told the name of each scene as it loads.</summary>
		public static Action<string> LevelLoaded;

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }

		/// <summary>An object that neither runs nor is found: a prefab, to be Instantiated.</summary>
		public static GameObject Prefab(string name) { return new GameObject(name, true); }

		/// <summary>A new object under parent, a prefab part when parent is one.</summary>
		public static GameObject Child(GameObject parent, string name) {
			var g = new GameObject(name, parent.isPrefab);
			g.transform.parent = parent.transform;
			return g;
		}

		internal static IEnumerable<GameObject> Live() { return objects.Where(g => !g.destroyed).ToList(); }

		/// <summary>Destroys every object of the scene (OnDestroy runs), then builds the named one.</summary>
		public static void LoadLevel(string name) {
			Action build;
			if (!scenes.TryGetValue(name, out build)) {
				Debug.LogError(string.Format("Level '{0}' couldn't be loaded because it has not been added to the build settings.", name));
				return;
			}
			foreach (var g in Live()) {
				if (g.transform.parent == null) DestroyNow(g);
			}
			pendingDestroy.Clear();
			Application.loadedLevelName = name;
			Building(build);
			if (LevelLoaded != null) LevelLoaded(name);
		}

		/// <summary>Runs the Awakes of what build makes only once all of it exists, as Unity does for a scene.</summary>
		static void Building(Action build) {
			var outer = pendingAwake;
			pendingAwake = new List<MonoBehaviour>();
			try {
				build();
			} finally {
				var awake = pendingAwake;
				pendingAwake = outer;
				foreach (var b in awake) Awake(b);
			}
		}

		/// <summary>One frame of dt seconds, in Unity's order.</summary>
		public static void Step(float dt) {
			if (pendingLoad != null) {
				var name = pendingLoad;
				pendingLoad = null;
				LoadLevel(name);
			}
			Time.unscaledDeltaTime = dt;
			Time.deltaTime = dt * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.unscaledTime += dt;

			foreach (var b in Running(false)) {
				if (!b.started && b.enabled) {
					b.started = true;
					Call(b, "Start");
				}
			}
			Physics.Step(Time.deltaTime);
			foreach (var b in Running(true)) Call(b, "Update");
			foreach (var b in Running(false)) {
				foreach (var c in b.coroutines.ToList()) {
					if (b.destroyed || !b.coroutines.Contains(c)) continue;
					var w = c.waitingFor as WaitForSeconds;
					if (c.waitingFor == null || (w != null && Time.time >= c.resumeTime)) Resume(b, c);
				}
			}
			foreach (var a in objects.ToList().SelectMany(g => g.components.OfType<Animation>())) {
				if (!a.destroyed && a.enabled) a.Step(Time.deltaTime);
			}
			foreach (var b in Running(true)) Call(b, "LateUpdate");
			GUI.BeginFrame();
			foreach (var b in Running(true)) {
				GUI.BeginCall();
				Call(b, "OnGUI");
			}
			foreach (var b in Running(false)) {
				foreach (var c in b.coroutines.ToList()) {
					if (!b.destroyed && c.waitingFor is WaitForEndOfFrame && b.coroutines.Contains(c)) Resume(b, c);
				}
			}
			foreach (var d in pendingDestroy.ToList()) {
				if (d.Value <= Time.time) {
					pendingDestroy.Remove(d);
					DestroyNow(d.Key);
				}
			}
			GUI.typed = null;
			Event.current.keyCode = KeyCode.None;
		}

		/// <summary>Text typed into the focused text field on the next frame, then Return.</summary>
		public static void TypeLine(string text) {
			GUI.typed = text;
			Event.current.keyCode = KeyCode.Return;
		}

		static List<MonoBehaviour> Running(bool enabledAndStarted) {
			return behaviours.Where(b => !b.destroyed && (!enabledAndStarted || (b.enabled && b.started))).ToList();
		}

		internal static void Resume(MonoBehaviour b, Coroutine c) {
			bool more;
			try {
				more = c.routine.MoveNext();
			} catch (Exception e) {
				Debug.LogException(e);
				more = false;
			}
			if (!more) {
				b.coroutines.Remove(c);
				return;
			}
			c.waitingFor = c.routine.Current;
			var w = c.waitingFor as WaitForSeconds;
			if (w != null) c.resumeTime = Time.time + w.seconds;
		}

		/// <summary>Calls the most derived method of that name, any visibility, on b; false if it has none.</summary>
		internal static bool Call(MonoBehaviour b, string name, params object[] args) {
			var type = b.GetType();
			string key = type.FullName + "." + name;
			MethodInfo m;
			if (!methods.TryGetValue(key, out m)) {
				for (var t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType) {
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(x => x.Name == name);
				}
				methods[key] = m;
			}
			if (m == null) return false;
			try {
				m.Invoke(b, m.GetParameters().Length == 0 ? null : args);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			}
			return true;
		}

		static void Awake(MonoBehaviour b) {
			if (b.awoken || b.destroyed) return;
			b.awoken = true;
			Call(b, "Awake");
		}

		/// <summary>A component was added: a behaviour of a live object gets its Awake now, or once the scene exists.</summary>
		internal static void Added(Component c) {
			var b = c as MonoBehaviour;
			if (b == null) return;
			Defaults(b, 0);
			if (c.gameObject.isPrefab) return;
			Register(b);
			if (pendingAwake != null) pendingAwake.Add(b); else Awake(b);
		}

		static void Register(MonoBehaviour b) { behaviours.Add(b); }

		internal static void Destroy(Object o, float t) {
			if (o != null) pendingDestroy.Add(new KeyValuePair<Object, float>(o, Time.time + t));
		}

		internal static void DestroyNow(Object o) {
			if (o == null) return;
			var g = o as GameObject;
			if (g != null) {
				foreach (var t in g.transform.Hierarchy().Reverse().ToList()) {
					foreach (var c in t.gameObject.components.ToList()) Remove(c);
					t.gameObject.destroyed = true;
					objects.Remove(t.gameObject);
				}
				if (g.transform.parent != null) g.transform.parent.children.Remove(g.transform);
			} else {
				var c = (Component)o;
				Remove(c);
				c.gameObject.components.Remove(c);
			}
		}

		static void Remove(Component c) {
			if (c.destroyed) return;
			var b = c as MonoBehaviour;
			if (b != null && b.awoken) Call(b, "OnDestroy");
			c.destroyed = true;
			if (b != null) behaviours.Remove(b);
		}

		// Instantiate: a copy of the whole hierarchy, a new instance of each component (field initialisers run),
		// then the serialized fields copied, references into the hierarchy pointed at the copies.
		internal static Object Instantiate(Object original, Vector3 position, Quaternion rotation, bool place) {
			var map = new Dictionary<object, object>();
			var source = original as GameObject ?? ((Component)original).gameObject;
			var copy = Copy(source, null, map);
			copy.name = source.name + "(Clone)";
			var added = new List<MonoBehaviour>();
			foreach (var pair in map.ToList()) {
				var from = pair.Key as Component;
				if (from == null) continue;
				var to = (Component)pair.Value;
				CopyFields(from, to, map);
				to.Cloned();
				if (to is MonoBehaviour) added.Add((MonoBehaviour)to);
			}
			copy.transform.localPosition = place ? position : source.transform.position;
			copy.transform.localRotation = place ? rotation : source.transform.rotation;
			copy.transform.localScale = source.transform.lossyScale;
			foreach (var b in added) Register(b);
			if (pendingAwake != null) pendingAwake.AddRange(added); else foreach (var b in added) Awake(b);
			return (Object)map[original];
		}

		static GameObject Copy(GameObject source, Transform parent, Dictionary<object, object> map) {
			var copy = new GameObject(source.name, false);
			copy.tag = source.tag;
			copy.layer = source.layer;
			map[source] = copy;
			map[source.transform] = copy.transform;
			var t = copy.transform;
			if (parent != null) {
				parent.children.Add(t);
				t._parent = parent;
			}
			foreach (var c in source.components.Skip(1)) {
				var n = (Component)Activator.CreateInstance(c.GetType());
				n.gameObject = copy;
				copy.components.Add(n);
				map[c] = n;
			}
			foreach (var child in source.transform.children) Copy(child.gameObject, t, map);
			return copy;
		}

		static readonly Assembly engine = typeof(Engine).Assembly;

		static void CopyFields(Component from, Component to, Dictionary<object, object> map) {
			var b = from as Behaviour;
			if (b != null) ((Behaviour)to)._enabled = b._enabled;
			for (var t = from.GetType(); t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType) {
				bool builtin = t.Assembly == engine;
				if (t == typeof(MonoBehaviour)) break;
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (builtin ? f.Name == "children" || f.Name == "_parent" : !Serialized(f)) continue;
					f.SetValue(to, Clone(f.GetValue(from), map, builtin));
				}
			}
		}

		static bool Serialized(FieldInfo f) {
			return f.IsPublic && !f.IsInitOnly && Serializable(f.FieldType);
		}

		static bool Serializable(Type t) {
			if (t.IsArray) return Serializable(t.GetElementType());
			if (typeof(Delegate).IsAssignableFrom(t)) return false;
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)
				|| (t.IsClass && t.Assembly != typeof(object).Assembly && t.IsDefined(typeof(SerializableAttribute), false));
		}

		static object Clone(object v, Dictionary<object, object> map, bool builtin) {
			if (v == null) return null;
			object mapped;
			if (v is Object) return map.TryGetValue(v, out mapped) ? mapped : v;
			var type = v.GetType();
			if (type.IsValueType || v is string) return v;
			var array = v as Array;
			if (array != null) {
				var a = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < a.Length; i++) a.SetValue(Clone(array.GetValue(i), map, builtin), i);
				return a;
			}
			if (builtin || !Serializable(type)) return v;
			var copy = Activator.CreateInstance(type);
			foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public)) {
				if (Serialized(f)) f.SetValue(copy, Clone(f.GetValue(v), map, false));
			}
			return copy;
		}

		/// <summary>What Unity's serializer gives a new component: null strings "", arrays empty, serializable classes an instance.</summary>
		static void Defaults(object o, int depth) {
			if (depth > 7) return;
			foreach (var f in o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) {
				if (f.DeclaringType.Assembly == engine || !Serialized(f)) continue;
				var t = f.FieldType;
				var v = f.GetValue(o);
				if (v == null) {
					if (t == typeof(string)) v = "";
					else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
					else if (t.IsClass && !typeof(Object).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null) v = Activator.CreateInstance(t);
					f.SetValue(o, v);
				}
				if (v != null && t.IsClass && !t.IsArray && t != typeof(string) && !typeof(Object).IsAssignableFrom(t)) Defaults(v, depth + 1);
			}
		}
	}
}
