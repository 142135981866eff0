using Xunit;

namespace Zalritor.Tests {
	public class PlayerEntityTests {
		[Fact]
		public void exploded_car_revives_after_respawn_delay() {
			mgCar car = World.battle();
			car.addHealth(-100);
			Assert.False(car.isAlive);
			World.steps(GameData.s.settings.respawnDelay + 0.1f);
			Assert.True(car.isAlive);
			Assert.Equal(100, car.health);
		}
	}
}
