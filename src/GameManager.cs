/*
 * Runs the rounds of a game. Outside a Photon room, Start spawns the chosen car at the team's
 * base. startGame counts 3, 2, 1 a second apart, then starts the first round and the clock. Update
 * counts elapsed time in Racing, or counts down in Battle, FlagCaptured and GoalWon, ending the
 * round at zero. After resultsDuration seconds in Results it begins the next round. It also ranks
 * players, prints results and counts flag captures per team.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zalritor {
	public class GameManager : MonoBehaviour {
		public static GameManager s;
		public Transform spawnsParent;
		public Terrain spawnTerrain;
		public TeamName singlePlayerTeam = TeamName.Blue;
		public float resultsDuration = 8;
		[NonSerialized] public List<Player> sortedPlayerList;
		protected bool clockRunning;
		float resultsTime = -1;

		protected void Awake() {
			s = this;
			// For a plain GameManager the cast gives null, so GameManagerRace.s is null.
			GameManagerRace.s = this as GameManagerRace;
		}

		protected void Start() {
			if (PhotonNetwork.inRoom) return;
			Base b = singlePlayerTeam == TeamName.Red ? Base.red : Base.blue;
			GameObject prefab = GameData.s.settings.carPrefabs[Game.chosenCarNum];
			// Without a base, the prefab's own position is used.
			Game.s.editorTestPlayerObj = b ? Instantiate(prefab, b.spawnPos, b.spawnRot) : Instantiate(prefab);
			Game.s.startTestPlayer();
		}

		public void startGame() { StartCoroutine(countdown()); }

		IEnumerator countdown() {
			Game.s.startGameState(GameState.Countdown);
			for (int i = 3; i > 0; i--) {
				Game.s.inform("" + i);
				yield return new WaitForSeconds(1);
			}
			beginPlay();
		}

		protected virtual void beginPlay() {
			Game.s.startFirstRound();
			startClock();
		}

		public void startClock() { clockRunning = true; }

		protected void Update() {
			Game g = Game.s;
			if (!g) return;
			GameState st = g.gameState;
			// A resultsTime of -1 means not timing yet; the first Results frame stamps it. With 8
			// seconds, the next round starts 8 seconds after results appear.
			if (st != GameState.Results) {
				resultsTime = -1;
			} else if (resultsTime < 0) {
				resultsTime = Time.time;
			} else if (Time.time - resultsTime >= resultsDuration) {
				resultsTime = -1;
				if (CanvasGame.s) CanvasGame.s.txtResults.text = "";
				g.beginNextRound();
				g.startFirstRound();
				return;
			}
			if (!clockRunning) return;
			if (st == GameState.Racing) {
				showClock(Time.time - (float)g.startTime, true);
			} else if (st == GameState.Battle || st == GameState.FlagCaptured || st == GameState.GoalWon) {
				// For example, with beganTimeLeft 120 and a start 30 seconds ago, 90 seconds
				// remain.
				g.curTimeLeft = g.beganTimeLeft - (Time.time - g.startTime);
				if (g.curTimeLeft <= 0) {
					g.curTimeLeft = 0;
					clockRunning = false;
					g.endRound();
				}
				showClock((float)g.curTimeLeft, false);
			}
		}

		void showClock(float secs, bool millis) {
			if (CanvasGame.s) CanvasGame.s.txtClock.text = Game.getClockTxt(secs, millis);
		}

		public void sortThePlayerList() {
			// Highest earned XP first, with ties broken by more kills.
			sortedPlayerList = Game.s.getAllPlayers().OrderByDescending(p => p.getXPearned()).ThenByDescending(p => p.killsWon).ToList();
		}

		public void doShowResults(string title) {
			// An earlier sort is reused, so sortThePlayerList must be called again to refresh it.
			if (sortedPlayerList == null) sortThePlayerList();
			string txt = title;
			foreach (Player p in sortedPlayerList) {
				txt += "\n" + (p.rankWon > 0 ? "#" + p.rankWon + " " : "") + p.nickname + " (" + p.teamName + ")  kills: " + p.killsWon + "  XP: " + p.getXPearned();
			}
			print("Results: " + txt);
			if (CanvasGame.s) CanvasGame.s.txtResults.text = txt;
		}

		public int getMyRankPointsEarned(int rank) {
			// With 4 racers, rank 1 earns 200 and rank 4 earns 50, while rank 5 and rank 0 earn 0.
			return rank < 1 ? 0 : Mathf.Max(0, Game.totalRacers - rank + 1) * 50;
		}

		public void resetAllPlayerBattleProps() {
			foreach (Player p in Game.s.getAllPlayers()) {
				p.resetBattleProps();
				// The client's own entity is skipped.
				if (!p.isClient && p.curEntity) p.curEntity.beginNextRound();
			}
		}

		public void ClientWonFlag() {
			Player c = Game.s.client;
			Game.s.inform(c.nickname + " captured the flag!");
			flagWon(c.curEntity);
		}

		public void flagWon(PlayerEntity pe) {
			// The capture counts for the team of the entity that carried the flag.
			if (pe.player.teamNameEnum == TeamName.Blue) Game.s.teamBlueFlags++;
			else Game.s.teamRedFlags++;
			Game.s.flagCaptured(pe);
		}
	}
}
