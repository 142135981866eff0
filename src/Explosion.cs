/*
 * On Start, damages every PlayerEntity and pushes every non-kinematic Rigidbody within radius,
 * both falling off linearly to zero at the edge. Afterwards it drifts, its velocity shrinking 2%
 * per frame, until it is destroyed after lifetime seconds.
 */
using UnityEngine;

namespace Zalritor {
	public class Explosion : MonoBehaviour {
		public float force = 1000f, playerForceCoef = 1f, radius = 15f, damageCoef = 30f, lifetime = 3f;
		Vector3 vel;

		public void init(float force, float playerForceCoef, float radius, float damageCoef, Vector3 vel, float scale) {
			this.force = force * scale;
			this.playerForceCoef = playerForceCoef;
			this.radius = radius * scale;
			this.damageCoef = damageCoef;
			this.vel = vel;
		}

		// Start comes after init, so the blast uses the values init gave.
		void Start() {
			Destroy(gameObject, lifetime);
			Vector3 p = transform.position;
			foreach (PlayerEntity pe in FindObjectsOfType<PlayerEntity>()) {
				float d = Vector3.Distance(pe.transform.position, p);
				// With radius 15 and damageCoef 30, an entity 5 units away takes 30 × (1 - 5/15) =
				// 20 damage.
				if (d < radius) pe.addHealth(-damageCoef * (1 - d / radius));
			}
			foreach (Rigidbody rb in FindObjectsOfType<Rigidbody>()) {
				Vector3 dir = rb.position - p;
				float d = dir.magnitude;
				if (d >= radius || rb.isKinematic) continue;
				float f = force * (1 - d / radius) * (rb.GetComponent<PlayerEntity>() ? playerForceCoef : 1f);
				// A body at the very centre is pushed straight up.
				rb.AddForce((d > 0.01f ? dir / d : Vector3.up) * f, ForceMode.Impulse);
			}
		}

		void Update() {
			transform.position += vel * Time.deltaTime;
			vel *= 0.98f;
		}
	}
}
