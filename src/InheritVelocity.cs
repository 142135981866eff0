/*
 * Moves its object by vel each frame and multiplies vel by coef every frame, so the decay depends
 * on frame rate; coef 1 keeps speed constant.
 */
using UnityEngine;

namespace Zalritor {
	public class InheritVelocity : MonoBehaviour {
		public Vector3 vel;
		public float coef = 1f;

		public void init(Vector3 vel, float coef = 1) {
			this.vel = vel;
			this.coef = coef;
		}

		void Update() {
			transform.position += vel * Time.deltaTime;
			vel *= coef;
		}
	}
}
