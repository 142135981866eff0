/*
 * Per-wheel physics helper. Each fixed step it drives the WheelCollider from the car's throttle,
 * keeps the car's count of grounded wheels, and probes for nearby ground and terrain contact.
 */
using UnityEngine;

namespace Zalritor {
	public class SuperWheel : MonoBehaviour {
		public WheelCollider wheelCol;
		// Per unit of car mass: a held full throttle (engineThrottle near 66) gives about 8 m/s² on four wheels.
		public float torqueCoef = 0.015f;
		public float groundDist = 0.5f;
		[System.NonSerialized] public bool isGrounded, onGround, touchingTerrain;
		mgCar car;

		void Awake() {
			if (!wheelCol) wheelCol = GetComponent<WheelCollider>();
			car = GetComponentInParent<mgCar>();
		}

		void FixedUpdate() {
			if (!wheelCol) return;
			if (car && car.rb) wheelCol.motorTorque = car.engineThrottle * torqueCoef * car.rb.mass;
			// The car's counter changes only when this wheel's grounded state flips: +1 on
			// landing, -1 on leaving.
			if (car && isGrounded != wheelCol.isGrounded) car.wheelsOnGround += isGrounded ? -1 : 1;
			isGrounded = wheelCol.isGrounded;
			Vector3 p = transform.position;
			float reach = wheelCol.radius + wheelCol.suspensionDistance;
			RaycastHit hit;
			// The ray reaches reach plus groundDist on all layers and ignores the car's own
			// hierarchy. Radius 0.4 and suspension 0.3 give a 1.2 ray with the default 0.5.
			bool below = Physics.Raycast(new Ray(p, -transform.up), out hit, reach + groundDist, -1) && hit.transform.root != transform.root;
			onGround = isGrounded || below;
			Terrain ter = Terrain.activeTerrain;
			// With an active terrain, the wheel must be within 0.1 of the sampled height; without
			// one, the ray must hit the Ground layer.
			touchingTerrain = isGrounded && (ter ? p.y - reach <= ter.SampleHeight(p) + ter.transform.position.y + 0.1f : below && hit.transform.gameObject.layer == LayerMask.NameToLayer("Ground"));
		}
	}
}
