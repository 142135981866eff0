/*
 * Acts as the scene-wide hub for a team match: one MonoBehaviour instance, reached through the
 * static s, holds static settings, team scores, the local client player and the list of other
 * players. Awake wires up the camera, frame rate, water level, gravity, music, level number and
 * 16:9 screen resolutions before anything else runs. setGameState is the state machine that every
 * round change goes through. It records the state, notifies listeners and publishes it to the
 * room, then switches cursor, UI, music and freezing for that state. Entering Results picks a
 * winner and starts the XP save chain: saveClientXP, then updateAndSaveClientXP, then
 * startSavePlayerData, then the savePlayerData web request, guarded by savingData and ending in an
 * optional callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zalritor;
using UnityEngine;
using UnityEngine.Events;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.SceneManagement;
using System.Linq;

namespace Zalritor{
	/// <summary>
	/// Consumed by playRandomSoundtype, where only HitBlast produces any sound.
	/// </summary>
	public enum SoundType{ None, HitBlast };

	/// <summary>
	/// Other code reaches this object through the static s, so members that read s or the camera
	/// depend on Awake having run first.
	/// </summary>
	public class Game : MonoBehaviour{
		public static bool isWebBuild = false;
		/// <summary>
		/// Starts as an empty lambda so setGameState can invoke it without a null check;
		/// subscribers attach with +=.
		/// </summary>
		public static Action<GameState> OnGameStateChanged = (GameState state) => {};
		/// <summary>
		/// Raised last in updateTeamStats, after the canvas and room properties have been
		/// refreshed.
		/// </summary>
		[NonSerialized] public UnityEvent OnTeamStatsChanged = new UnityEvent();
		/// <summary>
		/// A concrete subclass of UnityEvent&lt;Player&gt;, needed so the generic event can be
		/// created with new and fired by addOtherPlayer and removeOtherPlayer.
		/// </summary>
		public class OtherPlayerEvent : UnityEvent<Player> { }
		[NonSerialized] public OtherPlayerEvent OnOtherPlayerAdded = new OtherPlayerEvent();
		[NonSerialized] public OtherPlayerEvent OnOtherPlayerRemoved = new OtherPlayerEvent();
		public bool allowMusicInEditor = true;
		public bool maxFramerateInEditor = true;
		/// <summary>
		/// Inspector backing value for targetFrameRate; in a player build Awake turns zero or a
		/// negative value into -1, meaning uncapped.
		/// </summary>
		public int _targetFrameRate = 60;
		/// <summary>
		/// flagCaptured reads this: true drops every flag through FlagManager, false drops only the
		/// flag the capturer carries.
		/// </summary>
		public bool flagCapturesDropBothFlags = true;
		public float superTurboCoef = 1.2f;
		public float carHandlingCoef = 1.0f;
		public float slowerOffroadCoef = 0.995f;
		public bool carsCanGrabFlag = true;
		/// <summary>
		/// Awake applies this as Physics.gravity = up * value, so -20 gives (0, -20, 0).
		/// </summary>
		public float assignGravity = -20.0f;
		public bool resetCarOnRoadOnly = true;
		public static bool inEditorTestMapMode = false;
		public static bool isSinglePlayer = false;
		public static string returnToLobbyState = "";
		public static float xpCoef = 1.0f;
		/// <summary>
		/// Placeholder until Awake replaces it with the marker's world Y, the planet water radius,
		/// or -100000 when there is no water.
		/// </summary>
		[NonSerialized] public float waterY = -999999f;
		public float bulletWaterDepth = 1.0f;
		public static bool chatEnabled = true;
		public static bool carPickupEnabled = false;
		public static int curMapLevelNum = 0;
		public static string login = "";
		public static int curRank = 0;
		public static int totalRacers = 6;
		[NonSerialized] public static int rankCount = 0;
		/// <summary>
		/// Lower-case team name ("red", "blue") or an empty string for none; set by addTeamGoal and
		/// the Results state, cleared by beginNextRound, and compared with client.teamName when XP
		/// is saved.
		/// </summary>
		[NonSerialized] public string winningTeam = "";
		public static bool netOff = false;
		public static bool upgradesEnabled = true;
		public static int chosenCarNum = 0;
		public static int curPlayerLevel = 0;
		public static float playerOptimizeDist = 0f;
		public static int qualityLevel = 5;
		public static int chosenPhase = 1; 
		public float musicVol = 1.0f;
		public float sfxVol = 1.0f;
		public bool loopMusic = true;
		/// <summary>
		/// Awake subtracts this from the loaded scene index to get curMapLevelNum; with a garage,
		/// scene index 5 gives map number 3.
		/// </summary>
		public static int offsetLevelNum = 2; //when garage is disabled, this is set to 1 on launch
		public static int mainMenuNum = 1;
		public static float maxDistToTrack = 250f;
		public static int totalUpgrades = 7;
		/// <summary>
		/// Seven upgrade identifiers, 0 through 6, which matches totalUpgrades.
		/// </summary>
		public static int kSpeed = 0;
		public static int kGunDamage = 1;
		public static int kGunRecharge = 2;
		public static int kShield = 3;
		public static int kShieldRecharge = 4;
		public static int kTurbo = 5;
		public static int kTurboRecharge = 6;
		/// <summary>
		/// Phase identifiers compared against chosenPhase; the Racing state checks for
		/// kPhaseFreeRoam.
		/// </summary>
		public static int kPhaseFinishFirst = 1;
		public static int kPhaseKillAll = 2;
		public static int kPhaseKillBoss = 3;
		public static int kPhaseFreeRoam = 4;
		public static float xpEarnedForKillingFlagHolderCoef = 2.0f;
		public static bool curChoiceLocked = false;
		public static bool hasPressedJump = false;
		public bool cursorIsDefault = true;

		public static string gameVersion;
		public static string displayVersion;
		public string lastInformMsg = "";

		/// <summary>
		/// Static copies of the inspector values assignPlayMode and assignArenaMode, taken in Awake
		/// so code without an instance can read the mode.
		/// </summary>
		public static PlayMode playMode;
		public PlayMode assignPlayMode;
		public static ArenaMode arenaMode;
		public ArenaMode assignArenaMode;
		
		public Paths paths;
		[NonSerialized] public CarCam carCam;
		private AudioSource src_music, src_ambient;
		public AudioClip snd_music, snd_ambient;
		public FinishBox finishBox; 
		/// <summary>
		/// Set in Awake; if several Game objects wake, the last one wins.
		/// </summary>
		public static Game s;
		[NonSerialized] public GameObject editorTestPlayerObj;
		public bool startInEditorTestMapMode = false;
		[NonSerialized] public bool isChatFocused = false;
		[NonSerialized] public Camera cam;
		[NonSerialized] public GameState gameState;
		[NonSerialized] public bool paused;
		[NonSerialized] public bool gameActive;
		/// <summary>
		/// These counters decide the Results winner in the order flags, goals, kills;
		/// beginNextRound zeroes them and updateTeamStats publishes them.
		/// </summary>
		[NonSerialized] public int teamRedKills = 0;
		[NonSerialized] public int teamRedFlags = 0;
		[NonSerialized] public int teamBlueKills = 0;
		[NonSerialized] public int teamBlueFlags = 0;
		[NonSerialized] public int teamRedGoals = 0;
		[NonSerialized] public int teamBlueGoals = 0;
		[NonSerialized] public int countdownToNextRound = 0;
		[NonSerialized] public GameObject turboMeter;
		[NonSerialized] private GameObject screen_bg, screen_Continue;
		private GameObject screen_finish, screen_finish_completed;
		public GameObject screen_inst;
		[NonSerialized] public Camera weaponCam;
		[NonSerialized] public Transform infantryCam, ragCam;
		[NonSerialized] public mgPlanet planet;
		[NonSerialized] public bool hasPlanet;
		[NonSerialized] public GameManager gameManager;
		[NonSerialized] public GameAudio gaudio;
		[NonSerialized] public GameObject winningBase = null;
		[NonSerialized] public bool isInGarage = false;
		[NonSerialized] public bool isInLobby = false;
		[NonSerialized] public bool pauseMenuVisible = false;
		[NonSerialized] public Vector2 screenCenter;
		public bool isSlowerOffroad;
		public bool jetsCanGrabFlag;
		public float assignMaxDistToTrack;
		public bool fullscreenBtnEnabled;
		public bool hasSculptableTerrain;
		/// <summary>
		/// Remembers the last applied frame rate so OnValidate reapplies only when the inspector
		/// field really changed.
		/// </summary>
		private int prevTargetFrameRate;
		/// <summary>
		/// The setter writes the field, the tracker and Application.targetFrameRate together;
		/// unlike Awake it passes zero or negative values through unchanged.
		/// </summary>
		public int targetFrameRate{
			get{
				return _targetFrameRate;
			}
			set{
				_targetFrameRate = value;
				prevTargetFrameRate = value;
				Application.targetFrameRate = _targetFrameRate;
			}
		}
		/// <summary>
		/// Runs in the editor when inspector values change; the comparison keeps an unchanged value
		/// from being pushed again to Application.targetFrameRate.
		/// </summary>
		private void OnValidate(){
			if (_targetFrameRate != prevTargetFrameRate) {
				targetFrameRate = _targetFrameRate;
				prevTargetFrameRate = targetFrameRate;
			}
		}
		/// <summary>
		/// Created empty in Awake; changes should go through addOtherPlayer and removeOtherPlayer
		/// so the matching events fire.
		/// </summary>
		[NonSerialized] public List<Player> otherPlayers;
		public bool isPlayLevel;
		[NonSerialized] public int trackNum, unlockLevel;
		[NonSerialized] public int cFrame, cFrameFixed;
		/// <summary>
		/// One-based index into screenResolutions, where 0 means no choice; it is stored in
		/// PlayerPrefs under a key that includes the game title.
		/// </summary>
		[NonSerialized] public int playerPreferredScreenResolutionIndexPlusOne = 0;
		public Resolution[] screenResolutions;
		//sound
		public AudioClip[] sndHitBlasts, sndHitBlastMix;
		private int curAudioSrc;
		[NonSerialized] public bool worldHasWater;
		public bool dbFinish;
		public bool inAuthoring;
		public bool generateMarkers;
		public Transform assignWaterY;
		[NonSerialized] public bool savingData;

		/// <summary>
		/// Simply the negation of isSinglePlayer, so it updates whenever that static flag changes.
		/// </summary>
		public static bool isMultiplayer{ get { return !isSinglePlayer; } }

		/// <summary>
		/// Computed on every read from the static blue and red Base positions.
		/// </summary>
		public float distBetweenBases{ get {return Vector3.Distance(Base.blue.pos, Base.red.pos);} }

		/// <summary>
		/// Kept in step only by the client setter; writing _client directly would leave this flag
		/// stale.
		/// </summary>
		public bool hasClient { get; set; }
		Player _client;
		public Player client{
			get{ return _client; }
			set{
				_client = value;
				hasClient = _client != null;
			}
		}
		public Texture2D cursorHover = null;

		/// <summary>
		/// Uses the system arrow, unlocked, when a reticle preference is missing or the client is
		/// on foot. Otherwise a non-default request locks the cursor for an on-foot soldier or
		/// shows the reticle texture, and a default request restores the unlocked system arrow.
		/// </summary>
		public void setCursor(bool toDefault){
			cursorIsDefault = toDefault;
			if ((s != null && GameData.s.preferredReticle == null) || (hasClient && !client.isInCar)){
				Cursor.visible = toDefault;
				Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
				Cursor.lockState = CursorLockMode.None;
			} else {
				if (!toDefault) {
					if (s) {
						if (s.client != null && s.client.soldier != null && !s.client.isInCar) {
							Cursor.lockState = CursorLockMode.Locked;
						} else {
							Cursor.lockState = CursorLockMode.None;
							Texture2D tex = GameData.s.preferredReticle.texture;
							// The hotspot is half the texture width on both axes, so a 64-pixel
							// reticle is centred at (32, 32).
							Cursor.SetCursor(tex, Vector2.one * tex.width / 2, CursorMode.Auto);
						}
					}
				} else {
					Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
					Cursor.lockState = CursorLockMode.None;
				}
			}
			// The on-canvas centred reticle is shown only while the cursor is locked and therefore
			// hidden.
			if (CanvasGame.s != null && CanvasGame.s.centeredReticle){
				CanvasGame.s.centeredReticle.SetActive(Cursor.lockState == CursorLockMode.Locked);
			}
			// Visibility is finally derived from the lock state, which overrides the toDefault
			// value assigned in the first branch.
			Cursor.visible = Cursor.lockState != CursorLockMode.Locked;
		}
		/// <summary>
		/// Swaps in the hover texture with its hotspot at the top-left corner and leaves the lock
		/// state alone; passing false restores the system cursor.
		/// </summary>
		public static void setCursorHover(bool isHovering){
			if (isHovering){
				if (s) {
					Cursor.SetCursor(s.cursorHover, Vector2.zero, CursorMode.Auto);
				}
			}else{
				Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
			}
		}
		
		void Awake(){
			// s and cam are assigned first because later steps in this method, and code elsewhere,
			// read Game.s and the main camera.
			s = this;
			cam = Camera.main;

			gameVersion = GameData.s.settings.photonVersion;
			displayVersion = "220";
			// Turns off the anti-cheat speed-hack detector for this scene.
			CodeStage.AntiCheat.Detectors.SpeedHackDetector.StopDetection();
			// In the editor the frame rate is uncapped only when maxFramerateInEditor is set; in
			// builds, 60 caps at 60 and 0 becomes -1 (uncapped).
			if (Application.isEditor){
				if (maxFramerateInEditor){
					Application.targetFrameRate = -1;
				}
			} else {
				if (_targetFrameRate > 0){
					Application.targetFrameRate = _targetFrameRate;
				}else{
					Application.targetFrameRate = -1;
				}
				print("targetFrameRate=" + Application.targetFrameRate);
			}
            // Syncs the tracker so the first OnValidate does not reapply the same value.
            prevTargetFrameRate = _targetFrameRate;

            isInGarage = (SceneManager.GetActiveScene().name == "Garage");
			isInLobby = (SceneManager.GetActiveScene().name == "Lobby");
			if (CanvasGame.s) {
				CanvasGame.s.gameObject.SetActive(true);
			}

			gaudio = GetComponent<GameAudio>();

			
			planet = FindObjectOfType<mgPlanet>();
			hasPlanet = (planet != null);

			// An active assignWaterY marker means the world has water. On a planet the marker's
			// local Y scale becomes the water radius and is pushed to the planet; on a flat map a
			// marker at y = 3 gives waterY = 3.
			if (assignWaterY != null && assignWaterY.gameObject.activeSelf){
				worldHasWater = true;
				if (hasPlanet) {
					waterY = assignWaterY.localScale.y;
					planet.waterRadius = waterY;
				} else {
					waterY = assignWaterY.position.y;
				}
			}else{
				// A value far below the map that stands for no water; worldHasWater keeps its
				// default of false.
				waterY = -100000;
			}

			// The text meshes are set only if the camera has these children; showInfoTxt and
			// inform later depend on them.
			if (cam.transform.Find("infoTxt")){
				infoTxt = cam.transform.Find("infoTxt").GetComponent<TextMesh>();
			}
			if (cam.transform.Find("infoTxtBottom")){
				infoTxtBottom = cam.transform.Find("infoTxtBottom").GetComponent<TextMesh>();
			}

			gameManager = GetComponent<GameManager>();
			otherPlayers = new List<Player>();
			Physics.gravity = Vector3.up * assignGravity;

			playMode = assignPlayMode;
			arenaMode = assignArenaMode;
			// The music source is created only when a clip is assigned, and in the editor only if
			// allowed; otherwise src_music stays null, which later checks allow for.
			if (snd_music){
				if (!Application.isEditor || allowMusicInEditor){
					src_music = gameObject.AddComponent<AudioSource>();
					src_music.GetComponent<AudioSource>().clip = snd_music;
					src_music.GetComponent<AudioSource>().volume = musicVol;
					src_music.loop = loopMusic;
					src_music.GetComponent<AudioSource>().Play();
				}
			}

			offsetLevelNum = GameData.s.settings.hasGarage ? 2 : 1;

			// Application.loadedLevel is the build index of the current scene, so the main menu
			// and, when present, the garage are skipped in the numbering.
			curMapLevelNum = Application.loadedLevel - offsetLevelNum;

			initScreenResolutions();
		}

		/// <summary>
		/// Menu-type scenes get the default cursor here; play levels get their cursor from
		/// setGameState.
		/// </summary>
		void Start(){
			if (!isPlayLevel) {
				s.setCursor(true);
			}
		}

		/// <summary>
		/// Editor test start: editorTestPlayerObj must already be assigned. The client becomes a
		/// Player attached to it, on gameManager.singlePlayerTeam lower-cased, and play runs
		/// offline as single player before the game starts.
		/// </summary>
		public void startTestPlayer(){
				GameObject tspawnPos = new GameObject("spawnPos_");
				tspawnPos.transform.position = editorTestPlayerObj.transform.position;
				netOff = true;
				isSinglePlayer = true;
				inEditorTestMapMode = startInEditorTestMapMode;
				client = editorTestPlayerObj.AddComponent<Player>();
				client.init(true, 0, 0, gameManager.singlePlayerTeam.ToString().ToLower(), chosenCarNum, false);
				gameManager.startGame();
		}

		/// <summary>
		/// Keeps only resolutions within 0.001 of 16:9: 1920x1080 (1.7778) stays, while 1920x1200
		/// (1.6) is dropped.
		/// </summary>
		void initScreenResolutions(){
			List<Resolution> newList = new List<Resolution>();
			foreach (Resolution res in Screen.resolutions){
				if (Mathf.Abs(res.width/(float)res.height - 16f/9f) < 0.001f){
					newList.Add(res);
				}
			}
			screenResolutions = newList.ToArray();

				int newRes = PlayerPrefs.GetInt("ScreenResIndexPlusOne" + GameData.s.settings.title);
				// With no stored choice, the last 16:9 entry is picked and stored. If the list is
				// empty that stores 0, which apply treats as no choice.
				if (newRes == 0){
					setPlayerPreferredScreenResolutionIndex(screenResolutions.Length);
				}else{
					playerPreferredScreenResolutionIndexPlusOne = newRes;
				}
		}

		/// <summary>
		/// Updates the field and PlayerPrefs together so the choice survives a restart.
		/// </summary>
		public void setPlayerPreferredScreenResolutionIndex(int resIndexPlusOne){
			playerPreferredScreenResolutionIndexPlusOne = resIndexPlusOne;
			PlayerPrefs.SetInt("ScreenResIndexPlusOne" + GameData.s.settings.title, resIndexPlusOne);
		}

		public void applyPlayerPreferredScreenResolutionToFullScreen(){
			// Does nothing unless the one-based index falls within 1..Length; index 3 selects
			// screenResolutions[2], fullscreen.
			if (playerPreferredScreenResolutionIndexPlusOne < 1 || playerPreferredScreenResolutionIndexPlusOne > Game.s.screenResolutions.Length){
				return;
			}
			Screen.SetResolution(Game.s.screenResolutions[playerPreferredScreenResolutionIndexPlusOne-1].width, Game.s.screenResolutions[playerPreferredScreenResolutionIndexPlusOne-1].height, true);
		}

		/// <summary>
		/// Splits on "\n" and strips "\r" so CRLF files give the same lines; empty lines are kept,
		/// including a trailing one when the text ends with a newline.
		/// </summary>
		List<string> getListForTxt(TextAsset txtAsset){
			List<string> stringList = new List<string>(txtAsset.text.Split(new string[] {"\n"}, StringSplitOptions.None));
			for (int i = 0; i < stringList.Count; i++){
				stringList[i] = stringList[i].Replace("\r", "");
			}
			return stringList;
		}
		
		[NonSerialized] public TextMesh infoTxt, infoTxtBottom, txt_rank;
		
		//-----------------------------------------------------------------------------------
		[NonSerialized] public double lapTime, startTime, startTimeRaceCountdown, elapsedTime, curTimeLeft, prevTimeLeft, beganTimeLeft;

		public void showInfoTxt(string txt, float dur){
			infoTxt.text = txt;
			// Schedules clearInfoTxt by name; a later call does not cancel a clear that is already
			// pending from an earlier one.
			Invoke("clearInfoTxt", dur);
		}

		public void clearInfoTxt(){
			infoTxt.text = "";
		}

		public void updateQualityLevel(int newLevel){
			qualityLevel = newLevel;
		}

		public static int calcLevel(int _xp){
			// Returning early avoids the square root of a negative XP.
			if (_xp <= 0){
				return 0;
			}
			// Level is floor(sqrt(xp) / divider): with a divider of 10, 2500 XP gives sqrt 50,
			// which is level 5.
			return Mathf.FloorToInt(Mathf.Sqrt(_xp)/GameData.s.settings.calcLevelDivider);
		}
		
		public static int calcXPNeededForNextLevel(){
			// Uses phpLogin.xp, the logged-in player's total, not any in-match value.
			return calcXPNeededForLevel(calcLevel(phpLogin.xp) + 1);
		}
		
		public  static int calcXPNeededForLevel(int _level){
			// This is the inverse of calcLevel: level 6 with a divider of 10 needs (60)^2 = 3600
			// XP, and calcLevel(3600) returns 6.
			return Mathf.FloorToInt(Mathf.Pow(_level * GameData.s.settings.calcLevelDivider, 2));
		}

		public void setChosenCarNum(int curChosenNum){
			chosenCarNum = curChosenNum;
			// Stores the choice under "CarChoiceNum" and then refreshes the XP stats shown for it.
			PlayerPrefs.SetInt("CarChoiceNum", chosenCarNum);
			phpLogin.updateXPstats();
		}
		
		public static int costForUpgrade(int upgradeLevel){
			// Cost is coef * (2^(level+1) - 1): with coef 100, level 0 costs 100, level 1 costs
			// 300 and level 2 costs 700.
			return GameData.s.settings.costForUpgradeCoef * Mathf.FloorToInt(Mathf.Pow(2, upgradeLevel + 1)) - GameData.s.settings.costForUpgradeCoef;
		}

		//------------------------------------------
		public IEnumerator inform(string txt, float dur, Color clr, bool informBottom){
			// Nothing is shown during FinishRace or when the same text is already on screen;
			// lastInformMsg is cleared again once the text has faded.
			if (gameState == GameState.FinishRace) {
				yield break;
			}
			if (lastInformMsg == txt) {
				yield break;
			}
			lastInformMsg = txt;
 
			float riseCoef = 0.3f;
			// Earlier messages are destroyed so only one shows at a time; their coroutines see the
			// null text in the fade loop and stop.
			foreach (GameObject t in GameObject.FindGameObjectsWithTag("informTxt")) {
				Destroy(t);
			}
			TextMesh newInformTxt;
			if (informBottom){
				// Clones the top or bottom template instead of writing into it, then parents the
				// clone beside infoTxt, 0.3 lower in local Y and at half scale.
				newInformTxt = Instantiate(infoTxtBottom, infoTxtBottom.transform.position, infoTxtBottom.transform.rotation);
			}else{
				newInformTxt = Instantiate(infoTxt, infoTxt.transform.position, infoTxt.transform.rotation);
			}
			
			newInformTxt.gameObject.layer = LayerMask.NameToLayer("UI");
			Vector3 altPos = newInformTxt.transform.localPosition;
			altPos.y -= riseCoef;
			newInformTxt.transform.localPosition = altPos;
			newInformTxt.transform.parent = infoTxt.transform.parent;
			newInformTxt.gameObject.SetActive(true);
			newInformTxt.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			newInformTxt.text = txt;
			newInformTxt.tag = "informTxt";
			// Hold phase: each 0.1 s wait adds the last frame's deltaTime times 5. At 60 fps that
			// is about 0.083 per step, so a duration of 2 holds for about 24 steps, roughly 2.4 s.
			float iTime = 0;
			while (true){
				iTime += Time.deltaTime * 5;
				if (iTime > dur || gameState == GameState.FinishRace){
					break;
				}
				yield return new WaitForSeconds(0.1f);
			}
			// Fade phase: every 0.02 s, alpha and scale are each multiplied by 0.9. The starting
			// scale magnitude of about 0.866 drops to 0.1 after 21 steps, roughly 0.42 s.
			while (gameState != GameState.FinishRace){
				if (newInformTxt == null){
					yield break;
				}
				if (newInformTxt.GetComponent<Renderer>().material.color.a > 0.0f){
					Color colorAlpha = newInformTxt.GetComponent<Renderer>().material.color;
					colorAlpha.a *= 0.9f;
					newInformTxt.GetComponent<Renderer>().material.color = colorAlpha;
				}
				if (newInformTxt.transform.localScale.magnitude <= 0.1){
					break;
				}
				newInformTxt.transform.localScale = newInformTxt.transform.localScale * 0.9f;
				yield return new WaitForSeconds(0.02f);
			}
			// Also runs when FinishRace cuts the fade short, so the clone is not left behind.
			if (newInformTxt) {
				Destroy(newInformTxt.gameObject);
			}

			lastInformMsg = "";
			
		}
		/// <summary>
		/// Convenience overloads that start the coroutine with white text at the top position.
		/// </summary>
		public void inform(string txt, float dur){
			StartCoroutine(inform(txt, dur, Color.white, false));
		}
		public void inform(string txt){
			StartCoroutine(inform(txt, 2.0f, Color.white, false));
		}
		
		public void informBottom(string txt, float dur=2.0f){
			StartCoroutine(inform(txt, dur, Color.white, true));
		}
		
		public IEnumerator informDmgThread(float dmg, Vector3 pos, Vector3 vel){
			// Exits when there is no client, since the colour below depends on client.teamName;
			// carCam must also be set for the distance scaling.
			if (!hasClient){ yield break;}
			// The shown number is the absolute rounded value after multiplying by dmgDisplayCoef,
			// so -12.4 with a coef of 1 shows "12".
			string dmgStr = "" + Mathf.Abs(Mathf.RoundToInt(dmg * GameData.s.settings.dmgDisplayCoef));
			TextMesh newTxt = Instantiate(GameData.s.settings.dmgTxtPrefab).GetComponent<TextMesh>();
			newTxt.gameObject.layer = LayerMask.NameToLayer("UI");
			if (vel != Vector3.zero){
				newTxt.gameObject.AddComponent<InheritVelocity>().init(vel, 0.98f);
			}
			newTxt.transform.position = pos + Vector3.up * 2;
			newTxt.transform.rotation = cam.transform.rotation;
			newTxt.gameObject.SetActive(true);
			// Colour depends only on the local client's team: orange-ish for blue, light blue
			// otherwise.
			if (client.teamName == "blue"){
				newTxt.GetComponent<Renderer>().material.color = new Color(1, 0.7f, 0.3f, 0.8f);
			}else{
				newTxt.GetComponent<Renderer>().material.color = new Color(0.5f, 0.9f, 1f, 0.8f);
			}
			float txtScale = GameData.s.settings.dmgInfoTxtScale;
			// With a txtScale of 1 and a distance of 50, the base scale is 0.2 + 0.5 = 0.7.
			float fontScale = txtScale * 0.2f + Vector3.Distance (carCam.carTF.position, newTxt.transform.position) * 0.01f; //make sure it's not too small when you're close
			if (dmg == -999999){ //friendly fire
				dmgStr = "(TeamMate)";
			} else {
				// A damage of 10 multiplies the scale by 1 + (10 + 100) * 0.001 = 1.11; the
				// friendly-fire text skips this growth.
				fontScale *= 1 + ((Mathf.Abs(dmg) + Mathf.Abs(Mathf.Pow(dmg, 2))) * 0.001f);  //scale it up by how big the damage is
			}
			fontScale *= txtScale;
			newTxt.transform.localScale = new Vector3(fontScale, fontScale, fontScale);
			newTxt.text = dmgStr;
			newTxt.transform.Translate(0, fontScale, 0);
			float iTime = Time.time;
			float duration = 1.0f;
			// Rises every frame by (1 - elapsed) * fontScale * 0.03, slowing to a stop at one
			// second, when the text is destroyed.
			while (true){
				float elapsedTime = Time.time - iTime;
				Vector3 altPos = newTxt.transform.localPosition;
				altPos.y += (duration - elapsedTime) * fontScale * 0.03f;
				newTxt.transform.localPosition = altPos;
				if (elapsedTime > duration) {  
					Destroy(newTxt.gameObject);
					yield break;
				}
				yield return null;
			}
			
		}
		public void informDmg(float dmg, Vector3 pos, Vector3 vel){
			StartCoroutine(informDmgThread(dmg, pos, vel));
		}

		/// <summary>
		/// Announces the scorer's nickname, or the team name if none is given, then counts the
		/// goal, publishes the stats and enters GoalWon. SoccarBall.s must exist because it
		/// schedules the goal-round reset.
		/// </summary>
		public void addTeamGoal(TeamName winningTeamNameEnum, Player playerStriker = null){
			string txt;
			if (playerStriker){
				txt = playerStriker.nickname + " Scored!";
			}else{
				txt = winningTeamNameEnum.ToString() + " Scored!";
			}
			inform(txt);
			winningTeam = winningTeamNameEnum.ToString().ToLower();
			if (winningTeamNameEnum == TeamName.Blue){
				teamBlueGoals++;
			}else if (winningTeamNameEnum == TeamName.Red){
				teamRedGoals++;
			}
			updateTeamStats();
			StartCoroutine(setGameState(GameState.GoalWon));
			SoccarBall.s.startInvokeResetGoalRound();
		}

		public void addTeamKill(TeamName teamNameEnum){
			// A team other than Blue or Red changes no counter but still publishes the stats.
			if (teamNameEnum == TeamName.Blue){
				s.teamBlueKills++;
			}else if (teamNameEnum == TeamName.Red){
				s.teamRedKills++;
			}
			updateTeamStats();
		}

		/// <summary>
		/// The canvas is refreshed on every client, but only the master client in multiplayer
		/// writes the counters into room properties and sends them. Goals are included only for
		/// soccar games.
		/// </summary>
		public void updateTeamStats(){
			if (CanvasGame.s != null){
				CanvasGame.s.updateStats();
			}
			
			if (isMultiplayer && PhotonNetwork.isMasterClient){
				PhotonNetwork.room.CustomProperties["blueKills"] = teamBlueKills;
				PhotonNetwork.room.CustomProperties["redKills"] = teamRedKills;
				if (GameData.s.settings.isSoccarGame){
					PhotonNetwork.room.CustomProperties["blueGoals"] = teamBlueGoals;
					PhotonNetwork.room.CustomProperties["redGoals"] = teamRedGoals;
				}
				PhotonNetwork.room.CustomProperties["blueFlags"] = teamBlueFlags;
				PhotonNetwork.room.CustomProperties["redFlags"] = teamRedFlags;
				PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
			}
			OnTeamStatsChanged.Invoke();
		}

		/// <summary>
		/// Lets callers that cannot run coroutines themselves start a state change.
		/// </summary>
		public void startGameState(GameState newState){
			StartCoroutine(setGameState(newState));
		}

		public void flagCaptured(PlayerEntity winPlayerEntity){
			print("flagCaptured by: " + winPlayerEntity.player.nickname);

			// The capturer's flagsWon is incremented before any flag is dropped; then the
			// FlagCaptured state takes over.
			winPlayerEntity.player.flagsWon++;
			if (winPlayerEntity != null && winPlayerEntity.flagAttached != null){
				if (!flagCapturesDropBothFlags){
					winPlayerEntity.flagAttached.drop("Flag Captured by: " + winPlayerEntity.player.nickname); 
				}else{
					FlagManager.s.dropAllFlags("Flag Captured By: " + winPlayerEntity.player.nickname);
					print("flagCaptured:dropAllFlags()");
				}
			}
			StartCoroutine(setGameState(GameState.FlagCaptured));
		}

		/// <summary>
		/// Plays one random main blast at full volume and one random mix layer at a quarter volume;
		/// both arrays need at least one clip.
		/// </summary>
		public void playRandomSoundtype(SoundType type, AudioSource audioSrc){
			if (type == SoundType.HitBlast){
				audioSrc.PlayOneShot(  sndHitBlasts  [UnityEngine.Random.Range(0, sndHitBlasts.Length)  ]  );
				audioSrc.PlayOneShot(  sndHitBlastMix[UnityEngine.Random.Range(0, sndHitBlastMix.Length)]  , 0.25f);
			}
		}


		public IEnumerator setGameState(GameState newGameState){
			// The state is stored before listeners are called so they read the new value. paused
			// and gameActive are reset, and only Battle and Racing set gameActive back to true.
			gameState = newGameState;
			OnGameStateChanged(newGameState);
			paused = false;
			gameActive = false;
			print("<<<<<<<<<<<<<<<<<<<<<< NEW GameState: " + gameState + " >>>>>>>>>>>>>>>>>>>>>>>");

			// Every human other player and the client get a fresh activity timestamp at each state
			// change.
			foreach (Player _player in getOtherHumanPlayers()){
				_player.timeOfLastActivity = Time.time;
			}

			// All per-state work below runs only when a local client exists; in multiplayer the
			// new state is also written to the room through the client's network player.
			if (hasClient){
				client.timeOfLastActivity = Time.time;
				if (!isSinglePlayer){
					client.netPlayer.updateGameStateRoomProp(newGameState);
				}
				switch(gameState){
					case (GameState.Countdown):
						setCursor(true);
						break;
					case (GameState.Battle):
						gameActive = true;
						Game.s.setCursor(false);
						showChildren(screen_bg, false);
						CanvasGame.s.panelMoreGames.SetActive(false);
						if (GameData.s.settings.startBattleSnd){
							cam.transform.GetComponent<AudioSource>().PlayOneShot(GameData.s.settings.startBattleSnd);
						}
						if (CanvasGame.s){
							CanvasGame.s.showHealthBar(true);
							CanvasGame.s.showPanelTeamInfo(true);
						}
						// Music is restarted only if it exists and is not already playing, so
						// repeated Battle states do not restart the track.
						if (src_music && !src_music.isPlaying){
							src_music.volume = musicVol;
							src_music.loop = loopMusic;
							src_music.Play();
						}
						if (GameData.s.settings.targetSponsor == Sponsor.CrazyGames){
							CrazyEvents.Instance.GameplayStart();
						}
						break;
					case (GameState.Results):
						if (client && client.curEntity){
							client.curEntity.startFreezeMode();
						}
						Game.s.setCursor(true);
						showChildren(screen_bg, true);
						CanvasGame.s.showPanelTeamInfo(false);
						if (GameData.s.settings.allowMoreGamesPanel){
							CanvasGame.s.panelMoreGames.SetActive(true);
						}
						CanvasGame.s.showHealthBar(true);
						if (arenaMode == ArenaMode.CaptureTheFlag){
							FlagManager.s.dropAllFlags("GameState.Results Started");
						}
						
			
						string resultsTitle;
						
						// Winner priority is flags, then goals, then kills: red with 1 flag beats
						// blue with 0 flags even if blue has more kills, and all counts equal
						// gives a tie.
						if (teamRedFlags > teamBlueFlags){
							winningTeam = "red";
							resultsTitle = "Team RED Wins! (x2 XP)";
						}else if (teamBlueFlags > teamRedFlags){
							winningTeam = "blue";
							resultsTitle = "Team BLUE Wins! (x2 XP)";
						}else if (teamBlueGoals > teamRedGoals){
							winningTeam = "blue";
							resultsTitle = "Team BLUE Wins! (x2 XP)";
						}else if (teamRedGoals > teamBlueGoals){
							winningTeam = "red";
							resultsTitle = "Team RED Wins! (x2 XP)";
						}else if (teamBlueKills > teamRedKills){
							winningTeam = "blue";
							resultsTitle = "BLUE Won most Kills! (x2 XP)";
						}else if (teamRedKills > teamBlueKills){
							winningTeam = "red";
							resultsTitle = "RED Won most Kills! (x2 XP)";
						}else{
							winningTeam = "";
							resultsTitle = "It's a TIE!";
						}
						
						if (winningTeam.Length > 0){
							// Looks up "BaseTeam-red" or "BaseTeam-blue" and activates the
							// FinishBox on its Fireworks child.
							winningBase = GameObject.Find("BaseTeam-" + winningTeam);
						}else{
							winningBase = null;
						}
						if (winningBase){
							winningBase.transform.Find("Fireworks").GetComponent<FinishBox>().activate();
						}
						if (GameData.s.settings.targetSponsor == Sponsor.CrazyGames){
							CrazyEvents.Instance.GameplayStop();
							if (client.teamName == winningTeam){
								CrazyEvents.Instance.HappyTime();
							}
						}
						// XP is saved before the player list is sorted and the results are shown.
						saveClientXP();
						gameManager.sortThePlayerList();
						gameManager.doShowResults(resultsTitle );
						break;
					case (GameState.Racing):
						rankCount = 0;
						gameActive = true;
						Game.s.setCursor(false);
						CanvasGame.s.panelMoreGames.SetActive(false);
						// Free roam clears the clock and hides the rank text; other phases set up
						// the race HUD.
						if (chosenPhase == kPhaseFreeRoam){
							CanvasGame.s.txtClock.text = "";
							if(txt_rank) showChildren(txt_rank.gameObject, false);
						}else{
							if(txt_rank) showChildren(txt_rank.gameObject, true);
							showChildren(screen_bg, false);
							if (carCam.arrowPointer){
								carCam.arrowPointer.SetActive(GameData.s.settings.arrowPointerEnabled);
							}
							CanvasGame.s.showHealthBar(true);
							CanvasGame.s.showPanelTeamInfo(false);
							if (src_music && !src_music.isPlaying){
								src_music.volume = musicVol;
								src_music.loop = loopMusic;
								src_music.Play();
							}
						}
						break;
					case (GameState.FinishRace):
						Game.s.setCursor(true);
						if (carCam.arrowPointer){
							carCam.arrowPointer.SetActive(false);
						}
						client.curEntity.startFreezeMode();
						client.drivingCar.netcar.rankWon();
						CanvasGame.s.showHealthBar(false);
						if (GameData.s.settings.allowMoreGamesPanel){
							CanvasGame.s.panelMoreGames.SetActive(true);
						}
						gameManager.doShowResults("");
						break;
					// A first-person soldier's body is shown during the 1.5 s pause and hidden
					// again. Battle resumes only if no other state change happened during the
					// wait.
					case (GameState.FlagCaptured):
						if (client.soldier != null && client.soldier.inFirstPersonMode){
							client.soldier.bodyMesh.SetActive(true);
						}
						FlagManager.s.dropAllFlags("Reset Flag Round: Flag Captured Mode Concluded, so Both Flags Drop!");
						updateTeamStats();
						yield return new WaitForSeconds(1.5f);
						if (client.soldier != null && client.soldier.inFirstPersonMode){
							client.soldier.bodyMesh.SetActive(false);
						}
						if (gameState == GameState.FlagCaptured){
							StartCoroutine(setGameState(GameState.Battle));
						}else{
							print("After the flagCaptured freezeMode, we are now in:" + gameState + " mode, so we abort calling nextRound()");
						}
						break;
				}
			}
		}

		/// <summary>
		/// Stored by updateAndSaveClientXP and called once a save attempt ends, on every path,
		/// successful or not.
		/// </summary>
		public delegate void SavedXPCallback();
		private SavedXPCallback savedXPCallback;


		public void saveClientXP(){
			print("saveClientXP: " + client);
			// Stops without saving when no client exists.
			if (client == null){
				print("WARNING: g.player was never created, probably because room was NULL (empty or full)");
				return;
			}

			// client.savedClientXP, set in updateAndSaveClientXP, keeps a second Results entry
			// from adding XP twice.
			if (client.savedClientXP){
				print("ERROR:  saveClientXP must only be called once!  ABORT!!");
				return;
			}

			// Race mode first adds rank points for the finishing position to the earned XP.
			if (playMode == PlayMode.Race){
				client.addXPearned(gameManager.getMyRankPointsEarned(client.rankWon));
				print("-- RACE MODE -->>> saveClientXP  client.xpEarned:" + client.getXPearned());
			}

			int xpToSave = 0;
			// Only members of the winning team add their earned XP; on a loss or a tie the current
			// XP is saved unchanged.
			if (winningTeam.Length > 0 && client.teamName == winningTeam){
				xpToSave = client.getXPearned();
			}
			updateAndSaveClientXP(client.curXP + xpToSave);
		}

		public void updateAndSaveClientXP(int newXP, SavedXPCallback savedXPCallback = null)
		{
			// The stored callback is replaced only when a new one is passed; otherwise an earlier
			// callback remains and fires again.
			if (savedXPCallback != null)
				this.savedXPCallback = savedXPCallback;

			phpLogin.curXP = newXP;

			if (client)
			{
				client.savedClientXP = true;
			}
			
			phpLogin.updateXPstats();
			
			startSavePlayerData();
		}

		/// <summary>
		/// Single player saves to PlayerPrefs "xp", and a guest only gets a message. Online, a
		/// request is sent only when curXP exceeds initXP. The early branches clear savingData and
		/// fire the callback at once; the coroutine does so after the request.
		/// </summary>
		public void startSavePlayerData(){
			print("startSavePlayerData() .. phpLogin.isGuest=" + phpLogin.isGuest);
			savingData = true;
			if (isSinglePlayer) {
				print("isSinglePlayer: curXP=" + phpLogin.curXP);
				PlayerPrefs.SetInt("xp", phpLogin.curXP);
				savingData = false;
				if (savedXPCallback != null) savedXPCallback();
				return;
			}

			if (phpLogin.isGuest){
				print("WARNING: phpLogin Failed to login with IP, so unable to save data!");
				informBottom("You must Login to save XP!", 2);
				savingData = false;
				if (savedXPCallback != null) savedXPCallback();
				return;
			}

			print("phpLogin.curXP=" + phpLogin.curXP + "   phpLogin.initXP=" + phpLogin.initXP);
			if (phpLogin.curXP > phpLogin.initXP) {
				StartCoroutine(savePlayerData());
			}else{
				informBottom("...Please Wait...", 2);
				print("No XP Earned");
				savingData = false;
				if (savedXPCallback != null) savedXPCallback();
				return;
			}
			
		}

		private IEnumerator savePlayerData(){
			// The guest check repeats here because the coroutine can start only after
			// startSavePlayerData's own check has passed.
			if (phpLogin.isGuest){
				yield break;
			}
			
			print("savingData!");
			savingData = true;
			if (isPlayLevel){
				informBottom("..Saving Data..", 2);
			}

			WWWForm form = new WWWForm();
			
			string hash = "";
			int val = 0;

			// Concatenates curXP with initXP + 2 * curXP: curXP 150 and initXP 100 give "150" +
			// "400" = "150400". int.Parse below needs every character to be a digit, so both
			// numbers must be non-negative.
			string initXPandCurXP = "" + phpLogin.curXP + (phpLogin.initXP + phpLogin.curXP*2);

			char[] sArray = initXPandCurXP.ToCharArray();
			char[] seedList = "YOUR_HASH_SEED_HERE".ToCharArray();

			
			// Both val and prevVal start at the first digit, and val carries over from step to
			// step. For the digit 1 against a previous 1, val gains 1 + 7 + 3 + 13 = 24, making it
			// 25 before the reduction.
			val = int.Parse(sArray[0] + "");
			int prevVal = val;

			foreach (char c in sArray){
				int curVal = int.Parse(c.ToString());
				
				val += curVal;
				
				val += prevVal * 7;
				
				if (prevVal > 5){
					val += 1;
				}
				if (curVal < 5){
					val += 3;
				}
				val += curVal * 13;

				// Repeated subtraction acts as a modulo, keeping val a valid index into seedList;
				// one seed character is added to hash for each digit.
				while (val >= seedList.Length){
					val -= seedList.Length;
				}

				hash += "" + seedList[val];
				prevVal = curVal;
			}
			form.AddField( "hash", hash);
			
			// The IP-based login name is used when present, otherwise the one from the login form.
			if (phpLogin.loggedWithIP.Length > 0){
				form.AddField( "login", phpLogin.loggedWithIP);
			}else{
				form.AddField( "login", phpLogin.formLogin);
			}
			
			form.AddField( "nickname", phpLogin.formNickname);
			form.AddField( "xp", phpLogin.curXP);
			
			UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Post(phpLogin.URL_playerUpdate, form);
			
			yield return www.SendWebRequest();
			
			
			// Success requires no request error and a body of exactly "success". Only then does
			// initXP catch up with curXP, so the next save sees no unsaved XP.
			if (www.hasError() || !String.Equals(www.text(), "success")){
				if (isPlayLevel){
					informBottom("** ERROR: Save Failed! **", 2);
				}
				print("savePlayerData DB ERROR:" + www.error + ":" + www.text());
			}else{
				phpLogin.initXP = phpLogin.curXP;
				if (isPlayLevel){
					informBottom("...Please Wait...", 2);
				}
			}
			// Cleared and followed by the callback on both success and failure.
			savingData = false;

			if (savedXPCallback != null)
			{
				savedXPCallback();
			}
			
			print ("DONE!  savingData=" + savingData);
		}

		public void startFirstRound(){
			// The round clock starts here, using the editor's time per round in the editor and the
			// normal one in builds.
			startTime = Time.time;
			beganTimeLeft = Application.isEditor ? GameData.s.settings.editorTimePerRound : GameData.s.settings.totalTimePerRound;
			if (carCam && carCam.arrowPointer){
				carCam.arrowPointer.SetActive(false);
				if (GameData.s.settings.arrowPointerEnabled){
					// The arrow pointer is shown when enabled, unless showArrowOnlyFirstLevel is
					// set and the player is already level 1 or above.
					if (!GameData.s.settings.showArrowOnlyFirstLevel || phpLogin.curLevel < 1){
						carCam.arrowPointer.SetActive(true);						
					}
				}
			}
			// The time and arrow setup above still applies when this guard aborts.
			if (gameState == GameState.Battle){
				print("WARNING: startBattle() called while battle is current mode!  ABORTing");
				return;
			}
			if (GameData.s.settings.isSoccarGame){
				SoccarBall.s.resetGoalRound();
			}
			StartCoroutine(setGameState(GameState.Battle));
		}
		public void endRound(){
			// Keeps a second call from re-entering Results and repeating the winner and XP steps.
			if (gameState == GameState.Results){
				print("WARNING:resetRound() called while round is already current mode!  ABORTing");
				return;
			}
			StartCoroutine(setGameState(GameState.Results));
		}

		/// <summary>
		/// In Defend mode only the client entity resets. Other modes drop flags in capture the
		/// flag, zero all counters locally and in the room property copy, reset players and the
		/// camera, and restart the clock.
		/// </summary>
		public void beginNextRound(){
			print("NEXT ROUND!!! beginNextRound() ");
			winningTeam = "";
			if (hasClient){
				client.curEntity.beginNextRound();
			}
			if (playMode == PlayMode.Defend){
				print ("Defend game: beginNextRound!");
			}else{
				if (arenaMode == ArenaMode.CaptureTheFlag){
					FlagManager.s.dropAllFlags("New Round Started");
					if (arenaMode == ArenaMode.TeamDeathMatch){
						CanvasGame.s.showPanelTeamInfo(true);
					}
				}
				gameManager.sortedPlayerList = null;
				teamBlueKills = 0;
				teamRedKills = 0;
				
				teamBlueFlags = 0;
				teamRedFlags = 0;
				
				teamBlueGoals = 0;
				teamRedGoals = 0;
				
				// Zeroes only the local copy of the room properties; updateTeamStats then sends
				// them when this client is master.
				if (isMultiplayer){
					PhotonNetwork.room.CustomProperties["blueKills"] = 0;
					PhotonNetwork.room.CustomProperties["redKills"] = 0;
					if (GameData.s.settings.isSoccarGame){
						PhotonNetwork.room.CustomProperties["blueGoals"] = 0;
						PhotonNetwork.room.CustomProperties["redGoals"] = 0;
					}
					PhotonNetwork.room.CustomProperties["blueFlags"] = 0;
					PhotonNetwork.room.CustomProperties["redFlags"] = 0;
				}
				updateTeamStats();
				gameManager.resetAllPlayerBattleProps();
				if (carCam){
					carCam.beginNextRound();
				}
				
				gameManager.startClock();
			}
		}
		
		/// <summary>
		/// For 125.678 s with hundredths, floor(12567.8) % 100 = 67, 125 s is 2 minutes, and the
		/// result is "02:05:67"; without them it is "02:05". Minutes are not capped at two digits.
		/// </summary>
		public static string getClockTxt(float secs, bool showMillisecs){
			int milliSecs = 0;
			if (showMillisecs){
				milliSecs = Mathf.FloorToInt((secs*100))%100;
			}
			
			int seconds = Mathf.FloorToInt (secs);
			int minutes = seconds/60;
			
			string minutesStr = minutes.ToString();
			string secondsStr = (seconds%60).ToString();
			if (minutesStr.Length < 2) minutesStr = "0" + minutesStr;
			if (secondsStr.Length < 2) secondsStr = "0" + secondsStr;
			if (!showMillisecs){
				return minutesStr + ":" + secondsStr;
			}
			
			string milliSecsStr = milliSecs.ToString();
			if (milliSecsStr.Length < 2) milliSecsStr = "0" + milliSecsStr;
			return minutesStr + ":" + secondsStr + ":" + milliSecsStr;
		}
		
		/// <summary>
		/// Checks the client first, then non-bot other players, so a bot never matches; a miss is
		/// logged and returns null.
		/// </summary>
		public Player getPlayerWithPhotonID(int _photonID){
			if (client != null && _photonID == client.photonID){
				return client;
			}else{
				foreach (Player _player in otherPlayers){
					if (!_player.isBot && _player.photonID == _photonID){
						return _player;
					}
				}
			}
			print ("Could not find other player with photonID: " + _photonID);
			return null;
		}

		/// <summary>
		/// Same search by actor ID, returning null without logging.
		/// </summary>
		public Player getPlayerWithActorID(int _actorID){
			if (client != null && _actorID == client.actorID){
				return client;
			}else{
				foreach (Player _player in otherPlayers){
					if (!_player.isBot && _player.actorID == _actorID){
						return _player;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Returns a new list, so adding the client or editing it leaves otherPlayers untouched;
		/// the client goes last when present.
		/// </summary>
		public List<Player> getAllPlayers(){
			List<Player> players = getOtherPlayersAndBots();
			if (client){
				players.Add(client);
			}
			return players;
		}
		public List<Player> getOtherPlayersAndBots(){
			return otherPlayers.ToList();
		}
		
		/// <summary>
		/// Leaves out bots and any entry flagged as the client.
		/// </summary>
		public List<Player> getOtherHumanPlayers(){
			List<Player> humanPlayers = new List<Player>();
			foreach (Player _player in otherPlayers){
				if (!_player.isClient && !_player.isBot){
					humanPlayers.Add(_player);
				}
			}
			return humanPlayers;
		}

		/// <summary>
		/// Duplicates are not checked, so adding the same player twice lists it twice and fires the
		/// event twice.
		/// </summary>
		public void addOtherPlayer(Player addPlayer){
			otherPlayers.Add(addPlayer);
			OnOtherPlayerAdded.Invoke(addPlayer);
		}

		public void removeOtherPlayer(Player removePlayer){
			// A null or destroyed player is ignored. Otherwise the event fires even if the player
			// was not in the list.
			if (!removePlayer){
				return;
			}
			otherPlayers.Remove(removePlayer);
			OnOtherPlayerRemoved.Invoke(removePlayer);
		}
		
		public void showChildren(Transform t, bool _bool){
			if (t && t.gameObject){
				showChildren(t.gameObject, _bool);
			}
		}
		
		/// <summary>
		/// Toggles the object's own Renderer and Collider, then the renderers of its children and
		/// grandchildren only; each child and grandchild is expected to carry a Renderer.
		/// </summary>
		public void showChildren(GameObject obj, bool _bool){
			if (obj == null){
				return;
			}
			if (obj.GetComponent<Renderer>()){
				obj.GetComponent<Renderer>().enabled = _bool;
			}
			if (obj.GetComponent<Collider>()){
				obj.GetComponent<Collider>().enabled = _bool;
			}
			for (int i = 0; i < obj.transform.childCount; i++){
				Transform curChild = obj.transform.GetChild(i);
				curChild.GetComponent<Renderer>().enabled = _bool;
				for (int j = 0; j < curChild.transform.childCount; j++){
					curChild.transform.GetChild(j).GetComponent<Renderer>().enabled = _bool;
				}
			}
		}

		/// <summary>
		/// Includes bots, compares team names exactly, and never includes the client, who is kept
		/// outside otherPlayers.
		/// </summary>
		public Player[] getTeamEnemies(Player _player){
			List<Player> newList = new List<Player>();
			
			foreach (Player p in otherPlayers){
				if (p.teamName != _player.teamName){
					newList.Add(p);
				}
			}
			return newList.ToArray();
		}
		
		public PlayerEntity getTeamFlagger(string teamName){
			// Expects a scene object named "flag-" plus the team name carrying a Flag, and returns
			// the entity that owns it.
			return GameObject.Find("flag-" + teamName).GetComponent<Flag>().ownerPentity;
		}

		public void setMusicVol(float newVol){
			// Stores the value in PlayerPrefs and applies it right away if a music source exists.
			musicVol = newVol;
			PlayerPrefs.SetFloat("musicVol", musicVol);
			if (src_music) src_music.GetComponent<AudioSource>().volume = musicVol;
		}
		public void setSfxVol(float newVol){
			// Stores the value in PlayerPrefs and applies it to the ambient source only if one
			// exists.
			sfxVol = newVol;
			PlayerPrefs.SetFloat("sfxVol", sfxVol);
			if (src_ambient) src_ambient.GetComponent<AudioSource>().volume = sfxVol;
		}
		
		//----- utilities -------
		public  static Vector3 getRndVector(float sc){
			// Each axis is uniform in [-sc, sc], a point inside a cube.
			return new Vector3(UnityEngine.Random.Range(-sc, sc), UnityEngine.Random.Range(-sc, sc), UnityEngine.Random.Range(-sc, sc)); 
		}
		
		/// <summary>
		/// The Y range is scaled by yCoef, so sc 2 and yCoef 0.5 keep y within [-1, 1].
		/// </summary>
		public  static Vector3 getRndVector(float sc, float yCoef){
			return new Vector3(UnityEngine.Random.Range(-sc, sc), UnityEngine.Random.Range(-sc*yCoef, sc*yCoef), UnityEngine.Random.Range(-sc, sc)); 
		}
		
		/// <summary>
		/// Creates a new root object copying only world position and rotation; the caller must
		/// destroy it.
		/// </summary>
		public  static Transform dupTrans(Transform origTF){
			Transform dupTrans = new GameObject("dupTrans").transform;
			dupTrans.position = origTF.position;
			dupTrans.rotation = origTF.rotation;
			return dupTrans;
		}
		
		/// <summary>
		/// Walks up from the collider to the nearest PlayerEntity. onlyIfClient then limits the
		/// result to the local player.
		/// </summary>
		public Player tryGetPlayer(Collider col, bool onlyIfClient = false){
			PlayerEntity _pe = col.transform.GetComponentInParent<PlayerEntity>();
			Player _player = _pe != null ?  _pe.player : null;
			if (_player && (_player.isClient || !onlyIfClient)){
				return _player;
			}
			return null;
		}
		/// <summary>
		/// Same lookup, starting from a Collision.
		/// </summary>
		public Player tryGetPlayer(Collision col, bool onlyIfClient = false){
			PlayerEntity _pe = col.transform.GetComponentInParent<PlayerEntity>();
			Player _player = _pe != null ?  _pe.player : null;
			if (_player && (_player.isClient || !onlyIfClient)){
				return _player;
			}
			return null;
		}
		void FixedUpdate(){
			// Counts physics steps, while cFrame in Update counts rendered frames on play levels.
			cFrameFixed++;
		}
		/// <summary>
		/// Runs only on play levels and ignores keys while chat has focus. Escape is forwarded to
		/// CanvasGame as userPressedEsc, and M toggles the global audio volume between 0 and 1.
		/// </summary>
		void Update(){
			if (isPlayLevel){
				cFrame++;
				screenCenter = new Vector2(Screen.width/2f, Screen.height/2f);
				if (!s.isChatFocused){
					if (Input.GetKeyDown(KeyCode.Escape) && CanvasGame.s){
						CanvasGame.s.SendMessage("userPressedEsc", SendMessageOptions.DontRequireReceiver);
					}
					if (isPlayLevel && Input.GetKeyDown(KeyCode.M)){ 
						if (AudioListener.volume == 0.0f){
							AudioListener.volume = 1.0f;
							s.inform("Audio On");
						}else{
							AudioListener.volume = 0.0f;
							s.inform("Audio Off");
						}
					}
				}
			}
		}
	}
}
