/*
 * Scene path whose points are this object's direct children in hierarchy order, gathered once in
 * Awake and shared through s.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zalritor {
	public class Paths : MonoBehaviour {
		public static Paths s;
		public List<Transform> points = new List<Transform>();

		void Awake() {
			s = this;
			points.Clear();
			foreach (Transform t in transform) points.Add(t);
		}
	}
}
