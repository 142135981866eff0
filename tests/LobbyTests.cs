/*
 * Checks the lobby's login flow against Scenes.server: connection setup, the version and inform
 * gates, account and guest logins, logout, and the XP, level and upgrade arithmetic. The login
 * helper fills LoginPanel's fields, starts phpLogin, steps long enough for a reply and returns the
 * panel's text. splash reads SplashUI's five summary lines. Each fact first calls World.load,
 * because phpLogin and Game keep static state.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;
using Zalritor.Example;

namespace Zalritor.Tests {
	public class LobbyTests {
		/// <summary>
		/// The login panel's status text, which most facts assert on.
		/// </summary>
		static string info => LoginPanel.s.txtInfo.text;

		/// <summary>
		/// Fills login and password, and the nickname only when given. It steps 0.1 s before
		/// starting the login and then 3.5 s for the reply before reading the text.
		/// </summary>
		static string login(string l, string p, string nick = null) {
			LoginPanel.s.inputLogin.text = l;
			LoginPanel.s.inputPass.text = p;
			if (nick != null) LoginPanel.s.inputNickname.text = nick;
			World.steps(0.1f);
			phpLogin.s.startLogin();
			World.steps(3.5f);
			return info;
		}

		/// <summary>
		/// Returns nickname, level, XP, rank and bucks, in the order the expected arrays use.
		/// </summary>
		static string[] splash() {
			SplashUI u = Object.FindObjectOfType<SplashUI>();
			return new[] { u.txtNickname, u.txtLevel, u.txtXP, u.txtRank, u.txtBucks }.Select(t => t.text).ToArray();
		}

		[Fact]
		public void app_id_is_decrypted_and_photon_connects() {
			World.load("Lobby");
			// With AppID cleared and the region set to us, the lobby must within 0.5 s restore the
			// server's appID, switch to eu and connect.
			PhotonNetwork.PhotonServerSettings.AppID = "";
			PhotonNetwork.PhotonServerSettings.PreferredRegion = CloudRegionCode.us;
			World.steps(0.5f);
			Assert.Equal(Scenes.server.appID, PhotonNetwork.PhotonServerSettings.AppID);
			Assert.Equal(CloudRegionCode.eu, PhotonNetwork.PhotonServerSettings.PreferredRegion);
			Assert.True(PhotonNetwork.connected);
			Assert.Equal("Welcome to Zalritor !", info);
		}

		[Fact]
		public void wrong_version_inform_and_unreachable_server_stop_the_lobby() {
			World.load("Lobby");
			// With phpLogin's fullGameURL unset, version 300 only writes the download text and
			// leaves the panel hidden and Photon unconnected. With the server's fullGameURL set,
			// the panel opens on that URL.
			phpLogin.fullGameURL = null;
			Scenes.server.requiredVersion = 300;
			World.steps(1);
			Assert.Equal("You are using version: 220\nPlease download version: 300 from:\n\nourgames.example", info);
			Assert.False(WrongVersionPanel.s.panel.activeSelf);
			Assert.False(PhotonNetwork.connected);

			World.load("Lobby");
			Scenes.server.requiredVersion = 300;
			Scenes.server.fullGameURL = "https://ourgames.example/full";
			World.steps(1);
			Assert.True(WrongVersionPanel.s.panel.activeSelf);
			Assert.Equal("https://ourgames.example/full", WrongVersionPanel.s.url);

			World.load("Lobby");
			// A server inform message replaces the welcome text.
			Scenes.server.informMessage = "Down for upkeep";
			World.steps(1);
			Assert.Equal("Down for upkeep", info);

			string host = Scenes.host;
			// Port 0 lets the OS choose a free loopback port. Once the listener stops, nothing
			// answers there, so requests to that host fail to connect.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Scenes.host = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			// The finally block restores the host even if the assertion fails, because the steps
			// below and later facts need the real server.
			try {
				World.load("Lobby");
				World.steps(6);
				Assert.StartsWith("Cannot connect!\n", info);
			} finally {
				Scenes.host = host;
			}
			// There is no reload here, so the lobby must recover within 2 s once the host is valid
			// again.
			World.steps(2);
			Assert.Equal("Welcome to Zalritor !", info);
		}

		[Fact]
		public void account_logs_in_with_cleaned_fields() {
			World.load("Lobby");
			Scenes.server.AddAccount("ace", "pw", "Ace", 2600);
			Scenes.server.AddAccount("top", "pw", "Top", 5000);
			PlayerPrefs.SetString("CountryCode", "NL");
			World.steps(0.5f);
			// Punctuation is removed from both fields, so a!c-e and p#w log in as ace with pw. The
			// country code set in prefs is then stored on the account.
			Assert.Equal("Welcome Back, Ace!\n...Connecting...", login("a!c-e", "p#w"));
			Assert.True(phpLogin.logged);
			Assert.Equal("ace", Game.login);
			Assert.False(LoginPanel.s.gameObject.activeSelf);
			// 3025 is 55², just as 25 = 5² is the XP that reaches level 1 in the calcLevel fact.
			Assert.Equal(new[] { "Ace", "Level 10", "XP 2600 / 3025", "Rank 2", "Motor Bucks 6000" }, splash());
			Assert.Equal("NL", Scenes.server.accounts["ace"].countryCode);
		}

		[Fact]
		public void failed_logins_show_why_and_stay_logged_out() {
			World.load("Lobby");
			Scenes.server.AddAccount("ace", "pw", "Ace");
			World.steps(0.5f);
			Assert.Equal("PROBLEM!\nYou must enter your Login and Password!", login("", ""));
			Assert.Equal("PROBLEM!\nWe cannot find that Login.\nHave you created an account?", login("nobody", "pw"));
			Assert.Equal("PROBLEM!\nYour Login or Password is wrong!", login("ace", "bad"));
			Assert.False(phpLogin.logged);
			// Ordinary failures leave the form unlocked, while a banned login locks it.
			Assert.False(LoginPanel.s.lockFormsObj.activeSelf);
			Scenes.server.bannedLogins.Add("ace");
			Assert.StartsWith("PROBLEM!\nYou have been banned!", login("ace", "pw"));
			Assert.False(phpLogin.logged);
			Assert.True(LoginPanel.s.lockFormsObj.activeSelf);
		}

		[Fact]
		public void new_account_checks_login_and_nickname_then_logs_in() {
			World.load("Lobby");
			Scenes.server.AddAccount("ace", "pw", "Ace");
			World.steps(0.5f);
			// In NewAccount mode both the login and the nickname must be unique, and a taken
			// nickname also clears the nickname field.
			LoginPanel.s.SetMode(LoginPanel.LoginPanelMode.NewAccount);
			Assert.Equal("PROBLEM!\nThat Login ID already exists!\n(Please choose another)", login("ace", "pw", "Rob"));
			Assert.Equal("PROBLEM!\nNickname \"Ace\" already exists!\n(Please choose another)", login("rob", "pw", "Ace"));
			Assert.Equal("", LoginPanel.s.inputNickname.text);
			Assert.False(phpLogin.logged);
			// B$o is cleaned to Bo in the field, while the stored and shown nickname is -Bo-.
			login("bob", "pw", "B$o");
			Assert.Equal("Bo", LoginPanel.s.inputNickname.text);
			Assert.Equal("-Bo-", Scenes.server.accounts["bob"].nickname);
			Assert.True(phpLogin.logged);
			Assert.Equal("-Bo-", splash()[0]);
		}

		[Fact]
		public void guest_logs_in_with_ip() {
			World.load("Lobby");
			World.steps(1);
			// A guest logs in with the loopback address as its login, a Noob nickname ending in
			// four digits, and 0 XP.
			phpLogin.s.playAsGuest();
			World.steps(6);
			Assert.True(phpLogin.logged);
			Assert.Equal("127.0.0.1", phpLogin.loggedWithIP);
			Assert.Equal("127.0.0.1", Game.login);
			Assert.Matches(@"^Noob \d{4}$", phpLogin.formNickname);
			Assert.Equal(Scenes.server.accounts["127.0.0.1"].nickname, splash()[0]);
			Assert.Equal(0, (int)phpLogin.curXP);
		}

		[Fact]
		public void logout_clears_the_forms_and_a_guest_can_come_back() {
			World.load("Lobby");
			World.steps(1);
			phpLogin.s.playAsGuest();
			World.steps(6);
			string nick = phpLogin.formNickname;
			// Logout empties the IP, the login and both fields, and reopens the panel. A guest who
			// comes back keeps the same nickname.
			phpLogin.logout();
			World.steps(0.1f);
			Assert.False(phpLogin.logged);
			Assert.Equal("", phpLogin.loggedWithIP + Game.login + LoginPanel.s.inputLogin.text + LoginPanel.s.inputPass.text);
			Assert.True(LoginPanel.s.gameObject.activeSelf);
			Assert.Equal("Welcome to Zalritor !", info);
			Assert.False(Object.FindObjectOfType<SplashUI>().lobbyPanel.activeSelf);
			phpLogin.s.playAsGuest();
			World.steps(2);
			Assert.True(phpLogin.logged);
			Assert.Equal(nick, phpLogin.formNickname);
		}

		[Fact]
		public void xp_gives_level_and_bucks_less_upgrades_capped_by_room() {
			World.load("Arena");
			// calcLevel maps -4 and 24 to 0, 25 to 1, and 2600 to 10.
			Assert.Equal(new[] { 0, 0, 1, 10 }, new[] { -4, 24, 25, 2600 }.Select(Game.calcLevel));
			phpLogin.formLogin = "ace";
			phpLogin.curXP = 2600;
			// Prefs keys are the login, then .0., then the upgrade index. A 9 at index 1 is cut to
			// 5 and written back to prefs.
			PlayerPrefs.SetInt("ace.0.1", 9);
			PlayerPrefs.SetInt("ace.0.3", 1);
			string txt = phpLogin.getUpgradesTxt();
			Assert.Equal("5.0.1.0.0.0.0.", txt);
			Assert.Equal(5, PlayerPrefs.GetInt("ace.0.1"));
			Assert.Equal(new[] { 5, 0, 1, 0, 0, 0, 0 }, phpLogin.getUpgradesList(txt));
			Assert.Equal(3025, (int)phpLogin.xpNeeded);
			// The bucks are 6000 less the 5800 spent on upgrades 5, 0 and 1.
			Assert.Equal(6000 - 5800, (int)phpLogin.curMotorBucks);

			// A room max level of 9, below Ace's level 10, reports every upgrade as 0.
			GameData.s.choices.chosenRoomMaxLevel = 9;
			phpLogin.updateXPstats();
			Assert.Equal("0.0.0.0.0.0.0.", phpLogin.getUpgradesTxt());

			// With index 1 at 1 the level stays 10 and the bucks are 5000 − 100. In the garage the
			// upgrade resets to 0 and the bucks return to 5000.
			PlayerPrefs.SetInt("ace.0.1", 1);
			phpLogin.updateXPstats();
			Assert.Equal(10, phpLogin.curLevel);
			Assert.Equal(5000 - 100, (int)phpLogin.curMotorBucks);
			Game.s.isInGarage = true;
			phpLogin.updateXPstats();
			Assert.Equal(5000, (int)phpLogin.curMotorBucks);
			Assert.Equal(0, PlayerPrefs.GetInt("ace.0.1"));
		}
	}
}
