/*
 * Per-jet flight tuning read by other code, plus runtime runway state and the team's aircraft
 * carrier. assignTeam looks the carrier up only when none is assigned.
 */
using UnityEngine;

namespace Zalritor {
	public class JetParams : MonoBehaviour {
		public float aerodynamicEffect = 0.01f, groundedLiftCoef = 0.5f, jetLiftCoef = 1f;
		public float jetBankXCoef = 0.005f, jetBankZCoef = 0.01f, jetRotSpeed = 2f, jetThrottleRate = 0.5f;
		public float rotSpeedToVelCoef = 1f, underwaterFrict = 0.95f, underwaterSteerFrict = 0.5f;
		public bool autoTurboOnRunway = true;
		public Vector2 bankingClamp = new Vector2(45, 30), mouseSensitivity = new Vector2(0.1f, 0.1f);
		public AircraftCarrier aircraftCarrier;
		[System.NonSerialized] public bool isOnRunway;
		[System.NonSerialized] public float timeSinceRunway;
		[System.NonSerialized] public Quaternion exitRunwayRot = Quaternion.identity;

		public void assignTeam(TeamName team) {
			// When several active carriers share the team, the last one found wins; with none, the
			// field stays empty.
			if (!aircraftCarrier)
				foreach (AircraftCarrier ac in FindObjectsOfType<AircraftCarrier>())
					if (ac.team == team) aircraftCarrier = ac;
		}

		// The carrier lets go of a jet that is no longer on its runway.
		public void explode() {
			isOnRunway = false;
			timeSinceRunway = 0;
		}
	}
}
