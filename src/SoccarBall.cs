using UnityEngine;

namespace Zalritor {
	public class SoccarBall : MonoBehaviour {
		public static SoccarBall s;
		Vector3 startPos;
		Quaternion startRot;
		Rigidbody rb;

		void Awake() {
			s = this;
			startPos = transform.position;
			startRot = transform.rotation;
			rb = GetComponent<Rigidbody>();
		}

		public void resetGoalRound() {
			transform.position = startPos;
			transform.rotation = startRot;
			if (rb) {
				rb.velocity = Vector3.zero;
				rb.angularVelocity = Vector3.zero;
			}
		}

		public void startInvokeResetGoalRound() { Invoke("endGoalRound", 3); }

		void endGoalRound() {
			resetGoalRound();
			Game.s.startGameState(GameState.Battle);
		}
	}
}
