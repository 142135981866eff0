// Stand-in for the Exploder asset's ExploderObject (nothing breaks into pieces: the object is pushed, then removed).
using UnityEngine;

namespace Exploder {
	public class ExploderObject : MonoBehaviour {
		public float Force = 1;

		public void ExplodeObject(GameObject obj) {
			Rigidbody rb = obj.GetComponent<Rigidbody>();
			if (rb) rb.AddForce(Random.onUnitSphere * Force, ForceMode.Impulse);
			Destroy(obj, 2f);
		}
	}
}
