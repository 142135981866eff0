/*
 * Race game manager. getStartTF hands out the children of startSlots in turn and wraps around.
 * beginPlay stamps Game's start time, enters Racing and starts the clock.
 */
using UnityEngine;

namespace Zalritor {
	public class GameManagerRace : GameManager {
		public static new GameManagerRace s;
		public int totalLaps = 3, numBotLookAheadPathPoints = 3;
		public Transform startSlots;
		int nextSlot;

		public Transform getStartTF() {
			// With no slots, every car starts at the manager's own transform.
			if (!startSlots || startSlots.childCount == 0) return transform;
			return startSlots.GetChild(nextSlot++ % startSlots.childCount);
		}

		protected override void beginPlay() {
			Game.s.startTime = Time.time;
			Game.s.startGameState(GameState.Racing);
			startClock();
		}
	}
}
