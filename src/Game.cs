/*
 * Runs one session of a track-laying train game: a state machine over e_gameState plus the
 * per-frame simulation that runs while Playing. _Start and _Update are not Unity message names, so
 * they run only when another object calls them, and _Start must come after Awake has cached the
 * sibling components. While Playing, _Update moves the buffer along the track end, lays a piece in
 * the current or wanted direction, streams ground chunks ahead and trims them behind, updates the
 * train, and turns the furthest buffer z into the score. SetGameState hides the old screen, shows
 * the new one and sets Time.timeScale. SetNextGameState only records a target and starts an exit
 * timer, which SwitchToNextState later applies. Loading runs its own sub-state machine: it picks a
 * start ground type, waits for ground loading, builds the opening layout, and benchmarks quality
 * settings once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using SmartLocalization;

public class Game : MonoBehaviour
{
	// Make Game act as a singleton. No need to tweak the Game Manager object in the Inspector for each scene.
	private static Game _instance = null;
	/// <summary>
	/// Finds the component on the scene object named "Game Manager" on first use and caches it. A
	/// destroyed Unity object compares equal to null, so after a scene change the next call looks
	/// it up again instead of returning the dead one.
	/// </summary>
	public static Game GetInstance()
	{
		if(_instance == null)
		{
			_instance = GameObject.Find("Game Manager").GetComponent<Game>();
		}
		return _instance;
	}

	/// <summary>
	/// Tip IDs and their cooldowns for TryToShowTip. Each tip is stored through SetSeenTip and is
	/// shown again only once GetTimeSinceLastSeenTip for that ID exceeds the paired interval.
	/// </summary>
	private const int tipID_UpgradeTrainReminder = 100;
	private const int timeBetweenTips_UpgradeTrainReminder = 1800;
	private const int tipID_PickUpDropOffReminder = 101;
	private const int timeBetweenTips_PickUpDropOffReminder = 1800;
	private const int tipID_DropOffMorePassengersReminder = 102;
	private const int timeBetweenTips_DropOffMorePassengersReminder = 1800;

	/// <summary>
	/// SetGameState has an enter branch for every value except Uninitialised, which is only set in
	/// Awake. SwitchToNextState accepts only a subset of these as targets.
	/// </summary>
	public enum e_gameState
	{
		Uninitialised,

		Loading,
		StartScreen,
		DebugMenu,
		GroundTypesScreen,
		TrainScreen,
		Playing,
		Paused,
		AboutToContinue,
		GameOver_Continue,
		GameOver_End,
		FreeGift,
		Fruity,
		Settings,
		Store,
		Language,
		Credits,

		Album
	}

	/// <summary>
	/// Stop is the value createSetup starts with. No moveX call is made for it, so no track is laid
	/// in that direction.
	/// </summary>
	public enum e_direction
	{
		Stop,
		Up,
		Down,
		Left,
		Right
	}

	/// <summary>
	/// Stored in gameEndReason by handleTrainCrash. The collision callbacks pass HitTrain, and the
	/// crash detected from the train's state change in _Update passes HitBuffer.
	/// </summary>
	private enum e_gameEndReason
	{
		HitBuffer,
		HitTrain
	}

	public e_gameState gameState { get; private set; }
	/// <summary>
	/// Seconds spent in the current state. _Update advances it by the clamped delta and
	/// SetGameState zeroes it. lastGameStateAge keeps last frame's value so
	/// gameStateAgeCrossedThreshold can spot the single frame that crosses a time.
	/// </summary>
	public float gameStateAge { get; private set; }
	public float lastGameStateAge { get; private set; }
	/// <summary>
	/// Set by SetNextGameState and cleared by SetGameState. While it is set, exitAge grows by the
	/// UI delta each _Update, whatever the time scale.
	/// </summary>
	public bool currentStateIsExiting { get; private set; }
	public float exitAge { get; private set; }
	public float lastExitAge { get; private set; }
	public e_gameState nextGameState { get; private set; }
	/// <summary>
	/// Play time of the current run. It grows only while Playing and not in a failed tutorial, and
	/// is zeroed only when Playing is entered from StartScreen, so continues and unpausing keep
	/// counting from where they were.
	/// </summary>
	public float gameAge { get; private set; }

	public GroundList groundList { get; private set; }
	public GroundData groundData { get; private set; }
	public TrackList trackList { get; private set; }
	public Train train { get; private set; }
	/// <summary>
	/// Target gap between the train front and the buffer: an adjustable base plus a smoothed random
	/// offset, e.g. base 5 and offset 1.2 give 6.2. The debug bars compare it against
	/// train.GetFrontDistanceFromBuffer.
	/// </summary>
	public float GetTrainTargetDistanceBehind() { return( trainTargetDistanceBehind_base + trainTargetDistanceBehind_offset ); }

	/// <summary>
	/// Score for the run: half the furthest buffer z reached, truncated to an int and never lowered
	/// within a run. Buffer z 101 gives 50.
	/// </summary>
	public int distanceTravelledThisGame { get; private set; }
	/// <summary>
	/// Half the distance the buffer has moved backward during continues, in the same
	/// 2-units-per-point scale as the score. It is floored when sent to save data.
	/// </summary>
	public float distanceReversedThisGame { get; private set; }
	public int moneyCollectedThisGame { get; private set; }
	public int boxesCollectedThisGame { get; private set; }
	public int passengersCollectedThisGame { get; private set; }
	public int passengersDroppedOffThisGame { get; private set; }
	public int passengersDisappointedThisGame { get; private set; }
	/// <summary>
	/// distanceTravelledAtContinue is the score at the latest continue. GetBufferAndBaseTrainSpeed
	/// measures the post-continue speed multiplier from it.
	/// </summary>
	public int numContinuesThisGame { get; private set; }
	public int distanceTravelledAtContinue { get; private set; }

	/// <summary>
	/// Snapshots of two achievement counters, taken from save data every time StartScreen is
	/// entered.
	/// </summary>
	public int startOfGame_TotalDifferentPassengersDroppedOff25 { get; private set; }
	public int startOfGame_TotalDifferentPassengersDroppedOff50 { get; private set; }

	/// <summary>
	/// How far in world units the buffer must overrun the track end before _Update tries to lay the
	/// next piece in the current direction.
	/// </summary>
	[Range(0f,2f)]
	public float turnThreshold = 0.5f;

	/// <summary>
	/// Map the score to a base speed. GetBufferAndBaseTrainSpeed picks the tutorial or normal
	/// mapping and, after a continue, scales the result by the multiplier mapping read at the
	/// distance covered since that continue.
	/// </summary>
	[Header("Train Speed / Controls")]
	public NonLinearMapping scoreToSpeedTutorial;
	public NonLinearMapping scoreToSpeedNormal;
	public NonLinearMapping scoreToSpeedMultiplierAfterContinue;

	/// <summary>
	/// Ranges that addCameraShake draws per-axis phase speeds (degrees per second) and amplitudes
	/// from. shakeDamping is how much the shake amount falls per second in setCameraPositions.
	/// </summary>
	public float shakeSpeedMin;
	public float shakeSpeedMax;
	public float shakeIntensityMin;
	public float shakeIntensityMax;
	public float shakeDamping;

	/// <summary>
	/// The scene light whose colour, intensity and shadow strength lightingUpdate blends between
	/// ground types.
	/// </summary>
	public Light light;

	/// <summary>
	/// The ground type the chunk stream is heading for. Once a chunk of this type has been placed
	/// and a second type may be loaded, _Update picks a different enabled, unlocked type here.
	/// </summary>
	public int nextGroundTypeNum { get; private set; }

	public e_direction currentDirection { get; private set; }

	/// <summary>
	/// Encoded ground prefab numbers placed in order during the tutorial, each decoded as type = n
	/// / 1000 and prefab = n % 1000. Once tutorialCount reaches the end of the list, random chunks
	/// follow.
	/// </summary>
	[Header("Tutorial")]
	public int[] tutorialOrder;

	/// <summary>
	/// When enabled, _Update shows a bar with five markers for the target-gap values and the
	/// train's actual gap behind the buffer.
	/// </summary>
	[Header("Train Distance Debug")]
	public bool trainDistanceDebugEnabled;
	public GameObject trainDistanceDebugUI;
	public GameObject trainDistanceDebug_min;
	public GameObject trainDistanceDebug_mid;
	public GameObject trainDistanceDebug_max;
	public GameObject trainDistanceDebug_trainTarget;
	public GameObject trainDistanceDebug_trainActual;

	/// <summary>
	/// Price of each continue. Its length is also the number of continues canContinue allows per
	/// run, and GetContinueCost clamps the index so extra continues cost the last price.
	/// </summary>
	public int[] continueCosts;
	/// <summary>
	/// Maps boxes collected this game to the chance a spawned pickup is a box. It only applies once
	/// the player has any spins, remaining or used.
	/// </summary>
	public NonLinearMapping pickupBoxChance;

	/// <summary>
	/// Score-driven mappings for the target gap. The plain mapping is the floor a buffer block can
	/// pull the base down to. _maxPickup and _maxDropoff cap how far boarding and alighting raise
	/// it. The increase, decrease and wait mappings give step sizes and delays.
	/// </summary>
	public NonLinearMapping trainTargetDistanceBehind;
	public NonLinearMapping trainTargetDistanceBehind_maxPickup;
	public NonLinearMapping trainTargetDistanceBehind_maxDropoff;
	public NonLinearMapping trainTargetDistanceBehind_timeBeforeIncrease;
	public NonLinearMapping trainTargetDistanceBehind_increaseOnPickup;
	public NonLinearMapping trainTargetDistanceBehind_increaseOnDropoff;
	public NonLinearMapping trainTargetDistanceBehind_decreaseOnCollision;
	/// <summary>
	/// Width of the random offset added to the base gap. _Update keeps the offset target between 0
	/// and this value.
	/// </summary>
	public float trainTargetDistanceBehind_randomRange;

	/// <summary>
	/// Camera distances: Near 8, Medium 16, Far 32. Dynamic derives the distance from the gap
	/// between buffer and train.
	/// </summary>
	public enum e_cameraDistance
	{
		Near,
		Medium,
		Far,
		Dynamic
	}

	/// <summary>
	/// What setCameraPositions centres on: the train, the buffer at the track end, or the midpoint
	/// of both, with some modes zeroing or clamping x.
	/// </summary>
	public enum e_followType
	{
		Train_XZ,
		Train_XZ2,
		Train_Z,
		Track,
		Both_XZ,
		Both_Z,
		Track_Constrained
	}

	/// <summary>
	/// Yaw applied after the follow type is chosen. Fixed1 is 0, Fixed2 is -12 or -40 with the side
	/// camera, and Fixed3 is -30. Rotating keeps the yaw the follow type supplied.
	/// </summary>
	public enum e_rotateType
	{
		Fixed1,
		Fixed2,
		Fixed3,
		Rotating
	}

	[Header("Camera Type")]
	public e_cameraDistance cameraDistance = e_cameraDistance.Dynamic;
	public e_followType followType = e_followType.Track_Constrained;
	public e_rotateType rotateType = e_rotateType.Fixed2;

	/// <summary>
	/// The perspective camera is the one setCameraPositions moves. The screenshot camera and score
	/// text are used only by handleTrainCrash.
	/// </summary>
	[Header("Cameras")]
	public GameObject cam_main_persp;
	public GameObject screenShotCamera;
	public GameObject ui_3d;
	public UnityEngine.UI.Text screenShotScoreText;

	/// <summary>
	/// For Dynamic distance the camera uses the larger of the x-offset and full-distance mappings
	/// between buffer and train. The _narrow pair replaces them when the camera aspect is below
	/// 0.68.
	/// </summary>
	[Header("Camera Setup")]
	public float smoothTime_ortho = 0.8f;
	public RangeMap trackOffsetXToCamDist = new RangeMap( 2,15, 12,50 );
	public RangeMap trackOffsetZToCamDist = new RangeMap( 4,30, 10,50 );
	public RangeMap trackOffsetXToCamDist_narrow = new RangeMap( 2,15, 12,50 );
	public RangeMap trackOffsetZToCamDist_narrow = new RangeMap( 4,30, 10,50 );
	public float camDistSmoothTime = 1.0f;

	/// <summary>
	/// Speech bubbles: sad when a full train leaves people behind, happy at a dropoff station.
	/// </summary>
	[Header("Bubble Prefabs")]
	public GameObject prefab_bubble_happy;
	public GameObject prefab_bubble_unhappy;
	public GameObject prefab_bubble_sad;

	/// <summary>
	/// The three pieces the moveX methods choose between, depending on which way the track end
	/// faces and which way the move goes.
	/// </summary>
	[Header("Track Prefabs")]
	public GameObject prefab_track_straight_1;
	public GameObject prefab_track_left_1;
	public GameObject prefab_track_right_1;

	[Header("Other Prefabs")]
	public GameObject prefab_pickup_coin;
	public GameObject prefab_pickup_box;
	public GameObject prefab_explosion;
	public GameObject prefab_plane;

	/// <summary>
	/// ambienceManagers are two slots that startAmbienceForGroundType switches between as index 1 -
	/// current, so the array needs at least two entries.
	/// </summary>
	[Header("Audio")]
	public GameObject audioListener;
	public AmbienceManager[] ambienceManagers;

	private int currentAmbienceManager;

	public AudioClip changeDirectionSound;

	public AudioClip getCoinSound;
	public AudioClip getTokenSound;

	public AudioClip[] pickupPassengerSounds;
	public AudioClip dropOffPassengerSound;

	public AudioClip bufferBlockedSound;
	public AudioClip trainCrashSound;
	public AudioClip trainFullSound;

	public AudioClip newHighScoreSound;
	public AudioClip newGroundTypeSound;

	public AudioClip ratingDialogSound;
	public AudioClip tipDialogSound;

	[Header("Misc")]
	public Transform groundParent;
	public Transform trackParent;
	public Transform dynamicObjectParent;

	[Header("UI - Screens")]
	public GameUI_Loading gameUI_loading;
	public GameUI_StartScreen gameUI_startScreen;
	public GameUI_GroundTypesScreen gameUI_groundTypesScreen;
	public GameUI_TrainScreen gameUI_trainScreen;
	public GameUI_DebugMenu gameUI_debugMenu;
	public GameUI_CoinStore gameUI_coinStore;
	public GameUI_Game gameUI_game;
	public GameUI_Tutorial gameUI_tutorial;
	public GameUI_Risers gameUI_risers;
	public GameUI_Pause gameUI_pause;
	public GameUI_AboutToContinue gameUI_aboutToContinue;
	public GameUI_GameOverText gameUI_gameOverText;
	public GameUI_GameOverContinue gameUI_gameOverContinue;
	public GameUI_GameOverEnd gameUI_gameOverEnd;
	public GameUI_FreeGift gameUI_freeGift;
	public GameUI_Fruity gameUI_fruity;
	public GameUI_Settings gameUI_settings;
	public GameUI_Store gameUI_store;
	public GameUI_Language gameUI_language;
	public GameUI_Credits gameUI_credits;
	public GameUI_Album gameUI_album;
	public GameUI_DialogManager gameUI_dialogManager;
	public GameObject tutorialHighlightUI;
	public RectTransform passengersTutorialHighlightLocator;

	[Header("UI - Misc")]
	public AudioClip defaultButtonSound;
	public AudioSource uiAudioSource;

	/// <summary>
	/// Keep character spawning near a target density. ShouldSpawnCharacterGroupAtZ allows a group
	/// while the running count is below z times the per-z rate picked in createSetup.
	/// </summary>
	int totalCharactersSpawned;
	float targetCharactersPerZ;

	/// <summary>
	/// The same running-count scheme as for characters, applied to pickups through
	/// GetMaxPickupsToSpawnAtZ.
	/// </summary>
	int totalPickupsSpawned;
	float targetPickupsPerZ;

	/// <summary>
	/// z of the last dropoff station spawned. The spacing check in ShouldSpawnDropoffStationAtZ
	/// measures from here.
	/// </summary>
	private float lastDropoffStationZ;

	private float minDistanceBetweenCharacterGroups;
	private float minDistanceBetweenDropoffStations;

	/// <summary>
	/// screenshotMinScore and continueMinScore are in score points. continueMinScore is the minimum
	/// score canContinue requires before a continue is offered.
	/// </summary>
	[Header("Constants")]
	public int screenshotMinScore = 50;
	public int continueMinScore = 50;
	public float pickupBoxChanceAtStart = 0.05f;
	/// <summary>
	/// The resting value of the base target gap. Outside buffer-block frames, the base drifts back
	/// toward it.
	/// </summary>
	public float trainTargetDistanceBehind_initial = 5;
	public float trainTargetDistanceBehind_increasePerSec = 0.2f;
	/// <summary>
	/// Seconds after the last decrease stamp before a base above initial starts drifting down.
	/// </summary>
	public float trainTargetDistanceBehind_timeBeforeDecrease = 2;

	/// <summary>
	/// Per-second drift back to initial. The far rate applies while the base is above the
	/// max-pickup mapping.
	/// </summary>
	public float trainTargetDistanceBehind_decreasePerSec_normal = 0.5f;
	public float trainTargetDistanceBehind_decreasePerSec_far = 1.25f;
	
	
	/// <summary>
	/// Seconds between jumps of the random offset target.
	/// </summary>
	public float trainTargetDistanceBehind_timeBetweenRandomChanges = 4.0f;
	/// <summary>
	/// After a continue the train backs up. The buffer starts reversing once the train front is
	/// this far behind where reversing began, and track and ground trimming keep this much extra
	/// distance behind the train.
	/// </summary>
	[Range(1f, 80f)]
	public float reverseMinDistance = 8f;
	/// <summary>
	/// Reversing stops once the train front is this far behind where it began.
	/// </summary>
	[Range(1f, 80f)]
	public float reverseMaxDistance = 40f;

	// Character behaviour
	private CharacterGroup currentCharacterGroup = null;
	/// <summary>
	/// The group or station the train is stopped at. The collision callbacks set them, and
	/// OnTrainDoPickup and OnTrainDoDropoff read them and clear them when the stop is finished.
	/// </summary>
	private CharacterDropoff currentDropoff = null;

	/// <summary>
	/// The best-score banner placed by triggerPlane. It stays non-null for the rest of the run, so
	/// at most one is placed per run, and destroySetup removes it.
	/// </summary>
	private GameObject plane = null;

	/// <summary>
	/// Set by SetWantSideCamera. It swings the Fixed2 yaw from -12 to -40 and adds 5 to the camera
	/// distance.
	/// </summary>
	private bool wantSideCamera = false;

	int numBargesThisGame = 0;

	/// <summary>
	/// Returns 0, 1, 2 … in call order within a run. createSetup resets the counter.
	/// </summary>
	public int GetAndIncrementNumBarges()
	{
		numBargesThisGame++;
		return( numBargesThisGame - 1 );
	}

	/// <summary>
	/// Chosen by chooseStartGroundType at the start of each load.
	/// </summary>
	public int startGroundType { get; private set; }
	public bool isTutorial { get; private set; }

	/// <summary>
	/// A one-shot request consumed by the next chooseStartGroundType, where -1 means none.
	/// handleTrainCrash sets (0, true) on a tutorial crash so the tutorial is replayed.
	/// </summary>
	public int nextStartGroundType { get; private set; }
	public bool nextTutorial { get; private set; }
	public void SetNextStartGroundType(int groundType, bool tutorial)
	{
		this.nextStartGroundType = groundType;
		this.nextTutorial = tutorial;
	}

	/// <summary>
	/// Buffer phases in _Update. Starting ramps forward speed up over 0.5 s and Normal runs at full
	/// speed. WaitingToReverse matches no case, so the buffer holds still. StartingToReverse and
	/// StoppingReversing ramp a 3 unit/s backward speed up or down over 0.5 s, and Reversing holds
	/// it.
	/// </summary>
	private enum e_bufferState
	{
		Starting,
		Normal,
		WaitingToReverse,
		StartingToReverse,
		Reversing,
		StoppingReversing
	}

	/// <summary>
	/// Seconds in bufferState. setBufferState zeroes it, so each ramp restarts from 0.
	/// </summary>
	private e_bufferState bufferState = e_bufferState.Starting;

	private float bufferStateAge = 0f;

	/// <summary>
	/// Caches the sibling components everything else uses and resets camera smoothing and state
	/// timers. Clears any pending start request.
	/// </summary>
	void Awake()
	{
		groundList = GetComponent<GroundList> ();
		groundData = groundList.groundData;
		trackList = GetComponent<TrackList> ();
		train = GetComponent<Train> ();
		currentAmbienceManager = 0;
		followPos = Vector3.zero;
		followPos_velocity = Vector3.zero;
		followRot = 0;
		followRot_velocity = 0;
		velocity_ortho = Vector3.zero;
		rotVelocity_ortho = Vector3.zero;
		camDist = 8.0f;
		camDist_velocity = 0f;
		gameState = e_gameState.Uninitialised;
		gameStateAge = 0f;
		lastGameStateAge = 0f;
		exitAge = 0f;
		lastExitAge = 0f;
		SetNextStartGroundType(-1, false);
	}

	/// <summary>
	/// Records the full screen size before any half-resolution switch, so the later halving in the
	/// performance code is always taken from the original size. Initialises every screen UI (the
	/// debug menu is optional and null-checked everywhere), then enters Loading, which starts the
	/// level-load sub-state machine.
	/// </summary>
	public void _Start()
	{
		fullScreenWidth = Screen.width;
		fullScreenHeight = Screen.height;

		levelLoadingInit();

		gameUI_loading._Start();
		gameUI_startScreen._Start();
		gameUI_tutorial._Start();
		if(gameUI_debugMenu != null)
		{
			gameUI_debugMenu._Start();
		}
		gameUI_groundTypesScreen._Start();
		gameUI_trainScreen._Start();
		gameUI_game._Start();
		gameUI_risers._Start();
		gameUI_pause._Start();
		gameUI_aboutToContinue._Start();
		gameUI_gameOverText._Start();
		gameUI_gameOverContinue._Start();
		gameUI_gameOverEnd._Start();
		gameUI_coinStore._Start();
		gameUI_freeGift._Start();
		gameUI_fruity._Start();
		gameUI_settings._Start();
		gameUI_store._Start();
		gameUI_language._Start();
		gameUI_credits._Start();
		gameUI_album._Start();
		gameUI_dialogManager._Start();

		gameUI_pause.SetVersionText(Application.productName + " v" + Application.version + " (Unity " + Application.unityVersion + ")");

		SetGameState(e_gameState.Loading);
		setActiveCamera();
	}

	/// <summary>
	/// The buffer counts as blocked by ground when it has overrun the track end and no piece could
	/// be laid. It counts as blocked by an object while numBufferCollisions is positive and for 0.5
	/// s after. Either one stops buffer animation and triggers the block reaction once.
	/// </summary>
	private bool isBufferBlockedByGround = false;
	private bool isBufferBlockedByObject = false;
	private float lastBufferBlockedByObjectGameAge;
	/// <summary>
	/// Reference count of objects touching the buffer. Each Add needs a matching Remove, and
	/// createSetup zeroes it.
	/// </summary>
	private int numBufferCollisions = 0;

	public void AddBufferCollision()
	{
		numBufferCollisions++;
		Debug.Log("<color=green>Added a buffer collision - num=" + numBufferCollisions + "</color>");
	}
	public void RemoveBufferCollision()
	{
		numBufferCollisions--;
		Debug.Log("<color=green>Removed a buffer collision - num=" + numBufferCollisions + "</color>");
	}

	/// <summary>
	/// Zeroing the age here is what restarts each 0.5 s ramp in _Update.
	/// </summary>
	private void setBufferState(e_bufferState newBufferState)
	{
		bufferState = newBufferState;
		bufferStateAge = 0f;
	}

	/// <summary>
	/// SmoothDamp state for the camera. The velocity fields must persist between frames for the
	/// damping to work.
	/// </summary>
	Vector3 followPos;
	Vector3 followPos_velocity;

	float followRot;
	float followRot_velocity;

	Vector3 velocity_ortho;
	Vector3 rotVelocity_ortho;

	float camDist;
	float camDist_velocity;

	/// <summary>
	/// Picks the next run's ground type in priority order: an explicit request, a forced start from
	/// GameManager, the tutorial on type 0 if no tutorial has been completed, a type unlocked
	/// within the last three games, then a random enabled and unlocked type.
	/// </summary>
	private void chooseStartGroundType()
	{
		int groundType = -1;
		
		if (nextStartGroundType >= 0)
		{
			// Clamped to a valid index, e.g. with 5 types a request of 7 becomes 4.
			groundType = Mathf.Clamp(nextStartGroundType, 0, groundData.groundTypes.Length-1);
			isTutorial = nextTutorial;

			// Only an explicit request clears the failed flag, so the replayed tutorial after a
			// crash starts clean.
			tutorialFailed = false;
			tutorialFailAge = 0f;

			this.nextStartGroundType = -1;
			this.nextTutorial = false;
		}
		else if (GameManager.GetInstance().forceStart)
		{
			// Debug override, also clamped to a valid index. It always starts outside the
			// tutorial.
			groundType = Mathf.Clamp(GameManager.GetInstance().forceStartGroundType, 0, groundData.groundTypes.Length-1);
			isTutorial = false;
			Debug.LogWarning ("Forced start on ground type " + groundType);
		}
		else if(CLsaveData.GetInstance().totalTutorialCompletions <= 0)
		{
			Debug.Log("First time - forcing tutorial");
			groundType = 0;
			isTutorial = true;
		}
		else
		{
			// The loop keeps the last matching index, so if several types share the unlock ID the
			// highest index wins. If none match, groundType stays -1 and the random pick runs.
			if (CLsaveData.GetInstance().lastGroundUnlockID > 0 && CLsaveData.GetInstance().GetNumGamesSinceLastGroundUnlocked() < 3)
			{
				Debug.Log ("Forcing start on just-unlocked ground type");
				for (int iGroundType=0;iGroundType<groundData.groundTypes.Length;iGroundType++)
				{
					if (groundData.groundTypes[iGroundType].unlockID == CLsaveData.GetInstance().lastGroundUnlockID)
					{
						groundType = iGroundType;
					}
				}
			}

			if (groundType < 0)
			{
				// Choose a random enabled and unlocked type
				do
				{
					// Retries until the pick is both enabled and unlocked, so at least one such
					// type must exist.
					groundType = Random.Range (0, groundData.groundTypes.Length);
				} while (!groundData.groundTypes [groundType].enabled
					|| !CLsaveData.GetInstance ().IsUnlocked (groundData.groundTypes [groundType].unlockID));
			}
			isTutorial = false;
		}
		// Also seeds nextGroundTypeNum and currentGroundType. This way the first chunks do not
		// count as a ground-type change for lighting or sound, and streaming starts from this
		// type.
		startGroundType = groundType;
		nextGroundTypeNum = startGroundType;
		currentGroundType = startGroundType;

		tutorialCount = 0;
		tutorialReset();
	}

	/// <summary>
	/// Tears down the previous run: ground, track, lookahead groups, banner, 3D scores and
	/// character types. It also drops in-flight pickup and dropoff hops. The list objects are
	/// cleared and reused rather than reallocated.
	/// </summary>
	private void destroySetup()
	{
		// Ground
		groundList.Reset();

		// Track
		trackList.Reset();

		// Character lookahead
		GetComponent<CharacterGroupsLookahead>().Reset();

		if(plane != null)
		{
			GameObject.Destroy(plane);
			plane = null;
		}
		GetComponent<GameUI3D>().ClearAllScores();
		GameManager.GetInstance().characterTypes.Reset();

		currentCharacterGroup = null;
		currentDropoff = null;

		if(pickupCharacterList != null)
		{
			pickupCharacterList.Clear();
		}

		if(dropoffCharacterList != null)
		{
			dropoffCharacterList.Clear();
		}
	}

	/// <summary>
	/// Builds the opening layout. startZ is -48, and the track loop divides by -2 to match the
	/// 2-unit steps the moveX methods use, so 24 straight pieces plus 1 more start at z -48. The
	/// buffer is then placed at the track end, and the train at distance 48 from the start.
	/// </summary>
	void createSetup()
	{
		destroySetup();

		int numStraightBefore = 8;
		float trainAndBufferStartZ = 40f;
		float startZ = -trainAndBufferStartZ - numStraightBefore;
		trackList.SetStartPos(new Vector3(0f, 0f, startZ));
		for(int i = 0; i < (startZ / -2f); i++)
		{
			trackList.AddTrackPrefab(prefab_track_straight_1);
		}
		for(int i = 0; i < 1; i++)
		{
			trackList.AddTrackPrefab(prefab_track_straight_1);
		}

		trackList.MoveBufferToEndOfTrack();

		trackList.ResetBufferDistance(-trackList.GetStartZ() + 2f );

		train.SetCurrentTrain(CLsaveData.GetInstance().currentTrain);
		train.Reset(-trackList.GetStartZ());
		// The sentinel sits far above the 20-unit warning window, so _Update neither warns nor
		// shows an averted-crash bubble on the first frame.
		trainDistanceToCollision = 99999f;

		trainTargetDistanceBehind_base = trainTargetDistanceBehind_initial;
		trainTargetDistanceBehind_base_lastDecreaseGameAge = 0f;
		trainTargetDistanceBehind_offset = 0f;
		trainTargetDistanceBehind_offsetTarget = 0f;
		trainTargetDistanceBehind_offsetTarget_velocity = 0f;
		trainTargetDistanceBehind_offsetTarget_lastChangeGameAge = 0f;

		wantSideCamera = false;

		noSteam = false;

		lastDropoffStationZ = 0f;

		// Per run, dropoff spacing starts at 140 or 200, and character and pickup densities are
		// each 0.15 or 0.075 per unit of z, each a coin flip.
		if (Random.value < 0.5f)
		{
			minDistanceBetweenDropoffStations = 140f;
		}
		else
		{
			minDistanceBetweenDropoffStations = 200f;
		}

		totalCharactersSpawned = 0;
		if (Random.value < 0.5f)
		{
			targetCharactersPerZ = 0.15f;
		}
		else
		{
			targetCharactersPerZ = 0.075f;
		}

		totalPickupsSpawned = 0;
		if (Random.value < 0.5f)
		{
			targetPickupsPerZ = 0.15f;
		}
		else
		{
			targetPickupsPerZ = 0.075f;
		}

		// Initial setup
		currentCharacterGroup = null;
		currentDropoff = null;
		distanceTravelledThisGame = 0;
		distanceReversedThisGame = 0;
		moneyCollectedThisGame = 0;
		boxesCollectedThisGame = 0;
		passengersCollectedThisGame = 0;
		passengersDroppedOffThisGame = 0;
		passengersDisappointedThisGame = 0;
		numContinuesThisGame = 0;
		distanceTravelledAtContinue = 0;
		numBargesThisGame = 0;
		// Ground starts at startZ with empty chunks: one before the loop and eleven in it (i from
		// 1 while i < 48/4). Next comes the ground type's tutorial chunk, then more empty chunks
		// until one sits at z 20 or beyond.
		int groundType = startGroundType;
		GroundTypeData gtd = groundList.groundTypeData[groundType];
		GameObject go = groundList.AddGroundPrefabNum(groundType, gtd.emptyPrefabNum, 0, startZ);
		for(int i = 1; i < (startZ / -4f); i++)
		{
			Vector3 nextEmptyGroundPos = groundList.GetNextGroundPos();
			go = groundList.AddGroundPrefabNum(groundType, gtd.emptyPrefabNum, nextEmptyGroundPos.x, nextEmptyGroundPos.z);
		}
		Vector3 nextGroundPos = groundList.GetNextGroundPos();
		go = groundList.AddGroundPrefabNum(groundType, gtd.tutorialPrefabNum, nextGroundPos.x, nextGroundPos.z);
		while(go.transform.position.z < 20f)
		{
			Vector3 nextEmptyGroundPos = groundList.GetNextGroundPos();
			go = groundList.AddGroundPrefabNum(groundType, gtd.emptyPrefabNum, nextEmptyGroundPos.x, nextEmptyGroundPos.z);
		}
		// Both directions start at Stop, so nothing is laid until the player picks a direction.
		currentDirection = e_direction.Stop;
		wantDirection = e_direction.Stop;
		setBufferState(e_bufferState.Starting);
		isBufferBlockedByGround = false;
		isBufferBlockedByObject = false;
		lastBufferBlockedByObjectGameAge = -99999f;
		numBufferCollisions = 0;

		// The lists are created only once and cleared by destroySetup afterwards.
		if(pickupCharacterList == null)
		{
			pickupCharacterList = new List<PickupCharacterListEntry>(10);
		}
		if(dropoffCharacterList == null)
		{
			dropoffCharacterList = new List<DropoffCharacterListEntry>(10);
		}

		startAmbienceForGroundType(groundType);
	}

	/// <summary>
	/// Playing needs fuel and repair both above zero. Otherwise it opens the train screen, unless
	/// that screen is already showing.
	/// </summary>
	private void tryToStartGame()
	{
		if (CLsaveData.GetInstance().currentTrain.GetFuelPercentage() > 0 && CLsaveData.GetInstance().currentTrain.GetRepairPercentage() > 0)
		{
			SetGameState(e_gameState.Playing);
		}
		else if (this.gameState != e_gameState.TrainScreen)
		{
			this.gameUI_startScreen.OnTrainScreenButtonPressed();
		}
	}

	/// <summary>
	/// Ignored after a tutorial failure or while any dialog is visible. Only a direction that
	/// differs from both the wanted and current ones is stored and plays the sound, so repeated
	/// presses are silent.
	/// </summary>
	private void setWantDirection(e_direction _wantDirection)
	{
		if (isTutorial && tutorialFailed)
		{
			return;
		}

		if (gameUI_dialogManager.IsDialogVisible ())
		{
			return;
		}

		if(_wantDirection != wantDirection && _wantDirection != currentDirection)
		{
			wantDirection = _wantDirection;
			uiAudioSource.PlayOneShot(changeDirectionSound);
		}
	}

	float trainReverseStartDistance;
	float trainReverseTargetDistanceMin;
	float trainReverseTargetDistanceMax;
	/// <summary>
	/// Ends a continue's reverse phase. It ramps the buffer down through StoppingReversing and
	/// snaps both directions to the way the track end faces (0 up, 1 right, 2 down, 3 left, as in
	/// the moveX switches), so forward play resumes along the existing track. The Go button is
	/// swapped back for Pause.
	/// </summary>
	private void stopReversing()
	{
		train.SetTrainState(Train.e_trainState.StoppingReversing, 0f);
		setBufferState(e_bufferState.StoppingReversing);
		e_direction actualDirection = e_direction.Up;
		switch(trackList.GetTrackEndDirection())
		{
			case 0: actualDirection = e_direction.Up; break;
			case 1: actualDirection = e_direction.Right; break;
			case 2: actualDirection = e_direction.Down; break;
			case 3: actualDirection = e_direction.Left; break;
		}
		currentDirection = actualDirection;
		wantDirection = actualDirection;
		Debug.Log("Set direction to " + actualDirection);

		gameUI_game.HideGo();
		gameUI_game.ShowPause();
	}

	/// <summary>
	/// True only in the one _Update where the age passes t. With t = 1 and ages 0.98 then 1.01 it
	/// fires once, and the next frame (1.01 to 1.04) does not.
	/// </summary>
	public bool gameStateAgeCrossedThreshold(float t)
	{
		return lastGameStateAge < t && gameStateAge >= t;
	}
	public bool exitAgeCrossedThreshold(float t)
	{
		return lastExitAge < t && exitAge >= t;
	}

	/// <summary>
	/// Limits loading to two ground types at a time: the current one and the next.
	/// </summary>
	private bool canLoadAnotherGroundType()
	{
		return(groundList.GetNumLoadedGroundTypes() < 2);
	}

	private int currentGroundType;

	/// <summary>
	/// Speed in world units per second, doubled because one score point is 2 units of z. After a
	/// continue at score 300, at score 320 the multiplier mapping is read at 20.
	/// </summary>
	public float GetBufferAndBaseTrainSpeed()
	{
		if (isTutorial)
		{
			return 2 * scoreToSpeedTutorial.ValueForInput(distanceTravelledThisGame);
		}

		if (numContinuesThisGame > 0)
		{
			return 2 * scoreToSpeedNormal.ValueForInput(distanceTravelledThisGame) * scoreToSpeedMultiplierAfterContinue.ValueForInput(distanceTravelledThisGame - distanceTravelledAtContinue);
		}
		else
		{
			return 2 * scoreToSpeedNormal.ValueForInput(distanceTravelledThisGame);
		}
	}

	/// <summary>
	/// Per-frame step. The delta is capped at 0.1 s, so a long frame advances state ages and the
	/// simulation by at most that.
	/// </summary>
	public void _Update()
	{
		// Only pause the game when paused or about to continue - if we pause it otherwise we won't get scrolling in the album screen, etc.
		float d;
		// SetGameState sets Time.timeScale to 0 in AboutToContinue, so the UI delta is used there
		// to keep gameStateAge and that screen moving.
		if (gameState == e_gameState.AboutToContinue)
		{
			d = Mathf.Min(GameManager.GetInstance().GetUIDeltaTime(), 0.1f);
		}
		else
		{
			d = Mathf.Min(GameManager.GetInstance().GetGameDeltaTime(), 0.1f);
		}

		lastGameStateAge = gameStateAge;
		gameStateAge += d;

		lastExitAge = exitAge;
		if (currentStateIsExiting)
		{
			exitAge += GameManager.GetInstance().GetUIDeltaTime();
		}

		// Ground streaming ticks in every state, so ground types keep loading during Loading and
		// the menus.
		groundList.TestTick ();
		groundList.LoadingTick ();
		
		switch (gameState)
		{
		case e_gameState.Loading:
			levelLoadingTick();
			gameUI_loading._Update(d);
			break;

		case e_gameState.StartScreen:
			// On the start screen the camera snaps with no smoothing. The train bubble shows fuel
			// first, then repair, then none.
			setCameraPositions(false);
			setActiveCamera();
			tutorialUpdate();

			if (CLsaveData.GetInstance().currentTrain.GetFuelPercentage() <= 0)
			{
				train.SetBubbleType(Train.e_bubbleType.Fuel);
			}
			else if (CLsaveData.GetInstance().currentTrain.GetRepairPercentage() <= 0)
			{
				train.SetBubbleType(Train.e_bubbleType.Repair);
			}
			else
			{
				train.SetBubbleType(Train.e_bubbleType.None);
			}
			gameUI_startScreen._Update(d);
			break;

		case e_gameState.DebugMenu:
			break;

		case e_gameState.GroundTypesScreen:
			break;

		case e_gameState.TrainScreen:
			break;

		case e_gameState.Playing:
			// Simulation runs unless the tutorial has failed, in which case only the camera and
			// the failure dialog update.
			if (!isTutorial || (isTutorial && !tutorialFailed))
			{
			bufferStateAge += d;
				switch(bufferState)
				{
					// Reverse speed ramps 0 to 3 over 0.5 s, holds at 3, then ramps 3 to 0 over
					// 0.5 s and returns to Starting, which ramps forward speed back up. Example:
					// 0.25 s into StartingToReverse gives 1.5 units/s.
					case e_bufferState.StartingToReverse:
					case e_bufferState.Reversing:
					case e_bufferState.StoppingReversing:
						float reverseSpeed = 0f;
						if(bufferState == e_bufferState.StartingToReverse)
						{
							reverseSpeed = CLutil.MapRange_clamp(bufferStateAge, 0.0f, 0.5f, 0.0f, 3.0f);
							if(bufferStateAge >= 0.5f)
							{
								setBufferState(e_bufferState.Reversing);
							}
						}
						else if(bufferState == e_bufferState.Reversing)
						{
							reverseSpeed = 3.0f;
						}
						else if(bufferState == e_bufferState.StoppingReversing)
						{
							reverseSpeed = CLutil.MapRange_clamp(bufferStateAge, 0.0f, 0.5f, 3.0f, 0.0f);
							if(bufferStateAge >= 0.5f)
							{
								setBufferState(e_bufferState.Starting);
							}
						}
				
						float moveAmount = reverseSpeed * GameManager.GetInstance().GetGameDeltaTime();
						trackList.MoveBufferBackward(moveAmount);
						// Halved to the score's scale of 2 units per point.
						distanceReversedThisGame += moveAmount / 2f;
						break;
					case e_bufferState.Starting:
					case e_bufferState.Normal:
						// Checks whether the next 2-unit step in the current direction lands on
						// passable ground and that no existing track starts at the half-step
						// point, so the new piece would not cross laid track.
						bool canMoveInCurrentDirection = false;

						float trackX;
						float trackZ;
						int segmentNum;
						trackList.GetTrackCoordsAndDirection(out trackX, out trackZ, out segmentNum);
						switch(currentDirection)
						{
							case e_direction.Up:
								canMoveInCurrentDirection = groundList.CanMoveFromGroundPosToGroundPos(trackX, trackZ, trackX, trackZ+2)
									&& !trackList.DoesAnyTrackStartAtPosition(new Vector3(trackX, 0f, trackZ+1));
								break;
							case e_direction.Down:
								canMoveInCurrentDirection = groundList.CanMoveFromGroundPosToGroundPos(trackX, trackZ, trackX, trackZ-2)
									&& !trackList.DoesAnyTrackStartAtPosition(new Vector3(trackX, 0f, trackZ-1));
								break;
							case e_direction.Left:
								canMoveInCurrentDirection = groundList.CanMoveFromGroundPosToGroundPos(trackX, trackZ, trackX-2, trackZ)
									&& !trackList.DoesAnyTrackStartAtPosition(new Vector3(trackX-1, 0f, trackZ));
								break;
							case e_direction.Right:
								canMoveInCurrentDirection = groundList.CanMoveFromGroundPosToGroundPos(trackX, trackZ, trackX+2, trackZ)
									&& !trackList.DoesAnyTrackStartAtPosition(new Vector3(trackX+1, 0f, trackZ));
								break;
						}
						// Move track towards the buffer.
						float minMoveTarget = (canMoveInCurrentDirection ? 1.0f : 0.5f);

						// Calculate the desired train speed.
						float trainSpeed = GetBufferAndBaseTrainSpeed ();
						// Forward speed ramps from 0 over the first 0.5 s, e.g. a base speed of 6
						// at age 0.25 gives 3.
						if(bufferState == e_bufferState.Starting)
						{
							trainSpeed = CLutil.MapRange_clamp(bufferStateAge, 0.0f, 0.5f, 0.0f, trainSpeed);
							if(bufferStateAge >= 0.5f)
							{
								setBufferState(e_bufferState.Normal);
							}
						}

						// Captured before this frame's updates so the moment the buffer becomes
						// blocked can be detected further down.
						bool oldIsBufferBlocked = isBufferBlockedByGround || isBufferBlockedByObject;
						// Each frame with contact refreshes the stamp, so the object block lasts
						// 0.5 s past the last contact and short gaps do not release the buffer.
						if(numBufferCollisions > 0)
						{
							lastBufferBlockedByObjectGameAge = gameAge;
						}
						isBufferBlockedByObject = numBufferCollisions > 0 || gameAge < lastBufferBlockedByObjectGameAge + 0.5f;
						if(isBufferBlockedByObject == false)
						{
							// minMoveTarget is 1 when the next step in the current direction is
							// open and 0.5 when it is not. It is passed here and reused below as
							// the overrun that counts as blocked.
							trackList.MoveBufferForward (GameManager.GetInstance ().GetGameDeltaTime () * trainSpeed, minMoveTarget);

							if (trackList.HasBufferPassedEnd())
							{
								float distPastEnd = trackList.GetBufferDistancePastEnd();
								bool movedForwardAfterTurn = false;
								// Past turnThreshold, try to extend in the current direction. An
								// unchanged segment count means nothing was laid, which marks the
								// buffer as blocked by ground.
								if(distPastEnd >= turnThreshold)
								{
									int startNumTrackSegments = trackList.GetNumTrackSegments();
									switch(currentDirection)
									{
										case e_direction.Up: moveUp(); break;
										case e_direction.Down: moveDown(); break;
										case e_direction.Left: moveLeft(); break;
										case e_direction.Right: moveRight(); break;
									}
									if(trackList.GetNumTrackSegments() == startNumTrackSegments)
									{
										isBufferBlockedByGround = true;
									}
									else
									{
										movedForwardAfterTurn = true;
										isBufferBlockedByGround = false;
									}
								}
								else if(distPastEnd >= minMoveTarget)
								{
									// Reached only when turnThreshold is above minMoveTarget:
									// overrunning by minMoveTarget already counts as blocked.
									isBufferBlockedByGround = true;
								}

								// If the player wants a new direction and no piece was just laid,
								// try one in the wanted direction. currentDirection changes only
								// if a segment was actually added, but the ground block is cleared
								// either way.
								if(wantDirection != currentDirection
								   && !movedForwardAfterTurn)
								{
									// The track is waiting to move - see if we can put a new track ahead of it in a new direction
									int startNumTrackSegments = trackList.GetNumTrackSegments();
									switch(wantDirection)
									{
										case e_direction.Up: moveUp(); break;
										case e_direction.Down: moveDown(); break;
										case e_direction.Left: moveLeft(); break;
										case e_direction.Right: moveRight(); break;
									}
									if(trackList.GetNumTrackSegments() > startNumTrackSegments)
									{
										currentDirection = wantDirection;
									}
									isBufferBlockedByGround = false;
								}
							}
						}

						// Every timeBetweenRandomChanges seconds the offset target jumps to the
						// opposite half: from above half the range to 0–35% of it, otherwise to
						// 65–100%. With range 4 and target 3 the new target lies in 0–1.4.
						if(gameAge >= (trainTargetDistanceBehind_offsetTarget_lastChangeGameAge + trainTargetDistanceBehind_timeBetweenRandomChanges))
						{
							// Really drive behaiour away from half-way
							if(trainTargetDistanceBehind_offsetTarget > (trainTargetDistanceBehind_randomRange / 2f))
							{
								trainTargetDistanceBehind_offsetTarget = Random.Range(0f, 0.35f) * trainTargetDistanceBehind_randomRange;
							}
							else
							{
								trainTargetDistanceBehind_offsetTarget = Random.Range(0.65f, 1f) * trainTargetDistanceBehind_randomRange;
							}
							trainTargetDistanceBehind_offsetTarget_lastChangeGameAge = gameAge;
						}
						// The offset glides toward its target with a 2 s smoothing time, so a
						// target jump never moves the gap abruptly.
						trainTargetDistanceBehind_offset = Mathf.SmoothDamp(trainTargetDistanceBehind_offset, trainTargetDistanceBehind_offsetTarget, ref trainTargetDistanceBehind_offsetTarget_velocity, 2f);

						bool isBufferBlocked = isBufferBlockedByGround || isBufferBlockedByObject;
						bool isTrainCrashed = train.trainState == Train.e_trainState.Crashed;
						// The buffer animates only while free and the train has not crashed.
						trackList.SetBufferAnimating(!isBufferBlocked && !isTrainCrashed);

						// On the frame the buffer becomes blocked: sound, half-strength shake, and
						// possibly a smaller gap. The base shrinks when the train front is close
						// behind: within max-pickup + offset + 1 while the train is Normal, or
						// within max-dropoff + offset + 1 in any state. It falls by the collision
						// decrease, not below the score's floor mapping, and the decrease time is
						// stamped.
						if(oldIsBufferBlocked == false && isBufferBlocked)
						{
							uiAudioSource.PlayOneShot(bufferBlockedSound);
							addCameraShake(0.5f);

							float targetDistanceBehindValueForInput = trainTargetDistanceBehind.ValueForInput(distanceTravelledThisGame);
							// If the front of the train is nearby (i.e. has been pushed forward)
							if(train.GetFrontDistanceFromBuffer() <= (trainTargetDistanceBehind_maxPickup.ValueForInput(distanceTravelledThisGame) + trainTargetDistanceBehind_offset + 1) && train.trainState == Train.e_trainState.Normal)
							{
								trainTargetDistanceBehind_base = Mathf.Max(trainTargetDistanceBehind_base - trainTargetDistanceBehind_decreaseOnCollision.ValueForInput(distanceTravelledThisGame), targetDistanceBehindValueForInput);
								trainTargetDistanceBehind_base_lastDecreaseGameAge = gameAge;
							}
							else if(train.GetFrontDistanceFromBuffer() <= (trainTargetDistanceBehind_maxDropoff.ValueForInput(distanceTravelledThisGame) + trainTargetDistanceBehind_offset + 1))
							{
								trainTargetDistanceBehind_base = Mathf.Max(trainTargetDistanceBehind_base - trainTargetDistanceBehind_decreaseOnCollision.ValueForInput(distanceTravelledThisGame), targetDistanceBehindValueForInput);
								trainTargetDistanceBehind_base_lastDecreaseGameAge = gameAge;
							}
						}
						else // Only adjust the distance behind if the buffer didn't just become blocked (time-based not update-based)
						{
							// Otherwise the base drifts back to initial. It rises at
							// increasePerSec once the score-based wait since the last decrease has
							// passed. It falls after timeBeforeDecrease, at the normal rate within
							// the max-pickup cap or the far rate beyond it. Example: base 9,
							// initial 5, normal rate 0.5 settles in 8 seconds.
							if(trainTargetDistanceBehind_base < trainTargetDistanceBehind_initial) // In case the position was adjusted below, or something else has changed, or we're just starting out
							{
								if(gameAge >= (trainTargetDistanceBehind_base_lastDecreaseGameAge + trainTargetDistanceBehind_timeBeforeIncrease.ValueForInput(distanceTravelledThisGame)))
								{
									float increase = trainTargetDistanceBehind_increasePerSec * d;
									trainTargetDistanceBehind_base = Mathf.Min(trainTargetDistanceBehind_base + increase, trainTargetDistanceBehind_initial);
								}
							}
							else if(trainTargetDistanceBehind_base > trainTargetDistanceBehind_initial)
							{
								if(gameAge >= (trainTargetDistanceBehind_base_lastDecreaseGameAge + trainTargetDistanceBehind_timeBeforeDecrease))
								{
									if(trainTargetDistanceBehind_base <= trainTargetDistanceBehind_maxPickup.ValueForInput(distanceTravelledThisGame))
									{
										float decrease = trainTargetDistanceBehind_decreasePerSec_normal * d;
										trainTargetDistanceBehind_base = Mathf.Max(trainTargetDistanceBehind_base - decrease, trainTargetDistanceBehind_initial);
									}
									else
									{
										float decrease = trainTargetDistanceBehind_decreasePerSec_far * d;
										trainTargetDistanceBehind_base = Mathf.Max(trainTargetDistanceBehind_base - decrease, trainTargetDistanceBehind_initial);
									}
								}
							}
						}
						break;
				}

				// Must do this before train._Update() so the positions are up to date
				trackList.SetTrackEndPos();

				// Captured before the train updates, so the crash check at the end of this block
				// sees only the change made this frame.
				Train.e_trainState oldTrainState = train.trainState;
				// Advanced after the buffer logic, so that logic compared against the previous
				// frame's age.
				gameAge += d;

				CLsaveData.GetInstance().IncrementTotalGameTime(d);

				float trackEndZ = trackList.GetTrackEndZ();
				// The train stays still until the track end reaches z 13 (or 1 with fastStart), or
				// the train has already moved past z 0.1.
				float threshold = GameManager.GetInstance().fastStart ? 1f : 13f;
				if(trackEndZ >= threshold || train.GetFrontZ() > 0.1f)
				{
					// Distance from start shrinks as the train backs up. If reversing began at 200
					// with min 8 and max 40, the buffer starts reversing at 192 and reversing
					// stops at 160. The WaitingToReverse check makes the 192 step fire only once.
					if(train.trainState == Train.e_trainState.Reversing)
					{
						if(train.GetFrontDistanceFromStart() <= trainReverseTargetDistanceMax)
						{
							if(bufferState != e_bufferState.StoppingReversing)
							{
								stopReversing();
							}
						}
						else if(train.GetFrontDistanceFromStart() <= trainReverseTargetDistanceMin
								&& bufferState == e_bufferState.WaitingToReverse)
						{
							setBufferState(e_bufferState.StartingToReverse);
							gameUI_game.ShowGo();
							gameUI_game.HidePause();
						}
					}

					// Character groups on segments before the train front's segment are then
					// dropped from the lookahead.
					train._Update(d);

					// Remove old character groups
					GetComponent<CharacterGroupsLookahead>().RemoveAllCharacterGroupsBeforeTrackSection(train.GetFrontTrackSegmentNum());
				}

				Vector3 bufferPos = trackList.GetBufferPos();
				float bufferZ = bufferPos.z;
				int startScore = distanceTravelledThisGame;

				distanceTravelledThisGame = (int)(Mathf.Max(distanceTravelledThisGame, (bufferZ)/2f));
				if(distanceTravelledThisGame > startScore)
				{
					int bestScore = CLsaveData.GetInstance().bestScore;
					// The sound plays once: on the frame the score first passes the saved best,
					// and only if the score is above 20.
					if(startScore <= bestScore && distanceTravelledThisGame > bestScore && distanceTravelledThisGame > 20)
					{
						uiAudioSource.PlayOneShot(newHighScoreSound);
					}
					gameUI_game.SetDistanceText();
					GetComponent<GameUI3D>().HandleCurrentScoreIncrease(startScore, distanceTravelledThisGame);

					// Ground type is sampled 14 units ahead of the score's z, e.g. score 100
					// samples z 214. Only values below 10 that differ from the current type fade
					// the lighting and play the sound.
					float scoreZ = (distanceTravelledThisGame * 2) + 14;
					int newGroundTypeForScoreZ = groundList.GetGroundTypeAtZ(scoreZ);

					if(newGroundTypeForScoreZ < 10 && newGroundTypeForScoreZ != currentGroundType)
					{
						Debug.Log("d=" + scoreZ + " gt=" + newGroundTypeForScoreZ);
						lightingSwitchToGroundType(newGroundTypeForScoreZ);

						uiAudioSource.PlayOneShot(newGroundTypeSound);
						currentGroundType = newGroundTypeForScoreZ;
					}
				}

				setCameraPositions(true);
				setActiveCamera();

				float trackEndZFlat = trackList.GetTrackEndZ();
				Vector3 nextGroundPos = groundList.GetNextGroundPos();

				// When the track end is within 40 units of the next ground position, one more
				// chunk is added this frame. Otherwise the frame trims old track and ground
				// instead.
				if(trackEndZFlat > (nextGroundPos.z - 40f))
				{
					// Halved to score units for the friend-score markers, e.g. z 141 becomes 70.
					int nextGroundPosZ = ((int)nextGroundPos.z) >> 1;
					int nextPrefabNum;
					if(isTutorial && tutorialCount < tutorialOrder.Length)
					{
						nextPrefabNum = tutorialOrder[tutorialCount++];
					}
					else
					{
						nextPrefabNum = groundList.ChooseRandomGroundPrefabNum(nextGroundPos.z);
					}
					// Encoded prefab numbers split by thousands, e.g. 3005 is ground type 3,
					// prefab 5.
					int groundTypeForNextPrefab = nextPrefabNum / 1000;
					int prefabNumForNextPrefab = nextPrefabNum % 1000;
					groundList.AddGroundPrefabNum(groundTypeForNextPrefab, prefabNumForNextPrefab, nextGroundPos.x, nextGroundPos.z);

					// The new chunk covers score range [old, new - 1]. Score markers are added
					// only for that range and only outside the tutorial.
					int newNextGroundPosZ = ((int)groundList.GetNextGroundPos().z) >> 1;

					if(!isTutorial)
					{
						if (GameManager.GetInstance().showFakeFriendsScores)
						{
							GetComponent<GameUI3D>().AddTestScores(nextGroundPosZ, newNextGroundPosZ - 1);
						}
						else
						{
							GetComponent<GameUI3D>().AddFriendsScores(nextGroundPosZ, newNextGroundPosZ - 1);
						}
					}

					// Once a chunk of the target type has been placed and a second type may load,
					// a different enabled, unlocked type is picked. The current one is excluded,
					// so with only one available type nothing changes.
					if(nextGroundTypeNum == groundTypeForNextPrefab && canLoadAnotherGroundType())
					{
						List<int> availableGroundTypes = new List<int>(groundData.groundTypes.Length);
						for (int i=0;i<groundData.groundTypes.Length;i++)
						{
							if (groundData.groundTypes[i].enabled && CLsaveData.GetInstance().IsUnlocked(groundData.groundTypes[i].unlockID))
							{
								availableGroundTypes.Add(i);
							}
						}
						if (availableGroundTypes.Count > 1)
						{
							availableGroundTypes.Remove(groundTypeForNextPrefab);
							nextGroundTypeNum = availableGroundTypes[Random.Range(0, availableGroundTypes.Count)];
							Debug.Log("Chose next ground type " + nextGroundTypeNum + " from " + availableGroundTypes.Count + " unlocked (excluding current)");
							groundList.SetGroundTypeRequired(nextGroundTypeNum);
						}
						else
						{
							Debug.Log("Can't choose next ground type because no others unlocked yet");
						}
					}
				}
				else
				{
					// Track and ground are kept 30 + reverseMaxDistance units behind the earlier
					// of the train front and the last funnel before the track end, so a reversing
					// train never runs off the kept track.
					float lastTrainTurnAroundZ = groundList.GetLastFunnelZBefore(trackEndZFlat);
					float trainZ = train.GetFrontZ();
					trackList.RemoveTrackBeforeZ(Mathf.Min(lastTrainTurnAroundZ, trainZ) - 30f - reverseMaxDistance);
					groundList.RemoveGroundBeforeZ(Mathf.Min(lastTrainTurnAroundZ, trainZ) - 30f - reverseMaxDistance);
				}

				// Train will have moved, so get a new collision distance.
				// *** IMPORTANT ***
				// Do this before you check for oldTrainState != Crashed & train.trainState == Crashed - otherwise the train.trainState might change after the check (e.g. we reverse into the coin machine)
				float lastTrainDistanceToCollision = trainDistanceToCollision;
				trainDistanceToCollision = train.GetLookaheadCollisionDistanceFromTrain();

				// Bubbles fire only when the distance crosses 20 in either direction, not on every
				// frame inside the window.
				if(lastTrainDistanceToCollision > 20f && trainDistanceToCollision <= 20f)
				{
					Debug.Log("Train about to collide");
					train.SetBubbleType(Train.e_bubbleType.AboutToCrash);
				}
				else if(lastTrainDistanceToCollision <= 20f && trainDistanceToCollision > 20f)
				{
					Debug.Log("Train stopped being about to collide");
					train.SetBubbleType(Train.e_bubbleType.AvertedCrash);
				}

				// Only show the full bubble if none of the other bubble types are being shown.
				if(train.GetBubbleType() != Train.e_bubbleType.AboutToCrash)
				{
					// The full bubble shows when the train has no space and a character group lies
					// fewer than 3 segments ahead of its front. It is cleared only when the bubble
					// is currently the full one.
					if(train.GetNumSpaces() == 0
						&& GetComponent<CharacterGroupsLookahead>().GetFirstCharacterGroupTrackSectionNum() < (train.GetFrontTrackSegmentNum() + 3))
					{
						if(train.GetBubbleType() != Train.e_bubbleType.Full)
						{
							train.SetBubbleType(Train.e_bubbleType.Full);
						}
					}
					else if(train.GetBubbleType() == Train.e_bubbleType.Full)
					{
						train.SetBubbleType(Train.e_bubbleType.None);
					}
				}

				// Train distance debug UI
				if(trainDistanceDebugEnabled)
				{
					// Each marker sets both x anchors to its value as a fraction of fullMax, the
					// larger of max + 4 and the current target. With max 10 and target 7, fullMax
					// is 14 and the target marker sits at 0.5.
					trainDistanceDebugUI.SetActive(true);

					float target = trainTargetDistanceBehind.ValueForInput(distanceTravelledThisGame);
					float min = trainTargetDistanceBehind_initial;
					float max = trainTargetDistanceBehind_maxPickup.ValueForInput(distanceTravelledThisGame);

					float trainTargetDistance = GetTrainTargetDistanceBehind();
					float trainActualDistance = train.GetFrontDistanceFromBuffer();

					float fullMax = Mathf.Max(max + 4, trainTargetDistance);

					float frac;

					frac = CLutil.MapRange_clamp(target, 0f, fullMax, 0f, 1f);
					RectTransform rt;
					Vector2 v;
					rt = trainDistanceDebug_min.GetComponent<RectTransform>();
					v = rt.anchorMin;
					v.x = frac;
					rt.anchorMin = v;
					v = rt.anchorMax;
					v.x = frac;
					rt.anchorMax = v;

					frac = CLutil.MapRange_clamp(min, 0f, fullMax, 0f, 1f);
					rt = trainDistanceDebug_mid.GetComponent<RectTransform>();
					v = rt.anchorMin;
					v.x = frac;
					rt.anchorMin = v;
					v = rt.anchorMax;
					v.x = frac;
					rt.anchorMax = v;

					frac = CLutil.MapRange_clamp(max, 0f, fullMax, 0f, 1f);
					rt = trainDistanceDebug_max.GetComponent<RectTransform>();
					v = rt.anchorMin;
					v.x = frac;
					rt.anchorMin = v;
					v = rt.anchorMax;
					v.x = frac;
					rt.anchorMax = v;

					frac = CLutil.MapRange_clamp(trainTargetDistance, 0f, fullMax, 0f, 1f);
					rt = trainDistanceDebug_trainTarget.GetComponent<RectTransform>();
					v = rt.anchorMin;
					v.x = frac;
					rt.anchorMin = v;
					v = rt.anchorMax;
					v.x = frac;
					rt.anchorMax = v;

					frac = CLutil.MapRange_clamp(trainActualDistance, 0f, fullMax, 0f, 1f);
					rt = trainDistanceDebug_trainActual.GetComponent<RectTransform>();
					v = rt.anchorMin;
					v.x = frac;
					rt.anchorMin = v;
					v = rt.anchorMax;
					v.x = frac;
					rt.anchorMax = v;
				}

				// Advances the boarding and alighting hop animations.
				updateCharacterPickups();
				updateCharacterDropoffs();

				// Advances any lighting fade started by a ground-type change.
				lightingUpdate();

				// If the train crashed then show the gameover screen.
				if(oldTrainState != Train.e_trainState.Crashed && train.trainState == Train.e_trainState.Crashed)
				{
					// Fires only on the frame the train's state changes to Crashed, so this path
					// handles each crash once.
					handleTrainCrash(e_gameEndReason.HitBuffer);
				}
			}
			else if(isTutorial)
			{
				// After a tutorial crash the camera keeps following. Once UI time since the
				// failure crosses 1 s, the failure dialog is shown once.
				setCameraPositions(true);
				setActiveCamera();

				if(tutorialFailed)
				{
					float age = tutorialFailAge;
					tutorialFailAge += GameManager.GetInstance().GetUIDeltaTime();
					// 1s is how long the crash sound and brake sound play for - if we don't wait for this to finish we'll have problems
					if(age < 1f && tutorialFailAge >= 1f)
					{
						if(tipDialogSound != null)
						{
							uiAudioSource.PlayOneShot(tipDialogSound);
						}
						gameUI_dialogManager.ShowTutorialDialog(LanguageManager.Instance.GetTextValue("Dialog.TutorialFailed"), LanguageManager.Instance.GetTextValue("Dialog.GotIt"), onTutorialFailed, true);
					}
				}
			}
			break;

		case e_gameState.Paused:
			break;

		case e_gameState.AboutToContinue:
			gameUI_aboutToContinue._Update(d);
			break;

		case e_gameState.GameOver_Continue:
			setCameraPositions(true);
			setActiveCamera();
			gameUI_gameOverContinue._Update(d);
			break;

		case e_gameState.GameOver_End:
			setCameraPositions(true);
			setActiveCamera();
			gameUI_gameOverEnd._Update(d);
			break;

		case e_gameState.FreeGift:
			break;

		case e_gameState.Fruity:
			break;

		case e_gameState.Settings:
			gameUI_settings._Update();
			break;

		case e_gameState.Store:
			gameUI_store._Update();
			break;

		case e_gameState.Language:
			break;

		case e_gameState.Credits:
			break;

		case e_gameState.Album:
			gameUI_album._Update();
			break;

		default: Debug.LogError("This shouldn't happen"); break;
		}



		// Runs for every state, so outside StartScreen and Playing it sets the tutorial animation
		// back to 0.
		tutorialUpdate();

		gameUI_game.SetMoneyText();
	}

	/// <summary>
	/// Applies nextGameState only for the listed targets. Any other target logs an error and leaves
	/// the state unchanged.
	/// </summary>
	public void SwitchToNextState()
	{
		switch(nextGameState)
		{
			case e_gameState.Loading:
			case e_gameState.StartScreen:
			case e_gameState.Playing:
			case e_gameState.GameOver_End:
			case e_gameState.FreeGift:
			case e_gameState.Fruity:
			case e_gameState.Settings:
			case e_gameState.Store:
			case e_gameState.Language:
			case e_gameState.Credits:
			case e_gameState.Album:
				SetGameState(nextGameState);
				break;

			default:
				Debug.LogError("This shouldn't happen");
				break;
		}
	}

	public void PlayDefaultButtonSound()
	{
		uiAudioSource.PlayOneShot(defaultButtonSound);
	}

	/// <summary>
	/// Ignored when asked for the current state. Otherwise it records the target and restarts the
	/// exit timer.
	/// </summary>
	public void SetNextGameState(e_gameState _nextGameState)
	{
		if(_nextGameState != gameState)
		{
			nextGameState = _nextGameState;
			currentStateIsExiting = true;
			exitAge = 0f;
		}
	}

	/// <summary>
	/// Leaves the old state, then enters the new one. States with no leave case (Playing, Paused,
	/// AboutToContinue, the game-over states) leave their UI for the entered state's branch to
	/// manage. The final timeScale write resets the 0 set by a tutorial dialog whenever the new
	/// state is not Paused or AboutToContinue.
	/// </summary>
	public void SetGameState(e_gameState newGameState)
	{
		e_gameState oldGameState = gameState;
		gameState = newGameState;
		gameStateAge = 0f;
		// Clearing this ends any exit transition that SetNextGameState started.
		currentStateIsExiting = false;

		// Leave the old state
		switch(oldGameState)
		{
			case e_gameState.Loading:
				gameUI_loading.Hide();
				break;
			case e_gameState.StartScreen:
				gameUI_startScreen.Hide();
				break;
			case e_gameState.DebugMenu:
				if(gameUI_debugMenu != null)
				{
					gameUI_debugMenu.Hide();
				}
				break;
			case e_gameState.GroundTypesScreen:
				gameUI_groundTypesScreen.Hide();
				break;
			case e_gameState.TrainScreen:
				gameUI_trainScreen.Hide();
				break;
			case e_gameState.AboutToContinue:
				gameUI_aboutToContinue.Hide();
				break;
			case e_gameState.FreeGift:
				gameUI_freeGift.Hide();
				break;
			case e_gameState.Fruity:
				gameUI_fruity.Hide();
				break;
			case e_gameState.Settings:
				gameUI_settings.Hide();
				break;
			case e_gameState.Store:
				gameUI_store.Hide();
				break;
			case e_gameState.Language:
				gameUI_language.Hide();
				break;
			case e_gameState.Credits:
				gameUI_credits.Hide();
				break;
			case e_gameState.Album:
				// Restores the distance displays that entering Album hid.
				gameUI_game.ShowDistance();
				gameUI_game.ShowBestDistance();
				gameUI_album.Hide();
				break;
		}

		Debug.Log("Set Game State: " + gameState);

		// Enter the new state
		switch(gameState)
		{
			case e_gameState.Loading:
				levelLoadingStart();
				gameUI_loading.Show();
				gameUI_game.HideMoney();
				break;

			// Resets per-run game-over flags, registers for notifications once three or more games
			// have been played, refreshes sales and notifications, and snapshots achievement
			// counters. lastMoveTime restarts the tutorial idle timer.
			case e_gameState.StartScreen:
				gameOverHaveSeenGameOverText = false;
				gameUI_gameOverEnd.OnNewGame();
				gameUI_game.SetDistanceText();
				gameUI_game.HideDistance();
				gameUI_game.HideBestDistance();
				gameUI_startScreen.Show();
				CLsaveData.GetInstance().SetupSales();
				if(CLsaveData.GetInstance().totalGamesPlayed >= 3 && !CLsaveData.GetInstance().haveRegisteredForNotifications)
				{
					GetComponent<CLnotificationsManager>().RegisterForNotifications();
				}
				GetComponent<CLnotificationsManager>().SetNotifications();
				startOfGame_TotalDifferentPassengersDroppedOff25 = CLsaveData.GetInstance().GetAchievementCurrentValue(AchievementTypes.e_achievement.TotalDifferentPassengersDroppedOff25);
				startOfGame_TotalDifferentPassengersDroppedOff50 = CLsaveData.GetInstance().GetAchievementCurrentValue(AchievementTypes.e_achievement.TotalDifferentPassengersDroppedOff50);
				lastMoveTime = Time.time;
				gameUI_game.ShowMoney(true);
				break;

			case e_gameState.DebugMenu:
				if(gameUI_debugMenu != null)
				{
					gameUI_debugMenu.Show();
				}
				gameUI_game.ShowMoney(false);
				break;

			case e_gameState.GroundTypesScreen:
				gameUI_groundTypesScreen.Show();
				gameUI_game.ShowMoney(true);
				break;

			case e_gameState.TrainScreen:
				gameUI_trainScreen.Show();
				gameUI_game.ShowMoney(true);
				break;

			case e_gameState.Playing:
				// Only a start from StartScreen resets gameAge and the money display, so resuming
				// or continuing keeps the run's values.
				if(oldGameState == e_gameState.StartScreen)
				{
					gameAge = 0f;
					lastMoveTime = Time.time;
					gameUI_game.ResetMoneyText();
				}
				gameUI_risers.Show();
				gameUI_game.ShowDistance();
				gameUI_game.HideBestDistance();
				gameUI_game.SetPassengersText();
				gameUI_game.ShowPassengers();
				gameUI_game.ShowPause();
				gameUI_game.ShowMoney(false);
				break;

			case e_gameState.Paused:
				gameUI_game.ShowMoney(false);
				break;

			case e_gameState.AboutToContinue:
				gameUI_aboutToContinue.Show();
				gameUI_game.ShowMoney(false);
				break;

			case e_gameState.GameOver_Continue:
				gameUI_risers.Hide();
				gameUI_game.HidePassengers();
				gameUI_game.HidePause();
				gameUI_game.ShowBestDistance();
				gameUI_gameOverContinue.Show();
				gameUI_game.ShowMoney(true);
				CLsaveData.GetInstance().SetupSales();
				GetComponent<CLnotificationsManager>().SetNotifications();
				break;

			case e_gameState.GameOver_End:
				gameUI_risers.Hide();
				gameUI_game.HidePassengers();
				gameUI_game.HidePause();
				gameUI_game.ShowBestDistance();
				gameUI_gameOverEnd.Show();
				gameUI_game.ShowMoney(false);
				CLsaveData.GetInstance().SetupSales();
				GetComponent<CLnotificationsManager>().SetNotifications();
				break;

			case e_gameState.FreeGift:
				gameUI_freeGift.Show();
				gameUI_game.ShowMoney(false);
				break;

			case e_gameState.Fruity:
				gameUI_fruity.Show();
				gameUI_game.ShowMoney(false);
				break;

			case e_gameState.Settings:
				gameUI_settings.Show();
				gameUI_game.ShowMoney(false);
				break;

			case e_gameState.Store:
				gameUI_store.Show();
				gameUI_game.ShowMoney(false);
				break;

			case e_gameState.Language:
				gameUI_language.Show();
				gameUI_game.ShowMoney(false);
				break;

			case e_gameState.Credits:
				gameUI_credits.Show();
				gameUI_game.ShowMoney(false);
				break;

			case e_gameState.Album:
				gameUI_game.HideDistance();
				gameUI_game.HideBestDistance();
				gameUI_game.HideMoney();
				gameUI_album.Show();
				break;

			default:
				Debug.LogError("This shouldn't happen");
				break;
		}

		// Game time stops only in Paused and AboutToContinue.
		Time.timeScale = (gameState == e_gameState.Paused || gameState == e_gameState.AboutToContinue) ? 0f : 1f;
	}

	/// <summary>
	/// Picks the tutorial animation state and shows pending tutorial dialogs. With fuel and repair
	/// available and no track laid for over a second, it uses 3 when the track end is below z 12,
	/// or below 15 but more than 4 units sideways, and 2 when below 15 and near the centre.
	/// Otherwise it is 0.
	/// </summary>
	private void tutorialUpdate()
	{
		int animState = 0;
		if(gameState == e_gameState.Playing && isTutorial && tutorialFailed)
		{
			animState = 0;
		}
		else if(gameState == e_gameState.StartScreen || gameState == e_gameState.Playing)
		{
			float timeSinceLastMove = Time.time - lastMoveTime;
			Vector3 trackEndPos;
			float trackEndRot;
			trackList.GetTrackEndPositionAndRotation(out trackEndPos, out trackEndRot);
			if(CLsaveData.GetInstance().currentTrain.GetFuelPercentage() > 0 && CLsaveData.GetInstance().currentTrain.GetRepairPercentage() > 0)
			{
				if(timeSinceLastMove > 1f)
				{
					if(trackEndPos.z < 12f)
					{
						animState = 3;
					}
					else if(trackEndPos.z < 15f)
					{
						if(Mathf.Abs(trackEndPos.x) > 4f)
						{
							animState = 3;
						}
						else
						{
							animState = 2;
						}
					}
				}
				else
				{
					animState = 0;
				}
			}
		}

		if(gameState == e_gameState.Playing && tutorialTriggered != null)
		{
			// A trigger is shown only if it comes later in TutorialNum order than the last one
			// shown, so re-entering an earlier trigger does nothing. End waits an extra 1.5 s of
			// game age.
			if(lastTutorialTrigger == null || tutorialTriggered.tutorialNum > lastTutorialTrigger.tutorialNum)
			{
				float delay = 0f;
				if(tutorialTriggered.tutorialNum == TutorialTrigger.TutorialNum.End)
				{
					delay = 1.5f;
				}

				if(gameAge >= tutorialTriggeredGameAge + delay)
				{
					bool showHighlight = false;
					if(tutorialTriggered.highlightLocator != null)
					{
						// Walks up the parents to the first object with a Canvas, then scales the
						// locator's viewport position by that canvas's size. Viewport (0.5, 0.25)
						// on a 1080 by 1920 canvas gives (540, 480).
						RectTransform canvasRect = tutorialHighlightUI.transform.parent.GetComponent<RectTransform>();
						while (canvasRect.GetComponent<Canvas>() == null)
						{
							canvasRect = canvasRect.parent.GetComponent<RectTransform>();
						}

						float canvasWidth = canvasRect.sizeDelta.x;
						float canvasHeight = canvasRect.sizeDelta.y;
						Vector3 viewportPos = cam_main_persp.GetComponent<Camera>().WorldToViewportPoint(tutorialTriggered.highlightLocator.position);
						Vector2 pos = new Vector2(viewportPos.x * canvasWidth, viewportPos.y * canvasHeight);
						RectTransform rt = tutorialHighlightUI.transform as RectTransform;
						rt.anchoredPosition = pos;
						tutorialHighlightUI.SetActive(true);
						showHighlight = true;
					}

					// Every tutorial dialog freezes time. The dismissal callbacks set
					// Time.timeScale back to 1.
					switch(tutorialTriggered.tutorialNum)
					{
						case TutorialTrigger.TutorialNum.Coins:
							if(tipDialogSound != null)
							{
								uiAudioSource.PlayOneShot(tipDialogSound);
							}
							gameUI_dialogManager.ShowTutorialDialog(LanguageManager.Instance.GetTextValue("Dialog.TutorialCoins"), LanguageManager.Instance.GetTextValue("Dialog.GotIt"), onTutorialDialogDismissed, showHighlight);
							Time.timeScale = 0f;
							break;

						case TutorialTrigger.TutorialNum.Pickup:
							if(tipDialogSound != null)
							{
								uiAudioSource.PlayOneShot(tipDialogSound);
							}
							gameUI_dialogManager.ShowTutorialDialog(LanguageManager.Instance.GetTextValue("Dialog.TutorialPickup"), LanguageManager.Instance.GetTextValue("Dialog.GotIt"), onTutorialDialogDismissed, showHighlight);
							Time.timeScale = 0f;
							break;

						case TutorialTrigger.TutorialNum.DropOff:
							if(tipDialogSound != null)
							{
								uiAudioSource.PlayOneShot(tipDialogSound);
							}
							gameUI_dialogManager.ShowTutorialDialog(LanguageManager.Instance.GetTextValue("Dialog.TutorialDropoff"), LanguageManager.Instance.GetTextValue("Dialog.GotIt"), onTutorialDialogDismissed, showHighlight);
							Time.timeScale = 0f;
							break;

						case TutorialTrigger.TutorialNum.End:
							if(tipDialogSound != null)
							{
								uiAudioSource.PlayOneShot(tipDialogSound);
							}
							train.StopTrainSound();
							gameUI_dialogManager.ShowTutorialDialog(LanguageManager.Instance.GetTextValue("Dialog.TutorialComplete"), LanguageManager.Instance.GetTextValue("Dialog.OK"), onTutorialCompleted, showHighlight);
							Time.timeScale = 0f;
							break;
					}

					// Consumed, so the same trigger is not shown again until a later one replaces
					// it.
					lastTutorialTrigger = tutorialTriggered;
					tutorialTriggered = null;
					tutorialTriggeredGameAge = 0f;
				}
			}
		}

		gameUI_tutorial.SetAnimState(animState);
	}

	/// <summary>
	/// Touch input is forwarded only to the album screen.
	/// </summary>
	public void HandleTouchBegan(Vector2 touchPos)
	{
		if(gameState == e_gameState.Album)
		{
			gameUI_album.HandleTouchBegan(touchPos);
		}
	}

	public void HandleTouchMoved(Vector2 touchPos)
	{
		if(gameState == e_gameState.Album)
		{
			gameUI_album.HandleTouchMoved(touchPos);
		}
	}

	public void HandleTouchEnded(Vector2 touchPos)
	{
		if(gameState == e_gameState.Album)
		{
			gameUI_album.HandleTouchEnded(touchPos);
		}
	}

	public void HandleTouchCanceled(Vector2 touchPos)
	{
		if(gameState == e_gameState.Album)
		{
			gameUI_album.HandleTouchCanceled(touchPos);
		}
	}

	/// <summary>
	/// Back does nothing while an ad, purchase or restore is running. Otherwise it closes an open
	/// dialog, then the coin store, and only then acts on the state. On the start screen it quits
	/// the application.
	/// </summary>
	public void HandleBackButton()
	{
		if(GameManager.GetInstance().GetComponent<CLadManager>().IsAdInProgress())
		{
			return;
		}

		if(GameManager.GetInstance().GetComponent<CLpurchaseManager>().IsPurchaseInProgress()
			|| GameManager.GetInstance().GetComponent<CLpurchaseManager>().IsRestoreInProgress())
		{
			return;
		}

		if(gameUI_dialogManager.TryToDismissDialog())
		{
			return;
		}

		if(gameUI_coinStore.TryToDismissCoinStore())
		{
			return;
		}

		switch(gameState)
		{
			case e_gameState.Loading:
				break;
			case e_gameState.StartScreen:
				Debug.Log("QUIT");
				Application.Quit();
				break;
			case e_gameState.DebugMenu:
				if(gameUI_debugMenu != null)
				{
					gameUI_debugMenu.HandleBackButton();
				}
				break;
			case e_gameState.GroundTypesScreen:
				gameUI_groundTypesScreen.HandleBackButton();
				break;
			case e_gameState.TrainScreen:
				gameUI_trainScreen.HandleBackButton();
				break;
			case e_gameState.Playing:
				gameUI_game.OnPauseButtonPressed();
				break;
			case e_gameState.Paused:
				gameUI_game.OnPauseButtonPressed();
				break;
			case e_gameState.AboutToContinue:
				gameUI_game.OnPauseButtonPressed();
				break;
			case e_gameState.GameOver_Continue:
				gameUI_gameOverContinue.HandleBackButton();
				break;
			case e_gameState.GameOver_End:
				gameUI_gameOverEnd.HandleBackButton();
				break;
			case e_gameState.FreeGift:
				break;
			case e_gameState.Fruity:
				gameUI_fruity.HandleBackButton();
				break;
			case e_gameState.Settings:
				gameUI_settings.HandleBackButton();
				break;
			case e_gameState.Store:
				gameUI_store.HandleBackButton();
				break;
			case e_gameState.Language:
				gameUI_language.HandleBackButton();
				break;
			case e_gameState.Credits:
				gameUI_credits.HandleBackButton();
				break;
			case e_gameState.Album:
				gameUI_album.HandleBackButton();
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Crash effects, then the outcome. Outside the tutorial, it goes to GameOver_Continue if a
	/// continue is allowed, else to GameOver_End with results recorded. A tutorial crash marks
	/// failure and queues the tutorial again on ground type 0.
	/// </summary>
	void handleTrainCrash(e_gameEndReason reason)
	{
		train.SetBubbleType(Train.e_bubbleType.Crashed);
		trackList.SetBufferAnimating(false);

		Vector3 trackEndPos;
		float trackEndRot;
		trackList.GetTrackEndPositionAndRotation(out trackEndPos, out trackEndRot);

		trackEndPos = trackList.GetBufferPos();

		if (GameManager.GetInstance().enableScreenShotSharing && (!isTutorial))
		{
			// The screenshot camera is moved 15 units back along its own forward from the buffer.
			// The 3D UI is hidden only while the capture call runs.
			screenShotCamera.transform.position = trackEndPos - (15f * screenShotCamera.transform.forward);
			ui_3d.SetActive(false);

			screenShotScoreText.text = string.Format (LanguageManager.Instance.GetTextValue ("GameOverEnd.ScreenShotScoreTextFormat"), CLutil.FormatInteger (distanceTravelledThisGame));

			GetComponent<ScreenShot>().DoScreenShot();
			ui_3d.SetActive(true);
		}

		uiAudioSource.PlayOneShot(trainCrashSound);
		GameObject go = Object.Instantiate(prefab_explosion, train.GetFrontPos(), Quaternion.identity);
		go.transform.parent = dynamicObjectParent;
		// The explosion is parented to the dynamic objects and destroyed after 5 s.
		Object.Destroy(go, 5f);
		addCameraShake(1f);

		gameEndReason = reason;

		if (!isTutorial)
		{
			if (canContinue())
			{
				SetGameState(e_gameState.GameOver_Continue);
			}
			else
			{
				SetGameState(e_gameState.GameOver_End);
				HandleGameOver ();
			}
		}
		else
		{
			GameManager.GetInstance().GetComponent<CLanalytics>().RecordTutorialOutcome(CLanalytics.TutorialOutcome.Crash);

			tutorialFailed = true;
			SetNextStartGroundType(0, true);
		}
	}

	/// <summary>
	/// Records the run, processes unlocks earned from passengers dropped off, saves, then posts the
	/// score and analytics. The unlock analytics event reads save totals after RecordEndResult, so
	/// they include this run.
	/// </summary>
	public void HandleGameOver()
	{
		CLsaveData saveData = CLsaveData.GetInstance();
		saveData.RecordEndResult(distanceTravelledThisGame, Mathf.FloorToInt(distanceReversedThisGame), passengersDroppedOffThisGame, passengersDisappointedThisGame);

		int unlockID;
		bool unlocked = saveData.ProcessUnlocks (passengersDroppedOffThisGame, out unlockID);
		if (unlocked)
		{
			GameManager.GetInstance ().handleUnlocked (unlockID);
		}

		saveData.Save();
		GetComponent<CLgameCenterManager>().PostScore(distanceTravelledThisGame);
		GetComponent<CLanalytics>().RecordEndResult(numContinuesThisGame, distanceTravelledThisGame, moneyCollectedThisGame, passengersCollectedThisGame, passengersDroppedOffThisGame, passengersDisappointedThisGame, CLsaveData.GetInstance().currentTrain.trainType.editorLabel, train.GetMaxPassengers(), gameAge);

		if (unlocked)
		{
			// Record an unlock event in case it affects analytics
			CLlongTermObjectives.LongTermObjective objective = GameManager.GetInstance().longTermObjectives.GetObjectiveFromUnlockID (unlockID);
			GetComponent<CLanalytics>().RecordUnlock(unlockID, objective.editorLabel, saveData.totalGamesPlayed, (int)saveData.totalGameTime, saveData.totalDistanceTravelledForward, saveData.bestScore);
		}
	}

	/// <summary>
	/// Lets the player end a continue's reversing early.
	/// </summary>
	public void HandleGoButton()
	{
		if(train.trainState == Train.e_trainState.Reversing)
		{
			stopReversing();
		}
	}

	/// <summary>
	/// Sets both reverse targets from the current front distance; the buffer waits until the train
	/// has backed reverseMinDistance. Counting the continue here moves GetContinueCost to the next
	/// price and restarts the post-continue speed multiplier from this score.
	/// </summary>
	public void DoContinue()
	{
		// Start the train reversing
		trainReverseStartDistance = train.GetFrontDistanceFromStart();
		trainReverseTargetDistanceMin = trainReverseStartDistance - reverseMinDistance;
		trainReverseTargetDistanceMax = trainReverseStartDistance - reverseMaxDistance;
		train.SetTrainState(Train.e_trainState.StartingToReverse, 0f);
		// Start the buffer waiting for the target train distance.
		setBufferState(e_bufferState.WaitingToReverse);

		numContinuesThisGame++;
		distanceTravelledAtContinue = distanceTravelledThisGame;

		gameOverHaveSeenGameOverText = false;
		SetNextGameState(e_gameState.Playing);
	}

	/// <summary>
	/// Leaving for Loading builds a fresh run through createSetup.
	/// </summary>
	public void DoRestart()
	{
		SetNextGameState(e_gameState.Loading);
	}

	/// <summary>
	/// Places one best-score banner per run at z = best * 2, when the track step starts within the
	/// 2-unit window 10 units before it. With best 100 the banner goes at z 200, triggered for pz
	/// in [190, 192). Only moveUp calls this.
	/// </summary>
	private void triggerPlane(float _z)
	{
		int bestScore = CLsaveData.GetInstance().bestScore;
		if(bestScore > 20)
		{
			float threshold = bestScore * 2;
			float thresholdLeeway = 10f;
			if(_z >= ((threshold - thresholdLeeway)) && _z < (threshold - thresholdLeeway + 2) && plane == null)
			{
				plane = Object.Instantiate(prefab_plane, new Vector3(0f, 0f, threshold), Quaternion.identity);
				plane.transform.parent = dynamicObjectParent;
				plane.GetComponent<Banner>().SetNumber(bestScore);
			}
		}
	}

	public bool HavePassengers()
	{
		return (train.GetNumPassengers() > 0);
	}

	public bool noSteam { get; private set; }

	public void SetNoSteam(bool val)
	{
		noSteam = val;
	}

	/// <summary>
	/// Re-places the current saved train at the start distance and clears lookahead groups. The
	/// collision sentinel is reset as in createSetup.
	/// </summary>
	public void RecreateTrain()
	{
		train.SetCurrentTrain(CLsaveData.GetInstance().currentTrain);
		train.Reset(-trackList.GetStartZ());
		trainDistanceToCollision = 99999f;
		GetComponent<CharacterGroupsLookahead>().Reset();
	}

	/// <summary>
	/// Outside the tutorial, continuing is allowed while fewer continues than prices have been used
	/// and the score is at least continueMinScore, or always with infiniteContinues. With three
	/// prices and score 60, the first three crashes offer a continue and the fourth ends the game.
	/// </summary>
	private bool canContinue()
	{
		if (!isTutorial)
		{
			if ((numContinuesThisGame < continueCosts.Length && distanceTravelledThisGame >= continueMinScore) || GameManager.GetInstance().infiniteContinues)
			{
				return( true );
			}
		}
		return( false );
	}

	/// <summary>
	/// The continue number is 1-based, for display.
	/// </summary>
	public int GetContinueNum()
	{
		return numContinuesThisGame + 1;
	}

	/// <summary>
	/// The clamp keeps extra continues (infiniteContinues) at the last price.
	/// </summary>
	public int GetContinueCost()
	{
		int i = Mathf.Clamp(numContinuesThisGame, 0, continueCosts.Length-1);
		return continueCosts[i];
	}

	/// <summary>
	/// Both overloads act only while Playing, so a collision after game over does not end the game
	/// twice.
	/// </summary>
	public void OnTrainCollision(TrainCarriage trainCarriage)
	{
		Debug.Log("Train Collision with carriage");
		if(gameState == e_gameState.Playing)
		{
			train.SetTrainState(Train.e_trainState.Crashed, 0f);
			handleTrainCrash(e_gameEndReason.HitTrain);
		}
	}
	
	public void OnTrainCollision(TrainEngine trainEngine)
	{
		Debug.Log("Train Collision with buffer");
		if(gameState == e_gameState.Playing)
		{
			train.SetTrainState(Train.e_trainState.Crashed, 0f);
			handleTrainCrash(e_gameEndReason.HitTrain);
		}
	}

	/// <summary>
	/// After a piece is laid, any fixed track the ground defines at the new end is appended.
	/// </summary>
	void tryToAddFixedTrack()
	{
		Vector3 trackEndPos;
		float trackEndRot;
		trackList.GetTrackEndPositionAndRotation(out trackEndPos, out trackEndRot);
		TrackLocators tl = groundList.GetFixedTrackAtPos(trackEndPos, trackEndRot);
		if(tl != null)
		{
			trackList.AddFixedTrack(tl);
		}
	}

	/// <summary>
	/// A move needs passable ground and an accepted piece. On success it adds fixed track, resets
	/// the idle timer that the tutorial animation reads, and re-checks ambience.
	/// </summary>
	void tryToMakeMove(float fromX, float fromZ, float toX, float toZ, GameObject prefab)
	{
		if(groundList.CanMoveFromGroundPosToGroundPos(fromX, fromZ, toX, toZ))
		{
			if(trackList.TryToAddTrack(prefab))
			{
				tryToAddFixedTrack();
				lastMoveTime = Time.time;
				checkForNewAmbience();
			}
		}
	}

	/// <summary>
	/// Picks ambience from the ground type at the current track end.
	/// </summary>
	private void checkForNewAmbience()
	{
		startAmbienceForGroundType(groundList.GetGroundTypeAtZ(trackList.GetTrackEndZ()));
	}

	void removeTrack()
	{
		if(train.GetFrontTrackSegmentNum() < (trackList.GetNumTrackSegments() - 1))
		{
			// Nothing is removed while the train front is on the last segment. Fixed segments at
			// the end are skipped when finding the segment the lookahead must stay before, and the
			// lookahead is pulled back 1 unit at a time until it is before that segment.
			int lastTrackSegmentNum = (trackList.GetNumTrackSegments() - 1);
			// go to the last non-fixed track segment
			while(trackList.IsFixedTrack(lastTrackSegmentNum))
			{
				lastTrackSegmentNum--;
			}
			// if the lookahead is past this non-fixed track segment, move it back
			while(train.GetLookaheadTrackSegmentNum() >= lastTrackSegmentNum)
			{
				train.MoveLookaheadBackward(1.0f);
			}
			// remove the last track segment
			trackList.RemoveLastTrackInstance();
			// Character groups registered on the removed section are dropped.
			GetComponent<CharacterGroupsLookahead>().RemoveAllCharacterGroupsFromTrackSection(trackList.GetNumTrackSegments());
		}
	}

	/// <summary>
	/// Until the player has had or used a spin, the box chance is the fixed start value. After that
	/// it depends on boxes collected this game. The tutorial never spawns boxes.
	/// </summary>
	public GameObject GetRandomPickupPrefab()
	{
		float boxChance;
		if(CLsaveData.GetInstance().spinsRemaining > 0 || CLsaveData.GetInstance().spinsUsed > 0)
		{
			boxChance = pickupBoxChance.ValueForInput(boxesCollectedThisGame);
		}
		else
		{
			boxChance = pickupBoxChanceAtStart;
		}
		bool spawnBox = (!isTutorial) && Random.value < boxChance;

		return( spawnBox ? prefab_pickup_box : prefab_pickup_coin );
	}

	int lastPickupSoundNum;

	/// <summary>
	/// Coins are worth the coin multiplier, e.g. 2 gives $2. Any other pickup grants a spin. The
	/// pickup object is destroyed after 0.05 s.
	/// </summary>
	public void OnPickupCollision(Pickup pickup)
	{
		if(pickup.pickupType == Pickup.PickupType.Money)
		{
			uiAudioSource.PlayOneShot(getCoinSound);
			int amount = CLsaveData.GetInstance().GetCoinMultiplier() * 1;
			gameUI_risers.AddRiser(pickup.transform.position, "$" + amount, Color.green, 20f, 100f, 1f);
			CLsaveData.GetInstance().AddMoney(amount, true, false);
			moneyCollectedThisGame += amount;
		}
		else // PickupType.Special
		{
			uiAudioSource.PlayOneShot(getTokenSound);
			gameUI_risers.AddRiser(pickup.transform.position, LanguageManager.Instance.GetTextValue("Game.1PrizeSpin"), Color.cyan, 20f, 100f, 1f);
			CLsaveData.GetInstance().AddSpin();
			boxesCollectedThisGame++;
		}
		Object.DestroyObject(pickup.gameObject, 0.05f);
	}
	
	/// <summary>
	/// Characters mid-hop onto the train. updateCharacterPickups removes each one when its hop
	/// finishes.
	/// </summary>
	List<PickupCharacterListEntry> pickupCharacterList;
	float lastPickupGameAge;

	void updateCharacterPickups()
	{
		// Each character hops in a 1.5-unit arc from where it stood to half a unit behind the
		// first carriage, following the carriage as it moves. frac grows by delta over
		// pickupStopTimePerPassenger, so at 0.5 s per passenger a hop lasts 0.5 s, and the
		// passenger is only added when frac reaches 1.
		for(int i = pickupCharacterList.Count - 1; i >= 0; i--) // Go backwards because we might remove some
		{
			PickupCharacterListEntry pce = pickupCharacterList[i];
			pce.frac = Mathf.Clamp(pce.frac + (GameManager.GetInstance().GetGameDeltaTime() / train.pickupStopTimePerPassenger), 0f, 1f);
			Vector3 fromPos = pce.fromPos;
			Vector3 toPos = pce.toTransform.position - (pce.toTransform.forward * 0.5f);
			Vector3 thisPos = fromPos + (pce.frac * (toPos - fromPos));
			thisPos.y += 1.5f * Mathf.Sin(pce.frac * Mathf.PI);
			pce.gameObject.transform.position = thisPos;
			
			if(pce.frac >= 1f)
			{
				CLsaveData.GetInstance().IncrementPassengerTimesPickedUp(pce.characterID);
				train.AddPassenger(pce.characterID);
				gameUI_game.SetPassengersText();
				passengersCollectedThisGame++;

				// Clips restart from the first after a gap of more than 1 s. Otherwise they
				// advance and wrap, e.g. 0, 1, 2, 3, 0 with four clips.
				if (gameAge > lastPickupGameAge + 1f)
				{
					lastPickupSoundNum = 0;
				}
				else
				{
					lastPickupSoundNum = (lastPickupSoundNum + 1) % pickupPassengerSounds.Length;
				}
				uiAudioSource.PlayOneShot(pickupPassengerSounds[lastPickupSoundNum]);

				lastPickupGameAge = gameAge;

				Object.DestroyObject(pce.gameObject, 0.05f);
				pickupCharacterList.RemoveAt(i);

				// The third boarding in the tutorial shows the passengers dialog. The highlight is
				// placed by dividing the locator's position by the canvas scale.
				if (isTutorial && passengersCollectedThisGame == 3)
				{
					RectTransform canvasRect = tutorialHighlightUI.transform.parent.GetComponent<RectTransform>();
					while (canvasRect.GetComponent<Canvas>() == null)
					{
						canvasRect = canvasRect.parent.GetComponent<RectTransform>();
					}

					Vector2 pos = passengersTutorialHighlightLocator.position;
					pos.x /= canvasRect.localScale.x;
					pos.y /= canvasRect.localScale.y;
					RectTransform rt = tutorialHighlightUI.transform as RectTransform;
					rt.anchoredPosition = pos;
					tutorialHighlightUI.SetActive(true);

					if(tipDialogSound != null)
					{
						uiAudioSource.PlayOneShot(tipDialogSound);
					}
					gameUI_dialogManager.ShowTutorialDialog(LanguageManager.Instance.GetTextValue("Dialog.TutorialPassengers"), LanguageManager.Instance.GetTextValue("Dialog.GotIt"), onTutorialDialogDismissed, true);
					Time.timeScale = 0f;
				}
			}
		}
	}
	
	/// <summary>
	/// The tutorial spawns every group from z 65 on. Otherwise, at rate 0.15 and z 100 the target
	/// is 15, so a group is allowed while fewer than 15 characters have spawned.
	/// </summary>
	public bool ShouldSpawnCharacterGroupAtZ(float z)
	{
		if(isTutorial)
		{
			return( z >= 65 );
		}
		else
		{
			int numShouldBeBefore = Mathf.RoundToInt(z * targetCharactersPerZ);
			return(totalCharactersSpawned < numShouldBeBefore);
		}
	}

	public void DidSpawnCharacterGroupAtZ(float z, int numCharacters)
	{
		totalCharactersSpawned += numCharacters;
	}
	
	/// <summary>
	/// The tutorial allows 999. Otherwise, at rate 0.075 and z 200 the target is 15, so with 10
	/// already spawned up to 5 more are allowed, and never fewer than 0.
	/// </summary>
	public int GetMaxPickupsToSpawnAtZ(float z)
	{
		if(isTutorial)
		{
			return 999;
		}
		else
		{
			int request = Mathf.RoundToInt(z * targetPickupsPerZ);
			return Mathf.Max(0, request - totalPickupsSpawned);
		}
	}
	
	public void DidSpawnPickupsAtZ(float z, int numPickups)
	{
		totalPickupsSpawned += numPickups;
	}

	/// <summary>
	/// Registers the group on the segment the lookahead is on, so removal by segment in _Update and
	/// removeTrack can find it.
	/// </summary>
	public void OnCharacterGroupLookaheadCollision(CharacterGroup characterGroup)
	{
		GetComponent<CharacterGroupsLookahead>().AddCharacterGroupAtTrackSection(characterGroup, train.GetLookaheadTrackSegmentNum());
	}

	/// <summary>
	/// An empty group is ignored. With space the train stops and the group becomes current. A full
	/// train disappoints everyone in the group and shows a sad bubble.
	/// </summary>
	public void OnCharacterGroupCollision(CharacterGroup characterGroup)
	{
		int numCharacters = characterGroup.GetNumCharacters();
		if (numCharacters > 0) // May not have any people left
		{
			if(train.GetNumSpaces() > 0)
			{
				train.SetTrainState(Train.e_trainState.StoppingForPickup, 0f);
				currentCharacterGroup = characterGroup;
			}
			else
			{
				passengersDisappointedThisGame += numCharacters;
				train.trainOneShotAudioSource.PlayOneShot(trainFullSound);

				characterGroup.AddBubble(prefab_bubble_sad);
			}
		}
	}

	/// <summary>
	/// One step of a pickup stop: returns true when the stop is finished, false after sending one
	/// character on its hop. An empty group is removed and destroyed. A full train disappoints
	/// whoever is left. Each boarding raises the base gap by the pickup increase, capped at the
	/// max-pickup mapping, and leaves it alone if already above.
	/// </summary>
	public bool OnTrainDoPickup()
	{
		int numTrainSpaces = train.GetNumSpaces();
		int numPeopleLeft = currentCharacterGroup.GetNumCharacters();

		if(numTrainSpaces < 1 || numPeopleLeft < 1)
		{
			if (numPeopleLeft < 1)
			{
				GetComponent<CharacterGroupsLookahead>().RemoveCharacterGroup(currentCharacterGroup);
				Object.DestroyObject(currentCharacterGroup.gameObject, 0.05f);
			}
			else if(numTrainSpaces < 1)
			{
				passengersDisappointedThisGame += numPeopleLeft;
				train.trainOneShotAudioSource.PlayOneShot(trainFullSound);

				currentCharacterGroup.AddBubble(prefab_bubble_sad);
			}
			currentCharacterGroup = null;
			return true;
		}
		else
		{
			int characterID;
			GameObject character = currentCharacterGroup.GetFirstCharacter( out characterID );
			if(character != null)
			{
				character.transform.SetParent(dynamicObjectParent, true);
				
				PickupCharacterListEntry pce = new PickupCharacterListEntry();
				pce.characterID = characterID;
				pce.gameObject = character;
				pce.fromPos = character.transform.position;
				pce.toTransform = train.GetFirstCarriageTransform();
				pce.frac = 0f;
				pickupCharacterList.Add(pce);
				
				currentCharacterGroup.RemoveBubble();

				float maxInitialTrainTargetDistanceBehind = trainTargetDistanceBehind_maxPickup.ValueForInput(distanceTravelledThisGame);
				if(trainTargetDistanceBehind_base < maxInitialTrainTargetDistanceBehind)
				{
					trainTargetDistanceBehind_base = Mathf.Min(trainTargetDistanceBehind_base + trainTargetDistanceBehind_increaseOnPickup.ValueForInput(distanceTravelledThisGame), maxInitialTrainTargetDistanceBehind);
				}
			}
			return false;
		}
	}
	
	/// <summary>
	/// One boarding hop: the start point is fixed, the target follows the carriage, and frac runs
	/// from 0 to 1.
	/// </summary>
	class PickupCharacterListEntry
	{
		public int characterID;
		public GameObject gameObject;
		public Vector3 fromPos;
		public Transform toTransform;
		public float frac;
	}

	List<DropoffCharacterListEntry> dropoffCharacterList;

	/// <summary>
	/// The mirror of the pickup hop: each character hops from behind the first carriage to its spot
	/// at the station. Each arrival pays 5 times the coin multiplier, e.g. $10 at multiplier 2, and
	/// counts a dropoff.
	/// </summary>
	void updateCharacterDropoffs()
	{
		for(int i = dropoffCharacterList.Count - 1;i >= 0;i--) // Go backwards because we might remove some
		{
			DropoffCharacterListEntry dce = dropoffCharacterList[i];
			dce.frac = Mathf.Clamp(dce.frac + (GameManager.GetInstance().GetGameDeltaTime() / train.dropoffStopTimePerPassenger), 0f, 1f);
			Vector3 toPos = dce.toPos;
			Vector3 fromPos = dce.fromTransform.position - (dce.fromTransform.forward * 0.5f);
			Vector3 thisPos = fromPos + (dce.frac * (toPos - fromPos));
			thisPos.y += 1.5f * Mathf.Sin(dce.frac * Mathf.PI);
			dce.gameObject.transform.position = thisPos;
			
			if(dce.frac >= 1f)
			{
				dropoffCharacterList.RemoveAt(i);

				int amount = CLsaveData.GetInstance().GetCoinMultiplier() * 5;
				gameUI_risers.AddRiser(thisPos, "$" + amount, Color.green, 20f, 100f, 1f);
				
				uiAudioSource.PlayOneShot(dropOffPassengerSound);
				CLsaveData.GetInstance().IncrementPassengerTimesDroppedOff(dce.characterID);
				CLsaveData.GetInstance().AddMoney(amount, true, false);
				moneyCollectedThisGame += amount;

				passengersDroppedOffThisGame++;
				gameUI_game.SetPassengersText();
			}
		}
	}

	/// <summary>
	/// With the last station at 300 and spacing 150, the next station is allowed from z 450.
	/// </summary>
	public bool ShouldSpawnDropoffStationAtZ(float z)
	{
		if(z - lastDropoffStationZ < minDistanceBetweenDropoffStations)
		{
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Spacing grows 10 per station, so from 140 the gaps run 140, 150, 160 and so on.
	/// </summary>
	public void DidSpawnDropoffStationAtZ(float z)
	{
		lastDropoffStationZ = z;
		minDistanceBetweenDropoffStations += 10f;
	}

	/// <summary>
	/// The train stops only if the station has free spaces. OnTrainDoDropoff then does the work.
	/// </summary>
	public void OnCharacterDropoffCollision(CharacterDropoff characterDropoff)
	{
		int numSpaces = characterDropoff.GetNumCharacterSpacesAvailable();
		if(numSpaces > 0)
		{
			train.SetTrainState(Train.e_trainState.StoppingForDropoff, 0f);
			currentDropoff = characterDropoff;
		}
	}
	
	/// <summary>
	/// One step of a dropoff stop: returns true when the train is empty, the station is full, or
	/// the station gives back no character. Otherwise the character is moved onto the carriage,
	/// hops back to the spot the station placed it at, a happy bubble appears, and the base gap
	/// rises, capped at the max-dropoff mapping.
	/// </summary>
	public bool OnTrainDoDropoff()
	{
		int numSpaces = currentDropoff.GetNumCharacterSpacesAvailable();
		if(train.GetNumPassengers() < 1 || numSpaces < 1)
		{
			currentDropoff = null;
			return true;
		}
		else
		{
			int characterID = train.RemovePassenger();
			GameObject character = currentDropoff.DropoffCharacter(characterID);
			if(character == null)
			{
				currentDropoff = null;
				return true;
			}
			else
			{
				Vector3 fromPos = character.transform.position;
				character.transform.position = train.GetFirstCarriageTransform().position;

				DropoffCharacterListEntry dce = new DropoffCharacterListEntry();
				dce.gameObject = character;
				dce.characterID = characterID;
				dce.fromTransform = train.GetFirstCarriageTransform();
				dce.toPos = fromPos;
				dce.frac = 0f;
				dropoffCharacterList.Add(dce);

				if(currentDropoff.bubbleLocation != null)
				{
					GameObject bubble = Object.Instantiate(prefab_bubble_happy);
					bubble.transform.SetParent(currentDropoff.bubbleLocation, false);
				}
				else
				{
					Debug.Log("currentDropoff has no bubbleLocation");
				}

				float maxInitialTrainTargetDistanceBehind = trainTargetDistanceBehind_maxDropoff.ValueForInput(distanceTravelledThisGame);
				if(trainTargetDistanceBehind_base < maxInitialTrainTargetDistanceBehind)
				{
					trainTargetDistanceBehind_base = Mathf.Min(trainTargetDistanceBehind_base + trainTargetDistanceBehind_increaseOnDropoff.ValueForInput(distanceTravelledThisGame), maxInitialTrainTargetDistanceBehind);
				}

				return false;
			}
		}
	}
	
	/// <summary>
	/// One alighting hop: the start follows the carriage and the end is the station spot.
	/// </summary>
	class DropoffCharacterListEntry
	{
		public GameObject gameObject;
		public int characterID;
		public Transform fromTransform;
		public Vector3 toPos;
		public float frac;
	}

	void startAmbienceForGroundType(int groundType)
	{
		// When both clips exist and differ, the current slot is stopped and the other slot starts
		// the new clip, so the two can overlap. Otherwise the same slot is started again.
		AudioClip oldClip = ambienceManagers[currentAmbienceManager].GetClip();
		AudioClip newClip = groundList.groundTypeData[groundType].ambienceClip;
		if(oldClip != null && newClip != null && oldClip != newClip)
		{
			ambienceManagers[currentAmbienceManager].StopAmbience();
			currentAmbienceManager = 1 - currentAmbienceManager;
		}
		ambienceManagers[currentAmbienceManager].StartAmbience(newClip);
	}

	public void SetWantSideCamera(bool val)
	{
		wantSideCamera = val;
	}

	/// <summary>
	/// Shake state: per-axis phase in degrees, phase speed and amplitude, plus an overall amount
	/// that decays to 0.
	/// </summary>
	private Vector2 currentShakePhase;
	private Vector2 currentShakeSpeed;
	private Vector2 currentShakeIntensity;
	private float currentShakeAmount;

	/// <summary>
	/// A new shake replaces the current one rather than adding to it. Phases and speeds are
	/// randomised per axis and the amount is clamped to 0–1.
	/// </summary>
	void addCameraShake(float amount)
	{
		currentShakePhase.x = Random.Range(0f, 360f);
		currentShakePhase.y = Random.Range(0f, 360f);
		currentShakeSpeed.x = Random.Range(shakeSpeedMin, shakeSpeedMax);
		currentShakeSpeed.y = Random.Range(shakeSpeedMin, shakeSpeedMax);
		currentShakeIntensity.x = Random.Range(shakeIntensityMin, shakeIntensityMax);
		currentShakeIntensity.y = Random.Range(shakeIntensityMin, shakeIntensityMax);
		currentShakeAmount = Mathf.Clamp(amount, 0f, 1f);
	}

	/// <summary>
	/// Places the main camera each frame. It picks a follow point and yaw, smooths them (or snaps
	/// when smooth is false), picks a distance, then adds shake to the look target. Note that
	/// trackEndPos here is the buffer position, not the track end.
	/// </summary>
	void setCameraPositions(bool smooth)
	{
		Vector3 trainPos;
		float trainRot;
		train.GetTrainPositionAndRotation(out trainPos, out trainRot);

		Vector3 trackEndPos;
		float trackEndRot;
		trackList.GetTrackEndPositionAndRotation(out trackEndPos, out trackEndRot);

		trackEndPos = trackList.GetBufferPos();

		e_followType useFollowType = followType;
		e_cameraDistance useCameraDistance = cameraDistance;
		e_rotateType useRotateType = rotateType;

		// Game-over screens force a medium, fixed view centred on the buffer.
		if(this.gameState == e_gameState.GameOver_Continue || this.gameState == e_gameState.GameOver_End)
		{
			useCameraDistance = e_cameraDistance.Medium;
			useRotateType = e_rotateType.Fixed3;
			useFollowType = e_followType.Track; // So we can focus on the train
		}

		Vector3 followPos_ = Vector3.zero;
		float followRot_ = 0f;
		switch(useFollowType)
		{
			case e_followType.Train_XZ: followPos_ = trainPos; followRot_ = trainRot; break;
			case e_followType.Train_XZ2:
				followPos_ = trainPos;
				float frac = 0.65f;
				followPos_.x += 1.0f * frac;
				followPos_.z -= 2.0f * frac;
				followRot_ = trainRot;
				break;
			case e_followType.Train_Z: followPos_ = trainPos; followPos_.x = 0f; followRot_ = trainRot; break;
			case e_followType.Track: followPos_ = trackEndPos; followRot_ = trackEndRot; break;
			// On narrow screens (aspect below 0.68) the view shifts 4 units toward the side the
			// track is heading. x is then clamped to ±extent, where extent is 4 at aspect 0.56 and
			// 1 at 0.75.
			case e_followType.Track_Constrained:
				float aspect = cam_main_persp.GetComponent<Camera>().aspect;
				followPos_ = trackEndPos;
				if(aspect < 0.68f)
				{
					switch(currentDirection)
					{
						case e_direction.Left: followPos_.x -= 4f; break;
						case e_direction.Right: followPos_.x += 4f; break;
					}
				}
				float extent = CLutil.MapRange_clamp(aspect, 0.56f, 0.75f, 4, 1);
				followPos_.x = Mathf.Clamp(followPos_.x, -extent, extent);
				followRot_ = trackEndRot;
				break;
			case e_followType.Both_XZ:
				float aspect2 = cam_main_persp.GetComponent<Camera>().aspect;
				followPos_ = (trainPos + trackEndPos) / 2f;
				followPos_.x = Mathf.Clamp(followPos_.x, trackEndPos.x - 2f, trackEndPos.x + 2f);
				float extent2 = CLutil.MapRange_clamp(aspect2, 0.56f, 0.75f, 4, 1);
				followPos_.x = Mathf.Clamp(followPos_.x, -extent2, extent2);

				followPos_.z = Mathf.Clamp(followPos_.z, trackEndPos.z - 10, trackEndPos.z + 10);
				followRot_ = 0f;
				break;
			case e_followType.Both_Z:
				followPos_ = (trainPos + trackEndPos) / 2f;
				followPos_.x = 0f;
				followRot_ = 0f;
				break;
		}

		// Any fixed rotate type overrides the follow type's yaw. Rotating keeps it.
		switch(useRotateType)
		{
			case e_rotateType.Fixed1: followRot_ = 0f; break;
			case e_rotateType.Fixed2:
				followRot_ = (wantSideCamera ? -40f : -12f);
				break;
			case e_rotateType.Fixed3: followRot_ = -30f; break;
		}

		// Smoothing takes 0.5 s, and a smooth time of 0 snaps straight to the target.
		followPos = Vector3.SmoothDamp(followPos, followPos_, ref followPos_velocity, smooth ? 0.5f : 0f);
		followRot = Mathf.SmoothDampAngle(followRot, followRot_, ref followRot_velocity, smooth ? 0.5f : 0f);

		float dist;
		switch(useCameraDistance)
		{
			case e_cameraDistance.Near: dist = 8f; break;
			case e_cameraDistance.Medium: dist = 16f; break;
			case e_cameraDistance.Far: dist = 32f; break;
			// Dynamic distance uses the larger of the sideways-gap mapping and the full-gap
			// mapping between buffer and train, with the narrow pair below aspect 0.68.
			case e_cameraDistance.Dynamic: default:
				float aspect = cam_main_persp.GetComponent<Camera>().aspect;

				if(aspect < 0.68f)
				{
					dist = Mathf.Max( trackOffsetXToCamDist_narrow.ValueForInput(Mathf.Abs(trackEndPos.x - trainPos.x)), trackOffsetZToCamDist_narrow.ValueForInput((trackEndPos - trainPos).magnitude) );
				}
				else
				{
					dist = Mathf.Max( trackOffsetXToCamDist.ValueForInput(Mathf.Abs(trackEndPos.x - trainPos.x)), trackOffsetZToCamDist.ValueForInput((trackEndPos - trainPos).magnitude) );
				}
				break;
		}

		if(wantSideCamera == true)
		{
			dist += 5;
		}

		camDist = Mathf.SmoothDamp(camDist, dist, ref camDist_velocity, smooth ? camDistSmoothTime : 0f);
		
		float dt = GameManager.GetInstance().GetGameDeltaTime();
		
		// Phases wrap to 0–360 so they stay bounded over long runs.
		currentShakePhase += currentShakeSpeed * dt;
		if(currentShakePhase.x < 0f)
		{
			currentShakePhase.x += 360f;
		}
		if(currentShakePhase.x >= 360f)
		{
			currentShakePhase.x -= 360f;
		}
		if(currentShakePhase.y < 0f)
		{
			currentShakePhase.y += 360f;
		}
		if(currentShakePhase.y >= 360f)
		{
			currentShakePhase.y -= 360f;
		}
		// With damping 2, a shake of 1 fades in about 0.5 s. Amounts below 0.01 snap to 0.
		currentShakeAmount = Mathf.Max(0f, currentShakeAmount - (shakeDamping * dt));
		if(currentShakeAmount < 0.01f)
		{
			currentShakeAmount = 0f;
		}
		Vector3 shakeOffset = new Vector3(
			Mathf.Sin(currentShakePhase.x * Mathf.PI / 180f) * currentShakeIntensity.x * currentShakeAmount,
			Mathf.Sin(currentShakePhase.y * Mathf.PI / 180f) * currentShakeIntensity.y * currentShakeAmount,
			0f );

		// The camera sits camDist back along the yaw and camDist up. With yaw 0 and distance 10 it
		// is at follow + (0, 10, -10).
		cam_main_persp.transform.position = followPos - camDist * new Vector3(Mathf.Sin(followRot * Mathf.PI / 180f), -1f, Mathf.Cos(followRot * Mathf.PI / 180f));

		Vector3 lookAtPos = followPos;
		// Only Train_XZ and Train_Z raise the look target by a quarter of the distance.
		if(useFollowType != e_followType.Train_XZ2
			&& useFollowType != e_followType.Both_XZ
			&& useFollowType != e_followType.Both_Z
			&& useFollowType != e_followType.Track
			&& useFollowType != e_followType.Track_Constrained)
		{
			lookAtPos.y += camDist * 0.25f;
		}
		cam_main_persp.transform.LookAt( lookAtPos + shakeOffset );
	}

	/// <summary>
	/// Re-enables the main camera if something turned it off.
	/// </summary>
	void setActiveCamera()
	{
		if(!cam_main_persp.activeSelf)
		{
			cam_main_persp.SetActive(true);
		}
	}

	/// <summary>
	/// Picks the piece that makes the track end face up: straight when facing up, a left turn when
	/// facing right, a right turn when facing left. Facing down gives no piece, so no reversal.
	/// Then tries the 2-unit step, and outside the tutorial checks the banner.
	/// </summary>
	void moveUp()
	{
		if(gameState == e_gameState.Playing)
		{
			float px;
			float pz;
			int segmentNum;
			trackList.GetTrackCoordsAndDirection(out px, out pz, out segmentNum);

			GameObject go = null;
			switch(trackList.GetTrackEndDirection())
			{
			case 0: // up
				go = prefab_track_straight_1;
				break;
			case 1: // right
				go = prefab_track_left_1;
				break;
			case 2: // down
				break;
			case 3: // left
				go = prefab_track_right_1;
				break;
			}
			if(go != null)
			{
				tryToMakeMove(px, pz, px, pz+2, go);

				if (!isTutorial)
				{
					triggerPlane(pz);
				}
			}
		}
	}
	
	/// <summary>
	/// Same scheme for down: right turn from right-facing, straight from down-facing, left turn
	/// from left-facing, nothing from up-facing.
	/// </summary>
	void moveDown()
	{
		if(gameState == e_gameState.Playing)
		{
			float px;
			float pz;
			int segmentNum;
			trackList.GetTrackCoordsAndDirection(out px, out pz, out segmentNum);
			GameObject go = null;
			switch(trackList.GetTrackEndDirection())
			{
			case 0: // up
				break;
			case 1: // right
				go = prefab_track_right_1;
				break;
			case 2: // down
				go = prefab_track_straight_1;
				break;
			case 3: // left
				go = prefab_track_left_1;
				break;
			}
			if(go != null)
			{
			tryToMakeMove(px, pz, px, pz-2, go);
			}
		}
	}
	
	/// <summary>
	/// Same scheme for left: left turn from up-facing, right turn from down-facing, straight from
	/// left-facing, nothing from right-facing.
	/// </summary>
	void moveLeft()
	{
		if(gameState == e_gameState.Playing)
		{
			float px;
			float pz;
			int segmentNum;
			trackList.GetTrackCoordsAndDirection(out px, out pz, out segmentNum);
			GameObject go = null;
			switch(trackList.GetTrackEndDirection())
			{
			case 0: // up
				go = prefab_track_left_1;
				break;
			case 1: // right
				break;
			case 2: // down
				go = prefab_track_right_1;
				break;
			case 3: // left
				go = prefab_track_straight_1;
				break;
			}
			if(go != null)
			{
				tryToMakeMove(px, pz, px-2, pz, go);
			}
		}
	}
	
	/// <summary>
	/// Same scheme for right: right turn from up-facing, straight from right-facing, left turn from
	/// down-facing, nothing from left-facing.
	/// </summary>
	void moveRight()
	{
		if(gameState == e_gameState.Playing)
		{
			float px;
			float pz;
			int segmentNum;
			trackList.GetTrackCoordsAndDirection(out px, out pz, out segmentNum);
			GameObject go = null;
			switch(trackList.GetTrackEndDirection())
			{
			case 0: // up
				go = prefab_track_right_1;
				break;
			case 1: // right
				go = prefab_track_straight_1;
				break;
			case 2: // down
				go = prefab_track_left_1;
				break;
			case 3: // left
				break;
			}
			if(go != null)
			{
				tryToMakeMove(px, pz, px+2, pz, go);
			}
		}
	}

	/// <summary>
	/// On the start screen, once the splash is done and a second has passed, up starts the game.
	/// Because that can switch to Playing synchronously, the same press then also sets Up as the
	/// wanted direction.
	/// </summary>
	public void HandleInputUp()
	{
		if(gameState == e_gameState.StartScreen && gameUI_startScreen.splashImagesDone && gameStateAge >= 1f)
		{
			tryToStartGame();
		}
		
		if(gameState == e_gameState.Playing || gameState == e_gameState.AboutToContinue)
		{
			setWantDirection(e_direction.Up);
		}
	}
	
	public void HandleInputDown()
	{
		if(gameState == e_gameState.Playing || gameState == e_gameState.AboutToContinue)
		{
			setWantDirection(e_direction.Down);
		}
	}
	
	public void HandleInputLeft()
	{
		if(gameState == e_gameState.Playing || gameState == e_gameState.AboutToContinue)
		{
			setWantDirection(e_direction.Left);
		}
	}
	
	public void HandleInputRight()
	{
		if(gameState == e_gameState.Playing || gameState == e_gameState.AboutToContinue)
		{
			setWantDirection(e_direction.Right);
		}
	}

	/// <summary>
	/// A tap on the start screen only opens the train screen when fuel or repair is empty. It does
	/// not start the game.
	/// </summary>
	public void HandleInputTap()
	{
		if(gameState == e_gameState.StartScreen && gameUI_startScreen.splashImagesDone && gameStateAge >= 1f)
		{
			if (CLsaveData.GetInstance().currentTrain.GetFuelPercentage() <= 0
				|| CLsaveData.GetInstance().currentTrain.GetRepairPercentage() <= 0)
			{
				this.gameUI_startScreen.OnTrainScreenButtonPressed();
			}
		}
	}

	/// <summary>
	/// Source and target are the same and the fade time is far past 2 s, so lighting is set at once
	/// and lightingUpdate stays idle until a switch.
	/// </summary>
	private void lightingInit(GroundData.LightSettings lightSettings)
	{
		sourceLightSettings = lightSettings;
		targetLightSettings = lightSettings;
		lightSettingsFadeTime = 999f;
		lightingUpdate(1f);
	}
	
	/// <summary>
	/// Starts a 2 s fade from the previous target. If a fade is mid-way, it restarts from that
	/// fade's target, not the current blend.
	/// </summary>
	private void lightingSwitchToGroundType(int groundType)
	{
		sourceLightSettings = targetLightSettings;
		targetLightSettings = groundData.groundTypes[groundType].normalLightSettings;

		lightSettingsFadeTime = 0f;
	}

	/// <summary>
	/// Idle once 2 s have passed. A zero delta (game time frozen) skips the step, so the fade holds
	/// while paused.
	/// </summary>
	private void lightingUpdate()
	{
		if(lightSettingsFadeTime >= 2f)
		{
			return;
		}

		float dt = GameManager.GetInstance().GetGameDeltaTime();

		if(dt <= 0f)
		{
			return;
		}

		lightSettingsFadeTime += dt;
		lightingUpdate(CLutil.MapRange_clamp(lightSettingsFadeTime, 0f, 2f, 0f, 1f));
	}
	
	/// <summary>
	/// Linear blend of ambient and light settings: 0 is the source and 1 is the target.
	/// </summary>
	private void lightingUpdate(float frac)
	{
		Color mixedAmbientColor = new Color(
			CLutil.MapRange_clamp(frac, 0f, 1f, sourceLightSettings.ambientColor.r, targetLightSettings.ambientColor.r),
			CLutil.MapRange_clamp(frac, 0f, 1f, sourceLightSettings.ambientColor.g, targetLightSettings.ambientColor.g),
			CLutil.MapRange_clamp(frac, 0f, 1f, sourceLightSettings.ambientColor.b, targetLightSettings.ambientColor.b),
			CLutil.MapRange_clamp(frac, 0f, 1f, sourceLightSettings.ambientColor.a, targetLightSettings.ambientColor.a));
		RenderSettings.ambientLight = mixedAmbientColor;

		RenderSettings.ambientIntensity = CLutil.MapRange_clamp(frac, 0f, 1f, sourceLightSettings.ambientIntensity, targetLightSettings.ambientIntensity);

		light.color = new Color(
			CLutil.MapRange_clamp(frac, 0f, 1f, sourceLightSettings.lightColor.r, targetLightSettings.lightColor.r),
			CLutil.MapRange_clamp(frac, 0f, 1f, sourceLightSettings.lightColor.g, targetLightSettings.lightColor.g),
			CLutil.MapRange_clamp(frac, 0f, 1f, sourceLightSettings.lightColor.b, targetLightSettings.lightColor.b),
			CLutil.MapRange_clamp(frac, 0f, 1f, sourceLightSettings.lightColor.a, targetLightSettings.lightColor.a));

		light.intensity = CLutil.MapRange_clamp(frac, 0f, 1f, sourceLightSettings.lightIntensity, targetLightSettings.lightIntensity);

		light.shadowStrength = CLutil.MapRange_clamp(frac, 0f, 1f, sourceLightSettings.shadowStrength, targetLightSettings.shadowStrength);
	}

	GroundData.LightSettings sourceLightSettings;
	GroundData.LightSettings targetLightSettings;
	float lightSettingsFadeTime;

	enum LoadingState
	{
		Idle,
		StartLoadingLevel,
		LoadingLevel,
		CheckingPerformance,
		WaitForMinimumTime
	}

	/// <summary>
	/// Sub-state for Loading. levelLoadingTick advances it and _Update calls that tick only in
	/// Loading.
	/// </summary>
	LoadingState loadingState = LoadingState.Idle;
	float loadingTimeSinceStart;
	/// <summary>
	/// Overwritten before WaitForMinimumTime with the load time so far plus 0.2 s, but never less
	/// than 0.5 s.
	/// </summary>
	private float minLoadingTime = 0.5f;

	/// <summary>
	/// Set by a tutorial crash and cleared only by an explicit start request in
	/// chooseStartGroundType. While set, input and simulation are ignored.
	/// </summary>
	bool tutorialFailed = false;
	float tutorialFailAge;

	/// <summary>
	/// Entering CheckingPerformance restarts the benchmark from full resolution.
	/// </summary>
	void setLoadingState(LoadingState newState)
	{
		Debug.Log("AT AGE " + loadingTimeSinceStart + " SET STATE TO " + newState);
		loadingState = newState;
		if(newState == LoadingState.CheckingPerformance)
		{
			perfCheckReset();
		}
	}

	void levelLoadingInit()
	{
		loadingState = LoadingState.Idle;
		loadingTimeSinceStart = 0f;
	}

	void levelLoadingStart()
	{
		setLoadingState(LoadingState.StartLoadingLevel);
		loadingTimeSinceStart = 0f;
	}

	/// <summary>
	/// Uses unscaled time, so loading progresses whatever Time.timeScale is.
	/// </summary>
	void levelLoadingTick()
	{
		loadingTimeSinceStart += Time.unscaledDeltaTime;

		switch(loadingState)
		{
			case LoadingState.Idle:
				break;

			case LoadingState.StartLoadingLevel:
				chooseStartGroundType();
				Debug.Log("Chose to start on ground type " + startGroundType);
				groundList.SetOnlyGroundTypeRequired(startGroundType);
				setLoadingState(LoadingState.LoadingLevel);
				break;
			case LoadingState.LoadingLevel:
				if(groundList.IsLoadingComplete())
				{
					Debug.Log("ABOUT TO CREATE SETUP");
					lightingInit(groundData.groundTypes[startGroundType].normalLightSettings);
					createSetup();

					// Saved performance settings skip the benchmark. If loading finished at 1.3 s,
					// the screen waits until 1.5 s.
					if(CLsaveData.GetInstance ().perfSettingsFrameRate > 0)
					{
						PerfSettingsSetFromSaveData ();
						minLoadingTime = Mathf.Max(0.5f, (loadingTimeSinceStart + 0.2f));
						setLoadingState(LoadingState.WaitForMinimumTime);
					}
					else
					{
						setLoadingState(LoadingState.CheckingPerformance);
					}
				}

				break;

			case LoadingState.CheckingPerformance:
				perfCheckUpdate ();
				break;

			case LoadingState.WaitForMinimumTime:
				if(loadingTimeSinceStart > minLoadingTime)
				{
					SetGameState(e_gameState.StartScreen);
					setLoadingState(LoadingState.Idle);
				}
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// The benchmark always starts at full resolution.
	/// </summary>
	void perfCheckReset()
	{
		halfRes = false;
		perfCheckStartRes (halfRes);
	}

	/// <summary>
	/// Makes one result per settings entry, each with 10 frame-time slots. It switches to half the
	/// recorded full size first when asked.
	/// </summary>
	void perfCheckStartRes(bool _halfRes)
	{
		halfRes = _halfRes;

		perfSettings = halfRes ? perfSettings_halfRes : perfSettings_fullRes;
		int numPerfSettings = perfSettings.Length;
		perfResults = new PerfResults[numPerfSettings];
		for (int i=0;i<numPerfSettings;i++)
		{
			perfResults [i] = new PerfResults ();
			perfResults [i].perfCheckTimes = new float[10];
			perfResults [i].min = 9999f;
			perfResults [i].total = 0f;
			perfResults [i].max = 0f;
		}

		if (halfRes)
		{
			Screen.SetResolution(fullScreenWidth / 2, fullScreenHeight / 2, true);
		}

		perfCheckStartStage (0);
	}

	/// <summary>
	/// Applies the stage's quality level, with 2x antialiasing or none, and restarts the sample
	/// count and timer.
	/// </summary>
	private void perfCheckStartStage(int stageNum)
	{
		perfCheckStage = stageNum;
		perfCheckCount = 0;
		perfCheckLastTime = Time.time;

		PerfSettings ps = perfSettings [stageNum];
		QualitySettings.SetQualityLevel (ps.qualityLevel, true);
		QualitySettings.antiAliasing = ps.antialiasing ? 2 : 0;
	}

	/// <summary>
	/// For each stage it sorts the 10 frame times and sums the middle eight, dropping the fastest
	/// and slowest. Frame rate is 8 / total, so a total of 0.2 s is 40 fps. The first stage in
	/// array order reaching 50 fps gets a 60 fps target, otherwise the first reaching 27 gets 30.
	/// </summary>
	void perfCheckEnd()
	{
		int numPerfSettings = perfSettings.Length;

		int fastEnough60 = -1;
		int fastEnough30 = -1;
		int fastestStageNum = -1;
		float fastestAverage = 0f;

		for (int i=0;i<numPerfSettings;i++)
		{
			PerfResults pr = perfResults [i];
			pr.perfCheckTimes = pr.perfCheckTimes.OrderBy (v => v).ToArray ();

			for (int j=0;j<8;j++)
			{
				float obs = pr.perfCheckTimes [j + 1];
				if (obs < pr.min)
				{
					pr.min = obs;
				}
				if (obs > pr.max)
				{
					pr.max = obs;
				}

				pr.total += obs;
			}

			float frameRate = 8f / pr.total;

			if (frameRate >= 50f && fastEnough60 < 0)
			{
				fastEnough60 = i;
			}

			if (frameRate >= 27 && fastEnough30 < 0)
			{
				fastEnough30 = i;
			}

			if (frameRate > fastestAverage)
			{
				fastestStageNum = i;
				fastestAverage = frameRate;
			}

			Debug.Log ("" + i + ": avg=" + frameRate);
		}

		bool anyMatch = false;

		if (fastEnough60 >= 0)
		{
			PerfSettings ps = perfSettings [fastEnough60];
			perfSettingsSetAndSave (60, halfRes, ps.qualityLevel, ps.antialiasing);
			anyMatch = true;
		}
		else if (fastEnough30 >= 0)
		{
			PerfSettings ps = perfSettings [fastEnough30];
			perfSettingsSetAndSave (30, halfRes, ps.qualityLevel, ps.antialiasing);
			anyMatch = true;
		}
		else
		{ // If they were too slow to get to 30fps then retry
			// With nothing reaching 27 fps, the test reruns at half resolution. At half resolution
			// it settles on the fastest stage at 30 fps.
			if (!halfRes)
			{
				perfCheckStartRes (true);
			}
			else
			{
				PerfSettings ps = perfSettings [fastestStageNum];
				perfSettingsSetAndSave (30, halfRes, ps.qualityLevel, ps.antialiasing);
				anyMatch = true;
			}
		}

		// A rerun leaves the loading state in CheckingPerformance, so the benchmark continues on
		// later ticks.
		if (anyMatch)
		{
			minLoadingTime = Mathf.Max (0.5f, (loadingTimeSinceStart + 0.2f));
			setLoadingState (LoadingState.WaitForMinimumTime);
		}
	}

	/// <summary>
	/// Runs once per loading tick. A stage's first call only stamps the time. The next 10 calls
	/// store frame times in slots 0–9, and the tenth moves to the next stage or finishes.
	/// </summary>
	void perfCheckUpdate()
	{
		float t = Time.time;
		float frameTime = t - perfCheckLastTime;

		if (perfCheckCount > 0)
		{
			PerfResults pr = perfResults [perfCheckStage];
			pr.perfCheckTimes [perfCheckCount - 1] = frameTime;

			if (perfCheckCount == 10)
			{
				perfCheckStage++;
				if (perfCheckStage < perfSettings.Length)
				{
					perfCheckStartStage(perfCheckStage);
				}
				else
				{
					perfCheckEnd ();
				}
			}
			else
			{
				perfCheckCount++;
			}
		}
		else
		{
			perfCheckCount++;
		}

		perfCheckLastTime = t;
	}

	/// <summary>
	/// Applies the chosen settings and saves them, so later loads take the saved-settings path and
	/// skip the benchmark.
	/// </summary>
	void perfSettingsSetAndSave(int frameRate, bool halfRes, int qualityLevel, bool antialiasing)
	{
		CLsaveData saveData = CLsaveData.GetInstance ();

		_perfSettingsSet (frameRate, halfRes, qualityLevel, antialiasing);
		saveData.SetPerfSettings (frameRate, halfRes, qualityLevel, antialiasing);
		saveData.Save ();
	}

	/// <summary>
	/// Battery saver overrides the saved frame rate, quality and antialiasing with 30 fps, quality
	/// 0 and none, but keeps the saved resolution choice.
	/// </summary>
	public void PerfSettingsSetFromSaveData()
	{
		CLsaveData saveData = CLsaveData.GetInstance ();
		bool batterySaverEnabled = saveData.batterySaverEnabled;
		int frameRate = (batterySaverEnabled) ? 30 : saveData.perfSettingsFrameRate;
		bool halfRes = saveData.perfSettingsHalfRes;
		int qualityLevel = batterySaverEnabled ? 0 : saveData.perfSettingsQualityLevel;
		bool antialiasing = batterySaverEnabled ? false : saveData.perfSettingsAntialiasing;

		_perfSettingsSet (frameRate, halfRes, qualityLevel, antialiasing);
	}

	/// <summary>
	/// Half resolution uses the size recorded in _Start. Full resolution is not set back here.
	/// </summary>
	void _perfSettingsSet(int frameRate, bool halfRes, int qualityLevel, bool antialiasing)
	{
		Debug.Log("SET TO " + frameRate + "FPS, " + (halfRes ? "HALF" : "FULL") + " RES, QUALITY " + qualityLevel + " AA " + antialiasing);
		if(halfRes)
		{
			Debug.Log("ABOUT TO SET HALF RES " + (fullScreenWidth / 2) + "x" + (fullScreenHeight / 2));
			Screen.SetResolution(fullScreenWidth / 2, fullScreenHeight / 2, true);
		}

		QualitySettings.SetQualityLevel(qualityLevel);
		QualitySettings.antiAliasing = antialiasing ? 2 : 0;

		Application.targetFrameRate = frameRate;
	}

	/// <summary>
	/// Pausing from Playing or AboutToContinue goes to Paused. Unpausing goes to AboutToContinue,
	/// not straight back to Playing.
	/// </summary>
	public void HandlePauseButton()
	{
		if(gameState == Game.e_gameState.Playing || gameState == Game.e_gameState.AboutToContinue)
		{
			PlayDefaultButtonSound ();
			SetGameState(Game.e_gameState.Paused);
			gameUI_game.SetPauseButtonText(true);
			gameUI_pause.Show();
			train.StopTrainSound();
		}
		else if(gameState == Game.e_gameState.Paused)
		{
			PlayDefaultButtonSound ();
			SetGameState(Game.e_gameState.AboutToContinue);
			gameUI_game.SetPauseButtonText(false);
			gameUI_pause.Hide();
		}
		else
		{
			Debug.LogError("This shouldn't happen");
		}
	}

	/// <summary>
	/// Cleared on entering StartScreen and on each continue.
	/// </summary>
	public bool gameOverHaveSeenGameOverText {get; set;}

	/// <summary>
	/// Index of the next entry in tutorialOrder. chooseStartGroundType resets it.
	/// </summary>
	int tutorialCount = 0;
	
	/// <summary>
	/// Forgets shown and pending triggers, so a new run shows every tutorial step again.
	/// </summary>
	void tutorialReset()
	{
		lastTutorialTrigger = null;
		tutorialTriggered = null;
		tutorialTriggeredGameAge = 0f;
	}

	TutorialTrigger lastTutorialTrigger = null;
	TutorialTrigger tutorialTriggered = null;
	float tutorialTriggeredGameAge = 0f;

	/// <summary>
	/// Outside the tutorial, triggers are ignored. The latest trigger replaces any pending one, and
	/// tutorialUpdate shows it after its delay.
	/// </summary>
	public void OnTutorialTriggered(TutorialTrigger tutorialTrigger)
	{
		if (!isTutorial)
		{
			Debug.Log("Ignoring tutorial trigger - not running tutorial");
			return;
		}

		tutorialTriggered = tutorialTrigger;
		tutorialTriggeredGameAge = gameAge;
	}

	/// <summary>
	/// Unfreezes time and hides the highlight after a tutorial tip.
	/// </summary>
	void onTutorialDialogDismissed()
	{
		PlayDefaultButtonSound ();
		Time.timeScale = 1f;
		tutorialHighlightUI.SetActive(false);
	}

	/// <summary>
	/// Acts only if still Playing. It records the completion and saves, which stops the next load
	/// from forcing the tutorial. It then enters GameOver_End and immediately Loading, so both
	/// entry branches run in that order.
	/// </summary>
	void onTutorialCompleted()
	{
		PlayDefaultButtonSound ();
		Time.timeScale = 1f;
		if(gameState == e_gameState.Playing)
		{
			tutorialHighlightUI.SetActive(false);
			lastTutorialTrigger = null;
			GameManager.GetInstance().GetComponent<CLanalytics>().RecordTutorialOutcome(CLanalytics.TutorialOutcome.Completed);
			CLsaveData.GetInstance().RecordTutorialCompletion();
			CLsaveData.GetInstance().Save();
			GetInstance().SetGameState(Game.e_gameState.GameOver_End);
			GetInstance().SetGameState(Game.e_gameState.Loading);
		}
	}

	/// <summary>
	/// Same state path as completion, but nothing is recorded. The (0, true) request set by
	/// handleTrainCrash makes the next load replay the tutorial.
	/// </summary>
	void onTutorialFailed()
	{
		PlayDefaultButtonSound ();
		if(gameState == e_gameState.Playing)
		{
			tutorialHighlightUI.SetActive(false);
			lastTutorialTrigger = null;
			GetInstance().SetGameState(Game.e_gameState.GameOver_End);
			GetInstance().SetGameState(Game.e_gameState.Loading);
		}
	}

	/// <summary>
	/// Shows the rating dialog only if every save-data threshold is met, battery saver is off,
	/// quality is above level 0 and the network is reachable. Returns whether it was shown.
	/// </summary>
	public bool TryToShowRatingDialog()
	{
		if (CLsaveData.GetInstance ().ratingStatus == CLsaveData.e_ratingStatus.NotSet &&
			CLsaveData.GetInstance ().numGamesSinceRatingStatusSet >= GameManager.GetInstance().ratingMinGames &&
			CLsaveData.GetInstance ().totalDistanceTravelledForward >= GameManager.GetInstance().ratingMinTotalDistance &&
			CLsaveData.GetInstance ().bestScore >= GameManager.GetInstance().ratingMinBestScore &&
			distanceTravelledThisGame >= GameManager.GetInstance().ratingMinScore &&
			!CLsaveData.GetInstance ().batterySaverEnabled &&
			QualitySettings.GetQualityLevel () > 0)
		{
			bool network_not_available = Application.internetReachability == NetworkReachability.NotReachable;
			if (network_not_available)
			{
				return false;
			}

			if(ratingDialogSound != null)
			{
				uiAudioSource.PlayOneShot(ratingDialogSound);
			}
			gameUI_dialogManager.ShowRatingDialog();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns - was a tip shown?
	/// </summary>
	public bool TryToShowTip()
	{
		// Shows at most one tip per call: the first one in order whose condition holds and whose
		// cooldown has passed.
		CLsaveData save = CLsaveData.GetInstance ();
		bool tipShown = false;
		// Upgrade reminder: at least one dropoff, 20 or more disappointed, and more disappointed
		// than dropped off.
		if (passengersDroppedOffThisGame > 0 && passengersDisappointedThisGame >= 20 && passengersDisappointedThisGame > passengersDroppedOffThisGame && save.GetTimeSinceLastSeenTip(tipID_UpgradeTrainReminder) > timeBetweenTips_UpgradeTrainReminder)
		{
			gameUI_dialogManager.ShowStandardDialog(LanguageManager.Instance.GetTextValue("Dialog.Tutorial.UpgradeTrainReminder"), LanguageManager.Instance.GetTextValue("Dialog.OK"), null, false);
			if(tipDialogSound != null)
			{
				uiAudioSource.PlayOneShot(tipDialogSound);
			}
			save.SetSeenTip(tipID_UpgradeTrainReminder);
			tipShown = true;
		}
		else if (distanceTravelledThisGame >= 80 && passengersDroppedOffThisGame == 0 && save.GetTimeSinceLastSeenTip(tipID_PickUpDropOffReminder) > timeBetweenTips_PickUpDropOffReminder)
		{
			// Pick-up reminder: score 80 or more with no dropoffs.
			gameUI_dialogManager.ShowStandardDialog(LanguageManager.Instance.GetTextValue("Dialog.Tutorial.PickUpDropOffReminder"), LanguageManager.Instance.GetTextValue("Dialog.OK"), null, false);
			if(tipDialogSound != null)
			{
				uiAudioSource.PlayOneShot(tipDialogSound);
			}
			save.SetSeenTip(tipID_PickUpDropOffReminder);
			tipShown = true;
		}
		else if (distanceTravelledThisGame >= 80 && passengersDroppedOffThisGame < distanceTravelledThisGame / 30 && save.GetTimeSinceLastSeenTip(tipID_DropOffMorePassengersReminder) > timeBetweenTips_DropOffMorePassengersReminder)
		{
			// Drop-off reminder: fewer dropoffs than score / 30 in integer division. At score 300,
			// 9 dropoffs triggers it and 10 does not.
			gameUI_dialogManager.ShowStandardDialog(LanguageManager.Instance.GetTextValue("Dialog.Tutorial.DropOffMorePassengersReminder"), LanguageManager.Instance.GetTextValue("Dialog.OK"), null, false);
			if(tipDialogSound != null)
			{
				uiAudioSource.PlayOneShot(tipDialogSound);
			}
			save.SetSeenTip(tipID_DropOffMorePassengersReminder);
			tipShown = true;
		}
		else
		{
			Debug.Log("dropped off " + passengersDroppedOffThisGame + " characters in " + distanceTravelledThisGame + " distance");
		}
		return tipShown;
	}

	/// <summary>
	/// Benchmark stages per resolution. Earlier entries win whenever they are fast enough, so order
	/// matters.
	/// </summary>
	[Header("Performance Settings")]
	public PerfSettings[] perfSettings_fullRes;
	public PerfSettings[] perfSettings_halfRes;

	/// <summary>
	/// Screen size at _Start, before any halving.
	/// </summary>
	private int fullScreenWidth;
	private int fullScreenHeight;

	bool halfRes;
	int perfCheckStage;
	int perfCheckCount;
	float perfCheckLastTime;
	PerfSettings[] perfSettings;
	PerfResults[] perfResults;

	/// <summary>
	/// Quality level index and whether 2x antialiasing is used.
	/// </summary>
	[System.Serializable]
	public struct PerfSettings
	{
		public int qualityLevel;
		public bool antialiasing;
	}

	/// <summary>
	/// Frame-time samples for one stage. perfCheckEnd fills min, max and total from the middle
	/// eight sorted samples.
	/// </summary>
	private class PerfResults
	{
		public float[] perfCheckTimes;
		public float min;
		public float total;
		public float max;
	}

	/// <summary>
	/// Adjustable base of the target gap. Buffer blocks stamp the decrease time, and increases wait
	/// for a score-based delay after it.
	/// </summary>
	private float trainTargetDistanceBehind_base;
	private float trainTargetDistanceBehind_base_lastDecreaseGameAge;

	/// <summary>
	/// Random offset added to the base, smoothed toward offsetTarget with its own velocity and
	/// last-change time.
	/// </summary>
	private float trainTargetDistanceBehind_offset;
	private float trainTargetDistanceBehind_offsetTarget;

	private float trainTargetDistanceBehind_offsetTarget_velocity;
	private float trainTargetDistanceBehind_offsetTarget_lastChangeGameAge;

	/// <summary>
	/// Direction requested by input. It becomes currentDirection only once a piece is laid that
	/// way.
	/// </summary>
	private e_direction wantDirection = e_direction.Stop;
	private e_gameEndReason gameEndReason = e_gameEndReason.HitBuffer;

	/// <summary>
	/// Time.time when track was last laid or play started. tutorialUpdate shows a hint after more
	/// than a second with no move.
	/// </summary>
	private float lastMoveTime = 0;
	/// <summary>
	/// Lookahead distance to the next collision, compared each frame with the previous value around
	/// the 20-unit warning threshold.
	/// </summary>
	private float trainDistanceToCollision;
}
