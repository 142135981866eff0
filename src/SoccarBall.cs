/*
 * Ball reset for goal rounds. resetGoalRound restores the Awake pose and stops all motion.
 * startInvokeResetGoalRound does that after 3 seconds, calling endGoalRound by name, then returns
 * the game to Battle.
 */
using UnityEngine;

namespace Zalritor {
	public class SoccarBall : MonoBehaviour {
		public static SoccarBall s;
		PosRot start;
		Rigidbody rb;

		void Awake() {
			s = this;
			start = new PosRot(transform.position, transform.rotation);
			rb = GetComponent<Rigidbody>();
		}

		public void resetGoalRound() {
			transform.match(start);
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
