using UnityEngine;

namespace Zalritor {
	// Stays on an active object so `s` is set; shows and hides its `panel` (or else its own object).
	public class PauseMenuPanel : MonoBehaviour {
		public static PauseMenuPanel s;
		public GameObject panel;
		[System.NonSerialized] public bool isVisible;

		void Awake() {
			s = this;
			if (panel) panel.SetActive(false);
		}

		public void setVisible(bool b) {
			isVisible = b;
			(panel ? panel : gameObject).SetActive(b);
		}
	}
}
