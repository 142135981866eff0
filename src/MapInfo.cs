/*
 * Per-map asset of global throttle, turbo and jump multipliers and respawn-near-base options.
 */
using UnityEngine;

namespace Zalritor {
	public class MapInfo : ScriptableObject {
		public float globalThrottleCoef = 1, globalGroundTurboCoef = 1, globalAirTurboCoef = 1, globalJumpForce = 1;
		public bool newRoundSpawnNearBase;
		public float respawnInBaseMinDist;
	}
}
