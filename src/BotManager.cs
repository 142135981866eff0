/*
 * Spawns numBots bot cars once, on the first frame that Game.s has a client. Each gets a BotBrain
 * and a Player on the team opposite GameManager.s.singlePlayerTeam, numbered from 100.
 * countEnemySpawn allows spawns while spawnsLeft stays above zero, counting down.
 */
using UnityEngine;

namespace Zalritor {
	public class BotManager : MonoBehaviour {
		public static BotManager s;
		public int numBots = 3, spawnsLeft = 30;
		bool spawned;

		void Awake() { s = this; }

		void Update() {
			if (spawned || !Game.s || !Game.s.hasClient) return;
			spawned = true;
			string team = GameManager.s.singlePlayerTeam == TeamName.Blue ? "red" : "blue";
			for (int i = 0; i < numBots; i++) {
				GameObject go = Instantiate(GameData.s.settings.carPrefabs[0]);
				go.AddComponent<BotBrain>();
				go.AddComponent<Player>().init(false, 100 + i, 100 + i, team, 0, true);
			}
		}

		public bool countEnemySpawn(Player p) {
			if (spawnsLeft <= 0) return false;
			spawnsLeft--;
			return true;
		}

		public void flagWon(PlayerEntity pe) { GameManager.s.flagWon(pe); }
	}
}
