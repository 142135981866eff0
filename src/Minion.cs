using UnityEngine;

namespace Zalritor {
	public class Minion : MonoBehaviour {
		[System.NonSerialized] public mgCar ownerCar;
		[System.NonSerialized] public bool turboDesired;

		// The minion's car gets a driver of its owner's team and follows the owner's steering, throttle and turbo.
		public void init(mgCar owner) {
			ownerCar = owner;
			mgCar car = GetComponent<mgCar>();
			car.isMinion = true;
			car.minion = this;
			car.init();
			Player p = gameObject.AddComponent<Player>();
			p.teamName = owner.player.teamName;
			p.teamNameEnum = owner.player.teamNameEnum;
			p.nickname = owner.player.nickname + "'s minion";
			car.insertPlayer(p);
			transform.position = owner.tf.position - owner.tf.forward * 8 + owner.tf.right * Random.Range(-4f, 4f);
			transform.rotation = owner.tf.rotation;
		}

		void Update() {
			turboDesired = ownerCar && ownerCar.turboActive;
		}
	}
}
