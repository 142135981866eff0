using UnityEngine;

namespace Zalritor {
	public class ForceField : MonoBehaviour {
		public float origAlpha = 1;

		void setOrigAlpha(float a) {
			origAlpha = a;
			Renderer r = GetComponent<Renderer>();
			if (!r) return;
			Color c = r.material.color;
			c.a = a;
			r.material.color = c;
		}
	}
}
