/*
 * A follow camera. Each LateUpdate eases toward a point dist behind and height above the client's
 * entity, along its flattened forward, and looks one unit above it. In cockpit mode with a
 * cockpitCamPos it snaps to that point instead. moveCamToCar passes t = 1 to jump there at once.
 */
using UnityEngine;

namespace Zalritor {
	public class CarCam : MonoBehaviour {
		public static CarCam s;
		public GameObject arrowPointer;
		public bool viewModeCockpit;
		public float dist = 12f, height = 5f, followRate = 5f;
		[System.NonSerialized] public Transform carTF;

		void Awake() {
			s = this;
		}

		void Start() {
			if (Game.s) Game.s.carCam = this;
		}

		void LateUpdate() {
			// For example, 5 × 0.02 s gives 0.1 of the way per frame.
			follow(Mathf.Clamp01(followRate * Time.deltaTime));
		}

		void follow(float t) {
			Game g = Game.s;
			if (!g || !g.hasClient || !g.client.curEntity) return;
			PlayerEntity pe = g.client.curEntity;
			carTF = pe.transform;
			pe.carCam = this;
			mgCar car = pe as mgCar;
			if (viewModeCockpit && car && car.cockpitCamPos) {
				transform.position = car.cockpitCamPos.position;
				transform.rotation = car.cockpitCamPos.rotation;
				return;
			}
			Vector3 fwd = carTF.forward;
			fwd.y = 0;
			// A car pointing nearly straight up or down has no usable flat forward, so world
			// forward is used instead.
			if (fwd.sqrMagnitude < 0.01f) fwd = Vector3.forward;
			Vector3 target = carTF.position - fwd.normalized * dist + Vector3.up * height;
			transform.position = Vector3.Lerp(transform.position, target, t);
			transform.LookAt(carTF.position + Vector3.up);
		}

		public void moveCamToCar() {
			follow(1);
		}

		public void beginNextRound() {
			moveCamToCar();
		}
	}
}
