/*
 * Tests that drive the race scene frame by frame through the engine loop. Each test starts with
 * race, which loads the Race scene, sets the lap count and waits 3.5 seconds until the game is
 * Racing. It then teleports the client or bot car onto path points with put and checks path
 * progress, lap counting, wrong-way destruction, finish ranks, XP and reset-to-track. The helpers
 * assume 24 path points, and they read and write the singletons Game.s, Paths.s and
 * GameManagerRace.s.
 */
using UnityEngine;
using Xunit;

namespace Zalritor.Tests {
	public class RaceTests {
		static mgCar race(int laps) {
			World.load("Race");
			GameManagerRace.s.totalLaps = laps;
			World.steps(3.5f);
			Assert.Equal(GameState.Racing, Game.s.gameState);
			return Game.s.client.drivingCar;
		}

		static mgCar bot() { return Game.s.otherPlayers[0].drivingCar; }
		static Vector3 pt(int i) { return Paths.s.points[i].position; }

		/// <summary>
		/// Lifts the car 1.2 units above the target and zeroes its velocity so it arrives at rest,
		/// then steps the given frames so the per-frame path checks see the new position.
		/// </summary>
		static void put(mgCar c, Vector3 p, int frames = 1) {
			c.tf.position = p + Vector3.up * 1.2f;
			c.rb.velocity = Vector3.zero;
			EngineLoop.Step(frames);
		}

		static void lap(mgCar c) {
			// Visits points 1 to 23 in order, then a fixed spot at (8,0,0) that these tests treat
			// as completing the circuit.
			for (int i = 1; i < 24; i++) put(c, pt(i));
			put(c, new Vector3(8, 0, 0));
		}

		[Fact]
		public void bot_drives_the_path_and_takes_its_place_once() {
			race(1);
			mgCar b = bot();
			int seen = 0, maxJump = 0, prev = 0;
			// The 1000-frame cap makes a stuck bot fail the assertion below instead of hanging the
			// test.
			for (int f = 0; f < 1000; f++) {
				EngineLoop.Step(1);
				if (b.player.botIsFinished) break;
				// One bit per path index, so (1 << 24) - 1 means every index from 0 to 23 was
				// current at some frame. The wrap back to 0 gives a negative difference, which Max
				// ignores.
				seen |= 1 << b.curPathNum;
				maxJump = Mathf.Max(maxJump, b.curPathNum - prev);
				prev = b.curPathNum;
			}
			Assert.True(b.player.botIsFinished);
			Assert.Equal((1 << 24) - 1, seen);
			Assert.Equal(1, maxJump);
			Assert.Equal(1, b.player.rankWon);
			// A second finishLine call must change neither the rank nor the rank count, so a place
			// is taken once.
			b.finishLine();
			Assert.Equal(1, b.player.rankWon);
			Assert.Equal(1, Game.rankCount);
			Assert.Equal(GameState.Racing, Game.s.gameState);
			World.steps(0.1f);
			Assert.Equal(0, b.throttle);

			mgCar c = Game.s.client.drivingCar;
			lap(c);
			Assert.Equal(GameState.FinishRace, Game.s.gameState);
			Assert.Equal(2, Game.s.client.rankWon);
			Assert.Equal(250, Game.s.client.getXPearned());
		}

		[Fact]
		public void client_counts_a_lap_only_past_half_the_path() {
			mgCar c = race(3);
			// After 7 of 24 points, which is under half, reaching the line leaves curLap at 1 and
			// resets curPathNum to 0.
			for (int i = 1; i <= 7; i++) put(c, pt(i));
			Assert.Equal(7, (int)c.cPathsMetCurLap);
			put(c, new Vector3(8, 0, 0), 10);
			Assert.Equal(1, (int)c.curLap);
			Assert.Equal(0, (int)c.curPathNum);
			lap(c);
			Assert.Equal(2, (int)c.curLap);
			Assert.Equal("Lap 2 of 3", Game.s.lastInformMsg);
			Assert.Equal(0, (int)c.cPathsMetCurLap);
			lap(c);
			Assert.Equal("Final Lap!", Game.s.lastInformMsg);
			lap(c);
			// Three finished laps push curLap to 4, past totalLaps = 3, which ends the race.
			Assert.Equal(4, (int)c.curLap);
			Assert.Equal(GameState.FinishRace, Game.s.gameState);
		}

		[Fact]
		public void client_finish_freezes_ranks_and_saves_xp() {
			mgCar c = race(1);
			Player p = Game.s.client;
			// After the finish, the saved "xp" pref is expected to still equal this 700, while
			// getXPearned reports 300 for first place.
			p.curXP = 700;
			lap(c);
			Assert.Equal(GameState.FinishRace, Game.s.gameState);
			Assert.Equal(1, p.rankWon);
			Assert.Equal(1, c.rankWon);
			Assert.True(p.cFreezeMode > 0);
			Assert.Equal(300, p.getXPearned());
			Assert.True(p.savedClientXP);
			Assert.Equal(700, PlayerPrefs.GetInt("xp"));
			Assert.Contains("#1 Player", CanvasGame.s.txtResults.text);
			Vector3 at = c.tf.position;
			World.steps(1);
			Assert.Equal(at, c.tf.position);
		}

		[Fact]
		public void wrong_way_destroys_the_car_and_it_comes_back_at_the_start() {
			mgCar c = race(3);
			for (int i = 1; i <= 8; i++) put(c, pt(i));
			put(c, new Vector3(-80, 0, 0));
			Assert.True(c.health <= 0);
			Assert.Equal("Player Destroyed Themself!", Game.s.lastInformMsg);
			World.steps(GameData.s.settings.respawnDelay + 0.1f);
			Assert.True(c.isAlive);
			Assert.True(Vector3.Distance(c.tf.position, GameManagerRace.s.startSlots.GetChild(0).position) < 1);
			Assert.Equal(1, (int)c.curLap);
		}

		[Fact]
		public void path_steps_jumps_and_bot_aim() {
			mgCar c = race(3);
			// Jumping from 0 to point 5 advances only one index per frame: 1 at once, then 5 after
			// four more frames. Stepping back to 3 keeps the met count at 5.
			put(c, pt(5));
			Assert.Equal(1, (int)c.curPathNum);
			Assert.Equal(1, (int)c.cPathsMetCurLap);
			Assert.Equal(3, (int)c.goalPathNum);
			EngineLoop.Step(4);
			Assert.Equal(5, (int)c.curPathNum);
			put(c, pt(3), 2);
			Assert.Equal(3, (int)c.curPathNum);
			Assert.Equal(5, (int)c.cPathsMetCurLap);

			// With this AllowCutting trigger around the car, the jump from 4 to 8 is accepted and
			// the met count climbs to 10.
			GameObject cut = new GameObject("AllowCutting");
			cut.transform.position = new Vector3(-80, 1, 80);
			BoxCollider b = cut.AddComponent<BoxCollider>();
			b.size = new Vector3(90, 6, 40);
			b.isTrigger = true;
			put(c, pt(4), 2);
			put(c, pt(8));
			Assert.Equal(8, (int)c.curPathNum);
			Assert.Equal(10, (int)c.cPathsMetCurLap);
			// After being lifted 20 units, a jump from 8 to 11 advances only to 9.
			put(c, pt(8) + Vector3.up * 20);
			put(c, pt(11));
			Assert.Equal(9, (int)c.curPathNum);

			for (int i = 10; i <= 22; i++) put(c, pt(i));
			// With laps left, goalPathNum wraps to 0 and then 1 near the end, and curPathNum wraps
			// to 0. On a one-lap race both stay at 23.
			Assert.Equal(0, (int)c.goalPathNum);
			put(c, pt(23));
			Assert.Equal(1, (int)c.goalPathNum);
			put(c, pt(23));
			Assert.Equal(0, (int)c.curPathNum);
			put(c, pt(23), 3);
			Assert.Equal(0, (int)c.curPathNum);

			c = race(1);
			for (int i = 1; i <= 23; i++) put(c, pt(i));
			Assert.Equal(23, (int)c.goalPathNum);
			put(c, pt(23), 3);
			Assert.Equal(23, (int)c.curPathNum);
		}

		[Fact]
		public void wrong_way_rules() {
			mgCar c = race(3);
			mgCar b = bot();
			put(b, pt(5) + Vector3.right * 300);
			Assert.True(b.isAlive);
			put(b, new Vector3(-80, 0, 0));
			Assert.False(b.isAlive);

			// Free roam disables the wrong-way kill. The finally block restores chosenPhase
			// because it is static and would leak into later tests.
			Game.chosenPhase = Game.kPhaseFreeRoam;
			try {
				put(c, new Vector3(0, 0, 300));
				Assert.True(c.isAlive);
			} finally {
				Game.chosenPhase = 1;
			}
			put(c, new Vector3(0, 0, 300));
			Assert.False(c.isAlive);
		}

		[Fact]
		public void reset_to_track_steps_back_along_the_path() {
			mgCar c = race(3);
			// Reset steps one index back, to 9, and places the car 2 units above that point with
			// its rotation. From 0 it goes to 1.
			c.curPathNum = 10;
			c.resetToTrack();
			Assert.Equal(9, (int)c.curPathNum);
			Assert.Equal(pt(9) + Vector3.up * 2, c.tf.position);
			Assert.Equal(Paths.s.points[9].rotation, c.tf.rotation);
			c.curPathNum = 0;
			c.resetToTrack();
			Assert.Equal(1, (int)c.curPathNum);

			// The expected results, 21 going to 3 and 12 going to 1, depend on this water level
			// and this layout of road colliders.
			Game.s.worldHasWater = true;
			Game.s.waterY = -0.6f;
			GameObject roads = new GameObject("roads");
			for (int i = 3; i <= 16; i++) {
				GameObject road = new GameObject(i == 12 ? "Collider_Road" : "road");
				road.transform.SetParent(roads.transform);
				road.transform.position = pt(i) + Vector3.up * (i == 14 ? -0.4f : 0);
				road.AddComponent<BoxCollider>().size = new Vector3(4, 1, 4);
			}
			c.curPathNum = 21;
			c.resetToTrack();
			Assert.Equal(3, (int)c.curPathNum);
			c.curPathNum = 12;
			c.resetToTrack();
			Assert.Equal(1, (int)c.curPathNum);
			Object.Destroy(roads);
			Game.s.worldHasWater = false;

			mgCar b = bot();
			// A wall 10 units ahead of point 8 blocks the bot. The loop waits up to 500 frames for
			// it to reset itself to point 7.
			GameObject wall = new GameObject("wall");
			wall.transform.position = pt(8) + Paths.s.points[8].forward * 10;
			wall.AddComponent<BoxCollider>().size = new Vector3(10, 10, 10);
			put(b, pt(8) - Paths.s.points[8].forward * 3);
			b.curPathNum = 8;
			b.goalPathNum = 9;
			b.tf.rotation = Paths.s.points[8].rotation;
			bool reset = false;
			for (int f = 0; f < 500 && !reset; f++) {
				EngineLoop.Step(1);
				reset = (int)b.curPathNum == 7 && Vector3.Distance(b.tf.position, pt(7) + Vector3.up * 2) < 0.5f;
			}
			Assert.True(reset);
		}
	}
}
