/*
 * Runs one game entity, driven by a human or a bot, from setup to death and respawn. Awake caches
 * components, init registers with the planet, insertPlayer binds a Player and switches client-only
 * objects, and assignTeam applies team colors and force-field collision rules. Every health change
 * goes through addHealth, which writes the health property so its setter refreshes the bars. When
 * health reaches zero, explode records death data, calls setAlive(false) and schedules revive
 * through Invoke. FixedUpdate handles regeneration, freeze pinning, apparent velocity and
 * distance-based collider and optimization flags, while the spawn helpers and getXPEarnedForKill
 * handle placement and kill scoring.
 */
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.Events;

namespace Zalritor {
	/// <summary>
	/// Unity adds a Nametag whenever this component is added, so the Nametag lookups in Awake and
	/// assignTeam find one. The lifecycle methods are virtual so subclasses can extend them.
	/// </summary>
	[RequireComponent(typeof(Nametag))]
	public class PlayerEntity : MonoBehaviour {

		/// <summary>
		/// Lifecycle events: onAssignTeam carries the lowercased team name at the end of
		/// assignTeam, OnInited fires at the end of the first init, OnPlayerInserted fires from
		/// insertPlayer unless isOverridden is set, OnRevived fires at the end of revive, and
		/// OnDeath fires from setAlive(false). Being NonSerialized, they hold only listeners added
		/// from code.
		/// </summary>
		[System.NonSerialized]
		public AssigningTeam onAssignTeam = new AssigningTeam();
		[System.NonSerialized]
		public UnityEvent OnInited = new UnityEvent();
		[System.NonSerialized]
		public UnityEvent OnPlayerInserted = new UnityEvent();
		[System.NonSerialized]
		public UnityEvent OnRevived = new UnityEvent();
		[System.NonSerialized]
		public UnityEvent OnDeath = new UnityEvent();
		protected Game g;
		/// <summary>
		/// insertPlayer switches these by whether the bound player is the local client. setAlive
		/// leaves an object alone if it belongs to the other side's list, so death and revival do
		/// not turn on objects hidden for this kind of player.
		/// </summary>
		public GameObject[] enableIfClient;
		public GameObject[] enableIfNotClient;//enable if hasPlayer & !player.isClient
		public MonoBehaviour[] enableCompsIfClient;
		public GameObject[] activateOnInitObjs;
		public GameObject[] deactivateOnDeathObjs;
		public GameObject[] deactivateInWater;
		/// <summary>
		/// When set, remote human players start with colliders off in insertPlayer. FixedUpdate
		/// then turns them on only within 100 units of the client. collidersEnabled mirrors the
		/// current state so colliders are only flipped when it changes.
		/// </summary>
		public bool disableOtherPlayerColliders = false;
		bool collidersEnabled = true;

		[System.NonSerialized]
		public PlayerStatusTag statusTag;
		/// <summary>
		/// getXPEarnedForKill spawns RoundToInt(xpEarnedForDeath * deathOrbCountCoef) copies of
		/// this prefab at deathPos. With the defaults, 100 * 0.03 gives 3 orbs.
		/// </summary>
		public GameObject deathOrbPrefab;
		public float deathOrbCountCoef = 0.03f;


		public PentityType pentityType = PentityType.Car;
		public int numMinions;
		[System.NonSerialized]
		public bool isMinion;
		public bool canGrabFlag = true;
		public bool isPickUp;
		public bool ignoreBulletForce;
		public bool isVehicle;
		[Space(20)]
		public bool scaleWithDist;
		public float overrideScaleWithDistCoef = 1f;
		public float overrideScaleWithDistMaxCoef = 1f;

		[System.NonSerialized][Space(20)]
		public Minion minion;
		[System.NonSerialized]
		public bool isOnMovingPlatform;
		[System.NonSerialized]
		public bool insideUnderwaterTunnel;
		public float baseShootDelay = 0.13f;
		public float shootingRangeAngle = 90f;


		public float rotSpeedToVelCoef = 1f;

		//statuses
		private bool _isTrackingPlayer = true;
		/// <summary>
		/// Setting this snapshots the client's position, its distance from this entity and the
		/// current time, so later code can measure progress from the moment tracking changed. It
		/// reads g, so it must not be set before Awake has run.
		/// </summary>
		public bool isTrackingPlayer {
			get {
				return _isTrackingPlayer;
			} set {
				_isTrackingPlayer = value;
				if (g.hasClient) {
					trackingPlayerStartPos = g.client.transform.position;
					trackingPlayerStartDist = (tf.position - g.client.tf.position).magnitude;
					startTrackingPlayerTime = Time.time;
				}
			}
		}
		public float trackingPlayerStartDist;
		public Vector3 trackingPlayerStartPos;
		public float startTrackingPlayerTime;
		public float distToPlayer;

		public float altitude;
		public bool isSpawnProtectable = true;
		public bool useParachuteSpawn = true;
		public bool showTeammateProtected = true;

		[Header("Special Attributes")]
		public int xpEarnedForDeath = 100;
		public float throttleCoef = 2f;
		public float turboThrottleCoef = 1.5f;
		public float turboJuicePressedBenefit = 0.25f;
		public float turboJuicePressedTimeCap = 3f;
		public float armorCoef = 1f;//lower takes less damage
		public float turboJuiceBurnRate = 30f;
		public float startTurboCost = 0.3f;//the seconds that will be substracted from turboJuice when acceleration starts
		public float turboJuiceRechargeRate = 5f;
		public float turboJuiceRechargeRateBot = 5f;//note: this setting gets overridden in CarAI
		public float extraGrav;

		[System.NonSerialized]
		public Transform tf;
		[System.NonSerialized]
		public Rigidbody rb;
		[System.NonSerialized]
		public Player player;
		[System.NonSerialized]
		public mgGun gun;
		[System.NonSerialized]
		public Victim victim;

		[System.NonSerialized]
		public Flag targetFlag;
		[System.NonSerialized]
		public Base homeBase;

		public BotBrain botBrain { get; set; }
		public CarCam carCam { get; set; }//managed by CarCam.cs OnInit()
		/// <summary>
		/// The health setter stamps timeOfLastShowHealth. FixedUpdate hides the floating bar of
		/// non-client entities once more than showHealthbarDur seconds have passed.
		/// </summary>
		float showHealthbarDur = 3;
		float timeOfLastShowHealth;
		[System.NonSerialized]
		public bool isBuilt;
		private ObscuredFloat _health = 100;
		/// <summary>
		/// The setter measures the change before storing it. A loss re-shows the floating bar, but
		/// only for entities that are not the local client. Both bars scale on x by health/100, so
		/// 40 health gives 0.4. At zero or below, both displays hide. The setter does not clamp;
		/// addHealth applies the 100 cap.
		/// </summary>
		public float health {
			get {
				return _health;
			} 
			set {
				float healthDelta = value - _health;
				_health = value;

				if (healthBarObj) {
				  if (_health <= 0) {
				    healthBarObj.SetActive(false);
				  } else {
				  	if (healthDelta < 0 && (!hasPlayer||!player.isClient)) {
				      healthBarObj.SetActive(true);
				      timeOfLastShowHealth = Time.time;
				  	}
				    healthBarObjGreen.transform.localScale = healthBarObjGreen.transform.localScale.newX( _health/100f );
				  }
				}									

				if (statusTag) {
				  if (_health <= 0) {
				    if (GameData.s.settings.useCanvasHealthPanels) {
				      statusTag.healthPanelObj.SetActive(false);
				    }
				  } else {
				    timeOfLastShowHealth = Time.time;

				    if (GameData.s.settings.useCanvasHealthPanels) {
				      statusTag.healthPanelObj.SetActive(true);
				    }

				    statusTag.healthRect.localScale = statusTag.healthRect.localScale.newX( _health/100f );
				    statusTag.showDmg(healthDelta);
				  }																	
				}

			}
		}
		private bool _isAlive = true;
		/// <summary>
		/// The stored flag only counts during Battle, FlagCaptured or Racing, or when no Game
		/// instance exists. Because setAlive reads this getter right after writing it,
		/// setAlive(true) outside those states still leaves the rigidbody frozen.
		/// </summary>
		public bool isAlive { get { return _isAlive && (Game.s==null || Game.s.gameState == GameState.Battle || Game.s.gameState == GameState.FlagCaptured || Game.s.gameState == GameState.Racing); } 
			set { _isAlive = value; }
		}
		[System.NonSerialized]
		public bool isInCamView = false;
		[System.NonSerialized]
		public float curVelMag = 0;
		/// <summary>
		/// Starts very large so an entity that FixedUpdate has not measured yet counts as far from
		/// the camera.
		/// </summary>
		[System.NonSerialized]
		public float distToCam = 999999;
		/// <summary>
		/// World-space movement over one physics step, measured in FixedUpdate. It is zeroed while
		/// frozen and whenever a jump exceeds 100 units.
		/// </summary>
		public Vector3 apparentVel { get; private set; }
		[System.NonSerialized]
		public bool optimized = false;
		[System.NonSerialized]
		public HitInfo recentHitInfo = null;
		[System.NonSerialized]
		public Flag flagAttached;
		[System.NonSerialized]
		public float prevFlagDroppedTime;
		[Space(10)]
		public Vector3 flagPos = new Vector3(0, 2, 2);
		[System.NonSerialized]
		public Transform spawnTF;
		[System.NonSerialized]
		public Transform startposT;	
		[System.NonSerialized]
		public Transform startTrans;	//Store starting position & orientation

		[System.NonSerialized]
		public int netID;

		[System.NonSerialized]
		public InjuryCause recentDeathCause;//recent cause got damaged (resets when respawned)
		[System.NonSerialized]
		public Collider[] colliders;
		[System.NonSerialized]
		public float distToPlanet;
		[System.NonSerialized]
		public float distToPlanetSeaLevel;
		[System.NonSerialized]
		public Vector3 localPlanetUp = Vector3.up;
		[System.NonSerialized]
		public bool hasPlayer;
		[Header("Health")]
		public float healthRegenRate = 1;
		[System.NonSerialized]
		public ObscuredInt curLap = 1;
		[System.NonSerialized]
		public ObscuredInt curPathNum;
		[System.NonSerialized]
		public ObscuredInt cPathsMetCurLap;
		[System.NonSerialized]
		public ObscuredInt goalPathNum = 5;//next time they reach a 5 they get a lap added

		public GameObject healthBarObj;
		public GameObject healthBarObjGreen;

		[Space(20)]
		protected bool inited = false;
		/// <summary>
		/// Captured in explode: the rigidbody velocity, or the apparent velocity when the rigidbody
		/// reports zero.
		/// </summary>
		protected Vector3 rbDeathVel = Vector3.zero;
		[System.NonSerialized]
		public Vector3 deathPos;

		public GameObject target;
		public Transform targetTF;
		protected Collider teamForceFieldCol;



		[Header("Team Color")]
		[SerializeField]
		protected MeshRenderer[] colorRenderers;
		[SerializeField]
		protected Material blueMat;
		[SerializeField]
		protected Material redMat;
		/// <summary>
		/// assignTeam multiplies white by one of these two values to set the emission of the team
		/// materials, so the local client and everyone else can glow differently.
		/// </summary>
		[SerializeField][Range(0, 1)]
		protected float clientEmissive = 0f;
		[SerializeField][Range(0, 1)]
		protected float otherPlayerEmissive = 1f;

		Nametag nametag;

		// ==========================================================
		protected RigAssembly rigAssembly;

		/// <summary>
		/// Set by bulletForce even when ignoreBulletForce is on, so the last hit is recorded
		/// whether or not a force was applied.
		/// </summary>
		protected ProjectileImpact lastImpact;

		bool upgradesAssigned = false;

		/// <summary>
		/// utilized to help implement the camera's per-step position/rotation stepThru mode
		/// </summary>
		public Vector3 warpedPos {
			get {
				// Jets are pulled toward the camera by the fraction warpPosToCam; a value of 0.5
				// returns the midpoint between jet and camera. Any other type, or a fraction of
				// zero or less, gets the plain position.
				if (pentityType == PentityType.Jet) {
					Vector3 result = tf.position;
					if (GameData.s.settings.warpPosToCam > 0) {
						Vector3 diff = g.cam.transform.position - result;
						result += diff*GameData.s.settings.warpPosToCam;
					}
					return result;
				} else {
					return tf.position;
				}
			}
		}
		public virtual Vector3 bestShotPos { get { return tf.position; } }


		/// <summary>
		/// Filled by startFreezeMode. While frozen, FixedUpdate pins the transform to freezePos and
		/// freezeRot, and stopFreezeMode restores both velocities.
		/// </summary>
		protected Vector3 freezeAngVel = Vector3.zero;
		protected Vector3 freezeVel = Vector3.zero;
		protected Vector3 freezePos = Vector3.zero;
		protected Quaternion freezeRot = Quaternion.identity;

		/// <summary>
		/// prevRespawnTF is excluded by gotoBestSpawnPoint so two respawns in a row do not use the
		/// same point. prevPos feeds apparentVel and the death-velocity fallback in explode.
		/// </summary>
		Transform prevRespawnTF;
		Vector3 prevPos;

		/// <summary>
		/// These hold the raw upgrade levels copied in assignUpgrades, not scaled multipliers.
		/// </summary>
		[System.NonSerialized]
		public ObscuredFloat damageUpgrade;
		[System.NonSerialized]
		public ObscuredFloat gunRechargeUpgrade;


		/// <summary>
		/// Caches the references other methods use without null checks, such as rb in setAlive and
		/// tf throughout. colliders holds the child colliders that exist at this point, and
		/// enableColliders toggles only those.
		/// </summary>
		protected void Awake() {
			g = Game.s;
			tf = transform;
			rb = GetComponent<Rigidbody>();
			botBrain = GetComponent<BotBrain>();
			victim = GetComponent<Victim>();
			colliders = gameObject.GetComponentsInChildren<Collider>();
			rigAssembly = GetComponent<RigAssembly>();
			nametag = GetComponent<Nametag>();
		}

		/// <summary>
		/// Besides caching the target's transform, it stores the squared starting distance on the
		/// Victim, if one exists. A null target clears targetTF.
		/// </summary>
		public virtual void assignTarget (GameObject newTargetObj) {
			target = newTargetObj;
			if (target) {
				targetTF = target.transform;
				if (victim) {
					victim.sqrDistToHomeTarget = (tf.position-target.transform.position).sqrMagnitude;
				}
			} else {
				targetTF = null;
			}
		}

		/// <summary>
		/// Refetches g, rb and tf, then registers the rigidbody with the planet when the game has
		/// one.
		/// </summary>
		public virtual void init () {
			if (inited) {
				return;
			}
			inited = true;

			g = Game.s;
			rb = GetComponent<Rigidbody>();
			tf = transform;

			gun = gameObject.GetComponentInChildren<mgGun>(true);//get in children because on a car it is deactivated and not found by GetComponent<>()

			if (g.hasPlanet) { 
				g.planet.addRigidbody(rb);
			}

			OnInited.Invoke();
		}

		/// <summary>
		/// Binds the player both ways (player.curEntity points back here) and clears any car state.
		/// It tags the object "Player" or "Enemy", flips the client-only objects and components,
		/// then marks the entity alive.
		/// </summary>
		public virtual void insertPlayer (Player _player, bool isOverridden = false) {
			hasPlayer = true;
			isPickUp = false;
			player = _player;			
			player.curEntity = this;

			player.drivingCar = null;
			player.isInCar = false;

			//Client & OtherPlayer  Setup
			if (player.isClient) {
				gameObject.tag = "Player";
			} else {
				gameObject.tag = "Enemy";
			}
			foreach (var go in enableIfClient) {
		      go.SetActive(player.isClient);
		    }
		    foreach (var go in enableIfNotClient) {
		      go.SetActive(!player.isClient);
		    }
		    foreach (var comp in enableCompsIfClient) {
		      comp.enabled = player.isClient;
		    }

			// Entities that are not the local client use cheaper discrete collision detection.
			if (!(player.isClient)) {
				rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
			}

			// Bots keep their colliders; only remote human players get the distance-based
			// toggling.
			if (disableOtherPlayerColliders && !player.isClient && !player.isBot) {
				enableColliders(false);
			}

			if (gun) {
				gun.init();
			}

			setAlive( true );
			// isOverridden suppresses OnPlayerInserted, so listeners are skipped when the caller
			// asks for that.
			if (!(isOverridden)) {
				OnPlayerInserted.Invoke();
			}
		}

		private void enableColliders(bool b) {
			foreach (var col in colliders) {
				col.enabled = b;
			}
			collidersEnabled = b;
		}

		/// <summary>
		/// add colors/forcefields for team
		/// </summary>
		/// <param name="newTeamName"></param>
		public virtual void assignTeam(string newTeamName) {
      // The name is lowercased so "Red" and "red" match the tag and material checks below.
      // pickUpForceFieldName is the opposite team's field.
      newTeamName = newTeamName.ToLower();

      string pickUpForceFieldName = (newTeamName=="red")?"blue":"red";
      // The two branches are exclusive. A client whose opposite-team field exists gets that field
      // switched to the "ForceField-on" layer at alpha 0.2, and never reaches the branch that
      // ignores collisions with its own team's field.
      if (player.isClient && GameObject.FindGameObjectWithTag("ForceField-"+pickUpForceFieldName)!=null) {
        GameObject pickUpForceFieldGo = GameObject.FindGameObjectWithTag("ForceField-"+pickUpForceFieldName);
        pickUpForceFieldGo.layer = LayerMask.NameToLayer("ForceField-on");
        pickUpForceFieldGo.SendMessage("setOrigAlpha", 0.2f);
      } else if (newTeamName.Length>0 && GameObject.FindGameObjectWithTag("ForceField-"+newTeamName)) {
        teamForceFieldCol = GameObject.FindGameObjectWithTag("ForceField-"+newTeamName).GetComponent<Collider>();

        // Every non-wheel collider under the root ignores the own-team field, so the team can pass
        // through its field while the wheels still collide with it.
        foreach (var col in tf.root.GetComponentsInChildren<Collider>()) {
          if (col.GetComponent<WheelCollider>() == null) {
            Physics.IgnoreCollision(col, teamForceFieldCol);
          }
        }
        var rootCol = tf.root.GetComponent<Collider>();
        if (rootCol!=null) {
          print ("rootCol="+rootCol+"  IGNORE:"+teamForceFieldCol);
          Physics.IgnoreCollision(rootCol, teamForceFieldCol);
        }
      }

			//team color
			if (newTeamName == "blue") {
        assignColor(GameData.s.settings.colorTeamBlue);
			} else if (newTeamName == "red") {
        assignColor(GameData.s.settings.colorTeamRed);
			} else {
        assignColor(Color.white);
			}

			// Materials not named with the ColorMe prefix are replaced by a fresh copy of blueMat,
			// or of redMat for any team name other than "blue". Each entity therefore gets its own
			// emission values without changing the shared asset.
			if (colorRenderers != null) {
				foreach (MeshRenderer r in colorRenderers) {
					if (r.material.name.Substring(0,7) != "ColorMe") {
						Material[] mats = r.materials;
						for (int i=0; i<mats.Length; i++) {
							mats [i] = Instantiate((newTeamName == "blue") ? blueMat : redMat);
							var EmissionColor = (player.isClient) ? Color.white*clientEmissive : Color.white*otherPlayerEmissive;
							mats[i].SetColor("_EmissionColor", EmissionColor);
						}
						r.materials = mats;//for some reason it only works when reassigned for a material array
					}
				}
			}

			// The enemy flag can only be worked out when a local client exists to compare teams
			// with.
			if (!(player.isClient) && g.hasClient) {
				player.assignIsEnemy();
			}

			onAssignTeam.Invoke(newTeamName);

			foreach (SkinnedColor skinnedColor in GetComponentsInChildren<SkinnedColor>(true)) {
				skinnedColor.setNameColor(newTeamName);
			}


			Nametag nametag = GetComponent<Nametag>();
			if (player.isClient) {
				// The local client's team color is also pushed to SkinnedColor parts under the
				// camera, including inactive ones.
				foreach (SkinnedColor skinnedColor in g.cam.transform.GetComponentsInChildren<SkinnedColor>(true)) {
				skinnedColor.setNameColor(newTeamName);
				}
			}
			if (nametag!=null) nametag.assignTeam(player.teamNameEnum, this);
		}

		/// <summary>
		/// Only materials whose names start with ColorMe are tinted; assignTeam swaps the remaining
		/// ones instead.
		/// </summary>
		public void assignColor (Color newColor) {
			if (colorRenderers==null) { return; }

			foreach (MeshRenderer r in colorRenderers) {
				foreach (Material mat in r.materials) {
					if (mat.name.Substring(0,7)=="ColorMe") {
						mat.color = newColor;
					}
				}
			}
		}

    public void assignRecentHitInfo(Vector3 pos, Vector3 vel) {
      recentHitInfo = new HitInfo(pos, vel);
    }

		/// <summary>
		/// With no spawn given: an arena bot is placed in front of the client at 20 + 3 units per
		/// "Enemy"-tagged object, plus 10 up, so 4 enemies give 32 units ahead. An arena human goes
		/// through gotoBestSpawnPoint relative to its team's base spawn, and a race entity takes
		/// the race start transform.
		/// </summary>
		public void initPos(Transform assignSpawnTF=null) {//spawnPos is in world space
			if (assignSpawnTF!=null) {
				spawnTF = assignSpawnTF;
			} else {
	      spawnTF = new GameObject("spawnPos"+tf.name).transform;
	      if (Game.playMode == PlayMode.Arena) {//note:if it's a pickUp, it will just stay there
	      	if (player.isBot) {
	      		spawnTF.position = g.client.tf.position+g.client.tf.forward*(20f+GameObject.FindGameObjectsWithTag("Enemy").Length*3f) + Vector3.up*10;
	      		spawnTF.localRotation = g.client.tf.localRotation;
	      	} else {
		        spawnTF.match(gotoBestSpawnPoint(player.teamNameEnum == TeamName.Blue ? Base.blue.spawnPos : Base.red.spawnPos));
	      	}
	      } else if (Game.playMode == PlayMode.Race) {
	        spawnTF = GameManagerRace.s.getStartTF();
	      }
			}
			tf.position = spawnTF.position;
			tf.rotation = spawnTF.rotation;

			// Stores a duplicate of the starting pose, separate from spawnTF.
			startTrans = Game.dupTrans(tf);//Store starting position & orientation

      for (int i=0; i<activateOnInitObjs.Length; i++) {
        activateOnInitObjs[i].SetActive(true);
      }
		}

		/// <summary>
		/// Health goes through addHealth, with all its rules. Turbo is added to the driven car and
		/// then capped at 100.
		/// </summary>
		public void suckOrb(Orb orb) {
			addHealth(orb.replenishHealth);
	    if (player.drivingCar) {
	      player.drivingCar.turboJuice += orb.replenishTurbo;
	      CarDash.s.highlightTurbo();
	      if (player.drivingCar.turboJuice>100f) player.drivingCar.turboJuice=100f;
	    }
		}

		/// <summary>
		/// Ignored outside play levels and for healing at full health. With a player bound, damage
		/// to the soldier while in a car is ignored unless the cause is CarExplosion, and all
		/// changes are ignored while dead, finished or frozen.
		/// </summary>
		public void addHealth(float amount, InjuryCause injuryCause = InjuryCause.None) {
			if (!g.isPlayLevel) { return; }

			if (amount > 0 && health >= 100) {
				return;
			}

			if (player)  {//its a bot if is has a player
				if (amount<0 && injuryCause!=InjuryCause.CarExplosion && player.isInCar && player.soldier==this) {
					print(this+"  "+player.nickname+" ignoring damage because we are in a car!");
					return;
				}

				if (!isAlive || health<=0 || player.botIsFinished || player.cFreezeMode!=(int)FreezeMode.None) { 
					return; 
				}

        if (nametag != null && player.isEnemy && amount < 0)  nametag.showEnemyTag();
			}

			// Goes through the health setter once, already clamped to 100, so the health bar and
			// status tag update.
			health = Mathf.Min(health + amount, 100);

			// There is no lower clamp. From 30 health, a -50 change gives -20 and explodes. Later
			// calls then stop at the health <= 0 check while a player is bound.
			if (health <= 0) {
				explode( injuryCause );
				if (hasPlayer && injuryCause == InjuryCause.Suicide) player.selfDestruct("Destroyed Themself!");
			}
		} 

		/// <summary>
		/// Turns an absolute value into a delta so the same rules apply; going from 80 to 50 passes
		/// -30.
		/// </summary>
		public void updateHealth(float newHealth, InjuryCause injuryCause = InjuryCause.None) {
			if (newHealth!=health) {
				addHealth(newHealth-health, injuryCause);
			}
		}
		/// <summary>
		/// Empty hook for subclasses.
		/// </summary>
		public virtual void showDamageBlast(PlayerEntity fromEntity, mgProjectile proj, Vector3 pos) {
		}

		/// <summary>
		/// Drops an attached arena flag and marks the player as killed holding it. It then records
		/// death velocity and position, marks the entity dead and schedules revive by name, so
		/// revive must keep that method name.
		/// </summary>
		protected virtual void explode(InjuryCause injuryCause) {
			recentDeathCause = injuryCause;

			if (Game.playMode == PlayMode.Arena) {
				if (flagAttached) {
					flagAttached.drop("EXPLODED");
					player.killedHoldingFlag = true;
				}
			}

			if (rb) {
        // A rigidbody reporting zero speed falls back to the velocity derived from prevPos.
        if (rb.velocity.magnitude ==0 ) { 
          rbDeathVel = rb.apparentVel(prevPos);
        } else {
          rbDeathVel = rb.velocity;
        }
			}

			if (tf == null) {
				return;
			}
			deathPos = tf.position;

			if (botBrain) {
				botBrain.explode();//calls revive()
			} else if (victim) {
				victim.resetPos();
			}

			setAlive( false );

			// A bot respawns after botBrain.respawnDelay if it destroyed itself or if BotManager
			// still allows an enemy spawn; otherwise it is not revived here. Every other entity
			// revives after the global respawnDelay.
			if (player!=null && player.isBot && botBrain!=null) {
				if (injuryCause==InjuryCause.Suicide) {
					Invoke("revive", botBrain.respawnDelay);
				} else if (BotManager.s.countEnemySpawn(player)) {
					Invoke("revive", botBrain.respawnDelay);
				} else {
					print("revive:ABORT - ALL Bots have Spawned!");
				}
			}	else {
				Invoke("revive", GameData.s.settings.respawnDelay );
			}
		}

		/// <summary>
		/// The constraint line reads the game-state-gated isAlive getter, not the value just
		/// passed. Dead entities get FreezeAll and their root collider disabled.
		/// </summary>
		protected virtual void setAlive (bool alive) {
			isAlive = alive;
			if (hasPlayer && player.soldier) {
				player.isAlive = alive;
			}

			if (tf.root.GetComponent<Collider>() != null) {
				tf.root.GetComponent<Collider>().enabled = alive;
			}

			rb.constraints = (isAlive)? RigidbodyConstraints.None : RigidbodyConstraints.FreezeAll;

			foreach (GameObject go in deactivateOnDeathObjs) {
				if (!(go)) { continue; }
				if (!player || ((player.isClient || !enableIfClient.Contains(go)) && (!player.isClient || !enableIfNotClient.Contains(go)))) {
					go.SetActive(alive);
				}
			}

			// Only the local client's active entity stops gun panning and shows or hides the
			// canvas health bar.
			if (player && player.isClient && player.curEntity == this) {
				if (gun && gun.isPanning) gun.setPanning(false);
				CanvasGame.s.showHealthBar(alive);
			}


			if (!(alive)) {
				OnDeath.Invoke();
			}
		}
	  
	  /// <summary>
	  /// Applies bullet force at location the bullet was fired at
	  /// </summary>
	  /// <param name="impactDir"> Impact direction </param>
	  /// <param name="hitPoint"> Hit point </param>  
		public void bulletForce(Vector3 impactDir, Vector3 hitPoint, Collider rigCollider, mgProjectile proj) {
			// Needs a RigAssembly on this object, since rigAssembly is read without a check. The
			// impulse equals impactDir * proj.impactForce, applied at the hit point.
			var rigAssemblyIndex = rigAssembly.getID(rigCollider.transform);
			lastImpact = new ProjectileImpact(impactDir, proj.impactForce, hitPoint, rigAssemblyIndex);
			if (!ignoreBulletForce) {
				rb.AddForceAtPosition(impactDir * proj.impactForce, hitPoint, ForceMode.Impulse);
			}
		}

		/// <summary>
		/// Freeze mode is cleared before health is set to 100 through the property, which refreshes
		/// both bars to full.
		/// </summary>
		protected virtual void revive() {
			setAlive(true);

			if (hasPlayer && player.cFreezeMode != (int)FreezeMode.None) stopFreezeMode();

			health = 100;
			addHealth(100);

			if (botBrain) {
				botBrain.revive();
			}

			if (hasPlayer) {
				player.revive();
        // carCam is used unchecked here, so it must be set for a client that revives while in a
        // car.
        if (player.isClient && player.isInCar) carCam.moveCamToCar();
			}

			OnRevived.Invoke();
		}

		/// <summary>
		/// Runs once per entity; a second call logs an error and changes nothing. Entries are
		/// indexed by the Game.k constants. For example, speed level 2 with influence 0.1 gives
		/// throttleCoef 2 * 1.2 = 2.4.
		/// </summary>
		public void assignUpgrades(int[] upgrades) {			
			if (upgradesAssigned) {//To make sure we don't have duplicates
				Debug.LogError("OOPS!: upgrades are already Assigned!!!");
				return;
			}
			upgradesAssigned = true;

			if (upgrades[Game.kSpeed] > 0) {
				throttleCoef *= 1f + upgrades[Game.kSpeed]*GameData.s.settings.speedUpgradeInfluence;
			}

			if (upgrades[Game.kGunDamage] > 0) {
				damageUpgrade = upgrades[Game.kGunDamage];
			}

			if (upgrades[Game.kGunRecharge] > 0) {
				gunRechargeUpgrade = upgrades[Game.kGunRecharge];
			}

			if (upgrades[Game.kShield] > 0) {
				// armorCoef falls by one influence step per shield level and is floored at 0.1, so
				// damage scaling never drops below that.
				armorCoef -= GameData.s.settings.armorUpgradeInfluence*upgrades[Game.kShield];
				if (armorCoef < 0.1f) {
					Debug.LogError("WARNING:  armorCoef<0.1  ABORT!!");
				  armorCoef = 0.1f;
				}
			}

			if (upgrades[Game.kShieldRecharge] > 0) {
				healthRegenRate += upgrades[Game.kShieldRecharge]*GameData.s.settings.armorRechargeUpgradeInfluence;
			}

			if (upgrades[Game.kTurbo] > 0) {	
				// Turbo adds level * 0.065 * turboInfluence; level 2 with influence 1 raises 1.5
				// to 1.63.
				turboThrottleCoef += upgrades[Game.kTurbo]*0.065f*GameData.s.settings.turboInfluence;
			}

			if (upgrades[Game.kTurboRecharge] > 0) {
				turboJuiceRechargeRate += upgrades[Game.kTurboRecharge]*GameData.s.settings.turboRechargeInfluence;
			}
		}

		/// <summary>
		/// Revives first, then zeroes velocities. It only repositions near the home base when the
		/// map asks for it, and refills the car's turbo.
		/// </summary>
		public virtual void beginNextRound() {
			revive();


			rb.velocity = Vector3.zero;
			rb.angularVelocity = Vector3.zero;
			
			if (GameData.s.curMapInfo.newRoundSpawnNearBase) {
				tf.position = getRndSpawnPosNear(homeBase.pos, 50, false, false);
				// Looking at a point along its own forward keeps the heading but rebuilds the up
				// vector from world up, which levels out any roll.
				tf.LookAt(tf.position+tf.forward);
			}

			if (player.isInCar) {
				player.drivingCar.turboJuice = 100;
			}
		}

		/// <summary>
		/// Snapshots motion and pose for FixedUpdate to pin. Setting cFreezeMode above None makes
		/// addHealth ignore changes and makes FixedUpdate hold the entity in place.
		/// </summary>
		public virtual void startFreezeMode() {
			freezeVel = rb.velocity;
			freezeAngVel = rb.angularVelocity;
			freezePos = tf.position;
			freezeRot = tf.localRotation;

			isAlive = false;
		  player.cFreezeMode = 999999;//so other player's don't think we are dead

			if (gun) gun.reset();
			if (Radar.s) Radar.s.setVisible(false);
		}

		/// <summary>
		/// Only velocities are restored; the position never moved because FixedUpdate kept it
		/// pinned.
		/// </summary>
		public virtual void stopFreezeMode() {
			rb.velocity = freezeVel;
			rb.angularVelocity = freezeAngVel;
			
			isAlive = true;
		  player.cFreezeMode = (int)FreezeMode.None;
			if (Radar.s) Radar.s.setVisible(true);
		}

		/// <summary>
		/// Also spawns the death orbs as a side effect. Example: base 100, upgrades off, killsWon 2
		/// adds 200 for 300, and secsSinceKilled 100 halves it to 150. That is above the floor of
		/// 10, so with a client killer and no bot it returns 150 * earnXPcoef.
		/// </summary>
		public int getXPEarnedForKill(PlayerEntity pentityKiller) {
			int finalXP = xpEarnedForDeath;

			if (deathOrbPrefab) {
				for (int i=0; i<Mathf.RoundToInt(xpEarnedForDeath*deathOrbCountCoef); i++) {
					Instantiate(deathOrbPrefab, deathPos, Quaternion.identity);
				}
			}

			if (Game.upgradesEnabled) {
				// Victim level adds 4 XP per level. A client above the victim loses 1 XP per level
				// of difference, and a client below gains 5 per level.
				finalXP += player.curLevel*4;

				int playerLevelDif = g.client.curLevel - player.curLevel;
				if (playerLevelDif > 0) {
					finalXP -= playerLevelDif;
				} else if (playerLevelDif < 0) {
					finalXP += -playerLevelDif*5;
				}
			}

			//add XP for kills in a row
			int xpRowBonus = (int)Mathf.Clamp(player.killsWon*100f, 0f, 1000f);
			finalXP += xpRowBonus;

      // In Capture the Flag, if the enemy team's flag carrier is not the client and lies within
      // 3000 units, the bonus is (3000 - dist) * 0.2 plus twice the running total. At 1000 units
      // that is 400 + 2 * finalXP.
      if (Game.arenaMode == ArenaMode.CaptureTheFlag) {
        var flagger = g.getTeamFlagger(g.client.enemyTeamName);
        if (flagger != null && !flagger.player.isClient) {
        	var dist = Vector3.Distance(tf.position, flagger.tf.position);
        	if (dist < 3000) {
          	int xpFlaggerBonus = Mathf.FloorToInt((3000-dist)*0.2f);
          	xpFlaggerBonus += Mathf.FloorToInt(finalXP*2);
          	if (pentityKiller.player.isClient)
		            g.inform("Flagger Assist Bonus: +"+xpFlaggerBonus+"XP");
          	finalXP += xpFlaggerBonus;
          }
        }

			}

			//Penalities
			if (finalXP>0 && player.secsSinceKilled<200) {
				// A victim killed again within 200 seconds scales XP by secsSinceKilled * 0.005,
				// so 50 seconds keeps a quarter. The cast truncates toward zero.
				finalXP = (int)(finalXP*(player.secsSinceKilled*0.005f));
			}

			if (finalXP<10) finalXP=10;

			//Bonuses
			if (player.killedHoldingFlag) {
				finalXP = Mathf.RoundToInt(finalXP*Game.xpEarnedForKillingFlagHolderCoef);
			}


			//Note: PlayerStatusTag will get overridem by client PlayerStatusTag, so make sure this goes the last
			if (!(pentityKiller.player.isClient)) {
				// For a killer that is not the client, XP is the client's share of the damage,
				// capped at the full amount; 200 XP with 40 percent gives 80. Shares of 10 or less
				// return 0.
				int pentityKillerXP = Mathf.FloorToInt(finalXP* player.dmgLocalPlayerCaused*0.01f);//% of health client tool away
      	if (pentityKillerXP > finalXP) {
      	  pentityKillerXP = finalXP;
      	}
				finalXP = pentityKillerXP;

				if (finalXP <= 10) {
					return 0;
				}
			}

			if (player.isBot) {
				// Bot victims are worth an eighth, rounded.
				finalXP = Mathf.RoundToInt(finalXP/8f);
			}

      return Mathf.RoundToInt(finalXP*GameData.s.settings.earnXPcoef);
		}

		/// <summary>
		/// Acts only for the local client's non-pickup entity. It grabs the flag whose collider
		/// name matches the enemy team while alive in Arena, and scores by entering its own team's
		/// base trigger while a flag is attached.
		/// </summary>
		protected virtual void OnTriggerEnter(Collider col) {			
			if (player==null) { return; }

      if (player.isClient && !isPickUp) {
        if (Game.playMode == PlayMode.Arena && isAlive) {
          if (canGrabFlag && col.name == "flag-"+player.enemyTeamName) {
	          Flag col_flag = col.gameObject.GetComponent<Flag>();
	          grabFlag(col_flag);  
	        }  
        }

				if (col.name == "baseTrig-" + player.teamName && flagAttached!=null) {//target is the triggerBase
					if (player.isBot) {
					 	BotManager.s.flagWon( this );
					} else {
			      GameManager.s.ClientWonFlag();	      
					}
				}
      }
		}

    /// <summary>
    /// Grabbing only works in Battle or FlagCaptured, and it is a no-op if a flag is already
    /// attached.
    /// </summary>
    public void grabFlag(Flag flag) {
      if (g.gameState!=GameState.Battle && g.gameState!=GameState.FlagCaptured) {
        print("IGNORING grabFlag:  because GameState is not in a playable state!");
        return;
      }

      if (flagAttached == null) {
        flag.attachTo(this, "OnTriggerEnter: "+player.nickname);
      }
    }


		/******************************** GOTO RANDOM POS FROM SPAWNPOINTS **************************************/
		public PosRot gotoBestSpawnPoint(Vector3 relativePos) {
      if (rb) {
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
      }

			/******************* Spawn Away from base if not in game mode **************************/
			if (Game.playMode == PlayMode.None) {
				print("No play mode, so reset high up into air");
				tf.position = new Vector3(tf.position.x, tf.position.y + 500f, tf.position.z);
				return new PosRot(tf.position, Quaternion.identity);
			}

      if (isPickUp) {
        tf.position = spawnTF.position;
        tf.rotation = spawnTF.rotation;
        return new PosRot(tf.position, Quaternion.identity);
      }
			
			if (player.isBot) {
        botBrain.cStuckframes = 0;
			}

			/******************************  Find Ideal Spawnpoint(transform) within min/max range **************************************/
			Transform idealSpawn = null;
      float closestDist = 999999f;
      Transform spawnTFList = GameManager.s.spawnsParent;

			if (player.isClient || player.isBot) {
				// Within respawnInBaseMinDist of the home spawn, the entity snaps straight onto
				// it.
				if (GameData.s.curMapInfo.respawnInBaseMinDist > 0 && mgExtensions.DistTo(tf.position, homeBase.spawnPos) <= GameData.s.curMapInfo.respawnInBaseMinDist ) {
					tf.position = homeBase.spawnPos;
					tf.rotation = homeBase.spawnRot;
					return new PosRot(tf.position, tf.rotation);
				}

				Vector3 offset = Vector3.zero;
				
				if (GameData.s.settings.isSoccarGame) {
					idealSpawn = player.teamNameEnum == TeamName.Blue ? spawnTFList.Find("spawnPos_blue") : spawnTFList.Find("spawnPos_red"); 
				} else {
					// Without a spawn list, a random terrain position is used, turned to face the
					// terrain center when a spawn terrain exists.
					if (spawnTFList==null) {
						tf.position = getRndSpawnPosNear(tf.position, GameData.s.settings.carMinRespawnDist, true, true);
						if (GameManager.s.spawnTerrain) {
							lookAtCenterTerrain();
						}
						return new PosRot(tf.position, tf.rotation);//note: this relies on positions being generated in the terrain area
					}
	        // Picks the nearest point farther than the minimum distance, skipping the last one
	        // used. With a minimum of 100 and points at 50, 150 and 300, it picks 150.
	        foreach (Transform curSpawnTF in spawnTFList) {
						if (!(curSpawnTF)) { 
							break;
						}
	          if (curSpawnTF!=prevRespawnTF) {
	            float curDist = Vector3.Distance(relativePos, curSpawnTF.position);
              float minRespawnDist = (isVehicle)?GameData.s.settings.carMinRespawnDist:GameData.s.settings.soldierMinRespawnDist;
	            if (curDist > minRespawnDist && curDist < closestDist) {
	              closestDist = curDist;
	              idealSpawn = curSpawnTF;
	            }
	          } 
	        }
					if (idealSpawn) {
						float distToBase = Vector3.Distance(relativePos, spawnTF.position);
						// A vehicle whose best point is more than 1.5 times the distance to its
						// own spawnTF uses spawnTF instead, raised 15 up and shifted sideways at
						// random. With a base distance of 100, a best point at 180 loses to the
						// base.
						if (isVehicle && closestDist > distToBase*1.5f) {
							print("Base*1.5f is closer than closestDist: "+closestDist+"     distToBase="+distToBase);
							idealSpawn = spawnTF;
							offset = Vector3.up*15 + tf.right*Random.Range(-10f, 10f);
						}
					} else {
						idealSpawn = spawnTF;
					}
				}

				if (idealSpawn) {//Some spawn point meet the serviceable requirements
					tf.position = idealSpawn.transform.position + offset;
					tf.rotation = idealSpawn.transform.rotation;
	        prevRespawnTF = idealSpawn;
				  tf.rotation = idealSpawn.transform.rotation;

				} else {//no spawn points meet the serviceable requirements
					print (this+" No ideal spawn point found in within min/max range, so spawning at: "+spawnTF);
				  tf.position = spawnTF.position;
				  tf.rotation = spawnTF.rotation;
				}

			} else if (g.gameState == GameState.Racing ) {
				// Racing entities without client or bot status are put back on the track by their
				// car; everything else falls back to spawnTF.
				player.drivingCar.resetToTrack();
			} else if (spawnTF!=null) {//AI bot Player
	      tf.position = spawnTF.position;
	      tf.rotation = spawnTF.rotation;
			}
			return new PosRot(tf.position, tf.rotation);
		}

		/// <summary>
		/// Treats the terrain as square using its x size. The target keeps the entity's own height,
		/// so only the heading changes.
		/// </summary>
		private void lookAtCenterTerrain() {
			Terrain ter = GameManager.s.spawnTerrain;
			Vector3 terPos = ter.transform.position;
			float terSize = ter.terrainData.size.x;
			Vector3 terCenter = terPos + new Vector3(terSize/2, 0, terSize/2);
			db.cube(terCenter, 1.02f, "");
			tf.LookAt(terCenter.newY(tf.position.y));
		}

		/// <summary>
		/// A random direction from mgExtensions.rnd is normalized and scaled to areaSize. An
		/// areaSize of 0 becomes a third of the terrain size, and preferCenter first shifts nearPos
		/// toward the terrain center by areaSize.
		/// </summary>
		private Vector3 getRndSpawnPosNear(Vector3 nearPos, float areaSize=0, bool preferCenter=false, bool usePadding=true) {
			float offsetY = 30f;
			// Jets of type mgCar spawn nearPos.y + 4000 above the sampled ground instead of 30.
			if (GetType()==typeof(mgCar) && pentityType==PentityType.Jet) {
				offsetY = nearPos.y+4000;
			}

			Terrain ter = GameManager.s.spawnTerrain;
			if (ter==null) {
				ter = Terrain.activeTerrain;
			}
			Vector3 terPos = ter?ter.transform.position:Vector3.up*tf.position.y;
			float terSize = ter?ter.terrainData.size.x:GameData.s.settings.carMinRespawnDist*3f;
			if (areaSize == 0) {
				areaSize = terSize/3;
			}
			if (preferCenter) {
				Vector3 terCenter = terPos + new Vector3(terSize/2, 0, terSize/2);
				nearPos = nearPos + (terCenter-nearPos).normalized*areaSize;
			}

			Vector3 newPos = nearPos + mgExtensions.rnd(Vector3.one, terSize, true).normalized*areaSize;

			/******************* Prevent the X & Z cords from going beyond terrain boundries - (OPTIMIZE LINE BREAKS) **************************/
			Vector3 newPosRelate = newPos-terPos;
			// The padding is 20 percent of terrain size per edge; on a 1000-unit terrain, x and z
			// are kept between 200 and 800 from the terrain origin.
			if (usePadding) {
				float terPadding = terSize*0.2f;
				if (newPosRelate.x < terPadding) {
				  newPos.x = terPos.x + terPadding;  
				} else if (newPosRelate.x > terSize-terPadding) {
				  newPos.x = terPos.x + terSize - terPadding; 
				}

				if (newPosRelate.z < terPadding) {
				  newPos.z = terPos.z + terPadding;  
				} else if (newPosRelate.z > terSize-terPadding) {
				  newPos.z = terPos.z + terSize - terPadding;
				}
			}

			// Without a terrain, the current height is kept, and terSize falls back to three times
			// carMinRespawnDist.
			newPos.y = (ter)?(ter.SampleHeight(newPos) + terPos.y):tf.position.y;
			newPos.y += offsetY;

			return newPos;
		}

    /// <summary>
    /// Steps, in order: apply extra gravity, test whether the entity is in front of the camera,
    /// then stop if no player is bound. Next it pins frozen entities or syncs constraints with
    /// isAlive, measures apparentVel, regenerates through addHealth and hides stale health bars.
    /// Last it updates the distances, colliders, planet values and the optimized flag.
    /// </summary>
    protected virtual void FixedUpdate() {
      if (extraGrav != 0f) rb.AddForce(Vector3.down*extraGrav, ForceMode.Acceleration);

      Vector3 screenPos = g.cam.transform.InverseTransformPoint (tf.position);
      // Positive z in camera space only means in front of the camera, not inside the view frustum.
      isInCamView = (screenPos.z > 0);

			if (!hasPlayer) {
				return;
			}

			if (player.cFreezeMode > (int)FreezeMode.None) {
				rb.velocity = Vector3.zero;
				rb.angularVelocity = Vector3.zero;
				tf.position = freezePos;
				tf.localRotation = freezeRot;
				apparentVel = Vector3.zero;
				return;
			} else {
        if (isAlive && rb.constraints==RigidbodyConstraints.FreezeAll) {
          rb.constraints = RigidbodyConstraints.None;
        } else  if (!isAlive && rb.constraints==RigidbodyConstraints.None) {
          rb.constraints = RigidbodyConstraints.FreezeAll;
        }
      }

			apparentVel = tf.position - prevPos;
			// Jumps over 100 units in one step, such as teleports or respawns, are treated as no
			// motion.
			if (apparentVel.magnitude > 100) {
				apparentVel = Vector3.zero;
			}
			prevPos = tf.position;

			addHealth(healthRegenRate*Time.deltaTime);

      if (!player.isClient && Time.time-timeOfLastShowHealth > showHealthbarDur) {
        if (healthBarObj && healthBarObj.activeSelf) healthBarObj.SetActive(false);
        if (GameData.s.settings.useCanvasHealthPanels && statusTag.healthPanelObj && statusTag.healthPanelObj.activeSelf) {
          statusTag.healthPanelObj.SetActive(false);
        }
      }

      distToCam = Vector3.Distance(tf.position, g.cam.transform.position);

      if (!(g.hasClient) || tf == null || g.client.tf == null) return;
      distToPlayer = 0;
      if (!(player.isClient)) {
        distToPlayer = Vector3.Distance(tf.position, g.client.tf.position);
				if (disableOtherPlayerColliders && !player.isBot) {
					if (distToPlayer < 100 && !collidersEnabled) {
						enableColliders(true);
					} else if (distToPlayer >= 100 && collidersEnabled) {
						enableColliders(false);
					}
				}
      }

      if (g.hasPlanet) {
        localPlanetUp = tf.position - g.planet.tf.position;
        distToPlanet = (tf.position - g.planet.tf.position).magnitude;
        distToPlanetSeaLevel = distToPlanet-g.planet.radius;
        localPlanetUp.Normalize();
      }

      if (rb) {
        curVelMag = rb.velocity.magnitude;
      }

      if (!player.isBot) {
        // A remote human is flagged optimized when out of view, or farther than 500 units or
        // fpsAvg * 5 (300 at 60 fps), except on every 40th frame. Everything else in this method
        // has already run when it returns here.
        if (!player.isClient && (!isInCamView || distToCam > 500 || distToCam > Framerate.s.fpsAvg*5) && (Game.s.cFrame%40!=0) ) {
          optimized = true;
          return;
        }
        optimized = false;
      } else {
        optimized = false;//for some unknown reason he gets optimized
      }
    }

    /// <summary>
    /// update run is shared by Client(Human) & Other Players(Humans) & AI (Bots)
    /// Overriden in car to select which rigidbody to use/jetPac boosting
    /// Overriden in mgGun to calculate absolute impulsePower based on mgGun tower momentum
    /// </summary>
    protected virtual void Update() {
			// An entity whose player now controls another entity copies that entity's pose. The
			// client's canvas health bar shows the driven car's health when there is one.
			if (hasPlayer) {
				if (player.curEntity != this) {
					tf.position = player.curEntity.tf.position;
					tf.rotation = player.curEntity.tf.rotation;
				}
	        if (player.isClient) {
	        	float health_ = (player.drivingCar)?player.drivingCar.health:health;
	          CanvasGame.s.healthRect.localScale = new Vector3(health_/100f, 1, 1);
	        }
			}
    }

    /// <summary>
    /// "enable" bool turns ON/OFF child renderers
    /// </summary>
    /// <param name="obj"> GameObject </param>
    /// <param name="_bool"> Bool </param>
    public void showChildren(GameObject obj, bool _bool) {
      if (obj == null)
        return;
			showChildren(obj.transform, _bool);
		}
    /// <summary>
    /// Toggles renderers on obj and three levels of descendants only; deeper children are
    /// untouched.
    /// </summary>
    public void showChildren(Transform obj, bool _bool) {
      if (obj == null) {
        return;
      }
      if (obj.GetComponent<Renderer>()) { obj.GetComponent<Renderer>().enabled = _bool; }
      for (int i = 0; i < obj.transform.childCount; i++) {
        Transform child1 = obj.transform.GetChild(i);
        if (child1.GetComponent<Renderer>()) { child1.GetComponent<Renderer>().enabled = _bool; }
        for (int i2 = 0; i2 < child1.transform.childCount; i2++) {
          Transform child2 = child1.transform.GetChild(i2);
          if (child2.GetComponent<Renderer>()) { child2.GetComponent<Renderer>().enabled = _bool; }
          for (int i3 = 0; i3 < child2.transform.childCount; i3++) {
            Transform child3 = child2.transform.GetChild(i3);
            if (child3.GetComponent<Renderer>()) { child3.GetComponent<Renderer>().enabled = _bool; }
          }
        }
      }
    }

		/// <summary>
		/// Snapshot of the last bullet hit, taken in bulletForce. rigAssemblyIndex is the
		/// RigAssembly id of the collider that was hit.
		/// </summary>
		public struct ProjectileImpact {
			public Vector3 impactDir;
			public Vector3 hitPoint;
			public float impactMag;
			public int rigAssemblyIndex;
	    public ProjectileImpact(Vector3 impactDir, float impactMag, Vector3 hitPoint, int rigAssemblyID) {
	      this.impactDir = impactDir;
	      this.impactMag = impactMag;
	      this.hitPoint = hitPoint;
	      this.rigAssemblyIndex = rigAssemblyID;
	    }
		}

    /// <summary>
    /// A concrete subclass is needed for Unity to serialize a UnityEvent with a string argument.
    /// </summary>
    [System.Serializable]
    public class AssigningTeam : UnityEvent<string> {
    }

		/// <summary>
		/// Suicide makes addHealth call selfDestruct and lets a bot respawn without a BotManager
		/// check. CarExplosion is the only cause that can hurt a soldier while its player is in a
		/// car.
		/// </summary>
		public enum InjuryCause {
			None,
			Suicide,
      Projectile,
      CarExplosion,
      CarCrush
		}
	}
}
