/*
 * Debug aid that only logs a labelled position and size; nothing is drawn.
 */
using UnityEngine;

namespace Zalritor {
	public static class db {
		public static void cube(Vector3 pos, float size, string label) {
			Debug.Log("db.cube " + label + " at " + pos + " size " + size);
		}
	}
}
