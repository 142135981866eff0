/*
 * Drives a bot car on each physics step. updateTarget picks a point: a far point ahead and up
 * after intendFlyAway, a path point in races, else the nearest living enemy, else the enemy flag.
 * getSteerVector turns that point into steer and throttle. Jets get a target but no steering here.
 * A car slower than stuckSpeed for more than maxStuckFrames steps is reset to the track if it is a
 * race bot, otherwise it reverses for reverseSecs. explode halts the bot until revive.
 */
using UnityEngine;

namespace Zalritor {
	public class BotBrain : MonoBehaviour {
		public Vector3 botTargetPos;
		public int cStuckframes, maxStuckFrames = 100;
		public float respawnDelay = 3, lerpToBotTargetRate = 5, stuckSpeed = 1, reverseSecs = 1.5f;
		mgCar car;
		bool dead, flyAway;
		float reverseUntil;

		void FixedUpdate() {
			if (!car) car = GetComponent<mgCar>();
			if (!car || !car.hasPlayer || dead || car.player.botIsFinished || !Game.s.gameActive || car.player.cFreezeMode > (int)FreezeMode.None) return;
			updateTarget();
			if (car.pentityType == PentityType.Jet) return;
			Vector2 v = getSteerVector();
			car.steer = v.x;
			car.throttle = v.y;
			cStuckframes = car.curVelMag < stuckSpeed ? cStuckframes + 1 : 0;
			if (cStuckframes > maxStuckFrames) {
				cStuckframes = 0;
				if (car.isRaceBot) car.resetToTrack();
				else reverseUntil = Time.time + reverseSecs;
			}
		}

		void updateTarget() {
			Transform t = car.tf;
			if (flyAway) {
				botTargetPos = t.position + t.forward * 1000 + Vector3.up * 300;
			} else if (Game.playMode == PlayMode.Race && Paths.s && Paths.s.points.Count > 0) {
				// goalPathNum is clamped into the list, so 30 with 24 points picks point 23.
				botTargetPos = Paths.s.points[Mathf.Clamp((int)car.goalPathNum, 0, Paths.s.points.Count - 1)].position;
			} else {
				PlayerEntity best = null;
				float bestDist = float.MaxValue;
				foreach (Player p in Game.s.getAllPlayers()) {
					if (p.teamName == car.player.teamName || !p.curEntity || !p.curEntity.isAlive) continue;
					float d = Vector3.Distance(t.position, p.curEntity.tf.position);
					if (d < bestDist) { bestDist = d; best = p.curEntity; }
				}
				// The flag is searched only when no enemy was found. If neither exists, the
				// previous target stays.
				GameObject flag = best ? null : GameObject.Find("flag-" + car.player.enemyTeamName);
				if (best) botTargetPos = best.tf.position;
				else if (flag) botTargetPos = flag.transform.position;
			}
		}

		public Vector2 getSteerVector() {
			if (!car) return Vector2.zero;
			Vector3 local = car.tf.InverseTransformPoint(botTargetPos);
			float yawRate = car.rb ? car.tf.InverseTransformDirection(car.rb.angularVelocity).y * Mathf.Rad2Deg : 0;
			// Steer is the bearing to the target in degrees, minus 0.3 times the yaw rate in
			// degrees per second, divided by 45 and clamped. A target 45° to the right with no
			// spin gives 1.
			float steer = Mathf.Clamp((Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg - yawRate * 0.3f) / 45f, -1, 1);
			if (Time.time < reverseUntil) return new Vector2(-steer, -1);
			// Throttle eases to 0.5 at full steer. While reversing, steer is mirrored and throttle
			// is -1.
			return new Vector2(steer, 1 - Mathf.Abs(steer) * 0.5f);
		}

		public void explode() {
			dead = true;
			cStuckframes = 0;
			if (car) car.steer = car.throttle = 0;
		}

		public void revive() {
			dead = flyAway = false;
			cStuckframes = 0;
		}

		public void intendFlyAway() { flyAway = true; }
	}
}
