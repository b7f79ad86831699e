// Stand-in for the Unity engine (part): the object model. Objects, game objects with their components,
// transforms with parents, behaviours with coroutines. Engine.cs runs the frames that drive them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Object {
		internal bool destroyed;

		public virtual string name { get; set; }

		/// <summary>A destroyed object equals null, as in Unity.</summary>
		public static bool operator ==(Object a, Object b) {
			bool an = (object)a == null || a.destroyed, bn = (object)b == null || b.destroyed;
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		/// <summary>
		/// Equals compares references only, so a destroyed object is not Equals(null) here, unlike
		/// the == above; Unity's Equals treats a destroyed object as null too.
		/// </summary>
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name; }

		public static void Destroy(Object o) { Engine.Destroy(o, 0); }
		public static void Destroy(Object o, float t) { Engine.Destroy(o, t); }
		public static void DestroyImmediate(Object o) { Engine.DestroyNow(o); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			return Engine.Instantiate(original, position, rotation, true);
		}
		/// <summary>The live objects of that type, in no fixed order.</summary>
		public static T[] FindObjectsOfType<T>() where T : Object {
			return Engine.Live().SelectMany(g => new Object[] { g }.Concat(g.components)).OfType<T>().Where(o => !o.destroyed).ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object {
			return (T)Engine.Instantiate(original, Vector3.zero, Quaternion.identity, false);
		}
	}

	public class GameObject : Object {
		internal List<Component> components = new List<Component>();
		internal bool isPrefab;
		string _tag = "Untagged";

		/// <summary>A live scene object; Engine.Prefab makes one that neither runs nor is found.</summary>
		public GameObject(string name) : this(name, false) { }
		internal GameObject(string name, bool prefab) {
			this.name = name;
			isPrefab = prefab;
			AddComponent<Transform>();
			if (!prefab) Engine.objects.Add(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		/// <summary>
		/// Any string is taken as a tag here; Unity throws when the tag is not defined in the
		/// project's tag list.
		/// </summary>
		public string tag { get { return _tag; } set { _tag = value; } }
		public int layer { get; set; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) {
			var c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			Engine.Added(c);
			return c;
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
		public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
		public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() {
			return transform.Hierarchy().SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
		}

		/// <summary>Calls every method of that name on this object's behaviours, whatever its visibility.</summary>
		public void SendMessage(string method) { SendMessage(method, null); }
		public void SendMessage(string method, object value) {
			bool received = false;
			foreach (var b in components.OfType<MonoBehaviour>().ToList()) {
				received |= Engine.Call(b, method, value == null ? new object[0] : new[] { value });
			}
			if (!received) Debug.LogError(string.Format("SendMessage {0} has no receiver!", method));
		}

		public static GameObject Find(string name) { return Engine.Live().FirstOrDefault(g => g.name == name); }
		public static GameObject FindGameObjectWithTag(string tag) { return Engine.Live().FirstOrDefault(g => g.tag == tag); }
		public static GameObject[] FindGameObjectsWithTag(string tag) { return Engine.Live().Where(g => g.tag == tag).ToArray(); }
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }

		/// <summary>Called on the copy once Instantiate has copied the fields.</summary>
		internal virtual void Cloned() { }
	}

	public class Behaviour : Component {
		internal bool _enabled = true;
		public bool enabled { get { return _enabled; } set { _enabled = value; } }
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken, started;
		internal List<Coroutine> coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine) {
			var c = new Coroutine { routine = routine };
			coroutines.Add(c);
			// Runs to its first yield at once, as Unity does.
			Engine.Resume(this, c);
			return c;
		}

		public void StopAllCoroutines() { coroutines.Clear(); }
	}

	public class Coroutine {
		internal IEnumerator routine;
		internal object waitingFor;
		internal float resumeTime;
	}

	public class YieldInstruction { }

	public class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class WaitForEndOfFrame : YieldInstruction { }

	public class Transform : Component {
		internal Transform _parent;
		internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		/// <summary>Setting a parent keeps the world position, rotation and scale, as Unity's parent setter does.</summary>
		public Transform parent {
			get { return _parent; }
			set {
				Vector3 p = position, s = lossyScale;
				Quaternion r = rotation;
				if (_parent != null) _parent.children.Remove(this);
				_parent = value;
				if (value != null) value.children.Add(this);
				position = p;
				rotation = r;
				var ps = value == null ? Vector3.one : value.lossyScale;
				localScale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
			}
		}

		public Transform root { get { return _parent == null ? this : _parent.root; } }

		public Vector3 lossyScale {
			get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); }
		}

		public Vector3 position {
			get { return _parent == null ? localPosition : _parent.position + _parent.rotation * Vector3.Scale(_parent.lossyScale, localPosition); }
			set {
				if (_parent == null) {
					localPosition = value;
				} else {
					var l = Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
					var s = _parent.lossyScale;
					localPosition = new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
				}
			}
		}

		public Quaternion rotation {
			get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } }

		/// <summary>This transform and all below it, depth first.</summary>
		internal IEnumerable<Transform> Hierarchy() {
			yield return this;
			foreach (var c in children.ToList())
				foreach (var t in c.Hierarchy()) yield return t;
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute {
		/// <summary>
		/// The type is dropped: AddComponent in this stub adds nothing for this attribute, whereas
		/// Unity also adds each component it names that is missing.
		/// </summary>
		public RequireComponent(Type type) { }
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class HideInInspector : Attribute { }
}
