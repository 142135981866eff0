/*
 * Sets the alpha of its renderer's material colour, and does nothing when there is no renderer.
 */
using UnityEngine;

namespace Zalritor {
	public class ForceField : MonoBehaviour {
		void setOrigAlpha(float a) {
			Renderer r = GetComponent<Renderer>();
			if (!r) return;
			Color c = r.material.color;
			c.a = a;
			r.material.color = c;
		}
	}
}
