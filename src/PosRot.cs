/*
 * Position and rotation pair, put back on a transform by the match extension.
 */
using UnityEngine;

namespace Zalritor {
	public struct PosRot {
		public Vector3 pos;
		public Quaternion rot;
		public PosRot(Vector3 pos, Quaternion rot) { this.pos = pos; this.rot = rot; }
	}
}
