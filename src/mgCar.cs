/*
 * Simulates one drivable vehicle (car, boat, tank or jet) for a local client, a bot, a minion or a
 * remote copy. Update turns keyboard, mouse or bot state into steer, throttle, jump and turbo
 * decisions and spends or recharges turbo juice. FixedUpdate turns those values into physics: path
 * progress, braking torque, ground sticking, water buoyancy and damage, jet aerodynamics, steering
 * torque, turbo pushes, upright correction and sideways grip. LateUpdate starts roll stunts, and
 * FixedUpdate then plays them out through shared roll fields. Passengers add their rigidbody mass
 * to the car, and trigger and collision callbacks drive race laps, zones and damage. init must run
 * first, because it caches the wheels, components and map multipliers that the per-frame methods
 * read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;

namespace Zalritor
{
    /// <summary>
    /// Extends PlayerEntity with vehicle handling. Inputs are stored in steer and throttle and read
    /// later by the physics step, so input reading and force application stay on separate Unity
    /// callbacks.
    /// </summary>
    public class mgCar : PlayerEntity
    {
        [Header("----------------------------------------")]
        [Header("Car")]
        [Header("----------------------------------------")]
        public Transform bestShotPosTF;
        /// <summary>
        /// When true and at least one wheel is grounded, FixedUpdate damps the car's local sideways
        /// velocity using wheelSlipCoef and sidewaysGripCoef.
        /// </summary>
        public bool useSidewaysGrip = false;
        /// <summary>
        /// Drain on turboJuice per unit of absolute throttle for non-bot drivers, applied every
        /// frame in Update. With 0 the drain is disabled.
        /// </summary>
        public float throttleJuiceCost = 0;
        /// <summary>
        /// Makes bots want turbo every frame, skipping their usual juice thresholds. Turbo still
        /// only switches on while juice is above 20.
        /// </summary>
        public bool botTurboAlwaysOn = false;

        
        [Header("Uses Raycast")]
        public float stickToGroundMag = 0.001f;
        
        [Space(10)]
        public bool readClientInputs = true;

        [Range(0, 1)]
        public float sidewaysGripCoef = 0.25f;
        /// <summary>
        /// Seconds that turbo has been continuously active. It resets to 0 as soon as turbo is off.
        /// Air turbo on jets grows with it, up to turboJuicePressedTimeCap.
        /// </summary>
        float turboJuicePressedTime = 0;

        [Header("Turbo")]
        public Vector3 turboForcePosOffset = Vector3.zero;
        public float airTurboCoef = 1.0f;
        public bool turboEnabled = true;
        [NonSerialized]
        public float turboJuice = 100f;
        GameObject turboFX;
        [NonSerialized]
        public bool pressingTurbo = false;
        [NonSerialized]
        public bool turboActive = false;
        [NonSerialized]
        public bool superTurboActive = false;
        [NonSerialized]
        public bool muTurboActive = false;

        [Header("Roll Stunt")]
        public bool rollStuntEnabled = true;
        public float finishRollForce = 3f;
        public float rollForceMag = 40;
        public float rollTorqueMag = 8;
        /// <summary>
        /// Set for one roll press by checkRollStatus and consumed by the next updateRollStunt,
        /// which applies the launch impulse once.
        /// </summary>
        bool pressingRoll = false;
        float timePressedRoll = 0;
        /// <summary>
        /// Local axis for the scripted spin. It is chosen from the steer and throttle signs when
        /// the roll starts.
        /// </summary>
        Vector3 rollAxis;
        /// <summary>
        /// Local direction of the launch impulse, scaled by rollForceMag. Diagonal choices are
        /// normalized and then scaled by 1.15.
        /// </summary>
        Vector3 rollDir;
        /// <summary>
        /// True from the roll press until cFinishRoll runs out or at least two wheels are grounded
        /// after the spin.
        /// </summary>
        public bool isStuntRolling { get; private set; } = false;
        /// <summary>
        /// False while the scripted spin is rotating the transform. During that time FixedUpdate
        /// skips stick-to-ground, steering and the upright push so they do not fight the spin.
        /// </summary>
        public bool reachedRollTorqueGoal { get; private set; } = false;
        public Vector3 rollForwardDir { get; private set; }

        [NonSerialized]
        public CenterOfMass centerOfMass;
        [NonSerialized]
        public JetParams jetParams;

        public bool canSteerInAir = false;

        [Space(25)]
        public bool applyForces = true;

        [NonSerialized]
        public float globalThrottleCoef = 1f;

        [Space(20), Header("Steering")]
        public float steerCoef = 0.1f;
        [SerializeField] float airSteerCoef = 0.4f;
        [SerializeField] ForceMode airSteerForceMode = ForceMode.VelocityChange;
        [SerializeField] bool wheelSteeringEnabled = true;
        [SerializeField] float xtraDownForceOnSteer = 4.0f;
        [SerializeField] float minSteerThrottle = 0.1f;
        /// <summary>
        /// Multiplier on local yaw rate each physics step while steer is 0. With 0.9, a yaw rate
        /// drops to about 0.9^10 ≈ 0.35 of its value after ten steps.
        /// </summary>
        [SerializeField] float steerDampCoef = 0.9f;
        /// <summary>
        /// Copied into rb.maxAngularVelocity by init, so it caps every spin, including the torque
        /// at the end of a roll stunt.
        /// </summary>
        [SerializeField] float maxAngVel = 8;
        /// <summary>
        /// Slerp fraction per physics step used to level an airborne, flipped car toward a
        /// horizontal heading. 0.01 closes 1% of the gap each step.
        /// </summary>
        [SerializeField] float airUprightSpringCoef = 0.01f;
        public float airSteerFrict = 0.9f;
        
        public float heightFromGround = 3.5f;
        [NonSerialized]
        public float wheelGraphicPosLerpCoef = 1;
        
        [Space(20)]
        public bool isTank;

        public Collider netSphereCol;

        GameObject exploderObj;
        Vector3 exploderOrigWorldScale = Vector3.one;
        /// <summary>
        /// World-space offset from the car origin to the exploder mesh, taken at init. At death it
        /// is added to deathPos without rotating it.
        /// </summary>
        Vector3 exploderObjLocalPos;
        Exploder.ExploderObject exploder;
        Quaternion exploderMeshOrientation;
        [NonSerialized]
        public float bank = 0;
        [NonSerialized]
        public bool isUniCar;
        [NonSerialized]
        public bool dbMode = false;
        [NonSerialized]
        public bool insideLoop = false;
        [NonSerialized]
        public bool dbCar = false;
        int cFramesSinceCol = 9999;
        float _steer;
        float _throttle;
        [NonSerialized]
        public bool isBraking = false;
        [NonSerialized]
        public float prevSteerDir = 0;
        [NonSerialized]
        public bool isOnGround = false;
        /// <summary>
        /// Time of the most recent touchdown, meaning the car started floating or its grounded
        /// wheel count rose from zero.
        /// </summary>
        float timeOfLastLanding = 0;

        public float blastObjRndForce = 4000;
        public GameObject fx_splash, fx_spark, fx_grass, fx_explode;
        public GameObject[] blastObjs;

        GameObject antennae;

        GameObject wakeSprayL, wakeSprayR;
        GameObject wakeSprayLB, wakeSprayRB;

        Light tailLightL, tailLightR;

        [NonSerialized]
        public float curSpeedFactor = 0;
        [NonSerialized]
        public float curSpeed = 0;
        [NonSerialized]
        public float recordSpeed = 0;
        float[] engineForceValues;
        float[] gearSpeeds;
        int currentGear;
        [NonSerialized]
        public Vector3 relativeVelocity = Vector3.zero;
        [NonSerialized]
        public CarSound carSound;
        [NonSerialized]
        public Transform cockpit;
        [NonSerialized]
        public Transform cockpitCamPos;

        // LOCAL INPUT CONTROLS:
        [NonSerialized]
        public float engineThrottle = 0;

        /// <summary>
        /// Enabled in insertPlayer for bot and client drivers of non-jets. It allows the airborne
        /// upright correction and stiffness adjustment.
        /// </summary>
        bool pushUprightIfFlipped = false;
        bool pressingJump = false;

        [Header("Friction")]
        public float groundFrict = 0.97f;
        /// <summary>
        /// Number of airborne boost frames used since the last ground jump. Mid-air boosts continue
        /// only while this is below maxJumpFrames.
        /// </summary>
        [NonSerialized]
        public int cJumpFrames = 0;
        /// <summary>
        /// Jump cooldown in seconds. A ground jump sets it to 1, and a fresh terrain touch sets it
        /// to 0.1. FixedUpdate counts it down and clamps it at 0. Ground jumps need it at exactly
        /// 0, and reaching 0 clears isJumping.
        /// </summary>
        float cJumpLock = 0;
        /// <summary>
        /// Velocity multiplier applied every physics step while submerged. Vertical speed gets it
        /// twice, so 0.93 leaves 0.93 of x and z speed but about 0.865 of y speed.
        /// </summary>
        public float waterFrict = 0.93f;
        public float airFrict = 0.99f;
        public float upwardTurboAirFrict = 1f;
        public float airAngFrictWhileTurbo = 1f;
        public float wheelSlipCoef = 1f;
        public float reverseFrict = 0.99f;

        [Header("Jet Friction [DEPRECATED]")]
        public float airFrictPitchUpBias = 0.03f;
        public float airFrictPitchDownBias = 0.01f;

        [Space(20), SerializeField]
        float brakeSpeed = 10;

        public bool jumpEnabled = true;

        public float jumpForce = 1.0f;
        public float jumpInitForce = 300.0f;

        public int maxJumpFrames = 10;
        
        /// <summary>
        /// A car touching terrain for fewer physics steps than this gets a 0.1 second jump lock.
        /// This stops a jump from being triggered right on landing.
        /// </summary>
        public int minFramesTouchGrndBeforeJump = 5;

        [Header("Jump")]
        public GameObject jumpTurboFX;

        [Header("Water")]
        public bool hasFloatTires = true;
        [SerializeField]
        float waterUprightSpringCoef = 0.1f;
        [SerializeField]
        float waterDampY = 0.93f;
        [SerializeField]
        float waterDepthAngDamp = 0.1f;
        [SerializeField]
        float waterBankingX = 0.1f;
        [SerializeField]
        float waterBankingZ = 0.1f;
        /// <summary>
        /// Damage per second while submerged, scaled by speed plus 2. At 30 and standing still with
        /// a 0.02 s step, this costs 30*2*0.02 = 1.2 health per step.
        /// </summary>
        [SerializeField]
        float waterDmg = 30;


        [Space(15)]
        public float colliderDamageCoef = 0.1f;

        [Space(20)]
        public bool isRaceBot = false;

        [NonSerialized]
        public int rankWon = 0;
        [NonSerialized]
        public double rankWonElapsedTime = 0.0;
        [NonSerialized]
        public bool useRayCol = false;

        Vector2 addMouseOffsetPan = Vector2.zero;
        /// <summary>
        /// Set while inside an AllowCutting trigger during a race. getPathNum then searches ahead
        /// for the nearest path point instead of stepping one point at a time.
        /// </summary>
        bool insideAllowCutting = false;
        [NonSerialized]
        public Transform inGravZone = null;

        [NonSerialized]
        public NetCar netcar;

        [SerializeField]
        float floatOffsetY = 0.0f;

        [SerializeField]
        GameObject wakeSeg;

        [NonSerialized]
        public int cOnWater = 0;
        [NonSerialized]
        public bool isInLake = false;
        /// <summary>
        /// Positive when the car is below waterY + floatOffsetY. On planets the height is taken
        /// from distToPlanet. The value drives buoyancy force and angular damping.
        /// </summary>
        [NonSerialized]
        public float underwaterDepth = 0;
        bool _isFloating = false;

        /// <summary>
        /// The setter acts only when the value changes. Each water transition therefore toggles
        /// deactivateInWater objects and fires the entered or exited event exactly once.
        /// </summary>
        public bool isFloating
        {
            set
            {
                if (_isFloating != value)
                {
                    _isFloating = value;

                    // Disable GameObject's when diving underwater (like side mirrors).
                    foreach(GameObject go in deactivateInWater)
                    {
                        go.SetActive(!_isFloating);
                    }

                    if (_isFloating)
                        OnCarEnteredWater.Invoke();
                    else
                        OnCarExitedWater.Invoke();
                }
            }

            get { return _isFloating; }
        }

        [NonSerialized]
        public UnityEvent
            OnEngineTurnedOff = new UnityEvent();
        [NonSerialized]
        public UnityEvent
            OnCarEnteredWater = new UnityEvent(),
            OnCarExitedWater = new UnityEvent();

        /// <summary>
        /// Refuses the passenger when the car is full or already holds them. A bomb zone within
        /// sqrt(200) ≈ 14.1 units is told to explode before boarding. The passenger's rigidbody
        /// mass is added to the car, so removal must subtract the same mass. A full pickup asks its
        /// bot brain to fly away.
        /// </summary>
        public bool addPassenger(Player passenger)
        {
            if (passengers.Count == maxPassengers || passengers.Contains(passenger))
                return false;

            // If this is a bomb car, and we are close to the bomb zone, explode!
            if (pasZoneExplodeOnEntry)
            {
                if ((pasZoneExplodeOnEntry.transform.position - tf.position).sqrMagnitude < 200)
                    pasZoneExplodeOnEntry.SendMessage("explode");
            }

            passengers.Add(passenger);
            rb.mass += passenger.curEntity.rb.mass;
            if (isPickUp && passengers.Count == maxPassengers && botBrain)
            {
                botBrain.intendFlyAway();
            }

            return true;
        }

        /// <summary>
        /// Reverses addPassenger by subtracting the passenger's current rigidbody mass. It returns
        /// false when the passenger is not aboard.
        /// </summary>
        public bool removePassenger(Player passenger)
        {
            print("removePassenger:" + passenger.actorID);

            if (passengers.Count == 0 || (!passengers.Contains(passenger)))
            {
                print("Cannot find passenger!");
                return false;
            }

            passengers.Remove(passenger);
            rb.mass -= passenger.curEntity.rb.mass;
            print("REMOVED!");

            return true;
        }

        [NonSerialized]
        public bool isEscapeVehicle;
        /// <summary>
        /// Passengers currently carried. Every path that drops passengers also subtracts their
        /// mass, so rb.mass stays in step with this list.
        /// </summary>
        public List<Player> passengers;
        public Transform passengerHoldZone;
        public GameObject pasZoneExplodeOnEntry;

        [NonSerialized]
        public float timeOfLastDmgZoneCollision = 0;
        public int maxPassengers = 1;

        [Header("Wheels")]
        private SuperWheel[] superWheels;
        [NonSerialized]
        public int totalWheels;
        /// <summary>
        /// Forward friction curve taken from the first SuperWheel in init. Its stiffness becomes
        /// maxForwardStiffness, which bounds the stiffness adjustment in FixedUpdate.
        /// </summary>
        [NonSerialized]
        public WheelFrictionCurve frictCurve;
        /// <summary>
        /// Count of grounded wheels, read all over this class. The jet branch of FixedUpdate
        /// recounts it from SuperWheel.isGrounded.
        /// </summary>
        public int wheelsOnGround = 0;
        public int prevWheelsOnGround = 0;
        float forwardStiffnessVelRatio;
        [NonSerialized]
        public float maxForwardStiffness;
        [NonSerialized]
        public bool isJumping = false;

        Quaternion deathRot;
        public float brakeTorque = 5000;
        float timeSinceRoll = 0;
        bool hasLandedSinceRoll = false;
        float rolledAngle = 0;
        float cFinishRoll = 0;

        bool prevTurboState = false;
        float timeOfLastTurboOn = 0;
        float timeOfLastManeuver = 0;
        /// <summary>
        /// Consecutive physics steps with any wheel onGround. It resets to 0 the moment all wheels
        /// leave the ground.
        /// </summary>
        int cFramesTouchingGround;
        bool touchingTerrain;

        public override Vector3 bestShotPos
        {
            get
            {
                return bestShotPosTF.position;
            }
        }

        /// <summary>
        /// A minion reports its owner car's steer, so the minion copies the owner's input. Writing
        /// it still stores into the minion's own field, which the getter ignores.
        /// </summary>
        public float steer
        {
            get
            {
                if (isMinion)
                    return minion.ownerCar.steer;
                return _steer;
            }
            set { _steer = value; }
        }

        public float throttle
        {
            get
            {
                if (isMinion)
                    return minion.ownerCar.throttle;
                return _throttle;
            }
            set { _throttle = value; }
        }

        /// <summary>
        /// Call base.init first and before any Update. Map coefficients multiply the serialized
        /// throttle, turbo and jump values in place, so every extra call compounds them:
        /// throttleCoef 2 with a map factor of 1.5 becomes 3, then 4.5.
        /// </summary>
        public override void init()
        {
            base.init();

            reachedRollTorqueGoal = true;

            throttle = 0;
            engineThrottle = 0;
            curSpeed = 0;
            recordSpeed = 0;
            isVehicle = true;
            rb.maxAngularVelocity = maxAngVel;
            centerOfMass = GetComponentInChildren<CenterOfMass>();

            #region wheels
            // Counts WheelColliders, which can differ from the number of SuperWheel components
            // cached below.
            totalWheels = GetComponentsInChildren<WheelCollider>().Length;
            if (pentityType == PentityType.Jet)
                jetParams = GetComponent<JetParams>();
            superWheels = gameObject.GetComponentsInChildren<SuperWheel>();
            #endregion

            // The mesh that gets shattered is the exploder's first child. Its world scale, local
            // rotation and offset are saved here so explode can rebuild its pose after it is
            // detached.
            Transform exploderTF = tf.Find("Exploder");
            if (exploderTF)
            {
                exploder = exploderTF.GetComponent<Exploder.ExploderObject>();
                exploderObj = exploder.transform.GetChild(0).gameObject;
                exploderOrigWorldScale = exploderObj.transform.lossyScale;
                exploderObj.tag = "Exploder";
                exploderMeshOrientation = exploderObj.transform.localRotation;
                exploderObjLocalPos = exploderObj.transform.position - tf.position;
            }
            MapInfo thisMapInfo = GameData.s.curMapInfo;
            if(thisMapInfo)
            {
                globalThrottleCoef = thisMapInfo.globalThrottleCoef;
                throttleCoef *= globalThrottleCoef;
                turboThrottleCoef *= thisMapInfo.globalGroundTurboCoef;
                airTurboCoef *= thisMapInfo.globalAirTurboCoef;
                jumpForce *= thisMapInfo.globalJumpForce;
            }

            netcar = GetComponent<NetCar>();

            Transform bodyTF = tf.Find("Body");
            if (bodyTF)
            {
                // Both tail lights are looked up only when TailLightL exists. TailLightR is then
                // expected alongside it, because later code enables both together.
                if (tf.Find("Body").Find("Lights") && tf.Find("Body").Find("Lights").Find("TailLightL"))
                {
                    tailLightL = tf.Find("Body").Find("Lights").Find("TailLightL").GetComponent<Light>();
                    tailLightR = tf.Find("Body").Find("Lights").Find("TailLightR").GetComponent<Light>();
                }

                if (tf.Find("Body").Find("TurboFX") != null)
                {
                    turboFX = tf.Find("Body").Find("TurboFX").gameObject;
                }
            }

            if (tf.Find("Antennae") != null)
            {
                antennae = tf.Find("Antennae").gameObject;
            }

            if (isPickUp)
                gameObject.tag = "PickUpCar";

            if (superWheels.Length > 0)
            {
                frictCurve = superWheels[0].wheelCol.forwardFriction;
                maxForwardStiffness = frictCurve.stiffness;
            }

            if (isUniCar)
            {
                rb.isKinematic = false;
            }
            
            carSound = GetComponent<CarSound>();

            if (bodyTF) cockpit = bodyTF.Find("Cockpit");
            if (cockpit) cockpitCamPos = cockpit.Find("CockpitCamPos");

            // Jets in a play level start with full throttle unless they are pickups. Outside that
            // case their turbo effect is hidden.
            if (pentityType == PentityType.Jet)
            {
                if (g.isPlayLevel && !isPickUp)
                {
                    throttle = 1;
                    engineThrottle = 1;
                }
                else
                {
                    if (turboFX)
                        turboFX.SetActive(false);
                }
            }
        }

        /// <summary>
        /// A ground jump resets the boost counter, sets a one-second cooldown and cuts spin to 10%.
        /// An airborne boost skips those steps. Both paths apply the same velocity kick.
        /// </summary>
        private void jump(bool fromGround)
        {
            if (fromGround)
            {
                cJumpFrames = 0;
                cJumpLock = 1f;
                carSound.jump();
                isJumping = true;
                rb.angularVelocity *= 0.1f;
            }

            doJumpForce();
        }

        private void doJumpForce()
        {
            // The kick is a direct velocity change. With jumpInitForce 300 and jumpForce 1 it adds
            // 100*300*1*0.02 = 600 units along jumpVec, or 420 while floating.
            float adjJumpForce = 100.0f * jumpInitForce;
            if (isFloating)
                adjJumpForce *= 0.7f;

            // Current vertical speed is first cut to 75%, so a falling car does not cancel most of
            // the kick.
            rb.velocity = rb.velocity.newY(rb.velocity.y * 0.75f);

            // Average of the car's up and world up. On an upright car this is straight up with
            // length 1. On a tilted car it is shorter and leans toward the car's roof.
            Vector3 jumpVec = (tf.up + Vector3.up) / 2f;
            rb.velocity += jumpVec * jumpForce * adjJumpForce * 0.02f;
        }

        /// <summary>
        /// base.insertPlayer always receives false. isOverridden only decides whether
        /// OnPlayerInserted fires here.
        /// </summary>
        public override void insertPlayer(Player driverPlayer, bool isOverridden=false)
        {
            base.insertPlayer(driverPlayer, false);

            if (driverPlayer.soldier)
                driverPlayer.soldier.toggleIsDriving(true, this);
            player.curEntity = this;
            player.drivingCar = this;
            player.isInCar = true;

            // Only bot and local client drivers of non-jets get the automatic upright correction.
            if (player.isBot || player.isClient)
            {
                if (pentityType != PentityType.Jet)
                {
                    pushUprightIfFlipped = true;
                }
            }

            if (g.hasPlanet)
                g.planet.assignPlayerRB(rb);

            if (carSound)
                carSound.enabled = true;
            
            assignTeam(driverPlayer.teamName);

            if (g.isPlayLevel && numMinions > 0)
            {
                // Minion spawning goes through Invoke with zero delay, so it runs on a later frame
                // rather than inside this call.
                Invoke("spawnMinions", 0.0f);
            }

            if(!isOverridden)
                OnPlayerInserted.Invoke();
        }

        /// <summary>
        /// Creates numMinions copies of the first car prefab. Each copy's Minion is enabled and
        /// bound to this car, so their steer and throttle mirror this car's.
        /// </summary>
        private void spawnMinions()
        {
            for(int i = 0; i < numMinions; i++)
            {
                GameObject rogBotGO = Instantiate(GameData.s.settings.carPrefabs[0]);
                Minion minion = rogBotGO.GetComponent<Minion>();
                minion.enabled = true;
                minion.init(this);
            }
        }

        /// <summary>
        /// Does nothing when the player may not leave the car. Otherwise the soldier is released,
        /// the car becomes an empty pickup with its gun and engine off, and with carIsExploding
        /// health drops to zero by adding -health.
        /// </summary>
        public void ejectPlayer(bool carIsExploding)
        {
            print("mgCar:  ejectPlayer");

            if (!player.canExitCar)
            {
                print("WARNING: ejectPlayer() called but player.canExitCar==false!  (ABORT)");
                return;
            }

            player.soldier.toggleIsDriving(false, this);

            if (carCam)
            {
                carCam.enabled = false;
            }
            player = null;
            hasPlayer = false;
            isPickUp = true;

            gun.isEnabled = false;
            turnOffEngine();

            if(carIsExploding)
                addHealth(-health, PlayerEntity.InjuryCause.CarExplosion);
        }

        /// <summary>
        /// Clears all driving input and turbo flags, then notifies listeners. The turbo effect is
        /// hidden last.
        /// </summary>
        public void turnOffEngine()
        {
            throttle = 0;
            engineThrottle = 0;
            turboActive = false;
            superTurboActive = false;
            steer = 0;

            OnEngineTurnedOff.Invoke();

            if (turboFX)
                turboFX.SetActive(false);
        }

        /// <summary>
        /// Picks damageBlasts[0] when the attacker is on the blue team and damageBlasts[1]
        /// otherwise. The blast appears 60% of the way from the hit point toward the car center and
        /// carries the car's velocity.
        /// </summary>
        public override void showDamageBlast(PlayerEntity fromEntity, mgProjectile proj, Vector3 pos)
        {
            if (proj.damageBlasts.Length > 0)
            {
                int i = fromEntity.player.teamNameEnum == TeamName.Blue ? 0 : 1;
                GameObject dBlast = Instantiate(proj.damageBlasts[i]);
                dBlast.transform.position = Vector3.Lerp(pos, tf.position, 0.6f);

                // The car's own local player sees its damage blasts scaled by
                // clientSelfDmgBlastScale.
                if (player.isClient)
                    dBlast.transform.localScale *= GameData.s.settings.clientSelfDmgBlastScale;

                dBlast.AddComponent<InheritVelocity>().init(rb.velocity);
            }
        }

        /// <summary>
        /// Each passenger leaves the hold zone and their mass is removed. The list is replaced by a
        /// new empty one afterward. alsoDestroyObj also destroys each passenger's GameObject.
        /// </summary>
        public void allPassengersJumpOut(bool alsoDestroyObj=false)
        {
            if (passengers.Count == 0)
                return;

            foreach (Player passenger in passengers)
            {
                passenger.GetComponent<IPassenger>().jumpOutOfHoldZone(false);
                rb.mass -= passenger.curEntity.rb.mass;
                if (alsoDestroyObj)
                {
                    print("Destroying: " + passenger.nickname);
                    Destroy(passenger.gameObject);
                }
            }

            // Replaced after the loop rather than cleared inside it, because removing from a List
            // while a foreach walks it throws.
            passengers = new List<Player>();
        }

        /// <summary>
        /// Death pose is captured before base.explode so that the exploder mesh and debris use
        /// where the car was at the moment of death. The returned passengers, engine shutdown,
        /// sound and jet effects follow.
        /// </summary>
        protected override void explode(PlayerEntity.InjuryCause deathCause)
        {
            if (tf == null)
                return;

            deathPos = tf.position;
            deathRot = tf.rotation;

            base.explode(deathCause);

            allPassengersJumpOut();

            turnOffEngine();

            if (carSound != null)
                carSound.explode();

            if (jetParams != null)
                jetParams.explode();

            if (fx_explode)
            {
                GameObject go = Instantiate(fx_explode, deathPos, Quaternion.identity);

                if(deathCause == InjuryCause.Projectile)
                {
                    // If the killer was a projectile, factor its velocity into the shrapnel velocity of this explosion:
                    if (recentHitInfo != null && recentHitInfo.velocity != Vector3.zero)
                    {
                        // Shrapnel velocity is halfway between the projectile and the car's death
                        // velocity, scaled by 0.4. A projectile at (100,0,0) and a car at (0,0,20)
                        // give (50,0,10), then (20,0,4).
                        Vector3 shrapnelVel = Vector3.Lerp(recentHitInfo.velocity, rbDeathVel, 0.5f);
                        Explosion ex = go.GetComponent<Explosion>();
                        float scale = tf.localScale.x; // uniform scale
                        ex.init(ex.force, ex.playerForceCoef, ex.radius, ex.damageCoef, shrapnelVel*0.4f, scale);
                    }
                }

                // Each rigidbody inside the spawned explosion also inherits half the car's death
                // velocity.
                foreach (Rigidbody rb in go.transform.GetComponentsInChildren<Rigidbody>())
                {
                    rb.velocity += rbDeathVel * 0.5f;
                }
            }

            // Skipped for optimized cars. A blast object tagged BlastTire spawns above the wheel
            // whose index matches its position in blastObjs, so superWheels must be at least as
            // long. Other objects spawn at a random point within 2 units around one unit above the
            // death position.
            if (!optimized && blastObjs != null && blastObjs.Length > 0)
            {
                int i = 0;
                foreach (GameObject blastObj in blastObjs)
                {
                    Vector3 pos = (deathPos + Vector3.up + (UnityEngine.Random.onUnitSphere * 2));

                    if (blastObj.tag == "BlastTire")
                    {
                        pos = superWheels[i].transform.position + Vector3.up;
                    }

                    GameObject shrapnelGO = Instantiate(blastObj, pos, Quaternion.identity);

                    // Pushes each piece outward from the car center and in a random direction with
                    // the same magnitude, then adds the car's death velocity.
                    if (blastObjRndForce != 0)
                    {
                        shrapnelGO.GetComponent<Rigidbody>().AddForce((shrapnelGO.transform.position - transform.position).normalized * blastObjRndForce);
                        shrapnelGO.GetComponent<Rigidbody>().AddForce(UnityEngine.Random.onUnitSphere * blastObjRndForce);
                    }
                    shrapnelGO.GetComponent<Rigidbody>().velocity += rbDeathVel;

                    i++;
                }
            }
            
            // If the explosion killed the player while in the car, kill the player too.
            if(hasPlayer)
            {
                // The driver dies with the car. The soldier's health is set to 0 directly, and a
                // client allowed to exit is thrown out of the car.
                player.cSelfDestroy = 0f;

                if (player.soldier)
                {
                    if (player.soldier.health > 0)
                    {
                        // Direct call to update health here. 
                        player.soldier.updateHealth(0, InjuryCause.CarExplosion);
                    }

                    if(player.canExitCar && player.isClient)
                        player.soldier.driver.clientExitCar(true);

                    if (gun != null)
                        gun.reset();
                }
            }
            
            // Exploder.
            if (exploder && exploderObj)
            {
                // The shattered mesh is unparented and given back its original world scale. It is
                // placed at the death pose plus its saved offset and stored rotation, then tossed
                // upward by a third of the exploder force before shattering.
                exploderObj.SetActive(true);
                exploderObj.transform.parent = null;
                exploderObj.transform.localScale = exploderOrigWorldScale;
                exploderObj.transform.position = deathPos + exploderObjLocalPos;
                exploderObj.transform.rotation = deathRot;
                exploderObj.transform.Rotate(exploderMeshOrientation.eulerAngles);

                exploderObj.GetComponent<Rigidbody>().velocity = rbDeathVel + Vector3.up * exploder.Force/3;
                exploder.ExplodeObject(exploderObj);
            }
        }

        /// <summary>
        /// Revives and spreads teammates 8 units apart along the car's local x axis. With 3 players
        /// at the spot, indices 0, 1 and 2 move by -12, -4 and 4.
        /// </summary>
        public void beginNextSoccarRound()
        {
            revive();

            // Position team player along virtual halfway mark of field.
            int totalAtPos;
            int indAtPos = player.getTeamPositionIndex(out totalAtPos);
            float minDist = 8;
            float dist = ((-totalAtPos / 2f) + indAtPos) * minDist;
            tf.Translate( dist, 0, 0);

            // Face the goal.
            tf.LookAt(Vector3.zero + (Vector3.up * tf.position.y));
        }

        protected float freezeThrottle = 0;
        /// <summary>
        /// Refills turbo and clears throttle and water counters. A jet with an aircraft carrier
        /// respawns there: the local client lets the carrier set it up, and remote copies snap to
        /// its spawn transform. Everything else uses the best spawn point near where it died.
        /// </summary>
        protected override void revive()
        {
            base.revive();

            turboJuice = 100;

            throttle = 0;
            engineThrottle = 0;

            cOnWater = 0;
            isInLake = false;

            // First, see if there's an aircraft carrier:
            if(pentityType == PentityType.Jet && jetParams.aircraftCarrier)
            {
                if (player.isClient)
                {
                    jetParams.aircraftCarrier.init(this);
                }
                else
                {
                    // Remote players:
                    tf.position = jetParams.aircraftCarrier.spawnPosTF.position;
                    tf.rotation = jetParams.aircraftCarrier.spawnPosTF.rotation;
                }
            }
            else
            {
                gotoBestSpawnPoint(deathPos);
            }

            if (carSound)
                carSound.enabled = true;
        }

        /// <summary>
        /// Stops the car and moves it back one path point, never below index 1. With road-only
        /// resets on a map with water it walks further back. It stops at the eleventh consecutive
        /// point whose downward ray from 10 units up hits a road collider more than 1 unit above
        /// the water. A non-road hit restarts the count. The car is then placed 2 units above that
        /// point with its rotation.
        /// </summary>
        public void resetToTrack()
        {
            print("resetToTrack()");
            if (rb)
            {
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }

            if (isRaceBot)
            {
                botBrain.cStuckframes = 0;
            }

            // go back a little in case of bushes wall etc.
            curPathNum--;
            if (curPathNum < 1)
                curPathNum = 1;

            if(g.resetCarOnRoadOnly && g.worldHasWater)
            {
                int cPathsFromRoad = 0;
                // Caps the backward search at 999 points. Hitting index 1 also ends it.
                for (int i = 1; i < 1000; i++)
                {
                    curPathNum--;
                    if (curPathNum < 1)
                    {
                        curPathNum = 1;
                        break;
                    }
                    if(Physics.Raycast(g.paths.points[curPathNum].position + Vector3.up * 10, -Vector3.up, out RaycastHit hitInfo))
                    {
                        if(hitInfo.transform.name == "Collider_Road" || hitInfo.transform.name == "road")
                            if (hitInfo.point.y > g.waterY + 1)
                            {
                                cPathsFromRoad++;
                                if (cPathsFromRoad > 10)
                                    break;
                                else
                                    continue;
                            }
                        
                        cPathsFromRoad = 0;
                    }
                }
            }

            tf.position = g.paths.points[curPathNum].position + Vector3.up * 2;
            tf.rotation = g.paths.points[curPathNum].rotation;
        }

        /// <summary>
        /// Only cars driven by the local client process collisions. Damage zones on other entities
        /// are notified first. Jets on a runway, dead cars and collisions with other entities take
        /// no damage after that.
        /// </summary>
        private void OnCollisionEnter(Collision collision)
        {
            if (!hasPlayer) return;
            if (!player.isClient) return;

            GameObject go = collision.gameObject;
            PlayerEntity victimPE = go.GetComponent<PlayerEntity>();
            if (victimPE)
            {
                CarDmgZone dmgZone = collision.collider.gameObject.GetComponent<CarDmgZone>();
                if (dmgZone != null)
                {
                    dmgZone.OnCarCollisionEnter(collision, this);
                }
            }

            // Jets on the runway take no collision damage.
            if (pentityType == PentityType.Jet && jetParams.isOnRunway) return;

            // no damage once already destroyed
            if (health <= 0) return;
            // no collision damage from other entities

            if (victimPE != null) return;

            // calc damage:
            float fDamage = -(collision.relativeVelocity.magnitude * colliderDamageCoef / (wheelsOnGround * 2 + 1));
                                                                       
            if (collision.gameObject.layer == LayerMask.NameToLayer("Ground"))
            {
                fDamage *= 0.1f;                    // reduced damage from the ground
            }

            addHealth(fDamage, PlayerEntity.InjuryCause.Suicide);
        }

        /// <summary>
        /// Only the client tracks leaving cutting zones and gravity zones.
        /// </summary>
        void OnTriggerExit(Collider col)
        {
            if (player == null) return;

            if (player.isClient)
            {
                if (Game.playMode == PlayMode.Race && col.name == "AllowCutting")
                {
                    insideAllowCutting = false;
                }

                if(col.name == "GravZone")
                {
                    inGravZone = null;
                }
            }
        }

        /// <summary>
        /// Race zones apply to clients and bots. ResetCube counts as driving the wrong way. Later
        /// checks run for every driver: the bot-only road kills, the speed decal grants super turbo
        /// with a full tank, and the finish box counts a lap. Loop and gravity zones set flags.
        /// </summary>
        protected override void OnTriggerEnter(Collider col)
        {
            base.OnTriggerEnter(col);

            if (player == null) return;

            if (player.isClient || player.isBot)
            {
                if (Game.playMode == PlayMode.Race)
                {
                    if (col.name == "ResetCube")
                        wrongWay();
                    else if (col.name == "AllowCutting")
                        insideAllowCutting = true;
                }

                // Game play only:
                if (player.isClient && passengers.Count > 0 && col.name == "VictimEscapeZone")
                {
                    foreach (Player passenger in passengers)
                    {
                        passenger.GetComponent<Victim>().enterEscapeZone();
                        rb.mass -= passenger.curEntity.rb.mass;
                    }

                    // Reassigned after the loop for the same reason.
                    passengers = new List<Player>();
                }
            }

            if (col.name == "Collider_Road_Bot")
            {
                print("HIT Collider_Road_Bot !!!");
                addHealth(-100, PlayerEntity.InjuryCause.Suicide);
                return;
            }

            if (col.name == "Decal_Speed")
            {
                superTurboActive = true;
                turboJuice = 100;
                return;
            }

            if (col.name == "FinishBox")
            {
                // Only counts the lap once more than half the path points have been passed.
                if (cPathsMetCurLap > Paths.s.points.Count / 2)
                {
                    newLap();
                    return;
                }
            }
            // GameMode specific
            if (col.name == "CubeLoop_enter")
            {
                insideLoop = true;
            }
            else if (col.name == "CubeLoop_exit")
            {
                insideLoop = false;
            }
            // Planets
            else if (col.name == "GravZone")
            {
                inGravZone = col.transform;
            }
        }

        /// <summary>
        /// Resets path progress for the new lap and finishes the race once the lap count passes
        /// totalLaps. In a 3-lap race the client is told "Lap 2 of 3" and then "Final Lap!".
        /// Single-lap races show nothing.
        /// </summary>
        void newLap()
        {
            int maxLaps = GameManagerRace.s.totalLaps;
            curLap++;
            print(gameObject + ": newLap: " + curLap);
            cPathsMetCurLap = 0;
            curPathNum = 0;

            if(curLap > maxLaps)
            {
                finishLine();
                return;
            }

            if(player.isClient)
            {
                if(maxLaps > 1)
                {
                    if (curLap == maxLaps)
                        g.inform("Final Lap!");
                    else
                        g.inform("Lap " + (curLap) + " of " + maxLaps);
                }
            }
        }

        /// <summary>
        /// Stops the engine. A bot's finish is reported once through netcar and then marked done,
        /// so the rank is set by a single network call. The local client moves the game into
        /// FinishRace instead.
        /// </summary>
        public void finishLine()
        {
            print("finishLine()");
            turnOffEngine();

            if (!player.isClient)
            {
                if(isRaceBot && !player.botIsFinished)
                {
                    // this syncs the finish across servers if it is a botCar, so that
                    //  the finish place does has no conflicts
                    netcar.rankWonBot(player.photonID);
                    player.botIsFinished = true;
                }
            }
            else
            {
                StartCoroutine(g.setGameState(GameState.FinishRace));

                if (Game.isSinglePlayer)
                {
                    // store client
                    g.saveClientXP();
                }
                else
                {
                    print("IGNORING saveClientXP() .. is this really what we want to do here??");
                }
            }
        }

        /// <summary>
        /// When the nearest point changes, the bot goal is set ahead of the previous point. With
        /// 100 points, a lookahead of 5 and curPathNum 97, the goal 102 wraps to 2 in multi-lap
        /// races and clamps to 99 in single-lap ones.
        /// </summary>
        public void updatePathPos()
        {
            if (Game.s.paths == null)
            {
                return;
            }

            int numInPaths = Paths.s.points.Count;
            int i = getPathNum();

            if (curPathNum != i)
            {
                goalPathNum = curPathNum + GameManagerRace.s.numBotLookAheadPathPoints;

                if (goalPathNum >= numInPaths)
                {
                    if (GameManagerRace.s.totalLaps > 1)
                        goalPathNum -= numInPaths;
                    else
                        goalPathNum = numInPaths - 1;
                }

                if (i > curPathNum)
                {
                    cPathsMetCurLap++;
                    // Adds the points skipped by a forward jump on top of the single increment, so
                    // moving from point 4 to 7 adds 3 in all.
                    cPathsMetCurLap += (i - curPathNum - 1);       // this corrects for any path jumps.
                }
            }

            curPathNum = i;
        }

        /// <summary>
        /// Normally moves at most one point per call. It steps forward when the next point is
        /// closer than the current one, and back when the previous one is closer. At the last
        /// point, multi-lap races wrap to 0 and single-lap races stay put.
        /// </summary>
        int getPathNum()
        {
            if (dbMode)
                return 0;

            int i = curPathNum;

            if (i + 1 < Paths.s.points.Count)
            {
                if (insideAllowCutting)
                {
                    return getClosestNextPointNum(100);
                }
                else
                {
                    float distToCurPoint = Vector3.Distance(tf.position, Paths.s.points[i].position);
                    float distToNextPoint = Vector3.Distance(tf.position, Paths.s.points[i + 1].position);

                    // check for too far from track.  This kills off bad bots:
                    if (player.isClient && Game.chosenPhase!=Game.kPhaseFreeRoam && distToCurPoint > Game.maxDistToTrack)
                    {
                        print("Too Far From Track!  Wrong Way!   distToCurPoint:" + distToCurPoint + "    isPlayer=" + player.isClient);
                        wrongWay();
                    }

                    float distToLastPoint;
                    if (i >= 1)
                    {
                        distToLastPoint = Vector3.Distance(tf.position, Paths.s.points[i - 1].position);
                    }
                    else
                    {
                        // Point 0 has no previous point, so a huge distance stops the car from
                        // stepping below zero.
                        distToLastPoint = 999999;
                    }

                    if (distToCurPoint > distToNextPoint)
                    {
                        i++;
                    }
                    else if (distToCurPoint > distToLastPoint)
                    {
                        i--;

                        if (i < 0)
                        {
                            i = 0;
                        }
                    }
                }
            }
            else
            {
                if (GameManagerRace.s.totalLaps > 1)
                {
                    print("NEW LAP!");
                    i = 0;
                }
            }

            return i;
        }

        /// <summary>
        /// Scans at most numAhead points starting at curPathNum and never looks backward. If
        /// curPathNum is already past the end, it returns 0.
        /// </summary>
        int getClosestNextPointNum(int numAhead)
        {
            float closestPointDist = 999999;
            int closestPointInd = 0;

            for (int i = curPathNum; i < Paths.s.points.Count; i++)
            {
                float distToCurPoint = Vector3.Distance(tf.position, Paths.s.points[i].position);
                if (distToCurPoint < closestPointDist)
                {
                    closestPointInd = i;
                    closestPointDist = distToCurPoint;
                }

                numAhead--;
                if (numAhead <= 0)
                {
                    break;
                }
            }

            return closestPointInd;
        }

        /// <summary>
        /// Shows the warning only if it is not already the last message. The 100 damage is always
        /// applied.
        /// </summary>
        private void wrongWay()
        {
            if (player.isClient)
            {
                string wwayMsg = "WRONG WAY!";
                if (g.lastInformMsg != wwayMsg)
                {
                    g.inform(wwayMsg);
                }
            }
            addHealth(-100, PlayerEntity.InjuryCause.Suicide);
        }

        #region freezeLogic
        /// <summary>
        /// Saves the throttle to restore later, forces the tail lights on, stops any turbo, and
        /// zeroes input. stopFreezeMode restores only throttle, so steer stays 0 until the next
        /// input.
        /// </summary>
        public override void startFreezeMode()
        {
            base.startFreezeMode();

            freezeThrottle = throttle;

            if(tailLightL != null)
            {
                tailLightL.enabled = true;
                tailLightR.enabled = true;
            }

            if (turboActive)
            {
                carSound.stopTurbo();
                if (turboFX)
                    turboFX.SetActive(false);

                turboActive = false;
                superTurboActive = false;
            }

            pressingTurbo = false;

            throttle = 0;
            steer = 0;
        }

        public override void stopFreezeMode()
        {
            base.stopFreezeMode();
            throttle = freezeThrottle;
        }
        #endregion

        /// <summary>
        /// Runs each LateUpdate. A new roll needs more than one second since the last press and at
        /// least two grounded wheels; before the first roll, timePressedRoll is 0, so this means
        /// after game time 1. A right click with no steer or throttle becomes a normal jump instead
        /// of a roll.
        /// </summary>
        private void checkRollStatus()
        {
            timeSinceRoll = Time.time - timePressedRoll;
            if (!hasLandedSinceRoll)
                hasLandedSinceRoll = timeSinceRoll > 1 && !(wheelsOnGround < 2);
            if (!hasLandedSinceRoll)
                return;

            if (Input.GetMouseButtonDown(1) && player != null && player.isClient && player.cFreezeMode == (int)FreezeMode.None)
            {
                // only mess with jump logic if there is no directional input:
                if (steer == 0 && throttle == 0)
                {
                    if (jumpEnabled 
                            && player.cFreezeMode == (int)FreezeMode.None 
                            && cJumpLock==0 && 
                            (wheelsOnGround > 0
                            || isFloating)
                        )
                    {
                        jump(true);
                    }

                    return;
                }

                isStuntRolling = true;

                rollForwardDir = tf.forward;
                pressingRoll = true;
                hasLandedSinceRoll = false;
                reachedRollTorqueGoal = false;
                rolledAngle = 0;

                timePressedRoll = Time.time;
                rollAxis = Vector3.zero;
                rollDir = Vector3.zero;

                // minimal fix so that angularVelocity is reset before the OGRoll torque force...
                rb.angularVelocity = Vector3.zero;

                carSound.jump();

                #region new rollstunt code to avoid flipping car instantly
                // Steering picks a sideways roll and forward or back throttle picks a flip. Both
                // together keep the steer axis and aim the impulse diagonally. Steer and throttle
                // both positive gives (0.707,0,0.707), which the 1.15 factor makes about
                // (0.813,0,0.813).
                if(steer < 0)
                {
                    rollAxis = Vector3.forward;
                    rollDir = -Vector3.right;
                }
                else if(steer > 0)
                {
                    rollAxis = -Vector3.forward;
                    rollDir = Vector3.right;
                }

                if (throttle < 0)
                {
                    if(steer == 0)
                    {
                        rollAxis = -Vector3.right;
                        rollDir = -Vector3.forward;
                    }
                    else 
                    {
                        rollDir += -Vector3.forward;
                        rollDir = rollDir.normalized;
                    }
                }
                else if (throttle > 0)
                {
                    if (steer == 0)
                    {
                        rollAxis = Vector3.right;
                        rollDir = Vector3.forward;
                    }
                    else
                    {
                        rollDir += Vector3.forward;
                        rollDir = rollDir.normalized;
                    }
                }

                if (steer != 0)
                    rollDir *= 1.15f;
                #endregion
            }
        }

        private void LateUpdate()
        {
            if(rollStuntEnabled)
                checkRollStatus();
        }

        /// <summary>
        /// The first physics step after a press applies the launch impulse once. Later steps spin
        /// the transform by rollTorqueMag degrees per step while rolledAngle is below 330. With 8
        /// this takes 42 steps, about 336 degrees. The last step hands over to a real torque and
        /// starts a two-second finish.
        /// </summary>
        private void updateRollStunt()
        {
            if (player.cFreezeMode == (int)FreezeMode.None && pressingRoll)
            {
                if (rollDir.z != 0)
                {
                    // cancel velocity that opposes the roll direction
                    Vector3 localVel = tf.InverseTransformDirection(rb.velocity);
                    if (Mathf.Sign(localVel.z) != Mathf.Sign(rollDir.z))
                        localVel.z = 0;
                    if (Mathf.Sign(localVel.x) != Mathf.Sign(rollDir.x))
                        localVel.x = 0;
                    rb.velocity = tf.TransformDirection(localVel);
                }

                rb.AddRelativeForce(rollDir * rollForceMag, ForceMode.VelocityChange);
                pressingRoll = false;
                return;
            }

            // No stunt motion happens during the first second of game time.
            if (Time.time <= 1)
                return;

            if (!reachedRollTorqueGoal)
            {
                if (rolledAngle < 330)
                {
                    rolledAngle += rollTorqueMag;
                    tf.Rotate(rollAxis * rollTorqueMag, Space.Self);
                }
                else
                {
                    rb.AddRelativeTorque(rollAxis * rollTorqueMag, ForceMode.VelocityChange);
                    reachedRollTorqueGoal = true;
                    cFinishRoll = 2;
                }
            }
            else if (isStuntRolling)
            {
                // Finishing ends when two wheels touch down or the timer runs out. With no
                // steering, the heading eases back toward the pre-roll forward direction by
                // fixedDeltaTime*finishRollForce per step, which is 6% at 0.02 and 3.
                cFinishRoll -= Time.fixedDeltaTime;
                if (cFinishRoll <= 0 || wheelsOnGround >= 2)
                {
                    isStuntRolling = false;
                }
                else if (steer == 0)
                {
                    // ease back towards the heading the roll started with
                    Quaternion fromRot = tf.rotation;
                    tf.LookAt(tf.position + rollForwardDir);
                    Quaternion toRot = tf.rotation;
                    tf.rotation = Quaternion.Lerp(fromRot, toRot, Time.fixedDeltaTime * finishRollForce);
                }
            }
        }

        bool prevIsFloating = false;


        /// <summary>
        /// Frozen players get zero input. The local client reads input unless chat has focus. Chat
        /// focus keeps a jet's throttle but zeroes other vehicles' throttle. Tail lights, throttle
        /// juice cost and the turbo state machine then run for every kind of driver.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            if (player == null)
                return;
            
            if(!readClientInputs)
                return;
            
            if(player.cFreezeMode > (int)FreezeMode.None)
            {
                steer = 0;
                throttle = 0;
                engineThrottle = 0;
            }
            // CLIENT CONTROL 
            else if (player.isClient)
            {
                // Cleared every frame before input, so client turbo lasts only while the button or
                // condition holds.
                turboDesired = false;

                if (Input.anyKey)
                    player.timeOfLastActivity = Time.time;

                if (Game.s.isChatFocused)
                {
                    steer = 0;

                    if (pentityType != PentityType.Jet)
                        throttle = 0;

                    if (pressingJump)
                    {
                        pressingJump = false;
                        carSound.stopJump();
                    }
                }
                else
                {
                    // Braking may or may not be used by the tank car code..
                    if (steer != 0 || throttle != 0)
                        timeOfLastManeuver = Time.time;

                    // Non-tank brake input is 1 when the car has had no steer or throttle for 0.25
                    // s and is slower than brakeSpeed. It is also 1 when throttle points against a
                    // local forward speed beyond 1 unit/s.
                    if (!isTank)
                    {
                        brakeInput = 0;
                        if (Time.time - timeOfLastManeuver > 0.25f && curSpeed < brakeSpeed)
                        {
                            brakeInput = 1.0f;
                        }
                        else if (relativeVelocity.z < -1 && throttle > 0)
                        {
                            brakeInput = 1.0f;
                        }
                        else if (relativeVelocity.z > 1 && throttle < 0)
                        {
                            brakeInput = 1.0f;
                        }
                    }

                    // Q overrides the horizontal axis with a full left steer.
                    if (Input.GetKey(KeyCode.Q))
                        steer = -1;
                    else
                        steer = Input.GetAxisRaw("Horizontal");

                    // Jet throttle is integrated from the vertical axis and clamped to 0..1, so it
                    // holds its level. Other vehicles use the axis value directly, -1..1.
                    if (pentityType == PentityType.Jet)
                    {
                        float accelInput = Input.GetAxisRaw("Vertical");         // W or S
                        throttle += accelInput * jetParams.jetThrottleRate * Time.deltaTime;
                        throttle = Mathf.Clamp01(throttle);
                    }
                    else
                    {
                        float accelInput = Input.GetAxisRaw("Vertical");         // W or S
                        throttle = accelInput;
                    }
                    if (pentityType == PentityType.Car || pentityType == PentityType.Boat)
                    {
                        if (Input.GetButton("Jump") && jumpEnabled && player.cFreezeMode == (int)FreezeMode.None)
                        {
                            pressingJump = true;
                        }
                        else if (pressingJump)
                        {
                            pressingJump = false;
                            carSound.stopJump();
                        }
                    }

                    bool jumpTurboActive = false;
                    #region jumping code
                    // On the ground or water with no cooldown, a jump happens only if turbo juice
                    // remains. In the air, holding jump gives up to maxJumpFrames boosts. Each
                    // boost burns twice turboJuiceBurnRate times fixedDeltaTime.
                    if (jumpEnabled && player.cFreezeMode == (int)FreezeMode.None && pressingJump)
                    {
                        if (pentityType == PentityType.Car || pentityType == PentityType.Boat)
                        {
                            if (cJumpLock == 0
                                && (wheelsOnGround > 0 || isFloating))
                            {
                                if(turboJuice <= 0)
                                {
                                    carSound.stopTurbo();
                                    pressingJump = false;
                                }
                                else
                                {
                                    jump(true);
                                    jumpTurboActive = true;
                                }
                            }
                            else if (turboJuice > 0)
                            {
                                if (cJumpFrames++ < maxJumpFrames)
                                {
                                    jump(false);
                                    turboJuice -= Time.fixedDeltaTime * turboJuiceBurnRate * 2;
                                    if(turboJuice <= 0)
                                    { 
                                        carSound.stopTurbo();
                                    }
                                    jumpTurboActive = true;
                                }
                            }
                        }
                    }
                    #endregion

                    if (jumpTurboFX && jumpTurboFX.GetActive() != jumpTurboActive)
                        jumpTurboFX.SetActive(jumpTurboActive);
                }
            }

            if(tailLightL)
            {
                // Tail lights show while reversing, braking or with automatic brake input.
                bool lightsOn = throttle < 0 || isBraking || brakeInput > 0.0f;
                tailLightL.gameObject.SetActive(lightsOn);
                tailLightR.gameObject.SetActive(lightsOn);
            }
            
            if (!player.isBot && turboJuice > 0 && throttleJuiceCost > 0)
            {
                turboJuice -= Time.deltaTime * turboJuiceBurnRate * throttleJuiceCost * Mathf.Abs(throttle);
            }

            #region turbo code
            if (isAlive && turboEnabled)
            {
                // Who decides turbo: minions copy their minion state. The client uses the turbo
                // button, or for jets forward input or auto turbo on a runway. Remote copies use
                // muTurboActive.
                if (isMinion)
                {
                    turboDesired = minion.turboDesired;
                }
                else if (player.isClient)
                {
                    if (turboEnabled && !Game.s.isChatFocused)
                    {
                        if (pentityType == PentityType.Jet)
                        {
                            if (jetParams.autoTurboOnRunway && jetParams.isOnRunway)
                            {
                                turboDesired = true;
                            }
                            else if (Input.GetAxisRaw("Vertical") > 0)
                            {
                                turboDesired = true;
                            }
                        }
                        else
                        {
                            if (Input.GetButton("Turbo"))
                            {
                                turboDesired = true;
                            }
                        }
                    }
                }
                else if (player.isBot)
                {
                    // Bots use hysteresis. Turbo starts above 90 juice and continues, while
                    // already wanted, down to 10 juice as long as abs(steer) stays under 0.05.
                    // Leaving either range turns it off until juice is back above 90.
                    if (botTurboAlwaysOn)
                    {
                        turboDesired = true;
                    }
                    else if (pentityType == PentityType.Jet || wheelsOnGround >= 2)
                    {
                        if (turboJuice > 90 || turboDesired)
                        {
                            if (turboJuice > 10 && Mathf.Abs(steer) < 0.05f)
                            {
                                turboDesired = true;
                            }
                            else
                            {
                                turboDesired = false;
                            }
                        }
                        else
                        {
                            turboDesired = false;
                        }
                    }
                }
                else
                {
                    turboDesired = muTurboActive;
                }

                if (superTurboActive)
                {
                    turboDesired = true;
                }

                // Realign car after turbo toggling (don't nerf it)
                if (turboDesired && turboDesired != prevTurboState && Time.time - timeOfLastTurboOn < 0.2f)
                {
                    rb.velocity *= 0.95f;
                }

                if (turboDesired) timeOfLastTurboOn = Time.time;
                prevTurboState = turboDesired;

                #region turbo logic
                // An active turbo burns turboJuiceBurnRate per second, doubled under super turbo.
                // Super turbo ends below 20 juice. Turning on needs more than 20 and charges
                // startTurboCost times the burn rate at once, clamped at 0.
                if (turboDesired)
                {
                    if (turboJuice > 0)
                    {
                        if (turboActive)
                        {
                            // burn more turbo juice for super turbo
                            turboJuice -= Time.deltaTime * turboJuiceBurnRate;
                            if (superTurboActive)
                            {
                                turboJuice -= Time.deltaTime * turboJuiceBurnRate;
                            }
                        }

                        if (superTurboActive && turboJuice < 20)
                        {
                            superTurboActive = false;
                        }

                        if (turboJuice < 0)
                        {
                            turboJuice = 0;

                            if (turboActive)
                            {
                                carSound.stopTurbo();
                            }
                        }
                    }

                    if (!turboActive && turboJuice > 20)
                    {
                        carSound.startTurbo();
                        pressingTurbo = true;

                        turboActive = true;
                        turboJuice -= turboJuiceBurnRate * startTurboCost;
                        if (turboJuice < 0)
                        {
                            turboJuice = 0;
                        }
                    }

                    pressingTurbo = true;
                }
                else
                {
                    if (pressingTurbo && turboActive)
                    {
                        carSound.stopTurbo();
                    }

                    turboActive = false;
                    superTurboActive = false;
                }

                // Juice refills only while turbo is off, at separate rates for bots and everyone
                // else.
                if (!turboActive && turboJuice < 100)
                {
                    if (player.isBot)
                    {
                        turboJuice += Time.deltaTime * turboJuiceRechargeRateBot;
                    }
                    else
                    {
                        turboJuice += Time.deltaTime * turboJuiceRechargeRate;
                    }
                }

                if (turboJuice <= 0)
                {
                    turboActive = false;
                    superTurboActive = false;
                }
                #endregion

                // Ground vehicles are forced to full throttle while turbo is on. Jets keep their
                // own throttle level.
                if (pentityType != PentityType.Jet && turboActive)
                {
                    throttle = 1.0f;
                }
                
                if (turboFX)
                    turboFX.SetActive(turboActive);
            }
            #endregion

            if (turboActive)
            {
                turboJuicePressedTime += Time.deltaTime;
            }
            else
            {
                turboJuicePressedTime = 0;
            }
        }

        bool turboDesired = false;
        public float brakeInput = 0;

        /// <summary>
        /// Sets brake torque on every wheel by priority. Coasting above 1 unit/s with no throttle
        /// or brake gets a third of brakeTorque, which is about 1666.7 at 5000. Steering or
        /// reversing from near rest gets none. Brake input while not reversing scales brakeTorque.
        /// A small hold of 10 applies when idle.
        /// </summary>
        void Braking()
        {
            isBraking = false;

            // isBraking means reverse throttle while the car is still moving forward or stopped.
            if (throttle < 0 && relativeVelocity.z >= 0)
            {
                isBraking = true;
            }

            float fwdVel = relativeVelocity.z;

            bool decelerating = (throttle < 0 && fwdVel < 0.1f);
            bool goingReverse = throttle < 0;
            for (int i = 0; i < superWheels.Length; i++)
            {
                WheelCollider wheelCol = superWheels[i].wheelCol;
                if (Mathf.Abs(fwdVel) > 1f && throttle==0 && brakeInput == 0)
                {
                    wheelCol.brakeTorque = brakeTorque/3;
                }
                else if (decelerating || steer != 0)
                {
                    wheelCol.brakeTorque = 0;
                }
                else if (brakeInput > 0.1f && !goingReverse)
                {
                    wheelCol.brakeTorque = brakeTorque * brakeInput;
                }
                else if (brakeInput > 0.1f & goingReverse)
                {
                    wheelCol.brakeTorque = 0;
                }
                else if (throttle < 0.1f && Mathf.Abs(steer) < 0.1f)
                {
                    wheelCol.brakeTorque = 10;
                }
                else
                {
                    wheelCol.brakeTorque = 0;
                }
            }
        }

        public override void assignTeam(string newTeamName)
        {
            base.assignTeam(newTeamName);

            // Jets pass the team to their parameters only for the exact strings "blue" and "red".
            if (pentityType == PentityType.Jet)
            {
                if (newTeamName == "blue")
                {
                    jetParams.assignTeam(TeamName.Blue);
                }
                else if (newTeamName == "red")
                {
                    jetParams.assignTeam(TeamName.Red);
                }
            }
        }

        Vector3 prevWakeSegPos = Vector3.zero;

        /// <summary>
        /// Skips everything with no driver, while frozen or when dead. Local velocity, speed stats
        /// and continuous collision detection are updated first. Continuous detection applies only
        /// while airborne and falling faster than 20 or moving faster than 80.
        /// </summary>
        private void FixedUpdate()
        {
            base.FixedUpdate();

            if (!hasPlayer) return;

            if (player.cFreezeMode > (int)FreezeMode.None)
                return;

            if (!isAlive) return;

            cFramesSinceCol++;

            relativeVelocity = tf.InverseTransformDirection(rb.velocity);
            curVelMag = relativeVelocity.magnitude;

            curSpeed = curVelMag;
            if (curSpeed > recordSpeed)
            {
                recordSpeed = curSpeed;
            }

            // Forward speed as a fraction of 50, so 25 units/s gives 0.5.
            curSpeedFactor = Mathf.Abs(relativeVelocity.z / 50);

            if (!isVehicle)
                return;

            rb.collisionDetectionMode = ((rb.velocity.y < -20 || curVelMag > 80) && wheelsOnGround == 0) ? CollisionDetectionMode.Continuous : CollisionDetectionMode.Discrete;

            if (g.gameState == GameState.Racing)
            {
                updatePathPos();
            }

            if(!isTank)
                Braking();

            bool isJet = (pentityType == PentityType.Jet);

            //Stick to ground code
            int groundLayer = 1 << LayerMask.NameToLayer("Ground");
            // Recovers a non-jet that is airborne with no ground below it. A ray from 450 units up
            // looks down 500 units. If it finds ground more than 2 units above the car, the car is
            // lifted to 2 units above that hit.
            if (!isJet && wheelsOnGround == 0)
            {
                float botRaycastLength = 500;
                if (!Physics.Raycast(new Ray(tf.position + Vector3.up * 2, Vector3.down), 10000, groundLayer)
                    && Physics.Raycast(new Ray(tf.position + Vector3.up * (botRaycastLength*0.9f), Vector3.down), out RaycastHit hit, botRaycastLength, groundLayer)) 
                {
                    if (hit.point.y > tf.position.y + 2)
                        tf.position = tf.position.newY(hit.point.y + 2);
                }
            }

            if (rollStuntEnabled)
            {
                updateRollStunt();
            }

            #region player altitude and stick to ground code

            // Only while not jumping, not in the scripted roll, and driven by the local client. A
            // grounded car within 3 units of the surface that moves upward locally is pushed down
            // by stickToGroundMag*speed*0.01, for example 0.001*40*0.01 = 0.0004. The hit also
            // sets altitude.
            if (!isJumping && (stickToGroundMag > 0 || isJet) && player.isClient && reachedRollTorqueGoal)
            {
                // detect ground from RIGIDBODY position, otherwise sphere never detects ground
                float raycastLength = isJet ? 10000 : 10;
                Vector3 direction = isJet ? Vector3.down : -tf.up;
                if (Physics.Raycast(new Ray(tf.position, direction), out RaycastHit hit, raycastLength, groundLayer))
                {
                    if(stickToGroundMag > 0)
                    {
                        if ((!isJet || hit.distance <= 10) && (tf.position - hit.point).sqrMagnitude < 3*3 && relativeVelocity.y > 0)
                        {
                            rb.AddRelativeForce(Vector3.down * stickToGroundMag * curVelMag * 0.01f, ForceMode.VelocityChange);
                        }
                    }

                    altitude = tf.position.y - hit.point.y;
                }
                else if (isJet)
                {
                    addHealth(-100, PlayerEntity.InjuryCause.Suicide);
                    print("Exploded Underground!");
                }
            }

            if (player.isClient)
            {
                CanvasGame.s.UpdateAltitude(tf.position.y);
            }
            #endregion

            #region new water logic
            if (g.hasPlanet)
            {
                underwaterDepth = Game.s.waterY + floatOffsetY - distToPlanet;
            }
            else
            {
                underwaterDepth = Game.s.waterY + floatOffsetY - tf.position.y;
            }

            // Above water or in an underwater tunnel the car is dry, its counter resets, and
            // isFloating turns off.
            if (insideUnderwaterTunnel || underwaterDepth <= 0)
            {
                cOnWater = 0;

                isFloating = false;
            }
            else
            {
                cOnWater++;

                isFloating = hasFloatTires;

                if (cOnWater == 1)
                {
                    // just entered water

                    // splash if velocity is fast
                    if((!g.hasPlanet && rb.velocity.y < -5f) || (g.hasPlanet && g.planet.tf.InverseTransformVector(rb.velocity).y < -5f))
                    {
                        carSound.splash();
                        if (fx_splash)
                            Instantiate(fx_splash, tf.position, Quaternion.identity);
                    }
                }

                Vector3 adjVel = rb.velocity;
                adjVel *= waterFrict;
                adjVel.y *= waterFrict;
                try
                {
                    rb.velocity = adjVel;
                } catch
                {
                    print("OOPS! Physics went bonkers!  Reseting!");
                    rb.velocity = Vector3.zero;
                }
                rb.angularVelocity *= waterFrict;

                if (isAlive)
                {
                    if (waterDmg > 0)
                    {
                        if (player.isClient || player.isBot)
                        {
                            addHealth(-waterDmg * (curVelMag + 2) * Time.fixedDeltaTime, PlayerEntity.InjuryCause.Suicide);
                            if (health <= 0)
                            {
                                player.selfDestruct("Drowned!");
                            }
                        }
                    }
                }
            }

            // Floating cars push along their flattened forward vector. Below the line they also
            // damp vertical speed, tilt with speed and yaw rate, and get a buoyancy force of
            // depth*mass*40 along planet up. They then spring toward level by
            // waterUprightSpringCoef.
            if (isFloating && cOnWater > 0)
            {
                rb.AddForce(tf.forward.ClampY0() * throttle * throttleCoef * rb.mass * 30);

                if (underwaterDepth>0)
                {
                    rb.velocity = rb.velocity.newY(rb.velocity.y * waterDampY);

                    tf.Rotate(-Vector3.right * relativeVelocity.magnitude * waterBankingX);
                    tf.Rotate(-Vector3.forward * relativeVelocity.ClampY0().magnitude * rb.angularVelocity.y * waterBankingZ);

                    rb.AddForce(localPlanetUp * (underwaterDepth * rb.mass * 40));

                    Quaternion oldRot = tf.rotation;
                    Vector3 lookAtVec = tf.position + tf.forward;
                    lookAtVec.y = tf.position.y;
                    tf.LookAt(lookAtVec, localPlanetUp);
                    tf.rotation = Quaternion.Slerp(oldRot, tf.rotation, waterUprightSpringCoef);

                    // Spin damping is scaled by depth, and yaw is kept so steering still works.
                    // Depth 2 with waterDepthAngDamp 0.1 keeps 80% of pitch and roll rate.
                    float prevAngularY = rb.angularVelocity.y;
                    rb.angularVelocity *= (1-Mathf.Clamp01(underwaterDepth * waterDepthAngDamp));       // dampen spin underwater
                    rb.angularVelocity = rb.angularVelocity.newY(prevAngularY);
                }
            }

            // In a lake above the water plane, the counter is reset to 0 and bumped back to 1
            // every step. Later cOnWater > 0 checks in this step therefore still treat the car as
            // wet.
            if(isInLake)
            {
                cOnWater++;
            }
            #endregion

            #region scale with distance
            if (scaleWithDist && !player.isClient)
            {
                // Remote cars are scaled uniformly by their distance to the camera.
                float scale = GameData.s.settings.getWarpedScale(distToCam, overrideScaleWithDistCoef, overrideScaleWithDistMaxCoef);
                tf.localScale = new Vector3(scale, scale, scale);
            }
            #endregion

            #region car jet logic
            if (pentityType == PentityType.Jet)
            {
                if (isAlive)
                {
                    calculateJetForces();

                    if (player.isClient)
                    {
                        // While on the runway the jet is held at full throttle and its rotation is
                        // remembered. If it is more than 1300 units from its carrier, the runway
                        // flag is cleared.
                        if (jetParams.isOnRunway)
                        {
                            throttle = 1;

                            // used for deciding how to pitch the plane back down when releasing from carrier
                            jetParams.timeSinceRunway = 0;
                            jetParams.exitRunwayRot = tf.localRotation;

                            // recover from server error
                            if (Vector3.Distance(tf.position, jetParams.aircraftCarrier.transform.position) > 1300)
                            {
                                jetParams.isOnRunway = false;
                                print("WARNING: Player is faraway from its runway, yet still thinks we are on runway! (FIXING)");
                            }
                        }
                        else
                        {
                            jetParams.timeSinceRunway += Time.fixedDeltaTime;
                            float releaseCoef = 1.2f;

                            // return to nicely pitched launch when releasing from carrier
                            if (jetParams.timeSinceRunway < releaseCoef)
                            {
                                // For 1.2 s after leaving the runway, rotation blends from the
                                // exit rotation back to the current one. Vertical speed ramps up
                                // from 0, so at 0.6 s it is half its raw value.
                                tf.localRotation = Quaternion.Lerp(jetParams.exitRunwayRot, tf.localRotation, jetParams.timeSinceRunway / releaseCoef);
                                rb.velocity = new Vector3(rb.velocity.x, Mathf.Lerp(0, rb.velocity.y, jetParams.timeSinceRunway / releaseCoef), rb.velocity.z);
                            }
                        }
                    }

                    if (player.isClient || player.isBot)
                    {
                        Ray ray = new Ray(tf.position, tf.forward);

                        Vector2 mousePos = Input.mousePosition;
                        Vector2 jetCamOffset = Vector2.zero;
                        Vector3 lookAtTarget;
                        if(player.isClient)
                        {
                            if(jetParams.isOnRunway)
                            {
                                // On the runway the aim point is fixed at 60% of screen height,
                                // which is 54 px above center and pitches the nose up.
                                mousePos = new Vector2(Screen.width / 2f, Screen.height * 0.6f);
                            } else if (PauseMenuPanel.s.isVisible)
                            {
                                mousePos = new Vector2(Screen.width / 2f, Screen.height / 2f);
                            }
                            // The cursor is clamped to the screen and mapped to -0.5..0.5 per
                            // axis, then to pixel offsets of up to ±480 and ±270. A cursor at
                            // three quarters of the width aims 240 px right of center.
                            float limitXPos = Mathf.Clamp(mousePos.x, 0, Screen.width) / Screen.width - 0.5f;
                            float limitYPos = Mathf.Clamp(mousePos.y, 0, Screen.height) / Screen.height - 0.5f;

                            // camera positioning while cursor is hidden - adjustments as placeholders.
                            if (PauseMenuPanel.s.isVisible && !CarCam.s.viewModeCockpit) 
                            {
                                limitYPos = 0.02f;
                            }

                            jetCamOffset.x = 960 * limitXPos;
                            jetCamOffset.y = 540 * limitYPos;

                            ray = g.cam.ScreenPointToRay(g.screenCenter + jetCamOffset);

                            lookAtTarget = ray.GetPoint(1000);
                        } else
                        {
                            // Bots use the brain's steer vector as the offset. They aim partway
                            // from 100 units ahead toward the bot target at lerpToBotTargetRate
                            // per second.
                            jetCamOffset = botBrain.getSteerVector();

                            lookAtTarget = Vector3.Lerp(tf.position + tf.forward * 100, botBrain.botTargetPos, Time.fixedDeltaTime * botBrain.lerpToBotTargetRate);
                        }

                        Quaternion targetRotation = Quaternion.LookRotation(lookAtTarget - tf.position, localPlanetUp);

                        bank = 0;
                        // Bank is only applied in the air. It comes from the horizontal offset
                        // times sensitivity, clamped to bankingClamp.x.
                        if (wheelsOnGround == 0)
                        {
                            // are we in the air?
                            bank = -jetCamOffset.x * jetParams.mouseSensitivity.x;
                            bank = Mathf.Clamp(bank, -jetParams.bankingClamp.x, jetParams.bankingClamp.x);
                        }

                        // controlled along with mouse position because its a double leaver
                        float pitch = Mathf.Clamp(-jetCamOffset.y * jetParams.mouseSensitivity.y
                            , -jetParams.bankingClamp.y
                            , jetParams.bankingClamp.y);

                        targetRotation.eulerAngles = new Vector3(pitch, targetRotation.eulerAngles.y, targetRotation.eulerAngles.z);

                        #region jet rotation logic
                        float applyRotSpeed = jetParams.jetRotSpeed;

                        // factor in underwater traversal:
                        if (cOnWater > 0)
                        {
                            applyRotSpeed *= jetParams.underwaterSteerFrict;
                            bank *= jetParams.underwaterSteerFrict;
                            rb.velocity *= jetParams.underwaterFrict;
                        }

                        // dampen turning when moving fast
                        float planeVelMag = mgExtensions.ClampY0(rb.velocity).magnitude;
                        if (planeVelMag > 0)
                            applyRotSpeed -= planeVelMag * 0.0001f * jetParams.rotSpeedToVelCoef;

                        // pin the minimum adjusted turn speed
                        if (applyRotSpeed < 0.2f)
                            applyRotSpeed = 0.2f;

                        if (gun && gun.isPanning)
                        {
                            // tweaking of player controls when panning:
                            if (CarCam.s.viewModeCockpit)
                            {
                                tf.Rotate(-jetCamOffset.y * applyRotSpeed * 0.18f * Time.fixedDeltaTime, 0, 0);
                                tf.Rotate(0, 0, -jetCamOffset.x * applyRotSpeed * 0.12f * Time.fixedDeltaTime);
                            }
                            else
                            {
                                // only for exterior cam instantly push the pitch down during panning so its easier to see things on the ground.
                                targetRotation = new Quaternion() { x = Mathf.Clamp(targetRotation.x, -0.3f, 0.2f), y = targetRotation.y, z = targetRotation.z, w = targetRotation.w };

                                tf.localRotation = Quaternion.Lerp(tf.rotation, targetRotation, jetParams.jetRotSpeed * Time.fixedDeltaTime);
                            }
                        }
                        else
                        {
                            // Rotate with speed taken into account
                            tf.localRotation = Quaternion.Lerp(tf.rotation, targetRotation, applyRotSpeed * Time.fixedDeltaTime);

                            // Client side to allow for better synchronization
                            if (bank != 0)
                            {
                                // Bank rolls the jet around its forward axis. It also pitches the
                                // nose down by the bank's absolute size, whichever way it banks.
                                tf.RotateAround(tf.position, tf.forward, bank * jetParams.jetBankZCoef * applyRotSpeed);
                                tf.RotateAround(tf.position, tf.right, -Mathf.Abs(bank * jetParams.jetBankXCoef * applyRotSpeed));
                            }
                        }
                        #endregion
                    }

                    // Updated during FixedUpdate calculations
                    wheelsOnGround = 0;
                    foreach (SuperWheel wheel in superWheels)
                    {
                        if (wheel.isGrounded)
                            wheelsOnGround++;
                    }
                }
            }
            #endregion

            // Updated on every physics movement -- whenever car is on ground
            isOnGround = false;
            touchingTerrain = false;
            int _wheelsOnGround = 0;
            if (superWheels != null)
            {
                foreach (SuperWheel wheel in superWheels)
                {
                    if (wheel.onGround)
                    {
                        isOnGround = true;
                        _wheelsOnGround++;
                    }

                    if (wheel.touchingTerrain)
                    {
                        touchingTerrain = true;
                    }
                }
            }

            if (isOnGround && g.isSlowerOffroad)
            {
                // Offroad slowing is applied once per grounded wheel. A coefficient of 0.99 with
                // four wheels keeps 0.99^4 ≈ 0.961 of horizontal speed per step.
                for (int i = 1; i <= _wheelsOnGround; i++)
                    rb.velocity = new Vector3(rb.velocity.x * g.slowerOffroadCoef, rb.velocity.y, rb.velocity.z * g.slowerOffroadCoef);
            }

            if (isOnGround)
            {
                cFramesTouchingGround++;
            } else
            {
                cFramesTouchingGround = 0;
            }

            // Landing cooldown:
            if (touchingTerrain && cFramesTouchingGround < minFramesTouchGrndBeforeJump)
            {
                cJumpLock = 0.1f;
            }

            if (cJumpLock > 0)
            {
                cJumpLock -= Time.fixedDeltaTime;
            }

            if (cJumpLock <= 0)
            {
                cJumpLock = 0;
                isJumping = false;
            }

            #region steering logic
            // Steering is skipped during the scripted roll spin. A grounded car steers with torque
            // scaled by mass. An airborne car uses a small torque. With no steer input, yaw is
            // damped.
            if (reachedRollTorqueGoal)
            {
                if (steer != 0)
                {
                    if (wheelsOnGround > 0)
                    {
                        if (wheelSteeringEnabled)
                        {
                            // Manual solution to wheelsLag for wheel colliders:
                            if (Mathf.Abs(throttle) < minSteerThrottle)
                            {
                                throttle = Mathf.Sign(throttle) * minSteerThrottle;
                            }

                            float steerTorque = steer * rb.mass * steerCoef;
                            float torqueCoef = 1;

                            // water friction
                            if (cOnWater > 0)
                            {
                                torqueCoef *= waterFrict;
                            }

                            // slow our steering if we are moving fast -- normalizing the steering
                            torqueCoef -= Mathf.Abs(relativeVelocity.z) * 0.0001f * rotSpeedToVelCoef;
                            if (torqueCoef < 0.1f)
                            {
                                torqueCoef = 0.1f;
                            }

                            rb.AddRelativeTorque(0.0f, steerTorque * torqueCoef, 0.0f);
                        }

                        // add down force based on how fast you are turning
                        rb.AddForce(-tf.up * rb.mass * Mathf.Abs(tf.InverseTransformDirection(rb.angularVelocity).y) * xtraDownForceOnSteer);
                    }
                    else
                    {
                        rb.AddRelativeTorque(0.0f, steer * airSteerCoef, 0.0f, airSteerForceMode);
                    }
                }
                else
                {
                    Vector3 angularVelocity = tf.InverseTransformDirection(rb.angularVelocity);
                    angularVelocity.y *= steerDampCoef;

                    rb.angularVelocity = transform.TransformDirection(angularVelocity);
                }
            }
            #endregion

            #region throttle + turbo
            // ==== DETERMINE THE ENGINE Throttle ==================================
            if (pentityType == PentityType.Jet && applyForces)
            {
                if (throttle != 0)
                {
                    Vector3 throttleForce = tf.forward * rb.mass * throttle * throttleCoef;

                    rb.AddForce(throttleForce);
                }
            }
            else
            {
                // player should not be allowed to make large 180 turns: :P
                if (wheelsOnGround > 0)
                {
                    if (relativeVelocity.z > 0 && engineThrottle < 0f)
                    {
                        engineThrottle *= 0.9f;
                        if (applyForces)
                        {
                            rb.velocity *= 0.95f;
                        }
                    }
                    else if (relativeVelocity.z < 0 && engineThrottle > 0f)
                    {
                        engineThrottle *= 0.9f;
                        if (applyForces)
                        {
                            rb.velocity *= 0.95f;
                        }
                    }
                }
                
                // engineThrottle is a leaky integrator. Full throttle with coef 1 settles near
                // 0.97/0.03 ≈ 32.3, and input of 0 decays it by 3% per step.
                engineThrottle += throttle * throttleCoef;
                engineThrottle *= 0.97f;
            }

            // == TURBO ==

            if (turboActive)
            {
                if (pentityType != PentityType.Jet)
                {
                    engineThrottle += throttle * turboThrottleCoef;

                    if (superTurboActive)
                    {
                        engineThrottle += throttle * g.superTurboCoef;
                    }
                }

                // Airborne turbo pushes along the nose. Ground vehicles scale the push by
                // juice/50, so 100 juice doubles it and 25 halves it. Jets scale it by 1 plus the
                // capped time turbo has been held times turboJuicePressedBenefit.
                if(isTank || applyForces)
                {
                    if(wheelsOnGround == 0)
                    {
                        Vector3 turboPushForce = tf.forward * rb.mass * turboThrottleCoef * airTurboCoef;

                        if (pentityType != PentityType.Jet)
                        {
                            turboPushForce *= turboJuice / 50;
                        }
                        else
                        {
                            turboPushForce *= 1 + Mathf.Clamp(turboJuicePressedTime, 0, turboJuicePressedTimeCap) * turboJuicePressedBenefit;
                        }

                        // add force at offset:
                        if (turboForcePosOffset == Vector3.zero)
                        {
                            rb.AddForce(turboPushForce);
                        }
                        else
                        {
                            rb.AddForceAtPosition(turboPushForce, centerOfMass.tf.position + turboForcePosOffset);
                        }

                        // While turbo pushes in the air, spin is damped and upward speed is
                        // multiplied by upwardTurboAirFrict, which can reduce lift from gravity's
                        // drag.
                        rb.angularVelocity *= airAngFrictWhileTurbo;

                        // apply less gravity to the user while turbo is active if we are moving upwards
                        if (rb.velocity.y > 0)
                            rb.velocity = rb.velocity.newY(rb.velocity.y * upwardTurboAirFrict);
                    }
                }
            }
            #endregion

            #region push upright if flipped
            // Applies only on flat worlds and outside the roll spin. A car with no grounded wheels
            // is slerped toward a level heading. Forward stiffness is lowered with forward speed
            // and clamped to 0..1.
            if(pushUprightIfFlipped && reachedRollTorqueGoal)
            {
                Quaternion oldRot = tf.rotation;
                if (!g.hasPlanet)
                {
                    if (wheelsOnGround < 4)
                    {
                        if (wheelsOnGround == 0)
                        {
                            // push upright if flip'd in air
                            Vector3 lookAtVec = tf.position + tf.forward;
                            lookAtVec.y = tf.position.y;
                            tf.LookAt(lookAtVec, localPlanetUp);
                            tf.rotation = Quaternion.Slerp(oldRot, tf.rotation, airUprightSpringCoef);
                        }
                    }

                    // adjust stiffness
                    if (maxForwardStiffness > 0)
                    {
                        frictCurve.stiffness = Mathf.Clamp01(maxForwardStiffness -
                            (relativeVelocity.z * forwardStiffnessVelRatio));
                    }
                }
            }
            #endregion

            // ==== SIDEWAYS GRIP ==================================================
            if (wheelsOnGround > 0 && useSidewaysGrip)
            {
                // Slip is wheelSlipCoef divided by squared speed, so grip is strongest when slow.
                // At coef 1 and 0.5 units/s slip is 4, and sideways speed is zeroed. At 10 units/s
                // with coef 0.25, sideways speed keeps 99.75%.
                Vector3 velocityFromRel = tf.InverseTransformVector(rb.velocity);
                float slipValue = wheelSlipCoef / velocityFromRel.sqrMagnitude;

                if (slipValue > 1f)
                {
                    velocityFromRel.x = 0;
                }
                else
                {
                    velocityFromRel.x *= 1 - slipValue * sidewaysGripCoef;
                }

                rb.velocity = tf.TransformVector(velocityFromRel);
            }

            // && binds tighter than ||, so this is entering water or landing from a fully airborne
            // state.
            if (isFloating && !prevIsFloating || wheelsOnGround > 0 && prevWheelsOnGround == 0)
            {
                timeOfLastLanding = Time.time;
            }

            prevIsFloating = isFloating;
            prevWheelsOnGround = wheelsOnGround;
        }

        /// <summary>
        /// Does nothing on a frictionless planet. On a runway the jet has no vertical speed and
        /// airFrict on horizontal speed. In flight the velocity bends toward the nose, lift is
        /// added, sideways and forward speed get friction, and a spring pulls the jet down above
        /// the height limit.
        /// </summary>
        private void calculateJetForces()
        {
            if (g.hasPlanet && g.planet.playerFrict == 0)
                return;

            if(!player.isClient)
            {
                if (jetParams.isOnRunway)
                    print(netID + " isOnRunway!");
            }

            if (jetParams.isOnRunway)
            {
                // on runway, yeah?
                rb.velocity = new Vector3(rb.velocity.x, 0, rb.velocity.z) * airFrict;
                return;
            }

            Vector3 jetSpeed = tf.InverseTransformDirection(rb.velocity);

            float aerodynamics = Mathf.Max(0, jetSpeed.z);
            if (aerodynamics > 0)
            {
                // Velocity bends toward the nose by the squared alignment times speed times
                // aerodynamicEffect per second. Aligned flight at 100 units/s with 0.01 and a 0.02
                // s step bends it 2% per step. Lerp caps the amount at 1.
                float planeDot = Vector3.Dot(transform.forward, rb.velocity.normalized);
                planeDot *= planeDot;
                float planePower = jetParams.aerodynamicEffect;

                if (g.hasPlanet)
                    planePower *= g.planet.playerFrict;

                rb.velocity = Vector3.Lerp(rb.velocity, transform.forward * aerodynamics, planeDot * aerodynamics * planePower * Time.fixedDeltaTime);
            }

            // jetSpeed.z is the forward speed, then jets tilt upwards to give lift
            Vector3 liftVec = jetSpeed.z * tf.forward;
            // extra lift when moving slower?
            if (wheelsOnGround > 0 || cOnWater > 0)
            {
                liftVec.y += jetSpeed.z * jetParams.groundedLiftCoef;
            }

            if (g.planet)
                liftVec *= g.planet.playerFrict;
            rb.AddForce(liftVec * jetParams.jetLiftCoef);

            Vector3 adjJetSpeed = tf.InverseTransformVector(rb.velocity);

            adjJetSpeed.x *= airFrict;
            adjJetSpeed.z *= airFrict;

            rb.velocity = tf.TransformVector(adjJetSpeed);

            if (GameData.s.settings.jetHeightLimit > 0 && rb.position.y > GameData.s.settings.jetHeightLimit)
            {
                // Above jetHeightLimit, the downward force is proportional to the overshoot times
                // mass: 10 units too high gives 10*mass.
                rb.AddForce(-Vector3.up * (rb.position.y - GameData.s.settings.jetHeightLimit) * rb.mass);
            }
        }
    }
}
