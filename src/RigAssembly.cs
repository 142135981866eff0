using UnityEngine;

namespace Zalritor {
	public class RigAssembly : MonoBehaviour {
		public Transform[] bones;

		public int getID(Transform t) {
			if (bones == null || bones.Length == 0) bones = GetComponentsInChildren<Transform>();
			return System.Array.IndexOf(bones, t);
		}
	}
}
