/*
 * Hands out finishing places from the shared Game.rankCount. rankWon serves the local client and
 * also stamps its car's place and race time; rankWonBot serves a bot found by photonID. A player
 * who already has a place keeps it.
 */
using UnityEngine;

namespace Zalritor {
	public class NetCar : MonoBehaviour {
		public void rankWon() {
			Player c = Game.s.client;
			if (c.rankWon > 0) return;
			c.rankWon = ++Game.rankCount;
			mgCar car = GetComponent<mgCar>();
			if (car) {
				car.rankWon = c.rankWon;
				car.rankWonElapsedTime = Time.time - Game.s.startTime;
			}
			print(c.nickname + " finished in place " + c.rankWon);
		}

		public void rankWonBot(int photonID) {
			Player p = Game.s.getOtherPlayersAndBots().Find(x => x.isBot && x.photonID == photonID);
			if (p == null || p.rankWon > 0) return;
			p.rankWon = ++Game.rankCount;
			print(p.nickname + " finished in place " + p.rankWon);
		}
	}
}
