/*
 * Plain holder for where a hit happened and the velocity it carried.
 */
using UnityEngine;

namespace Zalritor {
	public class HitInfo {
		public Vector3 pos, velocity;
		public HitInfo(Vector3 pos, Vector3 vel) { this.pos = pos; velocity = vel; }
	}
}
