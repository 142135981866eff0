/*
 * Planet gravity. Registered rigidbodies lose Unity gravity, and each fixed step they are pulled
 * toward this object's centre at the strength of Physics.gravity, whatever their mass.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zalritor {
	public class mgPlanet : MonoBehaviour {
		public float playerFrict = 1f, radius = 100f;
		[System.NonSerialized] public float waterRadius;
		[System.NonSerialized] public Transform tf;
		readonly List<Rigidbody> rbs = new List<Rigidbody>();

		void Awake() {
			tf = transform;
		}

		public void addRigidbody(Rigidbody rb) {
			// Null or already registered bodies are ignored.
			if (!rb || rbs.Contains(rb)) return;
			rbs.Add(rb);
			rb.useGravity = false;
		}

		public void assignPlayerRB(Rigidbody rb) {
			addRigidbody(rb);
		}

		void FixedUpdate() {
			float g = Physics.gravity.magnitude;
			// Destroyed bodies are dropped before the pull is applied.
			rbs.RemoveAll(r => !r);
			foreach (Rigidbody r in rbs)
				r.AddForce((tf.position - r.position).normalized * g, ForceMode.Acceleration);
		}
	}
}
