/*
 * Static helpers that set up a test world. load clears login, server, network and PlayerPrefs
 * state before loading a scene, steps turns seconds into fixed frames, and battle loads the Arena.
 * Parallel runs are disabled because all of this state is static.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zalritor.Example;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalritor.Tests {
	static class World {
		public static void load(string scene) {
			Scenes.init();
			EngineLoop.Reset();
			PlayerPrefs.DeleteAll();
			Scenes.server.accounts.Clear();
			Scenes.server.bannedIPs.Clear();
			Scenes.server.bannedLogins.Clear();
			Scenes.server.requiredVersion = 0;
			Scenes.server.informMessage = null;
			Scenes.server.fullGameURL = null;
			// _logged is a private static field, so it is cleared through reflection.
			typeof(phpLogin).GetField("_logged", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			phpLogin.isGuest = phpLogin.lockForms = Game.isSinglePlayer = Game.netOff = false;
			phpLogin.loggedWithIP = phpLogin.formLogin = phpLogin.formPassword = phpLogin.formNickname = "";
			phpLogin.curXP = phpLogin.initXP = 0;
			PhotonNetwork.Disconnect();
			PhotonNetwork.playerName = "";
			SceneManager.LoadScene(scene);
		}

		public static void steps(float secs) {
			// Rounding up never steps less than the requested time. For example, 0.1 s at a fixed
			// step of 0.02 is 5 frames.
			EngineLoop.Step(Mathf.CeilToInt(secs / Time.fixedDeltaTime));
		}

		public static mgCar battle() {
			load("Arena");
			steps(3.5f);
			Assert.Equal(GameState.Battle, Game.s.gameState);
			return Game.s.client.drivingCar;
		}
	}
}
