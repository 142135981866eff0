/*
 * Hold-zone passenger with a fixed start pose. The trigger boards it into an accepting car,
 * jumpOutOfHoldZone drops it beside the car, rescue hides it, and resetPos returns it to the
 * start.
 */
using UnityEngine;

namespace Zalritor {
	// A rescue passenger: rides in a car's passengerHoldZone until the car reaches the VictimEscapeZone.
	public class Victim : MonoBehaviour, IPassenger {
		[System.NonSerialized] public float sqrDistToHomeTarget;
		[System.NonSerialized] public bool isRescued;
		mgCar car;
		PosRot start;
		Player player;
		Rigidbody rb;

		/// <summary>
		/// A destroyed car also reads as not in a car, through Unity's object truth test.
		/// </summary>
		public bool inCar { get { return car; } }

		void Awake() {
			start = new PosRot(transform.position, transform.rotation);
			player = GetComponent<Player>();
			rb = GetComponent<Rigidbody>();
		}

		void OnTriggerEnter(Collider col) {
			mgCar c = col.GetComponentInParent<mgCar>();
			// Boards only through the hold zone collider itself, only once, and only if
			// addPassenger accepts.
			if (inCar || isRescued || !player || !c || col.transform != c.passengerHoldZone || !c.addPassenger(player)) return;
			car = c;
			if (rb) rb.isKinematic = true;
			transform.parent = c.passengerHoldZone;
			transform.localPosition = Vector3.zero;
		}

		// The car clears its passenger list itself after calling this.
		public void enterEscapeZone() {
			print(player.nickname + " rescued!");
			if (Game.s) Game.s.inform(player.nickname + " Rescued!");
			jumpOutOfHoldZone(true);
		}

		public void jumpOutOfHoldZone(bool rescued) {
			transform.parent = null;
			if (car) {
				transform.position = car.tf.position + car.tf.right * 3 + Vector3.up;
				// Lands 3 units right of the car and 1 up, with the car's velocity plus 5 upward.
				if (rb) rb.velocity = car.rb.velocity + Vector3.up * 5;
			}
			if (rb) rb.isKinematic = false;
			car = null;
			if (rescued) {
				isRescued = true;
				gameObject.SetActive(false);
			}
		}

		public void resetPos() {
			// The car is told first because jumpOutOfHoldZone clears the link.
			if (car) car.removePassenger(player);
			jumpOutOfHoldZone(false);
			isRescued = false;
			transform.match(start);
			if (rb) rb.velocity = Vector3.zero;
		}
	}
}
