/*
 * Turns on every child object, such as the inactive sparks, and logs it.
 */
using UnityEngine;

namespace Zalritor {
	public class FinishBox : MonoBehaviour {
		public void activate() {
			print(name + ": fireworks!");
			foreach (Transform t in transform) t.gameObject.SetActive(true);
		}
	}
}
