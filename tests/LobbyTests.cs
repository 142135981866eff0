using Xunit;

namespace Zalritor.Tests {
	public class LobbyTests {
		[Fact]
		public void guest_logs_in_with_ip() {
			World.load("Lobby");
			World.steps(1);
			phpLogin.s.playAsGuest();
			World.steps(6);
			Assert.True(phpLogin.logged);
			Assert.Equal("127.0.0.1", phpLogin.loggedWithIP);
		}
	}
}
