/*
 * Damages a car that collides with this zone by dmg times its armorCoef, at most once per coolDown
 * seconds, using a timestamp stored on the car. A stored time of 0 or less counts as no earlier
 * hit.
 */
using UnityEngine;

namespace Zalritor {
	public class CarDmgZone : MonoBehaviour {
		public float dmg = 10f;
		public float coolDown = 1f;

		public void OnCarCollisionEnter(Collision c, mgCar car) {
			if (car.timeOfLastDmgZoneCollision > 0 && Time.time - car.timeOfLastDmgZoneCollision < coolDown) return;
			car.timeOfLastDmgZoneCollision = Time.time;
			car.addHealth(-dmg * car.armorCoef, PlayerEntity.InjuryCause.CarCrush);
		}
	}
}
