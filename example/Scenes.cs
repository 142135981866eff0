// The game's scenes (Lobby, Arena, Race, and the Arena variants Lake and Rescue), built from the game's own classes as a Unity scene would place them.
using System;
using System.Reflection;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Zalritor.Example {
	/// <summary>
	/// Holds the server and prefabs shared by every scene builder. init fills them once, and each
	/// builder runs when SceneManager loads the name it was registered under.
	/// </summary>
	public static class Scenes {
		public static PhpGameServer server;
		/// <summary>
		/// The address returned by server.Start, copied into each scene's GameSettings.
		/// </summary>
		public static string host;
		/// <summary>
		/// Built once in init and handed to every scene through GameData settings.
		/// </summary>
		static GameObject carPrefab, jetPrefab, dmgTxtPrefab, orbPrefab;

		/// <summary>
		/// Later calls return at once, so the server starts only once. The orb prefab is built
		/// before the cars because car() stores it as deathOrbPrefab. Lake is an Arena with water
		/// at height 2. Rescue is an Arena with no water, zero bots and a victim.
		/// </summary>
		public static void init() {
			if (server != null) return;
			server = new PhpGameServer("Zalritor", "php");
			host = server.Start();
			SceneManager.Register("Lobby", lobby);
			SceneManager.Register("Arena", () => arena(false));
			SceneManager.Register("Race", () => arena(true));
			SceneManager.Register("Lake", () => arena(false, 2));
			// NaN here means no water object, and it is passed only to reach the rescue flag.
			SceneManager.Register("Rescue", () => arena(false, float.NaN, true));
			orbPrefab = box("Orb", null, Vector3.zero, Vector3.one * 2, true).gameObject;
			orbPrefab.AddComponent<Orb>();
			EngineLoop.MakePrefab(orbPrefab);
			// Built in this order because carPrefabs lists them as index 0 for the car and index 1
			// for the jet.
			carPrefab = car(false);
			jetPrefab = car(true);
			dmgTxtPrefab = obj("dmgTxt", null, Vector3.zero);
			dmgTxtPrefab.AddComponent<TextMesh>();
			dmgTxtPrefab.AddComponent<MeshRenderer>();
			EngineLoop.MakePrefab(carPrefab);
			EngineLoop.MakePrefab(jetPrefab);
			EngineLoop.MakePrefab(dmgTxtPrefab);
		}

		public static GameObject obj(string name, GameObject parent, Vector3 pos) {
			GameObject go = new GameObject(name);
			if (parent) go.transform.SetParent(parent.transform);
			go.transform.position = pos;
			return go;
		}

		/// <summary>
		/// The object is deactivated while the component is added, so the component's Awake and
		/// OnEnable wait until set has filled its fields. The earlier active state is then
		/// restored, so an object that was inactive stays inactive and its callbacks keep waiting.
		/// </summary>
		static T add<T>(GameObject go, Action<T> set = null) where T : Component {
			bool active = go.activeSelf;
			go.SetActive(false);
			T c = go.AddComponent<T>();
			if (set != null) set(c);
			go.SetActive(active);
			return c;
		}

		static T ui<T>(string name, GameObject parent) where T : Component {
			return obj(name, parent, Vector3.zero).AddComponent<T>();
		}

		/// <summary>
		/// With trigger true the collider reports overlaps instead of blocking.
		/// </summary>
		static BoxCollider box(string name, GameObject parent, Vector3 pos, Vector3 size, bool trigger) {
			BoxCollider b = obj(name, parent, pos).AddComponent<BoxCollider>();
			b.size = size;
			b.isTrigger = trigger;
			return b;
		}

		/// <summary>
		/// Each scene builds its own GameData. Its carPrefabs order (car, jet) is what
		/// Game.chosenCarNum indexes in GameManager.Start and what BotManager's index 0 picks.
		/// </summary>
		static void gameData() {
			add<GameData>(obj("GameData", null, Vector3.zero), d => {
				d.settings = ScriptableObject.CreateInstance<GameSettings>();
				d.settings.host = host;
				d.settings.carPrefabs = new GameObject[] { carPrefab, jetPrefab };
				d.settings.dmgTxtPrefab = dmgTxtPrefab;
				d.curMapInfo = ScriptableObject.CreateInstance<MapInfo>();
				d.curMapInfo.globalJumpForce = 0.01f;
			});
		}

		/// <summary>
		/// The LoginPanel fields are assigned inside add's callback, so they are all set before
		/// LoginPanel wakes. The nickname row starts hidden.
		/// </summary>
		static void lobby() {
			gameData();
			GameObject canvas = obj("Canvas", null, Vector3.zero);
			add<LoginPanel>(obj("LoginPanel", canvas, Vector3.zero), p => {
				p.inputLogin = ui<InputField>("inputLogin", p.gameObject);
				p.inputPass = ui<InputField>("inputPass", p.gameObject);
				p.nicknameRow = obj("nicknameRow", p.gameObject, Vector3.zero);
				p.inputNickname = ui<InputField>("inputNickname", p.nicknameRow);
				p.nicknameRow.SetActive(false);
				p.txtInfo = ui<Text>("txtInfo", p.gameObject);
				p.lockFormsObj = obj("lockForms", p.gameObject, Vector3.zero);
			});
			add<SplashUI>(obj("SplashUI", canvas, Vector3.zero), s => {
				s.lobbyPanel = obj("LobbyPanel", s.gameObject, Vector3.zero);
				s.txtNickname = ui<Text>("txtNickname", s.lobbyPanel);
				s.txtLevel = ui<Text>("txtLevel", s.lobbyPanel);
				s.txtXP = ui<Text>("txtXP", s.lobbyPanel);
				s.txtRank = ui<Text>("txtRank", s.lobbyPanel);
				s.txtBucks = ui<Text>("txtBucks", s.lobbyPanel);
			});
			add<WrongVersionPanel>(obj("WrongVersionPanel", canvas, Vector3.zero), w => {
				w.panel = obj("panel", w.gameObject, Vector3.zero);
				w.txtMsg = ui<Text>("txtWrongVersion", w.panel);
			});
			add<SuperChat>(obj("SuperChat", canvas, Vector3.zero), c => c.txtLobbyPlayers = ui<Text>("txtLobbyPlayers", c.gameObject));
			// Created without a parent, outside the canvas.
			add<phpLogin>(obj("phpLogin", null, Vector3.zero));
		}

		/// <summary>
		/// With race true it builds a Race layout of path circle, start slots and finish box;
		/// otherwise it builds capture-the-flag. A NaN waterY means no Water object. rescue sets
		/// the bot count to zero and adds the victim.
		/// </summary>
		static void arena(bool race, float waterY = float.NaN, bool rescue = false) {
			gameData();
			GameObject cam = obj("Main Camera", null, new Vector3(0, 10, -20));
			cam.tag = "MainCamera";
			cam.AddComponent<Camera>();
			cam.AddComponent<AudioSource>();
			// obj takes a world position, so these land 5 units ahead of the camera, at (0, 11,
			// -15) and (0, 9, -15).
			foreach (string n in new[] { "infoTxt", "infoTxtBottom" }) {
				GameObject t = obj(n, cam, cam.transform.position + new Vector3(0, n == "infoTxt" ? 1 : -1, 5));
				t.AddComponent<TextMesh>();
				t.AddComponent<MeshRenderer>();
			}
			// Centred at y = -0.5 with height 1, so the ground's top surface sits at y = 0.
			GameObject ground = box("Ground", null, new Vector3(0, -0.5f, 0), new Vector3(600, 1, 600), false).gameObject;
			ground.layer = LayerMask.NameToLayer("Ground");
			// Blue sits at z = -80 and red at z = 80. Each spawnPos child faces the other base:
			// yaw 0 for blue and 180 for red. Base.Awake reads that child.
			foreach (string team in new[] { "blue", "red" }) {
				float z = team == "blue" ? -80 : 80;
				add<Base>(obj("BaseTeam-" + team, null, new Vector3(0, 0, z)), b => {
					obj("spawnPos", b.gameObject, new Vector3(0, 1.2f, z)).transform.rotation = Quaternion.Euler(0, team == "blue" ? 0 : 180, 0);
					GameObject fw = obj("Fireworks", b.gameObject, new Vector3(0, 5, z));
					fw.AddComponent<FinishBox>();
					// Kept inactive until FinishBox.activate turns the children on.
					obj("sparks", fw, fw.transform.position).SetActive(false);
				});
				// Arena only. The flag sits 15 units behind its base (z = -95 or 95), the force
				// field at z × 1.375 (±110), and the carrier at z × 2.5 (±200).
				if (!race) {
					box("baseTrig-" + team, null, new Vector3(0, 1, z), new Vector3(20, 6, 20), true);
					box("flag-" + team, null, new Vector3(0, 1.5f, z + (team == "blue" ? -15 : 15)), new Vector3(3, 3, 3), true).gameObject.AddComponent<Flag>();
					GameObject ff = box("ForceField-" + team, null, new Vector3(0, 3, z * 1.375f), new Vector3(40, 6, 1), false).gameObject;
					// The tag equals the name, for example "ForceField-blue".
					ff.tag = ff.name;
					ff.layer = LayerMask.NameToLayer("ForceField-off");
					ff.AddComponent<MeshRenderer>();
					ff.AddComponent<ForceField>();
					GameObject ac = obj("AircraftCarrier-" + team, null, new Vector3(0, 1.2f, z * 2.5f));
					ac.transform.rotation = Quaternion.Euler(0, team == "blue" ? 0 : 180, 0);
					ac.AddComponent<AircraftCarrier>().team = team == "blue" ? TeamName.Blue : TeamName.Red;
				}
			}
			if (race) {
				// Places 24 points on a circle of radius 80 centred at (-80, 0, 0), each turned
				// along the tangent. Point 0 at angle 0 is the origin facing +z, point 6 is (-80,
				// 0, 80), so the loop passes through the finish box at the origin.
				add<Paths>(obj("Paths", null, Vector3.zero), p => {
					for (int i = 0; i < 24; i++) {
						float a = i * Mathf.PI * 2 / 24;
						obj("point" + i, p.gameObject, new Vector3(80 * Mathf.Cos(a) - 80, 0, 80 * Mathf.Sin(a))).transform.rotation = Quaternion.LookRotation(new Vector3(-Mathf.Sin(a), 0, Mathf.Cos(a)));
					}
				});
			}
			GameObject canvas = obj("Canvas", null, Vector3.zero);
			add<CanvasGame>(canvas, c => {
				c.txtClock = ui<Text>("txtClock", canvas);
				c.txtStats = ui<Text>("txtStats", canvas);
				c.txtAltitude = ui<Text>("txtAltitude", canvas);
				c.txtResults = ui<Text>("txtResults", canvas);
				c.healthBarObj = obj("healthBar", canvas, Vector3.zero);
				c.healthRect = c.healthBarObj.AddComponent<RectTransform>();
				c.panelTeamInfo = obj("panelTeamInfo", canvas, Vector3.zero);
				c.panelMoreGames = obj("panelMoreGames", canvas, Vector3.zero);
				c.centeredReticle = obj("centeredReticle", canvas, Vector3.zero);
			});
			canvas.AddComponent<Framerate>();
			add<Radar>(obj("Radar", canvas, Vector3.zero));
			add<CarDash>(obj("CarDash", canvas, Vector3.zero), d => d.turboHighlight = obj("turboHighlight", d.gameObject, Vector3.zero));
			add<PauseMenuPanel>(obj("PauseMenu", canvas, Vector3.zero), p => {
				p.panel = obj("pausePanel", p.gameObject, Vector3.zero);
				ui<Text>("txtPaused", p.panel).text = "PAUSED";
				p.panel.SetActive(false);
			});
			// The Game object stays inactive while its managers are configured, so their Awake
			// calls run together at SetActive(true) with every field already set.
			GameObject game = new GameObject("Game");
			game.SetActive(false);
			Game g = null;
			if (race) {
				GameManagerRace m = game.AddComponent<GameManagerRace>();
				// One transform serves as both the start slots and the spawn parent.
				m.startSlots = m.spawnsParent = obj("startSlots", game, Vector3.zero).transform;
				// Two columns at x = -2 and x = 2. (-i)/2 truncates toward zero, so slots 0 and 1
				// get z = -4 and slots 2 and 3 get z = -10.
				for (int i = 0; i < 4; i++) obj("slot" + i, m.startSlots.gameObject, new Vector3(i % 2 * 4 - 2, 1.2f, -i / 2 * 6 - 4));
				GameObject finish = box("FinishBox", null, new Vector3(0, 1, 0), new Vector3(30, 6, 2), true).gameObject;
				// An 80 by 80 trigger centred on the middle of the path circle.
				box("ResetCube", null, new Vector3(-80, 1, 0), new Vector3(80, 6, 80), true);
				g = game.AddComponent<Game>();
				g.finishBox = finish.AddComponent<FinishBox>();
				g.assignPlayMode = PlayMode.Race;
				g.paths = Paths.s;
			} else {
				GameObject spawns = obj("spawns", null, Vector3.zero);
				game.AddComponent<GameManager>().spawnsParent = spawns.transform;
				// Four corner spawns at x ±100 and z ±60, plus one at the centre.
				foreach (Vector3 p in new[] { new Vector3(-100, 1.2f, -60), new Vector3(100, 1.2f, -60), new Vector3(-100, 1.2f, 60), new Vector3(100, 1.2f, 60), new Vector3(0, 1.2f, 0) }) obj("spawn", spawns, p);
				g = game.AddComponent<Game>();
				g.assignPlayMode = PlayMode.Arena;
				g.assignArenaMode = ArenaMode.CaptureTheFlag;
				game.AddComponent<FlagManager>();
			}
			g.isPlayLevel = true;
			g.snd_music = new AudioClip();
			if (!float.IsNaN(waterY)) g.assignWaterY = obj("Water", null, Vector3.up * waterY).transform;
			game.AddComponent<GameAudio>();
			// One bot in a race, none in rescue, and two otherwise.
			add<BotManager>(game, b => b.numBots = race ? 1 : rescue ? 0 : 2);
			game.SetActive(true);
			// Added after the game is active; CarCam.Start then registers itself with Game.s.
			add<CarCam>(cam, c => c.arrowPointer = obj("arrowPointer", cam, Vector3.zero));
			// Rescue only. A one-unit victim cube with mass 80, whose Player has that cube's
			// PlayerEntity as curEntity. An escape-zone trigger sits 6 units further along z.
			if (!rescue) return;
			GameObject v = box("Victim", null, new Vector3(-100, 0.5f, -50), Vector3.one, false).gameObject;
			v.AddComponent<Rigidbody>().mass = 80;
			Player vp = v.AddComponent<Player>();
			vp.nickname = "Victim";
			vp.curEntity = v.AddComponent<PlayerEntity>();
			v.AddComponent<Victim>();
			box("VictimEscapeZone", null, new Vector3(-100, 1, -44), new Vector3(10, 6, 6), true);
		}

		/// <summary>
		/// The car stays inactive while parts and fields are attached, so every component's Awake
		/// runs at the final SetActive(true) with its references in place.
		/// </summary>
		static GameObject car(bool jet) {
			GameObject c = obj(jet ? "Jet" : "Car", null, new Vector3(0, 1.2f, 0));
			c.SetActive(false);
			Rigidbody rb = c.AddComponent<Rigidbody>();
			rb.mass = 1500;
			rb.drag = 0.1f;
			rb.inertiaTensor = new Vector3(1500, 25, 1500);
			rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
			c.AddComponent<BoxCollider>().size = new Vector3(2, 1, 4);
			GameObject body = obj("Body", c, c.transform.position);
			MeshRenderer paint = body.AddComponent<MeshRenderer>(), trim = obj("Trim", c, c.transform.position).AddComponent<MeshRenderer>();
			paint.material = new Material { name = "ColorMe_paint" };
			trim.material = new Material { name = "CarTrim" };
			obj("Gun", c, c.transform.position + Vector3.up).AddComponent<mgGun>().gameObject.SetActive(false);
			c.AddComponent<RigAssembly>();
			mgCar mc = c.AddComponent<mgCar>();
			mc.enableIfClient = new[] { obj("Headlights", c, c.transform.position) };
			mc.enableIfNotClient = new[] { obj("Blip", c, c.transform.position) };
			mc.deathOrbPrefab = orbPrefab;
			// These fields are non-public members of PlayerEntity, so they are set by reflection
			// on the mgCar instance.
			foreach (var f in new (string, object)[] { ("colorRenderers", new[] { paint, trim }), ("blueMat", new Material { name = "TeamBlue" }), ("redMat", new Material { name = "TeamRed" }) })
				typeof(PlayerEntity).GetField(f.Item1, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(mc, f.Item2);
			mc.passengerHoldZone = box("PassengerHoldZone", c, c.transform.position + Vector3.up * 2, new Vector3(3, 6, 5), true).transform;
			// The jet drops drag to 0, uses throttleCoef 50 and carries JetParams.
			if (jet) {
				mc.pentityType = PentityType.Jet;
				mc.throttleCoef = 50;
				rb.drag = 0;
				c.AddComponent<JetParams>();
			}
			// The Nametag is taken from what is already on c, not added here.
			Nametag tag = c.GetComponent<Nametag>();
			tag.txt = obj("Nametag", c, c.transform.position + Vector3.up * 2).AddComponent<TextMesh>();
			c.AddComponent<CarSound>();
			c.AddComponent<Minion>().enabled = false;
			GameObject ex = obj("Exploder", c, c.transform.position);
			ex.AddComponent<Exploder.ExploderObject>();
			obj("Wreck", ex, ex.transform.position).AddComponent<Rigidbody>().gameObject.SetActive(false);
			c.AddComponent<NetCar>();
			// Four wheels at x ±1 and z ±1.4, each 0.4 below the body's centre, each SuperWheel
			// linked to its own WheelCollider.
			foreach (Vector3 p in new[] { new Vector3(-1, -0.4f, 1.4f), new Vector3(1, -0.4f, 1.4f), new Vector3(-1, -0.4f, -1.4f), new Vector3(1, -0.4f, -1.4f) }) {
				GameObject w = obj("Wheel", c, c.transform.position + p);
				w.AddComponent<SuperWheel>().wheelCol = w.AddComponent<WheelCollider>();
			}
			c.SetActive(true);
			return c;
		}
	}
}
