/*
 * Checks PlayerEntity rules on cars in the battle and race scenes: death and respawn, team setup,
 * health, spawn choice, orbs, bullet force, upgrades, kill XP and freeze mode. Most facts start
 * from World.battle, which returns the client's car with bots in Game.s.otherPlayers. bot fetches
 * one of those bots by index. die kills an entity at a chosen spot and waits past the respawn
 * delay.
 */
using UnityEngine;
using Xunit;

namespace Zalritor.Tests {
	public class PlayerEntityTests {
		/// <summary>
		/// Bots are read through curEntity and cast to mgCar.
		/// </summary>
		static mgCar bot(int i = 0) { return (mgCar)Game.s.otherPlayers[i].curEntity; }
		static Material mat(PlayerEntity pe, string part) { return pe.transform.Find(part).GetComponent<MeshRenderer>().materials[0]; }
		static void near(Vector3 want, Vector3 got, float tol = 0.5f) { Assert.True(Vector3.Distance(want, got) < tol, want + " != " + got); }
		/// <summary>
		/// Moves the entity, takes all its health and waits 0.05 s past respawnDelay, so any
		/// allowed respawn has already happened.
		/// </summary>
		static void die(PlayerEntity pe, Vector3 at) {
			pe.tf.position = at;
			pe.addHealth(-100);
			World.steps(GameData.s.settings.respawnDelay + 0.05f);
		}

		[Fact]
		public void exploded_car_revives_after_respawn_delay() {
			mgCar car = World.battle();
			car.addHealth(-100);
			Assert.False(car.isAlive);
			World.steps(GameData.s.settings.respawnDelay + 0.1f);
			Assert.True(car.isAlive);
			Assert.Equal(100, car.health);
		}

		[Fact]
		public void client_and_bot_are_set_up_for_their_team() {
			World.load("Arena");
			World.steps(0.5f);
			mgCar c = (mgCar)Game.s.client.curEntity, b = bot();
			// Only the client uses continuous collision detection; bots stay discrete.
			Assert.Equal(CollisionDetectionMode.ContinuousDynamic, c.rb.collisionDetectionMode);
			Assert.Equal(CollisionDetectionMode.Discrete, b.rb.collisionDetectionMode);
			World.steps(3);
			GameSettings st = GameData.s.settings;
			// Client and bot differ in tag, headlights, blip, body colour, trim material and enemy
			// flag. Both get an enabled gun and a nametag showing their nickname.
			foreach (mgCar pe in new[] { c, b }) {
				bool cl = pe == c;
				Assert.Equal(cl ? "Player" : "Enemy", pe.tag);
				Assert.Equal(cl, pe.transform.Find("Headlights").gameObject.activeSelf);
				Assert.Equal(!cl, pe.transform.Find("Blip").gameObject.activeSelf);
				Assert.True(pe.gun.isEnabled);
				Assert.Equal(cl ? st.colorTeamBlue : st.colorTeamRed, mat(pe, "Body").color);
				Assert.Equal(cl ? "TeamBlue(Clone)" : "TeamRed(Clone)", mat(pe, "Trim").name);
				Assert.Equal(!cl, pe.player.isEnemy);
				Assert.Equal(pe.player.nickname, pe.GetComponent<Nametag>().txt.text);
			}
			// The red force field is on. The bot placed on it keeps its z, while the client,
			// placed 10 to the right, ends more than 2 off it in z after one 0.02 s step.
			GameObject ff = GameObject.Find("ForceField-red");
			Assert.Equal(LayerMask.NameToLayer("ForceField-on"), ff.layer);
			foreach (mgCar pe in new[] { c, b }) {
				pe.rb.velocity = Vector3.zero;
				pe.tf.position = ff.transform.position + Vector3.right * (pe == c ? 10 : 0);
			}
			World.steps(0.02f);
			Assert.Equal(ff.transform.position.z, b.tf.position.z, 1);
			Assert.True(Mathf.Abs(c.tf.position.z - ff.transform.position.z) > 2);
		}

		[Fact]
		public void client_starts_at_best_spawn_bots_ahead_racers_on_slots() {
			mgCar c = World.battle();
			// The client spawns at (-100, 1.2, -60). Bot i spawns 23 + 3i ahead and 10 up, which
			// gives 23 and 26.
			near(new Vector3(-100, 1.2f, -60), c.spawnTF.position, 0.01f);
			for (int i = 0; i < 2; i++) near(c.spawnTF.position + Vector3.forward * (23 + 3 * i) + Vector3.up * 10, bot(i).spawnTF.position, 0.01f);
			World.load("Race");
			World.steps(0.1f);
			Transform slots = GameManagerRace.s.startSlots;
			// In Race, the client and the first bot take start slots 0 and 1.
			Assert.Same(slots.GetChild(0), Game.s.client.curEntity.spawnTF);
			Assert.Same(slots.GetChild(1), bot().spawnTF);
		}

		[Fact]
		public void health_is_capped_regenerates_and_stays_put_when_finished_or_dead() {
			mgCar c = World.battle(), b = bot();
			// −30 and then +50 stops at the 100 cap. updateHealth sets 40 directly, and one second
			// of regen adds about 1.
			c.addHealth(-30);
			Assert.Equal(70, c.health);
			c.addHealth(50);
			Assert.Equal(100, c.health);
			c.updateHealth(40);
			Assert.Equal(40, c.health);
			World.steps(1);
			Assert.InRange(c.health, 40.9f, 41.1f);
			// A finished bot ignores damage.
			b.player.botIsFinished = true;
			b.addHealth(-50);
			Assert.Equal(100, b.health);
			// −200 as a suicide kills the client, and afterwards neither addHealth nor
			// updateHealth lifts it above 0.
			c.addHealth(-200, PlayerEntity.InjuryCause.Suicide);
			Assert.False(c.isAlive);
			Assert.Equal("Player Destroyed Themself!", Game.s.lastInformMsg);
			c.addHealth(500);
			c.updateHealth(100);
			Assert.True(c.health <= 0);
		}

		[Fact]
		public void soldier_in_car_is_hurt_only_by_the_cars_explosion() {
			mgCar c = World.battle();
			GameObject go = new GameObject("Soldier");
			go.AddComponent<Rigidbody>();
			go.AddComponent<SoldierDriver>();
			Soldier so = go.AddComponent<Soldier>();
			so.player = Game.s.client;
			Game.s.client.soldier = so;
			// The client's soldier ignores direct damage, but the car's explosion takes its health
			// to 0 or below.
			so.addHealth(-50);
			Assert.Equal(100, so.health);
			c.addHealth(-100);
			Assert.True(so.health <= 0);
		}

		[Fact]
		public void explode_drops_the_flag_and_bots_respawn_while_spawns_last() {
			mgCar c = World.battle(), b = bot(), b2 = bot(1);
			Flag red = GameObject.Find("flag-red").GetComponent<Flag>();
			// Dying while holding the flag detaches it, leaves it unowned, sets killedHoldingFlag
			// and records deathPos.
			c.grabFlag(red);
			Assert.Same(red, c.flagAttached);
			Vector3 at = c.tf.position;
			c.addHealth(-100);
			Assert.Null(c.flagAttached);
			Assert.Null(red.ownerPentity);
			Assert.True(Game.s.client.killedHoldingFlag);
			Assert.Equal(at, c.deathPos);
			// With one spawn left, the bot respawns once and uses it up; its next death leaves it
			// dead.
			BotManager.s.spawnsLeft = 1;
			die(b, b.tf.position);
			Assert.Equal(0, BotManager.s.spawnsLeft);
			Assert.True(b.isAlive);
			die(b, b.tf.position);
			Assert.False(b.isAlive);
			// A suicide still respawns b2 after its brain's respawnDelay, even with spawnsLeft at
			// 0.
			b2.addHealth(-100, PlayerEntity.InjuryCause.Suicide);
			World.steps(b2.botBrain.respawnDelay + 0.05f);
			Assert.True(b2.isAlive);
		}

		[Fact]
		public void respawn_picks_the_spawn_point_by_the_rules() {
			// Seed 1 fixes the random spawn picks. Killing every bot with spawnsLeft at 0 keeps
			// the bots out of the spawn choice.
			Random.InitState(1);
			mgCar c = World.battle();
			BotManager.s.spawnsLeft = 0;
			foreach (Player p in Game.s.otherPlayers) p.curEntity.addHealth(-100);
			Vector3 redCorner = new Vector3(100, 1.2f, 60), start = c.spawnTF.position;
			// Two deaths at the red corner give (0, 1.2, 0) and then (100, 1.2, -60). A death at
			// the start respawns 15 higher, within 10 of it.
			die(c, redCorner);
			near(new Vector3(0, 1.2f, 0), c.tf.position);
			die(c, redCorner);
			near(new Vector3(100, 1.2f, -60), c.tf.position);
			die(c, start);
			Assert.Equal(start.y + 15, c.tf.position.y, 0);
			Assert.InRange(Vector3.Distance(start, c.tf.position.newY(start.y)), 0, 10);
			// With respawnInBaseMinDist at 30, a death 20 from the blue base spawn respawns at
			// that spawn.
			GameData.s.curMapInfo.respawnInBaseMinDist = 30;
			die(c, Base.blue.spawnPos + Vector3.right * 20);
			near(Base.blue.spawnPos, c.tf.position);
			GameData.s.curMapInfo.respawnInBaseMinDist = 0;
			// Without spawnsParent, the respawn is 30 above the death height of 1.2, with x and z
			// each between 60 and 240.
			GameManager.s.spawnsParent = null;
			die(c, Vector3.up * 1.2f);
			Vector3 p2 = c.tf.position;
			Assert.Equal(31.2f, p2.y, 0);
			Assert.InRange(p2.x, 60, 240);
			Assert.InRange(p2.z, 60, 240);
		}

		[Fact]
		public void orb_refills_health_and_turbo_up_to_100() {
			mgCar c = World.battle();
			// From 10 health and 90 juice, the orb adds 25 health to reach 35, fills the juice to
			// the 100 cap, and is then gone.
			c.addHealth(-90);
			c.turboJuice = 90;
			Object.Instantiate(c.deathOrbPrefab, c.tf.position, Quaternion.identity);
			World.steps(0.04f);
			Assert.InRange(c.health, 35, 35.1f);
			Assert.Equal(100, c.turboJuice);
			Assert.Empty(Object.FindObjectsOfType<Orb>());
		}

		[Fact]
		public void bullet_force_pushes_unless_ignored() {
			World.battle();
			mgProjectile proj = new GameObject("bullet").AddComponent<mgProjectile>();
			// An impulse of 5 × mass should change the speed by 5, and the range leaves room for
			// the rest of the step. The second bot ignores bullet force, so its change stays
			// between -0.5 and 0.
			proj.impactForce = 5 * bot(0).rb.mass;
			float[] vy = new float[2];
			for (int i = 0; i < 2; i++) {
				mgCar b = bot(i);
				b.ignoreBulletForce = i == 1;
				vy[i] = b.rb.velocity.y;
				b.bulletForce(Vector3.up, b.tf.position, b.GetComponent<Collider>(), proj);
			}
			World.steps(0.02f);
			Assert.InRange(bot(0).rb.velocity.y - vy[0], 4.5f, 5);
			Assert.InRange(bot(1).rb.velocity.y - vy[1], -0.5f, 0);
		}

		[Fact]
		public void upgrades_from_prefs_apply_once() {
			World.load("Arena");
			int[] lv = { 5, 3, 2, 5, 4, 5, 5 };
			// Levels go under keys .0.1 to .0.7 and are applied when the car spawns; 20000 XP is
			// enough for them.
			for (int i = 0; i < lv.Length; i++) PlayerPrefs.SetInt(".0." + (i + 1), lv[i]);
			phpLogin.curXP = 20000;
			GameData.s.settings.armorUpgradeInfluence = 0.3f;
			World.steps(3.5f);
			mgCar c = (mgCar)Game.s.client.curEntity, b = bot();
			for (int n = 0; n < 2; n++) {
				// The loop repeats the checks after assignUpgrades, so applying the same levels
				// again must not stack.
				Assert.Equal(b.throttleCoef * 1.25f, c.throttleCoef, 4);
				Assert.Equal(3, (float)c.damageUpgrade);
				Assert.Equal(2, (float)c.gunRechargeUpgrade);
				Assert.Equal(0.1f, c.armorCoef);
				Assert.Equal(b.healthRegenRate + 2, c.healthRegenRate);
				Assert.Equal(b.turboThrottleCoef + 0.325f, c.turboThrottleCoef, 4);
				Assert.Equal(b.turboJuiceRechargeRate + 5, c.turboJuiceRechargeRate);
				c.assignUpgrades(lv);
			}
		}

		[Fact]
		public void killing_a_bot_earns_an_eighth_and_drops_orbs() {
			mgCar c = World.battle(), b = bot();
			b.addHealth(-100);
			// A bot kill earns 12 XP and drops 3 orbs at its deathPos.
			Assert.Equal(12, b.getXPEarnedForKill(c));
			Orb[] orbs = Object.FindObjectsOfType<Orb>();
			Assert.Equal(3, orbs.Length);
			Assert.All(orbs, o => Assert.Equal(b.deathPos, o.transform.position));
		}

		[Fact]
		public void kill_xp_follows_levels_streak_flags_and_recent_death() {
			mgCar c = World.battle(), b = bot(), b2 = bot(1);
			Player v = b.player, me = Game.s.client;
			// A level-3 victim and a level-1 killer give 15. A 20-kill streak against a level-5
			// killer with earnXPcoef 2 gives 278.
			v.curLevel = 3;
			me.curLevel = 1;
			Assert.Equal(15, b.getXPEarnedForKill(c));
			me.curLevel = 5;
			v.killsWon = 20;
			GameData.s.settings.earnXPcoef = 2;
			Assert.Equal(278, b.getXPEarnedForKill(c));
			v.killsWon = 0;
			GameData.s.settings.earnXPcoef = 1;
			// A flag carrier 1000.5 away raises the kill to 91 and informs a +619 assist bonus.
			GameObject.Find("flag-red").GetComponent<Flag>().attachTo(b2, "test");
			b2.tf.position = b.tf.position + Vector3.right * 1000.5f;
			Assert.Equal(91, b.getXPEarnedForKill(c));
			Assert.Equal("Flagger Assist Bonus: +619XP", Game.s.lastInformMsg);
			b2.flagAttached.drop("test");
			// Right after respawning the bot is worth 1, or 2 if it had died holding the flag.
			die(b, b.tf.position);
			b.addHealth(-100);
			Assert.Equal(1, b.getXPEarnedForKill(c));
			v.killedHoldingFlag = true;
			Assert.Equal(2, b.getXPEarnedForKill(c));
		}

		[Fact]
		public void kill_xp_by_another_player_is_the_clients_damage_share() {
			World.battle();
			mgCar b = bot(), b2 = bot(1);
			// When another player makes the kill, the client gets its damage share: 50 gives 6 of
			// the full 12, 300 is capped at 12, and 5 gives 0.
			foreach (var (dmg, xp) in new[] { (50f, 6), (300f, 12), (5f, 0) }) {
				b.player.dmgLocalPlayerCaused = dmg;
				Assert.Equal(xp, b.getXPEarnedForKill(b2));
			}
		}

		[Fact]
		public void results_freeze_the_client_until_the_next_round() {
			mgCar c = World.battle();
			// Ending the round freezes the client and hides the radar until resultsDuration has
			// passed.
			Game.s.endRound();
			World.steps(0.1f);
			Vector3 p = c.tf.position;
			Assert.NotEqual(0, Game.s.client.cFreezeMode);
			Assert.False(Radar.s.gameObject.activeSelf);
			World.steps(1);
			near(p, c.tf.position, 0.01f);
			World.steps(GameManager.s.resultsDuration);
			Assert.Equal(0, Game.s.client.cFreezeMode);
			Assert.True(Radar.s.gameObject.activeSelf);
		}

		[Fact]
		public void frozen_car_is_pinned_ignores_damage_and_gets_its_motion_back() {
			mgCar c = World.battle();
			Vector3 v = new Vector3(0, 0, 8), w = new Vector3(0, 1, 0);
			c.rb.velocity = v;
			c.rb.angularVelocity = w;
			// Freeze mode holds the car in place at full health. stopFreezeMode restores the
			// velocity and spin it had before.
			c.startFreezeMode();
			Vector3 p = c.tf.position;
			c.addHealth(-50);
			World.steps(1);
			Assert.Equal(100, c.health);
			near(p, c.tf.position, 0.1f);
			c.stopFreezeMode();
			Assert.Equal(v, c.rb.velocity);
			Assert.Equal(w, c.rb.angularVelocity);
		}
	}
}
