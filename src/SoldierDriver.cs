using UnityEngine;

namespace Zalritor {
	public class SoldierDriver : MonoBehaviour {
		// A car that is already exploding is not blown up a second time by ejectPlayer.
		public void clientExitCar(bool carExploding) {
			Soldier so = GetComponent<Soldier>();
			mgCar car = so.player ? so.player.drivingCar : null;
			if (car && car.player == so.player) car.ejectPlayer(carExploding && car.health > 0);
			else so.toggleIsDriving(false, car);
		}
	}
}
