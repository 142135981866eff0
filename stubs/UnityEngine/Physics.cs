// Stand-in for Unity's physics engine (Physics, Rigidbody, colliders, raycasts, contacts; the engine can't be had here).
using System.Collections.Generic;

namespace UnityEngine {
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
	public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic }
	[System.Flags]
	public enum RigidbodyConstraints {
		None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezePosition = 14,
		FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112, FreezeAll = 126
	}

	public struct WheelFrictionCurve { public float stiffness; }

	public struct RaycastHit {
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		public Transform transform => collider == null ? null : collider.transform;
	}

	public class Collision {
		public Collider collider;
		public Vector3 relativeVelocity;
		public Rigidbody rigidbody => collider.attachedRigidbody;
		public Transform transform => rigidbody != null ? rigidbody.transform : collider.transform;
		public GameObject gameObject => transform.gameObject;
	}

	public class Collider : Component {
		public bool enabled = true, isTrigger;
		public Rigidbody attachedRigidbody {
			get {
				for (var t = transform; t != null; t = t.parent) {
					var r = t.GetComponent<Rigidbody>();
					if (r != null) return r;
				}
				return null;
			}
		}
		internal bool live => this != null && enabled && gameObject.activeInHierarchy;
	}

	public class BoxCollider : Collider {
		public Vector3 center, size = Vector3.one;
		/// <summary>
		/// Bounds are axis-aligned in world space and ignore rotation, while a Unity BoxCollider
		/// turns with its transform.
		/// </summary>
		internal void Bounds(out Vector3 lo, out Vector3 hi) {
			Vector3 c = transform.TransformPoint(center), s = transform.lossyScale;
			Vector3 h = new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)) * 0.5f;
			lo = c - h; hi = c + h;
		}
	}

	public class WheelCollider : Collider {
		public float radius = 0.5f, suspensionDistance = 0.3f, motorTorque, brakeTorque;
		public WheelFrictionCurve forwardFriction = new WheelFrictionCurve { stiffness = 1 };
		public bool isGrounded { get; internal set; }
	}

	public class Rigidbody : Component {
		public float mass = 1, drag, angularDrag = 0.05f, maxAngularVelocity = 7;
		public bool useGravity = true, isKinematic;
		public Vector3 velocity, angularVelocity;
		public RigidbodyConstraints constraints;
		public CollisionDetectionMode collisionDetectionMode;
		internal Vector3 dv, dw;
		Vector3? inertia;
		/// <summary>
		/// With no value set, the tensor is the mass on each axis; Unity derives it from the
		/// attached colliders.
		/// </summary>
		public Vector3 inertiaTensor { get => inertia ?? Vector3.one * mass; set => inertia = value; }
		public Vector3 position { get => transform.position; set => transform.position = value; }

		float Per(ForceMode m) => m == ForceMode.Force ? Time.fixedDeltaTime / mass : m == ForceMode.Acceleration ? Time.fixedDeltaTime : m == ForceMode.Impulse ? 1 / mass : 1;
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => dv += force * Per(mode);
		public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(force), mode);
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) {
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - transform.position, force), mode);
		}
		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) {
			Vector3 t = transform.InverseTransformDirection(torque), i = inertiaTensor;
			if (mode == ForceMode.Force || mode == ForceMode.Impulse) t = new Vector3(t.x / i.x, t.y / i.y, t.z / i.z) * mass;
			dw += transform.TransformDirection(t) * Per(mode);
		}
		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(transform.TransformDirection(torque), mode);
		public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddRelativeTorque(new Vector3(x, y, z), mode);
	}

	public class Physics {
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
		static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();
		static Dictionary<(Collider, Object), Collider> inside = new Dictionary<(Collider, Object), Collider>();

		public static void IgnoreCollision(Collider a, Collider b, bool ignore = true) {
			if (ignore) { ignored.Add((a, b)); ignored.Add((b, a)); } else { ignored.Remove((a, b)); ignored.Remove((b, a)); }
		}

		public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = -1) => Raycast(ray.origin, ray.direction, out _, maxDistance, layerMask);
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -1) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -1) => Cast(origin, direction, maxDistance, layerMask, null, out hitInfo);

		static float C(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
		static Vector3 Axis(int i, float s) => new Vector3(i == 0 ? s : 0, i == 1 ? s : 0, i == 2 ? s : 0);

		/// <summary>
		/// Only enabled non-trigger BoxColliders can be hit; Unity tests every collider shape and,
		/// with default settings, triggers as well.
		/// </summary>
		static bool Cast(Vector3 o, Vector3 d, float max, int mask, Rigidbody skip, out RaycastHit hit) {
			hit = default;
			d = d.normalized;
			foreach (var b in Object.FindObjectsOfType<BoxCollider>()) {
				if (!b.enabled || b.isTrigger || (mask & 1 << b.gameObject.layer) == 0 || skip != null && b.attachedRigidbody == skip) continue;
				b.Bounds(out var lo, out var hi);
				float t0 = 0, t1 = max;
				Vector3 n = Vector3.zero;
				bool ok = true, entered = false;
				for (int i = 0; i < 3 && ok; i++) {
					float oi = C(o, i), di = C(d, i), l = C(lo, i), h = C(hi, i);
					if (Mathf.Abs(di) < 1e-9f) { ok = oi >= l && oi <= h; continue; }
					float a = (l - oi) / di, c = (h - oi) / di, s = -1;
					if (a > c) { var x = a; a = c; c = x; s = 1; }
					if (a > t0) { t0 = a; n = Axis(i, s); entered = true; }
					if (c < t1) t1 = c;
					ok = t0 <= t1;
				}
				if (!ok || !entered) continue;
				max = t0;
				hit = new RaycastHit { point = o + d * t0, normal = n, distance = t0, collider = b };
			}
			return hit.collider != null;
		}

		static bool Overlap(BoxCollider a, BoxCollider b, out Vector3 push) {
			a.Bounds(out var alo, out var ahi);
			b.Bounds(out var blo, out var bhi);
			push = Vector3.zero;
			float best = float.PositiveInfinity;
			for (int i = 0; i < 3; i++) {
				float up = C(bhi, i) - C(alo, i), down = C(ahi, i) - C(blo, i);
				if (up <= 0 || down <= 0) return false;
				if (up < best) { best = up; push = Axis(i, up); }
				if (down < best) { best = down; push = Axis(i, -down); }
			}
			return true;
		}

		static bool Contains(BoxCollider b, Vector3 p) {
			b.Bounds(out var lo, out var hi);
			return p.x >= lo.x && p.x <= hi.x && p.y >= lo.y && p.y <= hi.y && p.z >= lo.z && p.z <= hi.z;
		}

		static void Send(Collider c, string msg, object arg) {
			c.gameObject.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
			var rb = c.attachedRigidbody;
			if (rb != null && rb.gameObject != c.gameObject) rb.gameObject.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
		}

		internal static void Simulate(float dt) {
			var bodies = Object.FindObjectsOfType<Rigidbody>();
			var wheels = Object.FindObjectsOfType<WheelCollider>();
			var solids = new List<BoxCollider>();
			var triggers = new List<BoxCollider>();
			foreach (var b in Object.FindObjectsOfType<BoxCollider>()) if (b.enabled) (b.isTrigger ? triggers : solids).Add(b);

			foreach (var rb in bodies) {
				if (rb.isKinematic) { rb.dv = rb.dw = Vector3.zero; continue; }
				Transform tf = rb.transform;
				Vector3 v = rb.velocity + rb.dv, w = rb.angularVelocity + rb.dw;
				rb.dv = rb.dw = Vector3.zero;
				if (rb.useGravity) v += gravity * dt;
				v *= Mathf.Clamp01(1 - rb.drag * dt);
				w *= Mathf.Clamp01(1 - rb.angularDrag * dt);

				Vector3 up = tf.up, fw = tf.forward, rt = tf.right;
				float lift = 0;
				bool grounded = false;
				Vector3 nrm = Vector3.zero;
				// Wheels use a simplified model: a ray cast down from each wheel lifts the body,
				// and motor, brake and a small sideways damping act straight on the velocity,
				// unlike Unity's suspension and tire friction.
				foreach (var wc in wheels) {
					if (!wc.enabled || wc.attachedRigidbody != rb) continue;
					wc.isGrounded = Cast(wc.transform.position + up * wc.radius, -up, 2 * wc.radius + wc.suspensionDistance, -1, rb, out var hit);
					if (!wc.isGrounded) continue;
					grounded = true;
					nrm += hit.normal;
					lift = Mathf.Max(lift, 2 * wc.radius + wc.suspensionDistance / 2 - hit.distance);
					float k = dt / wc.radius / rb.mass, f = Vector3.Dot(v, fw);
					v -= fw * (Mathf.Sign(f) * Mathf.Min(Mathf.Abs(f), wc.brakeTorque * k));
					v += fw * (wc.motorTorque * wc.forwardFriction.stiffness * k);
					v -= rt * (Vector3.Dot(v, rt) * 0.05f);
				}
				var cs = rb.constraints;
				if (grounded) {
					float vu = Vector3.Dot(v, up);
					if (vu < 0) v -= up * vu;
					if (lift > 0 && (cs & RigidbodyConstraints.FreezePositionY) == 0) tf.position += up * lift;
					w = up * Vector3.Dot(w, up);
					if ((cs & RigidbodyConstraints.FreezeRotation) == 0) tf.rotation = Quaternion.AngleAxis(Vector3.Angle(up, nrm) * 0.1f, Vector3.Cross(up, nrm)) * tf.rotation;
				}

				if (w.sqrMagnitude > rb.maxAngularVelocity * rb.maxAngularVelocity) w = w.normalized * rb.maxAngularVelocity;
				if ((cs & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
				if ((cs & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
				if ((cs & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
				if ((cs & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0;
				if ((cs & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0;
				if ((cs & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0;
				rb.velocity = v;
				rb.angularVelocity = w;
				tf.position += v * dt;
				float ang = w.magnitude * dt * Mathf.Rad2Deg;
				if (ang > 0) tf.rotation = (Quaternion.AngleAxis(ang, w) * tf.rotation).normalized;
			}

			var now = new HashSet<(Collider, Collider)>();
			var owner = solids.ConvertAll(b => b.attachedRigidbody);
			bool movable(Rigidbody body) => body != null && !body.isKinematic && (body.constraints & RigidbodyConstraints.FreezePosition) != RigidbodyConstraints.FreezePosition;
			void settle(Rigidbody body, Vector3 n) {
				float vn = Vector3.Dot(body.velocity, n);
				if (vn < 0) body.velocity -= n * vn;
				body.angularVelocity = n * Vector3.Dot(body.angularVelocity, n);
			}
			// Only pairs of BoxColliders collide, and only OnCollisionEnter is ever sent; Unity
			// also sends OnCollisionStay and OnCollisionExit.
			for (int i = 0; i < solids.Count; i++) {
				Rigidbody rb = owner[i];
				if (!movable(rb)) continue;
				BoxCollider a = solids[i];
				for (int j = 0; j < solids.Count; j++) {
					BoxCollider b = solids[j];
					Rigidbody ob = owner[j];
					if (ob == rb || ignored.Contains((a, b)) || now.Contains((b, a)) || !Overlap(a, b, out var push)) continue;
					now.Add((a, b));
					Vector3 rel = rb.velocity - (ob != null ? ob.velocity : Vector3.zero), n = push.normalized;
					bool both = movable(ob);
					float share = both ? ob.mass / (rb.mass + ob.mass) : 1;
					rb.transform.position += push * share;
					settle(rb, n);
					if (both) {
						ob.transform.position -= push * (1 - share);
						settle(ob, -n);
					}
					if (contacts.Contains((a, b)) || contacts.Contains((b, a))) continue;
					Send(a, "OnCollisionEnter", new Collision { collider = b, relativeVelocity = rel });
					Send(b, "OnCollisionEnter", new Collision { collider = a, relativeVelocity = -rel });
				}
			}
			contacts = now;

			var cands = new List<Collider>(solids);
			foreach (var wc in wheels) if (wc.enabled) cands.Add(wc);
			var stay = new Dictionary<(Collider, Object), Collider>();
			// OnTriggerStay is never sent here, while Unity sends it on every physics step for
			// each pair that stays inside a trigger.
			foreach (var t in triggers) {
				Rigidbody tb = t.attachedRigidbody;
				foreach (var c in cands) {
					Rigidbody cb = c.attachedRigidbody;
					if (cb == tb || ignored.Contains((t, c))) continue;
					Object unit = cb != null ? (Object)cb : c;
					if (stay.ContainsKey((t, unit)) || !(c is BoxCollider bc ? Overlap(t, bc, out _) : Contains(t, c.transform.position))) continue;
					bool had = inside.TryGetValue((t, unit), out var was);
					stay[(t, unit)] = had && was.live ? was : c;
					if (had) continue;
					Send(t, "OnTriggerEnter", c);
					Send(c, "OnTriggerEnter", t);
				}
			}
			foreach (var p in inside) {
				Collider t = p.Key.Item1, c = p.Value;
				if (stay.ContainsKey(p.Key) || !t.live || !c.live) continue;
				Send(t, "OnTriggerExit", c);
				Send(c, "OnTriggerExit", t);
			}
			inside = stay;
		}
	}
}
