/*
 * Gun state: init enables it and calls reset, which stops panning and aligns it with its parent's
 * rotation.
 */
using UnityEngine;

namespace Zalritor {
	public class mgGun : MonoBehaviour {
		[System.NonSerialized] public bool isEnabled, isPanning;

		public void init() {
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
