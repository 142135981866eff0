using UnityEngine;

namespace Zalritor {
	public class mgGun : MonoBehaviour {
		[System.NonSerialized] public bool isEnabled, isPanning;
		[System.NonSerialized] public PlayerEntity owner;

		public void init() {
			owner = GetComponentInParent<PlayerEntity>();
			isEnabled = true;
			reset();
		}

		public void reset() {
			setPanning(false);
			transform.localRotation = Quaternion.identity;
		}

		public void setPanning(bool b) {
			isPanning = b;
		}
	}
}
