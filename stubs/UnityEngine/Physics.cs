// Stand-in for the Unity engine (part): plain physics and navigation. Colliders are spheres and axis-aligned
// boxes (a capsule counts as its box); rigidbodies fall and rest on colliders that have no rigidbody; each step
// sends the trigger and collision messages of the pairs that start or stop meeting. The navmesh is the open
// ground: a path is the straight line, a sampled point is the point itself.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public abstract class Collider : Component {
		public bool enabled = true;
		public bool isTrigger;
		public Vector3 center;

		public Bounds bounds { get { return new Bounds(transform.position + transform.rotation * Vector3.Scale(transform.lossyScale, center), Size()); } }

		internal abstract Vector3 Size();
		internal virtual bool IsSphere { get { return false; } }
		internal float Radius { get { return Size().x * 0.5f; } }

		internal Rigidbody attachedRigidbody {
			get {
				for (var t = transform; t != null; t = t.parent) {
					var r = t.GetComponent<Rigidbody>();
					if (r != null) return r;
				}
				return null;
			}
		}

		internal bool Active {
			get {
				var r = attachedRigidbody;
				return enabled && !destroyed && !gameObject.isPrefab && (r == null || r.detectCollisions);
			}
		}

		/// <summary>Distance along the ray to this shape's surface, or -1; a ray that starts inside misses.</summary>
		internal float Raycast(Ray ray, out Vector3 normal) {
			var b = bounds;
			normal = Vector3.zero;
			if (IsSphere) {
				var oc = ray.origin - b.center;
				float r = Radius, half = Vector3.Dot(oc, ray.direction), c = oc.sqrMagnitude - r * r;
				float disc = half * half - c;
				if (c <= 0 || disc < 0) return -1;
				float t = -half - (float)Math.Sqrt(disc);
				if (t < 0) return -1;
				normal = (ray.GetPoint(t) - b.center).normalized;
				return t;
			}
			float near = float.MinValue, far = float.MaxValue;
			Vector3 min = b.min, max = b.max;
			for (int i = 0; i < 3; i++) {
				float o = i == 0 ? ray.origin.x : i == 1 ? ray.origin.y : ray.origin.z;
				float d = i == 0 ? ray.direction.x : i == 1 ? ray.direction.y : ray.direction.z;
				float lo = i == 0 ? min.x : i == 1 ? min.y : min.z, hi = i == 0 ? max.x : i == 1 ? max.y : max.z;
				if (Math.Abs(d) < 1e-8f) {
					if (o < lo || o > hi) return -1;
					continue;
				}
				float t1 = (lo - o) / d, t2 = (hi - o) / d;
				var n = new Vector3(i == 0 ? -Math.Sign(d) : 0, i == 1 ? -Math.Sign(d) : 0, i == 2 ? -Math.Sign(d) : 0);
				if (t1 > t2) { var s = t1; t1 = t2; t2 = s; }
				if (t1 > near) { near = t1; normal = n; }
				far = Math.Min(far, t2);
			}
			return near <= far && near >= 0 ? near : -1;
		}

		/// <summary>The nearest point of this shape to p.</summary>
		internal Vector3 Closest(Vector3 p) {
			var b = bounds;
			if (IsSphere) {
				var d = p - b.center;
				return d.magnitude <= Radius ? p : b.center + d.normalized * Radius;
			}
			Vector3 min = b.min, max = b.max;
			return new Vector3(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));
		}

		internal bool Meets(Collider o) {
			if (IsSphere) return (o.Closest(bounds.center) - bounds.center).magnitude <= Radius + Physics.contactOffset;
			if (o.IsSphere) return o.Meets(this);
			Bounds a = bounds, c = o.bounds;
			float e = Physics.contactOffset;
			return a.min.x <= c.max.x + e && c.min.x <= a.max.x + e && a.min.y <= c.max.y + e && c.min.y <= a.max.y + e
				&& a.min.z <= c.max.z + e && c.min.z <= a.max.z + e;
		}
	}

	public class SphereCollider : Collider {
		public float radius = 0.5f;

		internal override bool IsSphere { get { return true; } }
		internal override Vector3 Size() {
			var s = transform.lossyScale;
			float d = radius * 2 * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			return new Vector3(d, d, d);
		}
	}

	public class BoxCollider : Collider {
		public Vector3 size = Vector3.one;

		internal override Vector3 Size() { return Vector3.Scale(size, transform.lossyScale); }
	}

	public class CapsuleCollider : Collider {
		public float radius = 0.5f;
		public float height = 2;

		internal override Vector3 Size() {
			var s = transform.lossyScale;
			float d = radius * 2 * Math.Max(Math.Abs(s.x), Math.Abs(s.z));
			return new Vector3(d, Math.Max(height * Math.Abs(s.y), d), d);
		}
	}

	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

	public class Rigidbody : Component {
		public Vector3 velocity;
		public bool isKinematic;
		public bool detectCollisions = true;
		public float mass = 1;

		public void AddForce(Vector3 force, ForceMode mode) {
			if (mode == ForceMode.Force || mode == ForceMode.Impulse) force /= mass;
			// Force and Acceleration are scaled by Time.deltaTime at the call and the velocity
			// changes at once; Unity applies them over its next fixed physics step.
			if (mode == ForceMode.Force || mode == ForceMode.Acceleration) force *= Time.deltaTime;
			velocity += force;
		}
	}

	public struct RaycastHit {
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public class Collision {
		public Collider collider;
		public GameObject gameObject { get { return collider.gameObject; } }
		public Transform transform { get { return collider.transform; } }
	}

	public static class Physics {
		public const int DefaultRaycastLayers = ~(1 << 2);
		internal const float contactOffset = 0.01f;
		static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);
		const float friction = 0.6f;
		static HashSet<Tuple<Collider, Collider>> meeting = new HashSet<Tuple<Collider, Collider>>();

		static List<Collider> colliders() {
			return Engine.objects.SelectMany(g => g.components.OfType<Collider>()).Where(c => c.Active).ToList();
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			return Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask);
		}

		/// <summary>The nearest enabled collider (triggers too) on a layer of the mask along the ray.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			hit = new RaycastHit { distance = float.PositiveInfinity };
			foreach (var c in colliders()) {
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				Vector3 normal;
				float t = c.Raycast(ray, out normal);
				if (t >= 0 && t <= maxDistance && t < hit.distance) hit = new RaycastHit { point = ray.GetPoint(t), normal = normal, distance = t, collider = c };
			}
			return hit.collider != null;
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius) {
			return colliders().Where(c => (c.Closest(position) - position).magnitude <= radius).ToArray();
		}

		/// <summary>Moves the rigidbodies, then sends the messages of the pairs that start or stop meeting.</summary>
		internal static void Step(float dt) {
			var all = colliders();
			foreach (var body in Engine.objects.SelectMany(g => g.components.OfType<Rigidbody>()).ToList()) {
				// A body with detectCollisions off stands still here; in Unity it still falls
				// under gravity, only passing through colliders.
				if (body.isKinematic || !body.detectCollisions || body.destroyed) continue;
				body.velocity += gravity * dt;
				var move = body.velocity * dt;
				body.transform.position += move;
				foreach (var own in body.GetComponents<Collider>().Where(c => c.Active && !c.isTrigger)) {
					foreach (var ground in all.Where(c => !c.isTrigger && c.attachedRigidbody == null && c.Meets(own))) {
						// A body that was on or above the top lands on it; one that first meets it less deep than across
						// (it starts inside) is pushed out upwards, as Unity's physics does; one that walks into its side passes.
						Bounds g = ground.bounds, b = own.bounds;
						float across = Math.Min(Math.Min(b.max.x - g.min.x, g.max.x - b.min.x), Math.Min(b.max.z - g.min.z, g.max.z - b.min.z));
						bool met = meeting.Contains(Tuple.Create(own, ground)) || meeting.Contains(Tuple.Create(ground, own));
						if (b.min.y - move.y < g.max.y - 0.05f && (met || g.max.y - b.min.y >= across)) continue;
						body.transform.position += new Vector3(0, g.max.y - b.min.y, 0);
						var v = body.velocity;
						v.y = Math.Max(0, v.y);
						float h = new Vector3(v.x, 0, v.z).magnitude, slow = friction * -gravity.y * dt;
						if (h > 0) {
							float k = Math.Max(0, h - slow) / h;
							v.x *= k;
							v.z *= k;
						}
						body.velocity = v;
					}
				}
			}
			var now = new HashSet<Tuple<Collider, Collider>>();
			for (int i = 0; i < all.Count; i++) {
				for (int j = i + 1; j < all.Count; j++) {
					Collider a = all[i], b = all[j];
					if (a.transform.root != b.transform.root && a.Meets(b)) now.Add(Tuple.Create(a, b));
				}
			}
			foreach (var p in now.Where(p => !meeting.Contains(p)).ToList()) {
				// Trigger messages go to any pair that meets, even when neither has a rigidbody;
				// Unity sends them only when at least one of the pair has one.
				if (p.Item1.isTrigger || p.Item2.isTrigger) {
					Send(p.Item1, "OnTriggerEnter", p.Item2);
					Send(p.Item2, "OnTriggerEnter", p.Item1);
				} else if (Moving(p.Item1) || Moving(p.Item2)) {
					Send(p.Item1, "OnCollisionEnter", new Collision { collider = p.Item2 });
					Send(p.Item2, "OnCollisionEnter", new Collision { collider = p.Item1 });
				}
			}
			foreach (var p in meeting.Where(p => !now.Contains(p) && p.Item1.Active && p.Item2.Active).ToList()) {
				// Only trigger pairs get an exit message; Unity also sends OnCollisionExit and the
				// Stay messages, which this stub never sends.
				if (p.Item1.isTrigger || p.Item2.isTrigger) {
					Send(p.Item1, "OnTriggerExit", p.Item2);
					Send(p.Item2, "OnTriggerExit", p.Item1);
				}
			}
			meeting = now;
		}

		static bool Moving(Collider c) {
			var r = c.attachedRigidbody;
			return r != null && !r.isKinematic;
		}

		static void Send(Collider to, string message, object arg) {
			foreach (var b in to.gameObject.components.OfType<MonoBehaviour>().ToList()) {
				if (!b.destroyed && b.enabled && !to.destroyed) Engine.Call(b, message, arg);
			}
		}
	}

	public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

	public struct NavMeshHit {
		public Vector3 position;
	}

	public class NavMeshPath {
		public Vector3[] corners { get; internal set; } = new Vector3[0];
		public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;

		public void ClearCorners() { corners = new Vector3[0]; }
	}

	public static class NavMesh {
		/// <summary>
		/// maxDistance and areaMask are ignored and the result is always true; Unity gives false
		/// when no navmesh point lies within maxDistance.
		/// </summary>
		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask) {
			hit = new NavMeshHit { position = sourcePosition };
			return true;
		}

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path) {
			// The line is taken whatever lies between and areaMask is ignored; Unity routes round
			// obstacles and can give a partial or invalid path and false.
			path.corners = new[] { sourcePosition, targetPosition };
			path.status = NavMeshPathStatus.PathComplete;
			return true;
		}
	}
}
