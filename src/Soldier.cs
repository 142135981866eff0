/*
 * Switches the on-foot soldier between driving and walking. Driving hides and freezes it; leaving
 * puts it beside the car and hands the player back to it.
 */
using UnityEngine;

namespace Zalritor {
	// A driver on foot. While driving, PlayerEntity.Update keeps it at its player's car.
	public class Soldier : PlayerEntity {
		public GameObject bodyMesh;
		public bool inFirstPersonMode;
		public SoldierDriver driver { get { return GetComponent<SoldierDriver>(); } }

		public void toggleIsDriving(bool isDriving, mgCar car) {
			if (bodyMesh) bodyMesh.SetActive(!isDriving && !inFirstPersonMode);
			if (colliders != null)
				foreach (Collider c in colliders)
					if (c) c.enabled = !isDriving;
			if (rb) rb.isKinematic = isDriving;
			if (isDriving) return;
			if (car) {
				// The exit spot is 3 units to the car's right and 1 up, upright at the car's
				// heading, moving with the car.
				tf.position = car.tf.position + car.tf.right * 3 + Vector3.up;
				tf.rotation = Quaternion.Euler(0, car.tf.eulerAngles.y, 0);
				if (rb) rb.velocity = car.rb.velocity;
			}
			if (player) {
				player.curEntity = this;
				player.drivingCar = null;
				player.isInCar = false;
			}
		}
	}
}
