/*
 * Registers the two team bases in the static blue and red fields by object name. It caches the
 * base position and the spawn pose from a child named spawnPos, falling back to the base itself.
 */
using UnityEngine;

namespace Zalritor {
	public class Base : MonoBehaviour {
		public static Base blue, red;
		public Vector3 pos, spawnPos;
		public Quaternion spawnRot;

		void Awake() {
			if (name == "BaseTeam-blue") blue = this;
			else if (name == "BaseTeam-red") red = this;
			pos = transform.position;
			Transform sp = transform.Find("spawnPos");
			if (!sp) sp = transform;
			spawnPos = sp.position;
			spawnRot = sp.rotation;
		}
	}
}
