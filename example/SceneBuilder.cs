using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One screen as the `screen` command shows it: its object under the canvas, when it counts as
/// shown, and an optional note for its header line.
/// </summary>
public class ScreenEntry
{
	public string name;
	public GameObject screenObject;
	public Func<bool> shown;
	public Func<string> note;

	public bool IsShown()
	{
		return screenObject != null && screenObject.activeInHierarchy && shown();
	}

	public string Header()
	{
		string n = note != null ? note() : null;
		return string.IsNullOrEmpty(n) ? name : name + " " + n;
	}
}

/// <summary>
/// What the builder made that the host needs: the screens in hierarchy order, the objects whose
/// texts are hidden while their animator is off screen, and the splash animator.
/// </summary>
public class Scene
{
	public List<ScreenEntry> screens = new List<ScreenEntry>();
	public List<Animator> offscreenWhenFalse = new List<Animator>();
	public Animator splashAnimator;

	/// <summary>
	/// The splash images run from launch; their animation ends in GameUI_StartScreen.OnSplashImagesDone.
	/// </summary>
	public void StartSplash()
	{
		splashAnimator.SetBool("splash", true);
	}

	/// <summary>
	/// What a player can reach: the object is active and on screen, and so is each object above it
	/// up to the nearest screen that holds it, which is shown.
	/// </summary>
	public bool IsReachable(GameObject go)
	{
		if (!go.activeInHierarchy)
		{
			return false;
		}
		for (Transform t = go.transform; t != null && IsOnScreen(t.gameObject); t = t.parent)
		{
			ScreenEntry entry = screens.Find(e => e.screenObject == t.gameObject);
			if (entry != null)
			{
				return entry.IsShown();
			}
		}
		return false;
	}

	/// <summary>
	/// False while an animator that slides this object on and off screen has "onscreen" false.
	/// </summary>
	public bool IsOnScreen(GameObject go)
	{
		foreach (Animator a in offscreenWhenFalse)
		{
			if (a != null && a.gameObject == go && !a.GetBool("onscreen"))
			{
				return false;
			}
		}
		return true;
	}
}

/// <summary>
/// Builds the game's scene in code, in its plainest working form: the "Game Manager" object with
/// Game and the managers, their data, cameras and parents, the canvas with every screen, the
/// prefabs and the ground types' bundles. Art and sound are blank placeholders.
/// </summary>
public static partial class SceneBuilder
{
	public const float SlideTime = 0.3f;			// how long a screen's slide on or off takes
	public const float SplashTime = 2f;				// how long the splash images show at launch

	static Scene scene;

	public static Scene Build(string streamingAssetsFolder)
	{
		scene = new Scene();
		registerGroundBundles(streamingAssetsFolder);
		registerStoreListing();

		EngineHost.BeginScene();

		GameObject gm = new GameObject("Game Manager");
		GameManager gameManager = gm.AddComponent<GameManager>();
		Game game = gm.AddComponent<Game>();
		GroundList groundList = gm.AddComponent<GroundList>();
		GroundData groundData = gm.AddComponent<GroundData>();
		TrackList trackList = gm.AddComponent<TrackList>();
		Train train = gm.AddComponent<Train>();
		gm.AddComponent<CharacterGroupsLookahead>();
		GameUI3D gameUI3D = gm.AddComponent<GameUI3D>();
		gm.AddComponent<ScreenShot>();
		gm.AddComponent<CLanalytics>();
		CLadManager adManager = gm.AddComponent<CLadManager>();
		gm.AddComponent<CLpurchaseManager>();
		gm.AddComponent<CLgameCenterManager>();
		gm.AddComponent<CLnotificationsManager>();

		adManager.adProvider = CLadManager.e_adProvider.UnityAds;
		adManager.prefab_chartBoost = asset(prefabRoot("Chartboost", false));
		groundData.groundTypes = makeGroundTypes();
		groundList.groundData = groundData;

		setupGameManager(gameManager);
		setupWorld(game);
		setupGame(game);
		setupPrefabs(game);
		setupTrack(game, trackList);
		setupTrain(train);
		setupGameUI3D(game, gameUI3D);
		buildCanvas(game);

		EngineHost.EndScene();
		return scene;
	}

	// ---------- GameManager's data ----------

	static void setupGameManager(GameManager gameManager)
	{
		gameManager.trainTypes = makeTrainTypes();
		gameManager.characterTypes = makeCharacterTypes();

		CLlongTermObjectives.LongTermObjective ice = new CLlongTermObjectives.LongTermObjective();
		ice.editorLabel = "Unlock Ice";
		ice.unlockID = IceUnlockID;
		ice.passengersRequired = IcePassengersRequired;
		gameManager.longTermObjectives = new CLlongTermObjectives();
		gameManager.longTermObjectives.objectives = new CLlongTermObjectives.LongTermObjective[] { ice };
	}

	// ---------- cameras, light, parents, sound ----------

	static void setupWorld(Game game)
	{
		GameObject cam = new GameObject("cam_main_persp");
		cam.AddComponent<Camera>();
		cam.transform.position = new Vector3(0f, 8f, -8f);
		game.cam_main_persp = cam;

		GameObject shotCam = new GameObject("screenShotCamera");
		shotCam.AddComponent<Camera>();
		shotCam.transform.rotation = Quaternion.Euler(45f, -30f, 0f);
		game.screenShotCamera = shotCam;

		GameObject lightObject = new GameObject("Directional Light");
		lightObject.transform.rotation = Quaternion.Euler(50f, -30f, 0f);
		game.light = lightObject.AddComponent<Light>();

		GameObject listener = new GameObject("Audio Listener");
		listener.AddComponent<AudioListener>();
		game.audioListener = listener;

		game.groundParent = new GameObject("Ground").transform;
		game.trackParent = new GameObject("Track").transform;
		game.dynamicObjectParent = new GameObject("Dynamic Objects").transform;

		AmbienceManager[] ambience = new AmbienceManager[2];
		for (int i = 0; i < ambience.Length; i++)
		{
			GameObject a = new GameObject("Ambience " + (i + 1));
			a.AddComponent<AudioSource>();
			ambience[i] = a.AddComponent<AmbienceManager>();
		}
		game.ambienceManagers = ambience;

		GameObject uiAudio = new GameObject("UI Audio");
		game.uiAudioSource = uiAudio.AddComponent<AudioSource>();
		game.defaultButtonSound = BlankClip("button");

		game.changeDirectionSound = BlankClip("change_direction");
		game.getCoinSound = BlankClip("get_coin");
		game.getTokenSound = BlankClip("get_token");
		game.pickupPassengerSounds = new AudioClip[] { BlankClip("pickup_1"), BlankClip("pickup_2"), BlankClip("pickup_3") };
		game.dropOffPassengerSound = BlankClip("drop_off");
		game.bufferBlockedSound = BlankClip("buffer_blocked");
		game.trainCrashSound = BlankClip("train_crash");
		game.trainFullSound = BlankClip("train_full");
		game.newHighScoreSound = BlankClip("new_high_score");
		game.newGroundTypeSound = BlankClip("new_ground_type");
		game.ratingDialogSound = BlankClip("rating_dialog");
		game.tipDialogSound = BlankClip("tip_dialog");
	}

	// ---------- Game's numbers ----------

	static void setupGame(Game game)
	{
		game.turnThreshold = 0.5f;

		// Speeds in score units per second (Game doubles them into world units).
		game.scoreToSpeedTutorial = curve(0f, 1.5f, 100f, 1.5f);
		game.scoreToSpeedNormal = curve(0f, 2f, 100f, 2.5f, 300f, 3.5f, 1000f, 4.5f);
		game.scoreToSpeedMultiplierAfterContinue = curve(0f, 0.6f, 20f, 1f);

		game.shakeSpeedMin = 600f;
		game.shakeSpeedMax = 900f;
		game.shakeIntensityMin = 0.1f;
		game.shakeIntensityMax = 0.3f;
		game.shakeDamping = 1.5f;

		// Ground type 0's tutorial pieces, in the order they come along the track.
		game.tutorialOrder = new int[] { PieceTutorialCoins, PieceTutorialPassengers, PieceTutorialStation, PieceTutorialEnd };

		game.trainDistanceDebugEnabled = false;

		game.continueCosts = new int[] { 25, 50, 100 };
		game.pickupBoxChance = curve(0f, 0.1f, 5f, 0.03f);

		// Distances behind the buffer, in world units, by score.
		game.trainTargetDistanceBehind = curve(0f, 5f, 500f, 4f);
		game.trainTargetDistanceBehind_maxPickup = curve(0f, 10f, 500f, 8f);
		game.trainTargetDistanceBehind_maxDropoff = curve(0f, 12f, 500f, 10f);
		game.trainTargetDistanceBehind_timeBeforeIncrease = curve(0f, 2f, 500f, 3f);
		game.trainTargetDistanceBehind_increaseOnPickup = curve(0f, 1f, 500f, 0.75f);
		game.trainTargetDistanceBehind_increaseOnDropoff = curve(0f, 1f, 500f, 0.75f);
		game.trainTargetDistanceBehind_decreaseOnCollision = curve(0f, 2f, 500f, 1.5f);
		game.trainTargetDistanceBehind_randomRange = 2f;

		game.cameraDistance = Game.e_cameraDistance.Dynamic;
		game.followType = Game.e_followType.Track_Constrained;
		game.rotateType = Game.e_rotateType.Fixed2;

		game.screenshotMinScore = 50;
		game.continueMinScore = 50;
		game.pickupBoxChanceAtStart = 0.05f;

		// The performance check: best quality first; each stage is kept if it reaches 27 fps.
		game.perfSettings_fullRes = new Game.PerfSettings[] { perf(2, true), perf(1, false), perf(0, false) };
		game.perfSettings_halfRes = new Game.PerfSettings[] { perf(1, false), perf(0, false) };
	}

	static Game.PerfSettings perf(int qualityLevel, bool antialiasing)
	{
		Game.PerfSettings ps = new Game.PerfSettings();
		ps.qualityLevel = qualityLevel;
		ps.antialiasing = antialiasing;
		return ps;
	}

	// ---------- blank art, sound and objects ----------

	public static AudioClip BlankClip(string name)
	{
		return AudioClip.Create(name, 1, 1, 44100, false);
	}

	public static Sprite BlankSprite(string name)
	{
		Sprite s = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
		s.name = name;
		return s;
	}

	/// <summary>
	/// Marks a hierarchy built inactive as an asset (prefab) and activates it: its components wake
	/// only in the copies Instantiate makes.
	/// </summary>
	static GameObject asset(GameObject root)
	{
		EngineHost.MakePrefab(root);
		root.SetActive(true);
		return root;
	}

	/// <summary>
	/// A new prefab root, inactive until asset() marks it.
	/// </summary>
	static GameObject prefabRoot(string name, bool ui)
	{
		GameObject go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
		go.SetActive(false);
		return go;
	}

	/// <summary>
	/// A blank object under parent at a local position.
	/// </summary>
	static GameObject Obj(string name, Transform parent, Vector3 localPosition = default(Vector3))
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		go.transform.localPosition = localPosition;
		return go;
	}

	/// <summary>
	/// A blank UI object (with a RectTransform).
	/// </summary>
	public static GameObject UI(string name, Transform parent)
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		if (parent != null)
		{
			go.transform.SetParent(parent, false);
		}
		return go;
	}

	public static Text BlankText(string name, Transform parent)
	{
		Text t = UI(name, parent).AddComponent<Text>();
		t.text = "";
		return t;
	}

	public static Button BlankButton(string name, Transform parent)
	{
		return addButton(UI(name, parent));
	}

	/// <summary>
	/// An Image and a Button drawn by it on the object.
	/// </summary>
	static Button addButton(GameObject go)
	{
		Image image = go.AddComponent<Image>();
		Button b = go.AddComponent<Button>();
		b.image = image;
		return b;
	}

	/// <summary>
	/// Fills every empty UI and sound field of a component with a blank object under `under`,
	/// named after the field (a GameObject field named ...Button gets a Button). An object whose
	/// name extends another field's (moneyText and moneyUI) goes inside that one. Prefab fields
	/// and arrays are left for the builder to set.
	/// </summary>
	public static void Fill(Component c, Transform under)
	{
		Dictionary<string, FieldInfo> fields = new Dictionary<string, FieldInfo>();
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			fields[f.Name] = f;
		}
		HashSet<string> visiting = new HashSet<string>();
		foreach (FieldInfo f in fields.Values)
		{
			fillField(c, f, fields, under, visiting);
		}
	}

	static Transform fillField(Component c, FieldInfo f, Dictionary<string, FieldInfo> fields, Transform under, HashSet<string> visiting)
	{
		object value = f.GetValue(c);
		if (value is GameObject)
		{
			return ((GameObject)value).transform;
		}
		if (value is Component)
		{
			return ((Component)value).transform;
		}
		if (value != null && !(value is UnityEngine.Object))
		{
			return null;
		}

		Type t = f.FieldType;
		if (t == typeof(AudioClip))
		{
			f.SetValue(c, BlankClip(f.Name));
			return null;
		}
		if (t == typeof(Sprite))
		{
			f.SetValue(c, BlankSprite(f.Name));
			return null;
		}
		bool fillable = t == typeof(GameObject) || t == typeof(Transform) || t == typeof(RectTransform)
			|| t == typeof(Text) || t == typeof(Button) || t == typeof(Image) || t == typeof(Animator)
			|| t == typeof(ScrollRect) || t == typeof(AudioSource);
		if (!fillable || f.Name.StartsWith("prefab"))
		{
			return null;
		}

		Transform parent = under;
		visiting.Add(f.Name);
		foreach (string p in parentNames(f.Name))
		{
			FieldInfo pf;
			if (fields.TryGetValue(p, out pf) && !visiting.Contains(p))
			{
				Transform pt = fillField(c, pf, fields, under, visiting);
				if (pt != null)
				{
					parent = pt;
					break;
				}
			}
		}
		visiting.Remove(f.Name);

		Component made;
		if (t == typeof(Text))
		{
			made = BlankText(f.Name, parent);
		}
		else if (t == typeof(Button) || (t == typeof(GameObject) && f.Name.EndsWith("Button")))
		{
			made = BlankButton(f.Name, parent);
		}
		else
		{
			GameObject go = UI(f.Name, parent);
			made = (t == typeof(GameObject) || t == typeof(Transform) || t == typeof(RectTransform))
				? go.transform
				: go.AddComponent(t);
		}
		f.SetValue(c, t == typeof(GameObject) ? made.gameObject : made);
		return made.transform;
	}

	/// <summary>
	/// Gives each button handler of a component (a public On...ButtonPressed that needs no argument)
	/// a button under `under` named after it (OnMuteButtonPressed: muteButton), unless an object
	/// under it is named so already (settingsMuteButton too); a text named after the new button
	/// (settingsMuteButtonText) moves onto it.
	/// </summary>
	static void handlerButtons(Component c, Transform under)
	{
		foreach (MethodInfo m in c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
		{
			Match handler = Regex.Match(m.Name, "^On(\\w+Button)Pressed$");
			if (!handler.Success || Array.Exists(m.GetParameters(), p => !p.IsOptional) || FindEnding(under, handler.Groups[1].Value) != null)
			{
				continue;
			}
			Button b = BlankButton(char.ToLowerInvariant(handler.Groups[1].Value[0]) + handler.Groups[1].Value.Substring(1), under);
			Transform text = FindEnding(under, handler.Groups[1].Value + "Text");
			if (text != null)
			{
				text.SetParent(b.transform, false);
			}
		}
	}

	/// <summary>
	/// The first object under t (depth first) whose name ends with `suffix`, in any case.
	/// </summary>
	public static Transform FindEnding(Transform t, string suffix)
	{
		for (int i = 0; i < t.childCount; i++)
		{
			Transform child = t.GetChild(i);
			Transform found = child.name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase) ? child : FindEnding(child, suffix);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	// moneyText -> moneyTextUI, moneyUI, money...; saleButtonText -> saleButtonAnimator
	static IEnumerable<string> parentNames(string name)
	{
		yield return name + "UI";
		for (int i = name.Length - 1; i > 0; i--)
		{
			if (char.IsUpper(name[i]))
			{
				string p = name.Substring(0, i);
				yield return p + "UI";
				yield return p;
				yield return p + "Animator";
			}
		}
	}

	/// <summary>
	/// A NonLinearMapping through the points (input, output, input, output, ...).
	/// </summary>
	static NonLinearMapping curve(params float[] points)
	{
		NonLinearMapping m = new NonLinearMapping();
		m.points = new Vector2[points.Length / 2];
		for (int i = 0; i < m.points.Length; i++)
		{
			m.points[i] = new Vector2(points[2 * i], points[2 * i + 1]);
		}
		return m;
	}
}
