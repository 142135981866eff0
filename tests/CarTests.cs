using UnityEngine;
using Xunit;
using Zalritor.Example;

namespace Zalritor.Tests {
	public class CarTests {
		static mgCar start(int bots = 0, string scene = "Arena", int carNum = 0) {
			Random.InitState(7);
			Game.chosenCarNum = carNum;
			World.load(scene);
			BotManager.s.numBots = bots;
			World.steps(3.5f);
			Game.chosenCarNum = 0;
			return Game.s.client.drivingCar;
		}

		static void run(params string[] lines) {
			foreach (string l in lines) Program.run(l);
		}

		static float brake(mgCar car) {
			return car.GetComponentInChildren<WheelCollider>().brakeTorque;
		}

		[Fact]
		public void drives_forward_on_the_ground_and_steers_with_q_and_the_axis() {
			mgCar car = start();
			Vector3 p = car.tf.position;
			run("hold Vertical+ 50");
			Assert.Equal(4, car.wheelsOnGround);
			Assert.True(car.tf.InverseTransformPoint(p).z < -1);
			Assert.InRange(car.engineThrottle, 45, 64.7f);
			run("hold Vertical+,Q 25");
			Assert.True(car.rb.angularVelocity.y < 0);
			run("hold Horizontal+ 50");
			Assert.True(car.rb.angularVelocity.y > 0);
		}

		[Fact]
		public void coasting_brakes_at_a_third_then_auto_brakes_and_steering_releases() {
			mgCar car = start();
			run("hold Vertical+ 100", "wait 2");
			Assert.Equal(car.brakeTorque / 3, brake(car));
			run("wait 20");
			Assert.Equal(car.brakeTorque, brake(car));
			run("wait 50");
			Assert.True(car.curSpeed < 0.1f);
			run("hold Q 2");
			Assert.Equal(0, brake(car));
			car.useSidewaysGrip = true;
			car.rb.velocity = car.tf.right * 0.5f;
			run("wait 1");
			Assert.Equal(0, car.tf.InverseTransformDirection(car.rb.velocity).x, 3);
		}
	}
}
