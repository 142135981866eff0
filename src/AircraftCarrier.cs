/*
 * Places a jet at rest on the carrier's spawn point, marks it as on the runway and links its
 * JetParams back to this carrier. Each physics step then clears that mark once the jet is more
 * than runwayLength from the spawn point. From then on the carrier stops tracking the jet.
 */
using UnityEngine;

namespace Zalritor {
	public class AircraftCarrier : MonoBehaviour {
		public Transform spawnPosTF;
		public TeamName team;
		public float runwayLength = 150f;
		mgCar jet;

		void Awake() {
			// Without a spawn point the carrier's own transform is used.
			if (!spawnPosTF) spawnPosTF = transform;
		}

		public void init(mgCar car) {
			jet = car;
			car.tf.position = spawnPosTF.position;
			car.tf.rotation = spawnPosTF.rotation;
			car.rb.velocity = Vector3.zero;
			car.rb.angularVelocity = Vector3.zero;
			car.jetParams.aircraftCarrier = this;
			car.jetParams.isOnRunway = true;
			car.jetParams.timeSinceRunway = 0;
		}

		void FixedUpdate() {
			if (!jet) return;
			if (jet.jetParams.isOnRunway && (jet.tf.position - spawnPosTF.position).magnitude > runwayLength)
				jet.jetParams.isOnRunway = false;
			if (!jet.jetParams.isOnRunway) jet = null;
		}
	}
}
