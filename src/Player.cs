/*
 * Per-participant record for the client, remote players and bots: team, nickname, level, battle
 * counters and links to its car and entities. init registers the player with Game, then uses or
 * spawns its car, sets it up, inserts the player and places it. revive works from the death time
 * the car reports.
 */
using System.Linq;
using UnityEngine;

namespace Zalritor {
	public class Player : MonoBehaviour {
		public bool isClient, isBot, isEnemy, isAlive = true, isInCar, botIsFinished, killedHoldingFlag, savedClientXP;
		public int photonID, actorID, curLevel, curXP, killsWon, flagsWon, rankWon, cFreezeMode;
		public string nickname = "", teamName = "", enemyTeamName = "";
		public TeamName teamNameEnum;
		public float cSelfDestroy, dmgLocalPlayerCaused, timeOfLastActivity;
		public Transform tf;
		public PlayerEntity curEntity;
		public mgCar drivingCar;
		public Soldier soldier;
		public NetPlayer netPlayer;
		int xpEarned;
		float timeKilled = -1000, timeDied = -1000;
		bool selfDestructing;

		public float secsSinceKilled { get { return Time.time - timeKilled; } }
		public bool canExitCar { get { return soldier != null; } }

		public void init(bool isClient, int photonID, int actorID, string teamName, int carNum, bool isBot) {
			this.isClient = isClient;
			this.photonID = photonID;
			this.actorID = actorID;
			this.isBot = isBot;
			// Any name but red, in any case, counts as Blue. "RED" gives red, Red and enemy blue,
			// while "green" keeps teamName green but becomes Blue with enemy red.
			this.teamName = teamName.ToLower();
			teamNameEnum = this.teamName == "red" ? TeamName.Red : TeamName.Blue;
			enemyTeamName = teamNameEnum == TeamName.Red ? "blue" : "red";
			Game g = Game.s;
			if (isClient) {
				nickname = phpLogin.formNickname.Length > 0 ? phpLogin.formNickname : PhotonNetwork.playerName.Length > 0 ? PhotonNetwork.playerName : "Player";
				netPlayer = gameObject.AddComponent<NetPlayer>();
				g.client = this;
			} else {
				// Bots are numbered by the bots already in otherPlayers before addOtherPlayer
				// runs, so the first gets Bot 1.
				nickname = isBot ? "Bot " + (g.otherPlayers.Count(p => p.isBot) + 1) : "Player " + actorID;
				g.addOtherPlayer(this);
			}
			assignLevel(isClient ? (int)phpLogin.curXP : 0);
			timeOfLastActivity = Time.time;

			mgCar car = GetComponent<mgCar>();
			// A car already on this object is used; otherwise carNum indexes carPrefabs, and tf
			// then points at the spawned car, not at this object.
			if (!car) car = Instantiate(GameData.s.settings.carPrefabs[carNum]).GetComponent<mgCar>();
			tf = car.transform;
			if (isBot) {
				car.botBrain = car.GetComponent<BotBrain>();
				car.isRaceBot = Game.playMode == PlayMode.Race;
			}
			car.init();
			car.homeBase = teamNameEnum == TeamName.Blue ? Base.blue : Base.red;
			car.OnDeath.AddListener(() => timeDied = Time.time);
			car.insertPlayer(this);
			car.initPos();
			if (isClient) car.assignUpgrades(phpLogin.getUpgradesList(phpLogin.getUpgradesTxt()));
		}

		public void addXPearned(int xp) { xpEarned += xp; }
		public int getXPearned() { return xpEarned; }

		public void resetBattleProps() {
			xpEarned = killsWon = flagsWon = 0;
			dmgLocalPlayerCaused = 0;
			killedHoldingFlag = savedClientXP = false;
		}

		public void assignLevel(int xp) {
			curLevel = Game.calcLevel(xp);
			// For the client, curXP always comes from phpLogin, even though the level was computed
			// from the xp argument.
			curXP = isClient ? (int)phpLogin.curXP : xp;
		}

		public void assignIsEnemy() {
			Player c = Game.s.client;
			isEnemy = !isClient && c != null && c.teamName != teamName;
		}

		/// <summary>
		/// Teammates are sorted by photonID. With IDs 9, 2 and 5 and this player 5, it returns 1
		/// and totalAtPos 3; a player not found gives -1.
		/// </summary>
		public int getTeamPositionIndex(out int totalAtPos) {
			var team = Game.s.getAllPlayers().Where(p => p.teamName == teamName).OrderBy(p => p.photonID).ToList();
			totalAtPos = team.Count;
			return team.IndexOf(this);
		}

		public void revive() {
			isAlive = true;
			cSelfDestroy = 0;
			// secsSinceKilled then counts from the last car death; before any death both times are
			// -1000.
			timeKilled = timeDied;
		}

		public void selfDestruct(string msg) {
			// The flag stops a nested call while addHealth runs and is cleared afterwards, so
			// later calls still work; the message is sent even if the entity was already dead.
			if (selfDestructing) return;
			selfDestructing = true;
			if (curEntity && curEntity.isAlive && curEntity.health > 0) curEntity.addHealth(-curEntity.health, PlayerEntity.InjuryCause.Suicide);
			selfDestructing = false;
			Game.s.inform(nickname + " " + msg);
		}
	}
}
