using System;
using UnityEngine;
using UnityEngine.UI;

// The prefabs: trains, characters, pickups, bubbles, explosion and the best-score plane.
public static partial class SceneBuilder
{
	// ---------- trains ----------

	static TrainTypes makeTrainTypes()
	{
		TrainTypes types = new TrainTypes();
		types.trainTypes = new TrainTypes.TrainType[]
		{
			trainType("Steam", "Train.Steam", 2, 2, 4, 0, 50, 20, 20, false),
			trainType("Diesel", "Train.Diesel", 3, 2, 5, 200, 100, 30, 30, false),
			trainType("HandCar", "Train.HandCar", 2, 1, 1, 400, 0, 10, 10, true),
		};
		return types;
	}

	// A hand car has no carriages: its passengers ride on the engine's two seats.
	static TrainTypes.TrainType trainType(string label, string nameKey, int seats, int startCarriages, int maxCarriages, int cost, int carriageCost, int refuelCost, int repairCost, bool handCar)
	{
		TrainTypes.TrainType t = new TrainTypes.TrainType();
		t.editorLabel = label;
		t.nameKey = nameKey;
		t.prefab_engine = enginePrefab(label + "_Engine", handCar);
		t.prefab_carriage = handCar ? null : carriagePrefab(label + "_Carriage");
		t.seatsPerCarriage = seats;
		t.startCarriages = startCarriages;
		t.maxCarriages = maxCarriages;
		t.trainCost = cost;
		t.extraCarriageCost = carriageCost;
		t.refuelCost = refuelCost;
		t.repairCost = repairCost;
		t.fuelUsedPerGame = 10f;
		t.repairUsedPerGame = 5f;
		return t;
	}

	// The engine: a trigger box on layer TrainEngine, with its two sound sources and its steam
	// (or, for a hand car, the two seats). Engine and carriage boxes are 0.6 x 0.8: the cars'
	// centres are 2 units apart along the track, and on a quarter turn (radius 1) larger boxes
	// would touch and count as the train hitting itself; the lookahead (0.5 long) starts at the
	// front, 1 unit ahead of the engine's centre.
	static GameObject enginePrefab(string name, bool handCar)
	{
		GameObject root = prefabRoot(name, false);
		root.layer = LayerMask.NameToLayer("TrainEngine");
		trigger(root, new Vector3(0.6f, 1f, 0.8f));
		TrainEngine engine = root.AddComponent<TrainEngine>();
		engine.loopingAudioSource = Obj("LoopingAudio", root.transform).AddComponent<AudioSource>();
		engine.loopingAudioSource.clip = BlankClip(name + "_loop");
		engine.loopingAudioSource.loop = true;
		engine.oneShotAudioSource = Obj("OneShotAudio", root.transform).AddComponent<AudioSource>();
		if (handCar)
		{
			HandCar seats = root.AddComponent<HandCar>();
			seats.characterLocator1 = Obj("Seat1", root.transform, new Vector3(-0.3f, 0.5f, 0f)).transform;
			seats.characterLocator2 = Obj("Seat2", root.transform, new Vector3(0.3f, 0.5f, 0f)).transform;
		}
		else
		{
			Obj("Steam", root.transform, new Vector3(0f, 1.5f, 0.5f));
		}
		return asset(root);
	}

	// A carriage: a trigger box on layer TrainCarriage.
	static GameObject carriagePrefab(string name)
	{
		GameObject root = prefabRoot(name, false);
		root.layer = LayerMask.NameToLayer("TrainCarriage");
		trigger(root, new Vector3(0.6f, 1f, 0.8f));
		root.AddComponent<TrainCarriage>();
		return asset(root);
	}

	// A trigger box of the given size standing on the object's origin.
	static BoxCollider trigger(GameObject go, Vector3 size)
	{
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.center = new Vector3(0f, 0.5f, 0f);
		box.size = size;
		box.isTrigger = true;
		return box;
	}

	// ---------- characters ----------

	static CharacterTypes makeCharacterTypes()
	{
		string[] names = { "Farmer", "Miner", "Tourist", "Painter", "Chef", "Postman" };
		CharacterTypes types = new CharacterTypes();
		types.characterTypes = new CharacterTypes.CharacterType[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			CharacterTypes.CharacterType c = new CharacterTypes.CharacterType();
			c.characterID = i + 1;
			c.nameKey = "Character." + names[i];
			c.prefab = asset(prefabRoot("Character_" + names[i], false));
			types.characterTypes[i] = c;
		}
		return types;
	}

	// ---------- Game's other prefabs ----------

	static void setupPrefabs(Game game)
	{
		game.prefab_bubble_happy = asset(prefabRoot("Bubble_Happy", false));
		game.prefab_bubble_unhappy = asset(prefabRoot("Bubble_Unhappy", false));
		game.prefab_bubble_sad = asset(prefabRoot("Bubble_Sad", false));

		game.prefab_pickup_coin = pickupPrefab("Pickup_Coin", Pickup.PickupType.Money);
		game.prefab_pickup_box = pickupPrefab("Pickup_Box", Pickup.PickupType.Special);

		game.prefab_explosion = asset(prefabRoot("Explosion", false));

		GameObject plane = prefabRoot("Plane", false);
		Banner banner = plane.AddComponent<Banner>();
		banner.numberText = BlankText("numberText", plane.transform);
		game.prefab_plane = asset(plane);
	}

	// A coin or box: a trigger sphere the train engine runs into.
	static GameObject pickupPrefab(string name, Pickup.PickupType type)
	{
		GameObject root = prefabRoot(name, false);
		SphereCollider sphere = root.AddComponent<SphereCollider>();
		sphere.center = new Vector3(0f, 0.5f, 0f);
		sphere.radius = 0.5f;
		sphere.isTrigger = true;
		root.AddComponent<Pickup>().pickupType = type;
		return asset(root);
	}

	// ---------- track, buffer, train, score markers ----------

	// Track prefabs have their origin on the start edge and point along +z.
	static void setupTrack(Game game, TrackList trackList)
	{
		game.prefab_track_straight_1 = asset(prefabRoot("Track_Straight", false));
		game.prefab_track_left_1 = asset(prefabRoot("Track_Left", false));
		game.prefab_track_right_1 = asset(prefabRoot("Track_Right", false));

		// The buffer: layer Buffer, a trigger just ahead of its origin, an Animator while moving.
		GameObject buffer = new GameObject("Buffer");
		buffer.layer = LayerMask.NameToLayer("Buffer");
		trigger(buffer, new Vector3(1.5f, 1f, 1f)).center = new Vector3(0f, 0.5f, 0.5f);
		buffer.AddComponent<Animator>();
		trackList.buffer = buffer;
	}

	static void setupTrain(Train train)
	{
		train.pickupStopTimePerPassenger = 0.5f;
		train.dropoffStopTimePerPassenger = 0.5f;
	}

	// The 3D score markers live under Game.ui_3d.
	static void setupGameUI3D(Game game, GameUI3D gameUI3D)
	{
		game.ui_3d = new GameObject("UI 3D");
		GameObject marker = prefabRoot("ScoreMarker", false);
		BlankText("label", marker.transform);
		gameUI3D.prefab_scoreMarker = asset(marker);
	}
}
