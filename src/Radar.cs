/*
 * Radar object reachable as s, shown or hidden by toggling its own GameObject.
 */
using UnityEngine;

namespace Zalritor {
	public class Radar : MonoBehaviour {
		public static Radar s;

		void Awake() {
			s = this;
		}

		public void setVisible(bool b) {
			gameObject.SetActive(b);
		}
	}
}
