/*
 * Drives an mgCar through scripted scenes and checks throttle, turbo juice, brake torque, health,
 * passengers and respawn. Each fact begins with start, which loads a scene, so the static game
 * state (Game.s, BotManager.s) is fresh every time. Input reaches the car as Program.run lines
 * sent through run. The trig, wall and victim helpers build the scene objects that the car reacts
 * to.
 */
using UnityEngine;
using Xunit;
using Zalritor.Example;

namespace Zalritor.Tests {
	public class CarTests {
		/// <summary>
		/// Seeding Random with 7 makes scene randomness repeat between runs. chosenCarNum is set
		/// only for the load and then put back to 0, so later loads get the default car. numBots is
		/// set after the load, and the 3.5 s of steps let the car spawn and settle before the fact
		/// reads it.
		/// </summary>
		static mgCar start(int bots = 0, string scene = "Arena", int carNum = 0) {
			Random.InitState(7);
			Game.chosenCarNum = carNum;
			World.load(scene);
			BotManager.s.numBots = bots;
			World.steps(3.5f);
			Game.chosenCarNum = 0;
			return Game.s.client.drivingCar;
		}

		/// <summary>
		/// Each line is one Program.run command, such as "hold Vertical+ 50" or "wait 2", and the
		/// lines run in order.
		/// </summary>
		static void run(params string[] lines) {
			foreach (string l in lines) Program.run(l);
		}

		/// <summary>
		/// Reads the brake torque of the first WheelCollider under the car, so it can be compared
		/// with car.brakeTorque.
		/// </summary>
		static float brake(mgCar car) {
			return car.GetComponentInChildren<WheelCollider>().brakeTorque;
		}

		[Fact]
		public void drives_forward_on_the_ground_and_steers_with_q_and_the_axis() {
			mgCar car = start();
			Vector3 p = car.tf.position;
			run("hold Vertical+ 50");
			Assert.Equal(4, car.wheelsOnGround);
			// InverseTransformPoint puts the old position in the car's frame, so a z below -1
			// means the car moved more than 1 unit forward.
			Assert.True(car.tf.InverseTransformPoint(p).z < -1);
			// The expected throttle is the closed form of the geometric sum 2·0.97 + 2·0.97² + … +
			// 2·0.97⁴⁹, about 50.1, compared to three decimals.
			Assert.Equal(2 * 0.97f / 0.03f * (1 - Mathf.Pow(0.97f, 49)), car.engineThrottle, 3);
			// Q together with throttle must give a negative yaw rate, and the Horizontal+ axis a
			// positive one.
			run("hold Vertical+,Q 25");
			Assert.True(car.rb.angularVelocity.y < 0);
			run("hold Horizontal+ 50");
			Assert.True(car.rb.angularVelocity.y > 0);
		}

		[Fact]
		public void coasting_brakes_at_a_third_then_auto_brakes_and_steering_releases() {
			mgCar car = start();
			// Two frames after throttle is released, the coasting brake must be a third of
			// brakeTorque. Twenty frames later it is the full torque, and after 50 more the car is
			// nearly stopped.
			run("hold Vertical+ 100", "wait 2");
			Assert.Equal(car.brakeTorque / 3, brake(car));
			run("wait 20");
			Assert.Equal(car.brakeTorque, brake(car));
			run("wait 50");
			Assert.True(car.curSpeed < 0.1f);
			// Holding Q lets the brake go completely.
			run("hold Q 2");
			Assert.Equal(0, brake(car));
			// With sideways grip on, a sideways push of 0.5 must be cancelled in one frame,
			// leaving no local x velocity.
			car.useSidewaysGrip = true;
			car.rb.velocity = car.tf.right * 0.5f;
			run("wait 1");
			Assert.Equal(0, car.tf.InverseTransformDirection(car.rb.velocity).x, 3);
		}

		/// <summary>
		/// Builds a 6-unit trigger box at pos. The facts vary only the name, such as Decal_Speed,
		/// VictimEscapeZone or Collider_Road_Bot, and expect the car to react to each.
		/// </summary>
		static GameObject trig(string name, Vector3 pos) {
			BoxCollider b = new GameObject(name).AddComponent<BoxCollider>();
			b.transform.position = pos;
			b.size = Vector3.one * 6;
			b.isTrigger = true;
			return b.gameObject;
		}

		[Fact]
		public void turbo_pays_its_start_cost_burns_juice_forces_full_throttle_and_recharges_when_off() {
			mgCar car = start();
			run("hold Turbo 25");
			Assert.True(car.turboActive);
			Assert.Equal(1, car.throttle);
			// 100 − 30×0.3 − 24×0.6 = 100 − 9 − 14.4 = 76.6 after 25 held frames.
			Assert.Equal(100 - 30 * 0.3f - 24 * 0.6f, car.turboJuice, 2);
			Assert.True(car.curSpeed > 1);
			run("wait 50");
			Assert.False(car.turboActive);
			// After 50 frames with turbo off, the juice must be 5 above the 76.6 left by the held
			// frames.
			Assert.Equal(76.6f + 5, car.turboJuice, 2);
			// At 15 juice, turbo must not start.
			car.turboJuice = 15;
			run("hold Turbo 5");
			Assert.False(car.turboActive);
		}

		[Fact]
		public void speed_decal_gives_super_turbo_that_burns_twice_and_drops_below_20() {
			mgCar car = start();
			trig("Decal_Speed", car.tf.position);
			run("wait 1");
			Assert.True(car.superTurboActive);
			// 91 is 100 minus 9, the same 30 × 0.3 taken when turbo starts in the turbo fact.
			Assert.Equal(91, car.turboJuice);
			run("wait 10");
			// Super turbo takes 1.2 per frame, twice the 0.6 of normal turbo, so 91 − 12 = 79
			// after 10 frames.
			Assert.Equal(91 - 10 * 1.2f, car.turboJuice, 2);
			// From 21, one frame brings the juice to 19.8, which is under 20 and ends super turbo.
			car.turboJuice = 21;
			run("wait 1");
			Assert.False(car.superTurboActive);
		}

		[Fact]
		public void bot_drives_and_its_turbo_starts_above_90_and_holds_until_it_steers() {
			start(1);
			mgCar bot = Game.s.otherPlayers[0].drivingCar;
			Vector3 p = bot.tf.position;
			run("wait 100");
			// ClampY0 drops the height, so only ground travel of more than 2 units counts.
			Assert.True((bot.tf.position - p).ClampY0().magnitude > 2);
			// With BotBrain disabled, the fact can set steer and juice by hand.
			bot.GetComponent<BotBrain>().enabled = false;
			bot.steer = 0;
			// 95 is above the 90 needed to start turbo. At 50, turbo holds while steer stays 0 and
			// stops at 0.5. It does not restart when steer goes back to 0, because 50 is below the
			// start level.
			bot.turboJuice = 95;
			run("wait 1");
			Assert.True(bot.turboActive);
			bot.turboJuice = 50;
			run("wait 1");
			Assert.True(bot.turboActive);
			bot.steer = 0.5f;
			run("wait 1");
			Assert.False(bot.turboActive);
			bot.steer = 0;
			run("wait 1");
			Assert.False(bot.turboActive);
		}

		[Fact]
		public void jumps_from_the_ground_burns_juice_on_held_frames_and_rolls_330_degrees_then_eases_back() {
			mgCar car = start(1);
			mgCar bot = Game.s.otherPlayers[0].drivingCar;
			// One frame of Mouse1 on the ground must give exactly 6 upward speed and no stunt roll
			// on either car.
			run("wait 50", "hold Mouse1 1");
			Assert.Equal(6, car.rb.velocity.y, 3);
			Assert.False(car.isStuntRolling);
			Assert.False(bot.isStuntRolling);
			run("wait 60", "hold Jump 15");
			// After 15 held Jump frames, the juice must be 100 − 11 + 0.4 = 89.4.
			Assert.Equal(100 - 11 + 0.4f, car.turboJuice, 2);
			while (car.wheelsOnGround == 0) run("wait 1");
			// A jump right on landing must not lift the car, but one 12 frames later gives 6
			// again.
			run("hold Jump 1");
			Assert.True(car.rb.velocity.y < 1);
			run("wait 12", "hold Jump 1");
			Assert.Equal(6, car.rb.velocity.y, 1);
			run("wait 100");
			Assert.Equal(4, car.wheelsOnGround);
			Vector3 fwd = car.tf.forward;
			// Horizontal- with Mouse1 starts a stunt roll whose rollForwardDir is the heading at
			// that moment.
			run("hold Horizontal-,Mouse1 1");
			Assert.True(car.isStuntRolling);
			Assert.Equal(fwd, car.rollForwardDir);
			run("wait 20");
			// Twenty frames in, the roll angle must be between 100 and 200 degrees.
			Assert.InRange(car.tf.eulerAngles.z, 100, 200);
			run("wait 30");
			Assert.True(car.reachedRollTorqueGoal);
			run("wait 100");
			Assert.False(car.isStuntRolling);
			// A dot product above 0.99 means less than about 8 degrees from upright and from the
			// starting heading.
			Assert.True(Vector3.Dot(car.tf.up, Vector3.up) > 0.99f);
			Assert.True(Vector3.Dot(car.tf.forward, fwd) > 0.99f);
		}

		[Fact]
		public void floats_on_the_lake_splashes_jumps_at_70_percent_and_drowns() {
			mgCar car = start(0, "Lake");
			// The Lake scene starts the car afloat, with no wheels down and already below full
			// health.
			Assert.True(car.isFloating && car.wheelsOnGround == 0 && car.health < 100);
			bool entered = false, exited = false;
			car.OnCarEnteredWater.AddListener(() => entered = true);
			car.OnCarExitedWater.AddListener(() => exited = true);
			// Lifted to 2.3 with a downward speed of 10, the car leaves the water in one frame and
			// falls back in within two more. That fires both events and plays the splash sound.
			car.tf.position = car.tf.position.newY(2.3f);
			car.rb.velocity = Vector3.down * 10;
			run("wait 1");
			Assert.True(exited && !car.isFloating);
			run("wait 2");
			Assert.True(entered && car.carSound.sfxSrc.isPlaying);
			car.tf.position = car.tf.position.newY(1.75f);
			car.rb.velocity = Vector3.zero;
			// From 1.75 at rest, a jump must give 3.8 to 4.4 upward, around 0.7 × 6 = 4.2.
			run("hold Jump 1");
			Assert.InRange(car.rb.velocity.y, 3.8f, 4.4f);
			// With 1 health, the next frame in the water kills the car, and the inform message
			// ends in Drowned!.
			car.health = 1;
			run("wait 1");
			Assert.False(car.isAlive);
			Assert.EndsWith(" Drowned!", Game.s.lastInformMsg);
		}

		/// <summary>
		/// Builds a 10×4×1 solid box on the given layer, so a plain wall can be compared with a
		/// Ground wall.
		/// </summary>
		static GameObject wall(Vector3 pos, string layer = "Default") {
			BoxCollider b = new GameObject("Wall").AddComponent<BoxCollider>();
			b.transform.position = pos;
			b.size = new Vector3(10, 4, 1);
			b.gameObject.layer = LayerMask.NameToLayer(layer);
			return b.gameObject;
		}

		[Fact]
		public void collisions_hurt_by_speed_less_from_the_ground_none_from_cars_but_their_damage_zones() {
			mgCar car = start(1);
			Vector3 p = car.tf.position;
			wall(p + Vector3.forward * 2.6f);
			// Hitting a wall 2.6 ahead at 18 must cost 0.19 to 0.2 health. The same hit on a
			// Ground-layer wall costs ten times less.
			car.rb.velocity = Vector3.forward * 18;
			run("wait 1");
			Assert.InRange(100 - car.health, 0.19f, 0.2f);
			car.health = 100;
			wall(p + Vector3.back * 2.6f, "Ground");
			car.rb.velocity = Vector3.back * 18;
			run("wait 1");
			Assert.InRange(100 - car.health, 0.019f, 0.02f);
			mgCar bot = Game.s.otherPlayers[0].drivingCar;
			// The bot sits 2.7 to the left with a spikes child carrying CarDmgZone. Driving into
			// it at 18 must cost exactly 10 health.
			bot.tf.position = car.tf.position + Vector3.left * 2.7f;
			GameObject zone = new GameObject("spikes");
			zone.transform.SetParent(bot.tf);
			zone.transform.position = bot.tf.position;
			zone.AddComponent<BoxCollider>().size = new Vector3(3, 2, 5);
			zone.AddComponent<CarDmgZone>();
			car.health = 100;
			car.rb.velocity = Vector3.left * 18;
			run("wait 1");
			Assert.Equal(90, car.health, 3);
			// A Collider_Road_Bot trigger at the car kills it as a self-destruction.
			trig("Collider_Road_Bot", car.tf.position);
			run("wait 1");
			Assert.False(car.isAlive);
			Assert.EndsWith(" Destroyed Themself!", Game.s.lastInformMsg);
		}

		[Fact]
		public void explosion_throws_effects_shrapnel_and_wreck_and_ejects_the_killed_driver() {
			mgCar car = start();
			GameObject fx = new GameObject("Blast"), shrapnel = new GameObject("Shrapnel");
			fx.AddComponent<Explosion>();
			shrapnel.AddComponent<Rigidbody>();
			// Both objects become prefabs so the car can spawn clones. The fact then checks for
			// one Explosion and a Shrapnel(Clone).
			EngineLoop.MakePrefab(fx);
			EngineLoop.MakePrefab(shrapnel);
			car.fx_explode = fx;
			car.blastObjs = new[] { shrapnel };
			Player pl = car.player;
			GameObject so = new GameObject("Soldier");
			so.AddComponent<Rigidbody>();
			so.AddComponent<SoldierDriver>();
			pl.soldier = so.AddComponent<Soldier>();
			pl.soldier.init();
			// The player goes into the soldier first and then the car. After the blast, curEntity
			// must be the soldier again, with 0 health.
			pl.soldier.insertPlayer(pl);
			car.insertPlayer(pl);
			// The wreck is taken as the first child of Exploder before death, so the fact can
			// check later that it was activated and unparented.
			Transform wreck = car.tf.Find("Exploder").GetChild(0);
			car.rb.velocity = Vector3.forward * 5;
			car.addHealth(-100);
			Assert.Single(Object.FindObjectsOfType<Explosion>());
			Assert.NotNull(GameObject.Find("Shrapnel(Clone)"));
			Assert.True(wreck.gameObject.activeSelf && wreck.parent == null);
			Assert.Equal(0, pl.soldier.health);
			Assert.Equal(pl.soldier, pl.curEntity);
			Assert.True(!car.hasPlayer && car.isPickUp && car.engineThrottle == 0);
		}

		/// <summary>
		/// Nothing here calls explode directly, so hit becoming true shows the car reached it on
		/// the bomb zone object.
		/// </summary>
		class Bomb : MonoBehaviour {
			public bool hit;
			void explode() { hit = true; }
		}

		/// <summary>
		/// Builds an 80 kg player named Vic with a Victim component; the car adds that mass while
		/// carrying it.
		/// </summary>
		static Player victim(Vector3 pos) {
			GameObject v = new GameObject("Victim");
			v.transform.position = pos;
			v.AddComponent<BoxCollider>();
			v.AddComponent<Rigidbody>().mass = 80;
			Player p = v.AddComponent<Player>();
			p.nickname = "Vic";
			p.curEntity = v.AddComponent<PlayerEntity>();
			v.AddComponent<Victim>();
			return p;
		}

		[Fact]
		public void passengers_board_with_their_mass_up_to_capacity_jump_out_and_escape() {
			mgCar car = start(1);
			Vector3 up = car.tf.position + Vector3.up * 4;
			// The hold zone is a trigger 4 above the car and parented to it, and the bomb zone
			// sits 6 above that.
			car.passengerHoldZone = trig("hold", up).transform;
			car.passengerHoldZone.SetParent(car.tf);
			car.pasZoneExplodeOnEntry = trig("bombZone", up + Vector3.up * 6);
			Bomb bomb = car.pasZoneExplodeOnEntry.AddComponent<Bomb>();
			// Both victims start in the hold zone, but only a boards, making the mass 1500 + 80 =
			// 1580.
			Player a = victim(up), b = victim(up);
			run("wait 1");
			Assert.Equal(new[] { a }, car.passengers);
			Assert.Equal(1580, car.rb.mass);
			Assert.True(bomb.hit && a.GetComponent<Victim>().inCar && !b.GetComponent<Victim>().inCar);
			Assert.True(car.removePassenger(a));
			// Removing a second time returns false, and the mass goes back to 1500.
			Assert.False(car.removePassenger(a));
			Assert.Equal(1500, car.rb.mass);
			// With capacity 2 both victims board, and jumping out empties the list and unparents
			// them.
			car.maxPassengers = 2;
			Assert.True(car.addPassenger(a) && car.addPassenger(b));
			car.allPassengersJumpOut();
			Assert.Empty(car.passengers);
			Assert.Null(a.transform.parent);
			car.addPassenger(a);
			// An escape zone at the car rescues the passenger, clears the list and informs "Vic
			// Rescued!".
			trig("VictimEscapeZone", car.tf.position);
			run("wait 1");
			Assert.Empty(car.passengers);
			Assert.True(a.GetComponent<Victim>().isRescued);
			Assert.Equal("Vic Rescued!", Game.s.lastInformMsg);
			mgCar bot = Game.s.otherPlayers[0].drivingCar;
			// A bot pick-up carrying a passenger must aim 300 above its own height.
			bot.isPickUp = true;
			bot.addPassenger(b);
			run("wait 1");
			Assert.Equal(bot.tf.position.y + 300, bot.botBrain.botTargetPos.y, 0);
		}

		[Fact]
		public void minions_spawn_behind_and_drive_as_their_owner_and_a_soccar_round_faces_the_middle() {
			mgCar car = start();
			car.numMinions = 2;
			// Reinserting the player after setting numMinions is what spawns the minions.
			car.insertPlayer(car.player);
			run("wait 1");
			mgCar[] minions = System.Array.FindAll(Object.FindObjectsOfType<mgCar>(), m => m.isMinion);
			Assert.Equal(2, minions.Length);
			Vector3 p = minions[0].tf.position;
			// The first minion must start more than 7 behind the car. After 60 frames of throttle
			// and turbo, it must be in turbo and more than 1 past where it spawned.
			Assert.True(car.tf.InverseTransformPoint(p).z < -7);
			run("hold Vertical+,Turbo 60");
			Assert.True(minions[0].turboActive);
			Assert.True(minions[0].tf.InverseTransformPoint(p).z < -1);
			car.turboJuice = 0;
			// A new soccar round refills the juice to 100 and turns the car to face the world
			// origin on the ground plane, within 1 degree.
			car.beginNextSoccarRound();
			Assert.Equal(100, car.turboJuice);
			Assert.True(Vector3.Angle(car.tf.forward, -car.tf.position.ClampY0()) < 1);
		}

		[Fact]
		public void jet_sets_its_throttle_level_climbs_and_banks_by_mouse_and_respawns_on_its_carrier_runway() {
			// carNum 1 picks the jet.
			mgCar jet = start(0, "Arena", 1);
			// Holding Vertical- for 50 frames sets the throttle level to 0.5. A mouse move to
			// 1400,1000 with Vertical+ then gives full throttle, a climb above 3, a negative bank
			// and a yaw of 5 to 90 degrees.
			run("hold Vertical- 50");
			Assert.Equal(0.5f, jet.throttle, 2);
			run("mouse 1400 1000", "hold Vertical+ 100");
			Assert.Equal(1, jet.throttle);
			Assert.True(jet.tf.position.y > 3 && jet.bank < 0);
			Assert.InRange(jet.tf.eulerAngles.y, 5, 90);
			// At a height of 5500, the jet must be falling faster than 2.
			jet.tf.position = jet.tf.position.newY(5500);
			run("wait 1");
			Assert.True(jet.rb.velocity.y < -2);
			// Moving the jet to (1000, 50, 0) kills it. 160 frames later it is back on the carrier
			// runway with turbo on, within 20 of the carrier.
			jet.tf.position = new Vector3(1000, 50, 0);
			run("wait 1");
			Assert.False(jet.isAlive);
			run("wait 160");
			Assert.True(jet.jetParams.isOnRunway && jet.turboActive);
			Assert.True(Vector3.Distance(jet.tf.position, jet.jetParams.aircraftCarrier.transform.position) < 20);
		}
	}
}
