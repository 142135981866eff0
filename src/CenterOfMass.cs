/*
 * Caches its own transform in tf at Awake for other code to read.
 */
using UnityEngine;

namespace Zalritor {
	public class CenterOfMass : MonoBehaviour {
		[System.NonSerialized] public Transform tf;

		void Awake() {
			tf = transform;
		}
	}
}
