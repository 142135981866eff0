using UnityEngine;
using UnityEngine.UI;

namespace Zalritor {
	// Stays on an active object so `s` is set; its `panel` is hidden until the version is wrong.
	public class WrongVersionPanel : MonoBehaviour {
		public static WrongVersionPanel s;
		public GameObject panel;
		public Text txtMsg;
		[System.NonSerialized] public string url;

		void Awake() {
			s = this;
			if (panel) panel.SetActive(false);
		}

		public void HandleWrongVersion(int thisVersion, int reqVersion, string url) {
			this.url = url;
			(panel ? panel : gameObject).SetActive(true);
			if (txtMsg) txtMsg.text = "You are using version " + thisVersion + ". Please download version " + reqVersion + " from " + url;
		}
	}
}
