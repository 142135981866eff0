/*
 * Damage readout for a PlayerEntity, which it registers with on Start. showDmg ignores gains and
 * zero and shows a loss rounded, so -12.6 reads -13.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor {
	public class PlayerStatusTag : MonoBehaviour {
		public PlayerEntity pe;
		public GameObject healthPanelObj;
		public RectTransform healthRect;
		public Text txtDmg;

		void Start() {
			if (pe) pe.statusTag = this;
		}

		public void showDmg(float delta) {
			if (delta >= 0) return;
			if (txtDmg) txtDmg.text = "" + Mathf.RoundToInt(delta);
		}
	}
}
