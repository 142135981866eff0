/*
 * Index of a transform in this rig's hierarchy list, built once on the first call; -1 if not
 * found.
 */
using UnityEngine;

namespace Zalritor {
	public class RigAssembly : MonoBehaviour {
		Transform[] bones;

		public int getID(Transform t) {
			if (bones == null) bones = GetComponentsInChildren<Transform>();
			return System.Array.IndexOf(bones, t);
		}
	}
}
