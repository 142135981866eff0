// The start: loads the scene named on the command line and runs its frames, reading standard input as the keyboard.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Zalritor.Example {
	public static class Program {
		/// <summary>
		/// Scenes.init has to run before LoadScene, because it registers the scene names and starts
		/// the server. With no argument the Lobby scene loads. Each input line is trimmed and run
		/// as one command until standard input ends. The server is then stopped and 0 is returned.
		/// </summary>
		public static int Main(string[] args) {
			Scenes.init();
			SceneManager.LoadScene(args.Length > 0 ? args[0] : "Lobby");
			string line;
			while ((line = Console.ReadLine()) != null) {
				run(line.Trim());
			}
			Scenes.server.Stop();
			return 0;
		}

		/// <summary>
		/// The line is split into at most three words, so the third word keeps its inner spaces;
		/// this is how "type" gets a text with spaces and "server" gets a multi-part value. An
		/// empty line does nothing. Commands read their words by index, so a command given too few
		/// words throws. A malformed number makes the Parse call throw.
		/// </summary>
		public static void run(string line) {
			string[] w = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0) return;
			switch (w[0]) {
				case "wait": EngineLoop.Step(int.Parse(w[1])); break;
				// Keys are comma-separated. For example, "hold W,Jump 30" presses W and Jump,
				// passes 30 to EngineLoop.Step, then releases both keys.
				case "hold":
					foreach (string k in w[1].Split(',')) hold(k, true);
					EngineLoop.Step(int.Parse(w[2]));
					foreach (string k in w[1].Split(',')) hold(k, false);
					break;
				case "mouse": Input.mousePosition = new Vector3(float.Parse(w[1]), float.Parse(w[2]), 0); break;
				// With no third word the field is cleared.
				case "type": field(w[1]).text = w.Length > 2 ? w[2] : ""; break;
				case "click": click(w[1]); break;
				case "load": SceneManager.LoadScene(w[1]); break;
				case "car": Game.chosenCarNum = int.Parse(w[1]); break;
				case "screen": screen(); break;
				// The rest of the line goes on as one string, or as null when absent, as in
				// "server stop".
				case "server": server(w[1], w.Length > 2 ? w[2] : null); break;
				default: Console.WriteLine("unknown command: " + line); break;
			}
		}

		/// <summary>
		/// Keys are routed by their form. Jump and Turbo are buttons. A name ending in + or -
		/// drives the axis named by the rest: while held it is 1 or -1, and on release it is 0, so
		/// "Horizontal+" sets axis Horizontal to 1. Mouse0 and Mouse1 take the button number from
		/// their sixth character. Any other name must parse as a KeyCode name, or Enum.Parse
		/// throws.
		/// </summary>
		static void hold(string key, bool held) {
			if (key == "Jump" || key == "Turbo") Input.SetButton(key, held);
			else if (key.EndsWith("+") || key.EndsWith("-")) Input.SetAxis(key.Substring(0, key.Length - 1), held ? (key.EndsWith("+") ? 1 : -1) : 0);
			else if (key == "Mouse0" || key == "Mouse1") Input.SetMouseButton(key[5] - '0', held);
			else Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), key), held);
		}

		/// <summary>
		/// "stop" needs no value. "account" splits the value on spaces into four parts, the last an
		/// int; "server account a b c 5" calls AddAccount(a, b, c, 5). Any other name is looked up
		/// by reflection as a public field of PhpGameServer. A HashSet&lt;string&gt; field gets the
		/// value added, an int field gets it parsed, and other fields take the string as is.
		/// </summary>
		static void server(string name, string value) {
			if (name == "stop") { Scenes.server.Stop(); return; }
			string[] a = value.Split(' ');
			if (name == "account") { Scenes.server.AddAccount(a[0], a[1], a[2], int.Parse(a[3])); return; }
			var f = typeof(GameServer.PhpGameServer).GetField(name);
			if (f.GetValue(Scenes.server) is System.Collections.Generic.HashSet<string> set) set.Add(value);
			else f.SetValue(Scenes.server, f.FieldType == typeof(int) ? int.Parse(value) : value);
		}

		/// <summary>
		/// "login" and "pass" pick their own fields; any other name falls through to the nickname
		/// field.
		/// </summary>
		static InputField field(string name) {
			LoginPanel p = LoginPanel.s;
			return name == "login" ? p.inputLogin : name == "pass" ? p.inputPass : p.inputNickname;
		}

		/// <summary>
		/// Unknown button names do nothing.
		/// </summary>
		static void click(string button) {
			switch (button) {
				case "login": phpLogin.s.startLogin(); break;
				case "guest": phpLogin.s.playAsGuest(); break;
				case "newAccount": LoginPanel.s.SetMode(LoginPanel.LoginPanelMode.NewAccount); break;
				case "logout": phpLogin.logout(); break;
			}
		}

		/// <summary>
		/// Prints every enabled, non-empty UI Text and every non-empty TextMesh. It then prints
		/// every enabled InputField with its text in brackets, so empty fields still show. When a
		/// game with a client entity exists, it adds that entity's position, yaw rounded to whole
		/// degrees, speed to one decimal and rounded health.
		/// </summary>
		public static void screen() {
			Console.WriteLine("--- screen ---");
			foreach (var t in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.enabled && t.text.Length > 0)) Console.WriteLine(t.name + ": " + t.text);
			foreach (var t in UnityEngine.Object.FindObjectsOfType<TextMesh>().Where(t => t.text.Length > 0)) Console.WriteLine(t.name + ": " + t.text);
			foreach (var t in UnityEngine.Object.FindObjectsOfType<InputField>().Where(t => t.enabled)) Console.WriteLine(t.name + ": [" + t.text + "]");
			PlayerEntity e = Game.s && Game.s.client ? Game.s.client.curEntity : null;
			if (e) Console.WriteLine("view: " + e.name + " at " + e.transform.position + " heading " + Mathf.RoundToInt(e.transform.eulerAngles.y) + " speed " + e.rb.velocity.magnitude.ToString("F1") + " health " + Mathf.RoundToInt(e.health));
			Console.WriteLine("--------------");
		}
	}
}
