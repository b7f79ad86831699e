// Stand-in for the Unity engine (part): renderers, materials, lights, textures, particles, the camera's
// projection and animation. Nothing is drawn; the state is kept for the scripts, the host and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Material : Object {
		public Color color = Color.white;
		public Vector2 mainTextureOffset;

		internal Material Copy() { return (Material)MemberwiseClone(); }
	}

	public class Renderer : Component {
		public bool enabled = true;
		Material shared = new Material { name = "Default" };
		bool own;

		/// <summary>As in Unity, the first read gives this renderer its own copy of the material.</summary>
		public Material material {
			get {
				if (!own && shared != null) shared = shared.Copy();
				own = true;
				return shared;
			}
			set {
				shared = value;
				own = true;
			}
		}

		internal override void Cloned() { own = false; }
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer { }

	public class LineRenderer : Renderer {
		internal Vector3[] positions = new Vector3[2];
		internal Color startColor, endColor;

		public void SetColors(Color start, Color end) {
			startColor = start;
			endColor = end;
		}

		public void SetPosition(int index, Vector3 position) { positions[index] = position; }

		internal override void Cloned() {
			base.Cloned();
			positions = (Vector3[])positions.Clone();
		}
	}

	public class Light : Behaviour {
		public Color color = Color.white;
		public float intensity = 1;
	}

	public class Texture : Object {
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	/// <summary>Missing art is a blank texture of this kind, named for what it stands for.</summary>
	public class Texture2D : Texture {
		public Texture2D(int width, int height) {
			this.width = width;
			this.height = height;
			name = "";
		}

		/// <summary>
		/// The pixel is dropped and Apply does nothing here; Unity stores the colour and uploads it
		/// on Apply.
		/// </summary>
		public void SetPixel(int x, int y, Color color) { }
		public void Apply() { }
	}

	public class ParticleSystem : Component {
		public bool isPlaying { get; private set; }

		/// <summary>
		/// isPlaying stays true until Stop here; in Unity it turns false when a system that does
		/// not loop has finished.
		/// </summary>
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	/// <summary>A perspective camera: fieldOfView is vertical, the screen the Screen's size.</summary>
	public class Camera : Behaviour {
		public float fieldOfView = 60;

		public static Camera main {
			get {
				return Engine.Live().Where(g => g.tag == "MainCamera").SelectMany(g => g.components.OfType<Camera>()).FirstOrDefault(c => c.enabled);
			}
		}

		float tan { get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }
		float aspect { get { return (float)Screen.width / Screen.height; } }

		public Ray ScreenPointToRay(Vector3 p) {
			var d = new Vector3((2 * p.x / Screen.width - 1) * tan * aspect, (2 * p.y / Screen.height - 1) * tan, 1);
			return new Ray(transform.position, transform.rotation * d);
		}

		public Vector3 WorldToScreenPoint(Vector3 world) {
			var l = Quaternion.Inverse(transform.rotation) * (world - transform.position);
			return new Vector3((l.x / (l.z * tan * aspect) + 1) * Screen.width * 0.5f, (l.y / (l.z * tan) + 1) * Screen.height * 0.5f, l.z);
		}
	}

	public enum WrapMode { Default = 0, Once = 1, Loop = 2 }

	public class AnimationEvent {
		public float time;
		public string functionName;
	}

	public class AnimationClip : Object {
		public float length = 1;
		public WrapMode wrapMode;
		internal List<AnimationEvent> events = new List<AnimationEvent>();

		public void AddEvent(AnimationEvent e) { events.Add(e); }
	}

	public class AnimationState {
		public string name { get; internal set; }
		public AnimationClip clip { get; internal set; }
		public bool enabled { get; internal set; }
		public int layer { get; set; }
		public float speed { get; set; } = 1;
		public float time { get; internal set; }
		public float length { get { return clip.length; } }

		/// <summary>
		/// The transform is ignored here; Unity limits the state to that transform and those below
		/// it.
		/// </summary>
		public void AddMixingTransform(Transform mix) { }

		internal AnimationState Copy() { return (AnimationState)MemberwiseClone(); }
	}

	/// <summary>Clips by name; Play and CrossFade stop the others on the clip's layer; events call their function
	/// on this object through SendMessage when the clip passes their time.</summary>
	public class Animation : Behaviour, IEnumerable {
		public AnimationClip clip;
		public bool playAutomatically = true;
		List<AnimationState> states = new List<AnimationState>();
		bool begun;

		public void AddClip(AnimationClip clip, string newName) {
			states.RemoveAll(s => s.name == newName);
			states.Add(new AnimationState { name = newName, clip = clip });
		}

		/// <summary>A name never added gets a one-second clip.</summary>
		public AnimationState this[string name] {
			get {
				var s = states.FirstOrDefault(x => x.name == name);
				if (s == null) AddClip(new AnimationClip { name = name }, name);
				return states.First(x => x.name == name);
			}
		}

		public bool Play(string name) {
			var s = this[name];
			foreach (var o in states.Where(o => o.layer == s.layer)) o.enabled = false;
			s.enabled = true;
			s.time = 0;
			return true;
		}

		/// <summary>
		/// This switches at once; Unity blends from the other states over a fade length.
		/// </summary>
		public void CrossFade(string name) { Play(name); }

		public void Stop() { foreach (var s in states) s.enabled = false; }
		public void Stop(string name) { foreach (var s in states.Where(x => x.name == name)) s.enabled = false; }

		public bool IsPlaying(string name) { return states.Any(s => s.name == name && s.enabled); }

		public IEnumerator GetEnumerator() { return states.ToList().GetEnumerator(); }

		internal override void Cloned() { states = states.Select(s => s.Copy()).ToList(); }

		internal void Step(float dt) {
			if (!begun) {
				begun = true;
				if (playAutomatically && clip != null) {
					if (!states.Any(s => s.clip == clip)) AddClip(clip, clip.name);
					Play(clip.name);
				}
			}
			foreach (var s in states.Where(x => x.enabled).ToList()) {
				float from = s.time, to = s.time + dt * s.speed;
				bool loop = s.clip.wrapMode == WrapMode.Loop;
				s.time = to;
				if (to >= s.length) {
					if (loop) s.time = s.length > 0 ? to % s.length : 0; else s.enabled = false;
				}
				foreach (var e in s.clip.events.Where(e => e.time >= from && (e.time < to || (!loop && to >= s.length && e.time <= s.length))).ToList()) {
					gameObject.SendMessage(e.functionName);
				}
				if (loop && to >= s.length) {
					foreach (var e in s.clip.events.Where(e => e.time < s.time)) gameObject.SendMessage(e.functionName);
				}
			}
		}
	}
}
