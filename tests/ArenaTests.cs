/*
 * Runs the arena game under the stub engine and checks round flow, scoring, on-screen messages,
 * saved settings, XP saving and player lookups. Every test works on the Game singleton through g,
 * advances simulated time with World.steps or EngineLoop.Step, and feeds input through
 * Input.SetKey and Input.SetAxis. The helpers shown, press, drive and sparks wrap the reads and
 * inputs the tests repeat. Each assertion comes right after the stepping that should have produced
 * its state, so the step lengths in a test are the timings it checks.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zalritor.Example;

namespace Zalritor.Tests {
	public class ArenaTests {
		/// <summary>
		/// Reads Game.s on every use, so after a scene reload it gives the new Game rather than a
		/// cached one.
		/// </summary>
		static Game g => Game.s;

		/// <summary>
		/// When there is not exactly one informTxt object, this returns a count such as "0 texts"
		/// instead of throwing, so a failed assertion shows how many were found.
		/// </summary>
		static string shown() {
			var t = GameObject.FindGameObjectsWithTag("informTxt");
			return t.Length == 1 ? t[0].GetComponent<TextMesh>().text : t.Length + " texts";
		}

		/// <summary>
		/// Holds the key down for one EngineLoop.Step(1), so code that reads input in that step
		/// sees it, then releases it.
		/// </summary>
		static void press(KeyCode k) {
			Input.SetKey(k, true);
			EngineLoop.Step(1);
			Input.SetKey(k, false);
		}

		/// <summary>
		/// Places the car facing yaw degrees about Y, then holds full forward throttle for at most
		/// 300 steps, stopping early once done returns true, and releases the throttle afterwards.
		/// </summary>
		static void drive(mgCar car, Vector3 pos, float yaw, Func<bool> done) {
			car.transform.position = pos;
			car.transform.rotation = Quaternion.Euler(0, yaw, 0);
			Input.SetAxis("Vertical", 1);
			for (int i = 0; i < 300 && !done(); i++) EngineLoop.Step(1);
			Input.SetAxis("Vertical", 0);
		}

		/// <summary>
		/// GameObject.Find or the chained Transform.Find gives null when the base or the
		/// Fireworks/sparks path is missing, so this throws instead of returning false.
		/// </summary>
		static bool sparks(string team) {
			return GameObject.Find("BaseTeam-" + team).transform.Find("Fireworks/sparks").gameObject.activeSelf;
		}

		[Fact]
		public void battle_round_runs_to_results_and_next_round() {
			World.load("Arena");
			GameData.s.settings.totalTimePerRound = 10;
			World.steps(0.1f);
			Assert.Equal(GameState.Countdown, g.gameState);
			Assert.Equal("3", shown());
			Assert.True(g.cursorIsDefault);
			World.steps(3.5f);
			CanvasGame c = CanvasGame.s;
			Assert.Equal(GameState.Battle, g.gameState);
			Assert.False(g.cursorIsDefault);
			Assert.True(c.healthBarObj.activeSelf && c.panelTeamInfo.activeSelf && g.GetComponent<AudioSource>().isPlaying);
			// With totalTimePerRound at 10, the clock reads 00:09 here, the same value checked
			// again right after the next round starts.
			Assert.Equal("00:09", c.txtClock.text);
			g.client.addXPearned(40);
			g.addTeamKill(TeamName.Blue);
			World.steps(9.5f);
			Assert.Equal(GameState.Results, g.gameState);
			// The blue team kill decides the round, while the client's own line still shows kills:
			// 0 and the 40 XP added earlier.
			Assert.StartsWith("BLUE Won most Kills! (x2 XP)\n" + g.client.nickname + " (blue)  kills: 0  XP: 40\nBot ", c.txtResults.text);
			Assert.True(sparks("blue"));
			Assert.False(sparks("red") || c.panelTeamInfo.activeSelf);
			Assert.Equal(40, PlayerPrefs.GetInt("xp"));
			Assert.NotEqual(0, g.client.cFreezeMode);
			// Eight more seconds carry the game from the results into the next round's battle.
			World.steps(8);
			Assert.Equal(GameState.Battle, g.gameState);
			// The sum checks that the blue kills, the earned XP and the freeze mode all read zero
			// after the reset.
			Assert.Equal(0, g.teamBlueKills + g.client.getXPearned() + g.client.cFreezeMode);
			Assert.True(g.client.curEntity.isAlive);
			Assert.Equal("", c.txtResults.text);
			Assert.Equal("00:09", c.txtClock.text);
		}

		[Fact]
		public void results_winner_by_flags_then_goals_then_kills_else_tie() {
			World.battle();
			g.client.addXPearned(40);
			// Sets both teams' flags, goals and kills, ends the round, and checks the title line,
			// winningTeam and winningBase, with an empty winner expecting no base.
			void round(int rf, int bf, int rg, int bg, int rk, int bk, string title, string winner) {
				g.startGameState(GameState.Battle);
				g.teamRedFlags = rf; g.teamBlueFlags = bf; g.teamRedGoals = rg; g.teamBlueGoals = bg; g.teamRedKills = rk; g.teamBlueKills = bk;
				g.endRound();
				Assert.StartsWith(title + "\n", CanvasGame.s.txtResults.text);
				Assert.Equal(winner, g.winningTeam);
				Assert.Equal(winner == "" ? null : GameObject.Find("BaseTeam-" + winner), g.winningBase);
			}
			// One flag against none wins for red, although blue leads in goals 2 to 0 and in kills
			// 3 to 0.
			round(1, 0, 0, 2, 0, 3, "Team RED Wins! (x2 XP)", "red");
			Assert.True(sparks("red"));
			Assert.False(sparks("blue"));
			Assert.True(PlayerPrefs.HasKey("xp"));
			Assert.Equal(0, PlayerPrefs.GetInt("xp"));
			// With flags tied at 1, blue wins on goals 2 to 1 even though red has 3 kills to 0.
			round(1, 1, 1, 2, 3, 0, "Team BLUE Wins! (x2 XP)", "blue");
			Assert.True(sparks("blue"));
			round(0, 0, 2, 1, 0, 0, "Team RED Wins! (x2 XP)", "red");
			// With flags and goals tied, red wins on kills 3 to 2, and the title changes to the
			// kills wording.
			round(0, 0, 1, 1, 3, 2, "RED Won most Kills! (x2 XP)", "red");
			round(0, 0, 0, 0, 1, 2, "BLUE Won most Kills! (x2 XP)", "blue");
			// All counts zero gives the tie title and an empty winner.
			round(0, 0, 0, 0, 0, 0, "It's a TIE!", "");
			Assert.Equal(0, PlayerPrefs.GetInt("xp"));
		}

		[Fact]
		public void driving_into_enemy_flag_grabs_it_and_own_base_captures_it() {
			mgCar car = World.battle();
			Flag red = GameObject.Find("flag-red").GetComponent<Flag>();
			Vector3 home = red.transform.position;
			// Because done always returns false, this runs the full 300 steps, showing that
			// driving away from the enemy flag neither grabs it nor scores.
			drive(car, new Vector3(0, 1.2f, -55), 180, () => false);
			Assert.Null(car.flagAttached);
			Assert.Equal(0, g.teamBlueFlags);
			// Starts at z 85 facing +Z and stops as soon as a flag is attached.
			drive(car, new Vector3(0, 1.2f, 85), 0, () => car.flagAttached);
			Assert.Same(red, car.flagAttached);
			Assert.Same(car, g.getTeamFlagger("red"));
			Assert.Null(g.getTeamFlagger("blue"));
			Assert.Equal(GameState.Battle, g.gameState);
			// Driving back toward z -55 while carrying the flag should end Battle with a capture.
			drive(car, new Vector3(0, 1.2f, -55), 180, () => g.gameState != GameState.Battle);
			Assert.Equal(GameState.FlagCaptured, g.gameState);
			Assert.Equal(1, g.teamBlueFlags);
			Assert.Equal(1, g.client.flagsWon);
			Assert.Null(car.flagAttached);
			Assert.Equal(home, red.transform.position);
			Assert.Contains("BLUE Flags: 1  RED Flags: 0", CanvasGame.s.txtStats.text);
			// The FlagCaptured state must last past 1.4 seconds and end before 1.6.
			World.steps(1.4f);
			Assert.Equal(GameState.FlagCaptured, g.gameState);
			World.steps(0.2f);
			Assert.Equal(GameState.Battle, g.gameState);
		}

		[Fact]
		public void team_kills_and_goals_update_stats_and_master_room() {
			World.battle();
			// Connecting and creating a room, then turning off single-player, lets the room's
			// custom properties mirror the team scores.
			PhotonNetwork.PhotonServerSettings.AppID = "app";
			PhotonNetwork.ConnectUsingSettings("1.0");
			EngineLoop.Step(1);
			Assert.True(PhotonNetwork.CreateRoom("room"));
			Game.isSinglePlayer = false;
			var props = PhotonNetwork.room.CustomProperties;
			g.addTeamKill(TeamName.Red);
			Assert.StartsWith("BLUE Kills: 0  RED Kills: 1\n", CanvasGame.s.txtStats.text);
			Assert.Equal(1, props["redKills"]);
			Assert.Equal(0, props["blueFlags"]);
			// No goal has been scored yet, so blueGoals has no entry, while the flag and kill
			// counts already have one.
			Assert.Null(props["blueGoals"]);
			SoccarBall ball = new GameObject("ball").AddComponent<SoccarBall>();
			ball.transform.position = new Vector3(5, 0, 5);
			GameData.s.settings.isSoccarGame = true;
			// A goal given with a player names that player in the message, and one given without a
			// player names the team, as in "Red Scored!".
			g.addTeamGoal(TeamName.Blue, g.client);
			Assert.Equal(GameState.GoalWon, g.gameState);
			Assert.Equal("blue", g.winningTeam);
			Assert.Equal(g.client.nickname + " Scored!", shown());
			Assert.EndsWith("BLUE Goals: 1  RED Goals: 0", CanvasGame.s.txtStats.text);
			Assert.Equal(1, props["blueGoals"]);
			Assert.Equal((int)GameState.GoalWon, props["gameState"]);
			g.addTeamGoal(TeamName.Red);
			Assert.Equal("Red Scored!", shown());
			// After 3.1 seconds the game is back in Battle and the ball has returned to the
			// origin.
			World.steps(3.1f);
			Assert.Equal(GameState.Battle, g.gameState);
			Assert.Equal(Vector3.zero, ball.transform.position);
			// Starting the next round resets the room's kill and goal entries to 0.
			g.beginNextRound();
			Assert.Equal(0, props["redKills"]);
			Assert.Equal(0, props["blueGoals"]);
			Assert.Equal(0, props["redGoals"]);
		}

		[Fact]
		public void logged_in_client_posts_xp_and_save_errors_are_told() {
			World.load("Lobby");
			var account = Scenes.server.AddAccount("ace", "pw", "Ace", 100);
			World.steps(1);
			// Logs in through text commands, starting from an account that holds 100 XP.
			Program.run("type login ace");
			Program.run("type pass pw");
			World.steps(0.1f);
			Program.run("click login");
			World.steps(3);
			Assert.True(phpLogin.logged);
			Program.run("load Arena");
			World.steps(3.5f);
			Game.isSinglePlayer = false;
			g.client.addXPearned(50);
			g.addTeamKill(TeamName.Blue);
			// Ending an online round posts the XP: 100 on the account plus 50 earned gives 150,
			// and initXP follows.
			g.endRound();
			World.steps(0.1f);
			Assert.Equal(150, account.xp);
			Assert.Equal(150, (int)phpLogin.initXP);
			Assert.Equal("...Please Wait...", shown());
			Assert.False(g.savingData);
			// After saveClientXP with 20 more earned, the account still holds 150.
			g.client.addXPearned(20);
			g.saveClientXP();
			World.steps(0.1f);
			Assert.Equal(150, account.xp);
			account.xp = 120;
			// With the account moved to 120 behind the client's back, this save reports failure,
			// leaving both the account and initXP as they were.
			g.updateAndSaveClientXP(200);
			World.steps(0.1f);
			Assert.Equal("** ERROR: Save Failed! **", shown());
			Assert.Equal(120, account.xp);
			Assert.Equal(150, (int)phpLogin.initXP);
			int saved = 0;
			g.updateAndSaveClientXP(150, () => saved++);
			World.steps(0.1f);
			Assert.Equal("...Please Wait...", shown());
			Assert.Equal(120, account.xp);
			// A guest gets a login prompt, and nothing is saved.
			phpLogin.isGuest = true;
			g.updateAndSaveClientXP(300);
			World.steps(0.1f);
			Assert.Equal("You must Login to save XP!", shown());
			Assert.Equal(120, account.xp);
			Assert.False(g.savingData);
			Game.isSinglePlayer = true;
			// In single-player the XP goes straight to PlayerPrefs.
			g.updateAndSaveClientXP(310);
			Assert.Equal(310, PlayerPrefs.GetInt("xp"));
			// saved reaches 3 although only the 150 save was given the callback, so it runs on the
			// two later saves as well.
			Assert.Equal(3, saved);
		}

		[Fact]
		public void messages_show_one_at_a_time_and_fade() {
			mgCar car = World.battle();
			World.steps(2.5f);
			Assert.Empty(GameObject.FindGameObjectsWithTag("informTxt"));
			g.inform("Hello");
			// Informing the same text twice still leaves a single message shown.
			g.inform("Hello");
			Assert.Equal("Hello", shown());
			Assert.True(GameObject.FindGameObjectWithTag("informTxt").transform.localPosition.y > 0);
			g.informBottom("Low", 1);
			Assert.Equal("Low", shown());
			Transform low = GameObject.FindGameObjectWithTag("informTxt").transform;
			// The bottom message replaces the top one, sits below centre and is parented to the
			// camera.
			Assert.True(low.localPosition.y < 0 && low.parent == g.cam.transform);
			World.steps(1.2f);
			// At 1.2 seconds a one-second bottom message is shrinking, and by 1.5 it is gone and
			// lastInformMsg is cleared.
			Assert.True(low.localScale.x < 0.5f);
			World.steps(0.3f);
			Assert.Empty(GameObject.FindGameObjectsWithTag("informTxt"));
			Assert.Equal("", g.lastInformMsg);
			g.informDmg(-25, car.transform.position, Vector3.up);
			g.informDmg(-999999, car.transform.position, Vector3.zero);
			var dmg = UnityEngine.Object.FindObjectsOfType<TextMesh>().Where(t => t.name == "dmgTxt(Clone)").ToArray();
			// A damage of -25 shows as "25", and -999999 shows "(TeamMate)"; only the first, given
			// a direction, gets an InheritVelocity.
			Assert.Equal(new[] { "25", "(TeamMate)" }, dmg.Select(t => t.text));
			Assert.NotNull(dmg[0].GetComponent<InheritVelocity>());
			Assert.Null(dmg[1].GetComponent<InheritVelocity>());
			World.steps(1.1f);
			Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<TextMesh>(), t => t.name == "dmgTxt(Clone)");
			g.showInfoTxt("Go!", 1);
			Assert.Equal("Go!", g.infoTxt.text);
			World.steps(1.05f);
			Assert.Equal("", g.infoTxt.text);
		}

		[Fact]
		public void settings_are_kept_and_keys_mute_and_pause() {
			World.battle();
			g.setMusicVol(0.3f);
			g.setSfxVol(0.6f);
			Assert.Equal(0.3f, PlayerPrefs.GetFloat("musicVol"));
			Assert.Equal(0.6f, PlayerPrefs.GetFloat("sfxVol"));
			Assert.Equal(0.3f, g.GetComponent<AudioSource>().volume);
			// The stored preference key ends with the game's title and holds the resolution index
			// plus one, 3 at the start.
			string key = "ScreenResIndexPlusOne" + GameData.s.settings.title;
			Assert.Equal(3, g.screenResolutions.Length);
			Assert.Equal(3, PlayerPrefs.GetInt(key));
			g.setPlayerPreferredScreenResolutionIndex(1);
			SceneManager.LoadScene("Arena");
			// After setting index 1 and reloading the scene, the stored value reads back as 1.
			Assert.Equal(1, g.playerPreferredScreenResolutionIndexPlusOne);
			g.applyPlayerPreferredScreenResolutionToFullScreen();
			Assert.Equal(1280, Screen.width);
			// Index 4 is past the three resolutions, so the width stays at 1280.
			g.setPlayerPreferredScreenResolutionIndex(4);
			g.applyPlayerPreferredScreenResolutionToFullScreen();
			Assert.Equal(1280, Screen.width);
			g.setPlayerPreferredScreenResolutionIndex(3);
			g.applyPlayerPreferredScreenResolutionToFullScreen();
			Assert.Equal(1920, Screen.width);
			World.steps(3.5f);
			// M toggles the audio listener volume between 0 and 1 and tells the player so.
			press(KeyCode.M);
			Assert.Equal(0f, AudioListener.volume);
			Assert.Equal("Audio Off", shown());
			press(KeyCode.M);
			Assert.Equal(1f, AudioListener.volume);
			Assert.Equal("Audio On", shown());
			// Escape opens the pause menu and shows the default cursor, and a second Escape closes
			// it and hides the cursor.
			press(KeyCode.Escape);
			Assert.True(PauseMenuPanel.s.panel.activeSelf && g.pauseMenuVisible && g.cursorIsDefault);
			press(KeyCode.Escape);
			Assert.False(PauseMenuPanel.s.panel.activeSelf || g.pauseMenuVisible || g.cursorIsDefault);
			// While chat has focus, both M and Escape are ignored.
			g.isChatFocused = true;
			press(KeyCode.M);
			press(KeyCode.Escape);
			Assert.Equal(1f, AudioListener.volume);
			Assert.False(PauseMenuPanel.s.panel.activeSelf);
		}

		[Fact]
		public void player_lookups_and_other_player_events() {
			World.battle();
			Player c = g.client, added = null, removed = null;
			g.OnOtherPlayerAdded.AddListener(p => added = p);
			g.OnOtherPlayerRemoved.AddListener(p => removed = p);
			Player other = UnityEngine.Object.Instantiate(GameData.s.settings.carPrefabs[0]).AddComponent<Player>();
			// The new player joins the red team with photon ID 7 and actor ID 8, which the lookups
			// below find.
			other.init(false, 7, 8, "red", 0, false);
			Assert.Same(other, added);
			Assert.Same(c, g.getPlayerWithPhotonID(0));
			Assert.Same(other, g.getPlayerWithPhotonID(7));
			Assert.Same(other, g.getPlayerWithActorID(8));
			Assert.Null(g.getPlayerWithPhotonID(100));
			Assert.Null(g.getPlayerWithActorID(100));
			Assert.Equal(4, g.getAllPlayers().Count);
			// Four players in all, with the client last in the list.
			Assert.Same(c, g.getAllPlayers()[3]);
			Assert.Equal(3, g.getTeamEnemies(c).Length);
			// The red player has no enemies, while the client has three.
			Assert.Empty(g.getTeamEnemies(other));
			Collider wheel = other.tf.GetComponentInChildren<WheelCollider>();
			Assert.Same(other, g.tryGetPlayer(wheel));
			// The wheel collider finds its player, but not when the extra argument is true; the
			// client's own body collider is found with it.
			Assert.Null(g.tryGetPlayer(wheel, true));
			Assert.Same(c, g.tryGetPlayer(c.tf.GetComponent<Collider>(), true));
			Assert.Null(g.tryGetPlayer(GameObject.Find("Ground").GetComponent<Collider>()));
			// Removing null raises no removal event.
			g.removeOtherPlayer(null);
			Assert.Null(removed);
			g.removeOtherPlayer(other);
			Assert.Same(other, removed);
			Assert.Null(g.getPlayerWithPhotonID(7));
			Assert.Equal(3, g.getAllPlayers().Count);
			// 125.5 seconds gives "02:05", and 65.257 with the flag set gives "01:05:25": 1
			// minute, 5 seconds and 25 hundredths, with the rest dropped.
			Assert.Equal("02:05", Game.getClockTxt(125.5f, false));
			Assert.Equal("01:05:25", Game.getClockTxt(65.257f, true));
		}
	}
}
