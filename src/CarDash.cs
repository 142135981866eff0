/*
 * Shows turboHighlight for highlightDur seconds after each highlightTurbo call; calling Update
 * directly makes it appear at once, not a frame later.
 */
using UnityEngine;

namespace Zalritor {
	public class CarDash : MonoBehaviour {
		public static CarDash s;
		public GameObject turboHighlight;
		public float highlightDur = 1f;
		float highlightEnd = -1;

		void Awake() {
			s = this;
		}

		public void highlightTurbo() {
			highlightEnd = Time.time + highlightDur;
			Update();
		}

		void Update() {
			if (turboHighlight) turboHighlight.SetActive(Time.time < highlightEnd);
		}
	}
}
