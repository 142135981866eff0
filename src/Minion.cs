using UnityEngine;

namespace Zalritor {
	public class Minion : MonoBehaviour {
		[System.NonSerialized] public mgCar ownerCar;
		[System.NonSerialized] public bool turboDesired;

		// The minion's car steers and throttles as its owner does (mgCar reads ownerCar when isMinion).
		public void init(mgCar owner) {
			ownerCar = owner;
			mgCar car = GetComponent<mgCar>();
			car.isMinion = true;
			car.minion = this;
			car.init();
			transform.position = owner.tf.position - owner.tf.forward * 8 + owner.tf.right * Random.Range(-4f, 4f);
			transform.rotation = owner.tf.rotation;
		}

		void Update() {
			turboDesired = ownerCar && ownerCar.turboActive;
		}
	}
}
