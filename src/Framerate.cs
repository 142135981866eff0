/*
 * Keeps a smoothed frame rate: each frame moves 5% of the way toward 1/deltaTime, skipping frames
 * whose deltaTime is zero.
 */
using UnityEngine;

namespace Zalritor {
	public class Framerate : MonoBehaviour {
		public static Framerate s;
		[System.NonSerialized] public float fpsAvg = 60f;

		void Awake() {
			s = this;
		}

		void Update() {
			if (Time.deltaTime > 0) fpsAvg = Mathf.Lerp(fpsAvg, 1f / Time.deltaTime, 0.05f);
		}
	}
}
