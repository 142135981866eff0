using UnityEngine;

namespace Zalritor {
	public class Radar : MonoBehaviour {
		public static Radar s;
		[System.NonSerialized] public bool isVisible = true;

		void Awake() {
			s = this;
		}

		public void setVisible(bool b) {
			isVisible = b;
			gameObject.SetActive(b);
		}
	}
}
