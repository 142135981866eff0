/*
 * Registers itself as FlagManager.s and sends every Flag in the scene back home on request.
 */
using UnityEngine;

namespace Zalritor {
	public class FlagManager : MonoBehaviour {
		public static FlagManager s;

		void Awake() { s = this; }

		public void dropAllFlags(string reason) {
			foreach (Flag f in FindObjectsOfType<Flag>()) f.drop(reason);
		}
	}
}
