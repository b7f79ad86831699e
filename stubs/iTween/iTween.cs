// Small working replacement of iTween: a tween is a component on its target that runs over the frames
// (scaled time): ValueTo sends onupdate the boxed float, MoveTo and ScaleTo move and scale the target.
// Keys: time (default 1), delay, easetype (default linear here), from, to, onupdate, position, scale, islocal.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour {
	public enum EaseType { linear, easeInOutSine }

	enum Kind { Value, Move, Scale }

	Kind kind;
	Hashtable args;
	float elapsed;
	bool begun;
	Vector3 fromVector;

	public static Hashtable Hash(params object[] args) {
		var table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
		return table;
	}

	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, Kind.Value, args); }
	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, Kind.Move, args); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, Kind.Scale, args); }

	/// <summary>A new tween replaces one of the same kind running on the target.</summary>
	static void Launch(GameObject target, Kind kind, Hashtable args) {
		foreach (var old in target.GetComponents<iTween>()) {
			if (old.kind == kind) DestroyImmediate(old);
		}
		var tween = target.AddComponent<iTween>();
		tween.kind = kind;
		tween.args = args;
	}

	float number(string key, float otherwise) { return args.ContainsKey(key) ? System.Convert.ToSingle(args[key]) : otherwise; }

	bool local { get { return args.ContainsKey("islocal") && (bool)args["islocal"]; } }

	void Update() {
		elapsed += Time.deltaTime;
		float delay = number("delay", 0), time = number("time", 1);
		if (elapsed < delay) return;
		if (!begun) {
			begun = true;
			fromVector = kind == Kind.Scale ? transform.localScale : local ? transform.localPosition : transform.position;
		}
		float t = time > 0 ? Mathf.Clamp01((elapsed - delay) / time) : 1;
		float eased = args.ContainsKey("easetype") && (EaseType)args["easetype"] == EaseType.easeInOutSine ? -0.5f * (Mathf.Cos(Mathf.PI * t) - 1) : t;
		if (kind == Kind.Value) {
			float from = number("from", 0), to = number("to", 0);
			if (args.ContainsKey("onupdate")) gameObject.SendMessage((string)args["onupdate"], from + (to - from) * eased);
		} else {
			var to = (Vector3)args[kind == Kind.Move ? "position" : "scale"];
			var v = fromVector + (to - fromVector) * eased;
			if (kind == Kind.Scale) transform.localScale = v;
			else if (local) transform.localPosition = v;
			else transform.position = v;
		}
		if (t >= 1) Destroy(this);
	}
}
