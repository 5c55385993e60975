using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// The ground types: GroundData's list (on the Game Manager) and one asset bundle per type whose
// main asset carries a GroundTypeData with the type's ground pieces.
//
// Ground piece geometry (Ground.cs, GroundList.cs): a piece of length 2n has n + 2 rows of 13
// cells, stored furthest row first; row r (0 = the row before the piece) is centred at local
// z = 2r - 1, so the first and last rows overlap the neighbouring pieces. Cell columns are centred
// at x = -12, -10, ..., 12; the two outermost are never walkable. The end edge type of a piece
// doubles as its ground type number, so type 0 is Alpine, 1 Desert and 2 Ice.
public static partial class SceneBuilder
{
	public const int GroundAlpine = 0;
	public const int GroundDesert = 1;
	public const int GroundIce = 2;

	public const int IceUnlockID = 1;
	public const int IceUnlockCost = 250;
	public const int IcePassengersRequired = 30;

	// Piece numbers of ground type 0 (Alpine), as Game.tutorialOrder and tests use them.
	public const int PieceEmpty = 0;
	public const int PieceStart = 1;
	public const int PieceTutorialCoins = 2;
	public const int PieceTutorialPassengers = 3;
	public const int PieceTutorialStation = 4;
	public const int PieceTutorialEnd = 5;

	static readonly string[] bundleNames = { "groundtype_alpine", "groundtype_desert", "groundtype_ice" };
	static readonly string[] groundLabels = { "Alpine", "Desert", "Ice" };

	static GroundData.GroundType[] makeGroundTypes()
	{
		return new GroundData.GroundType[]
		{
			groundType(GroundAlpine, 0, 0, new Color(0.6f, 0.7f, 0.8f, 1f), 1.0f),
			groundType(GroundDesert, 0, 0, new Color(0.9f, 0.8f, 0.6f, 1f), 1.2f),
			groundType(GroundIce, IceUnlockID, IceUnlockCost, new Color(0.8f, 0.9f, 1f, 1f), 0.9f),
		};
	}

	static GroundData.GroundType groundType(int type, int unlockID, int unlockCost, Color ambient, float intensity)
	{
		GroundData.GroundType gt = new GroundData.GroundType();
		gt.editorLabel = groundLabels[type];
		gt.nameKey = "GroundType." + groundLabels[type];
		gt.sprite = BlankSprite("sprite_" + groundLabels[type]);
		gt.sprite_outline = null;
		gt.assetBundleName = bundleNames[type];
		gt.dataPrefabPath = "GroundTypes/" + bundleNames[type];
		gt.normalLightSettings = new GroundData.LightSettings();
		gt.normalLightSettings.ambientColor = ambient;
		gt.normalLightSettings.ambientIntensity = intensity;
		gt.normalLightSettings.lightColor = Color.white;
		gt.normalLightSettings.lightIntensity = intensity;
		gt.normalLightSettings.shadowStrength = 0.5f;
		gt.unlockID = unlockID;
		gt.unlockCost = unlockCost;
		gt.enabled = true;
		return gt;
	}

	/// <summary>
	/// Registers each type's bundle and leaves one placeholder file per bundle in the streaming
	/// assets folder (GroundList checks that the file exists).
	/// </summary>
	static void registerGroundBundles(string streamingFolder)
	{
		for (int i = 0; i < bundleNames.Length; i++)
		{
			File.WriteAllText(Path.Combine(streamingFolder, bundleNames[i]), "placeholder for asset bundle " + bundleNames[i] + "\n");
		}
		AssetBundle.Register(bundleNames[GroundAlpine], () => groundTypeAssets(GroundAlpine));
		AssetBundle.Register(bundleNames[GroundDesert], () => groundTypeAssets(GroundDesert));
		AssetBundle.Register(bundleNames[GroundIce], () => groundTypeAssets(GroundIce));
	}

	// ---------- the pieces of each type ----------

	/// <summary>
	/// Fresh assets for one load of a type's bundle: the main asset (named like the bundle, with
	/// the GroundTypeData) and every piece prefab.
	/// </summary>
	static UnityEngine.Object[] groundTypeAssets(int type)
	{
		GroundData.e_edgeType edge = (GroundData.e_edgeType)type;
		string label = groundLabels[type];
		List<GroundData.GroundPrefab> pieces = new List<GroundData.GroundPrefab>();

		// 0: walkable but for the edge columns, the filler (createSetup lays it before and after
		// the start piece).
		pieces.Add(piece(emptyPiece(label + "_Empty", 4), edge, edge, 5f, 0f, 0f));
		// 1: the start piece laid at z 0 in every game; never chosen at random.
		pieces.Add(piece(emptyPiece(label + "_Start", 8), edge, edge, 1f, 999999f, 999999f));

		if (type == GroundAlpine)
		{
			// 2-5: the tutorial, in Game.tutorialOrder; never chosen at random.
			pieces.Add(piece(tutorialCoinsPiece(), edge, edge, 1f, 999999f, 999999f));
			pieces.Add(piece(tutorialPassengersPiece(), edge, edge, 1f, 999999f, 999999f));
			pieces.Add(piece(tutorialStationPiece(), edge, edge, 1f, 999999f, 999999f));
			pieces.Add(piece(tutorialEndPiece(), edge, edge, 1f, 999999f, 999999f));
		}

		pieces.Add(piece(coinsPiece(label + "_Coins"), edge, edge, 10f, 0f, 8f));
		pieces.Add(piece(passengersPiece(label + "_Passengers"), edge, edge, 10f, 0f, 12f));
		GroundData.GroundPrefab station = piece(stationPiece(label + "_Station"), edge, edge, 40f, 0f, 40f,
			rule(GroundData.e_groundRuleType.ShouldNotSpawnDropOffStation, 0f, 0, 0f));
		station.tags = new GroundData.e_groundTag[] { GroundData.e_groundTag.T0_DropOffStation };
		pieces.Add(station);
		pieces.Add(piece(rocksPiece(label + "_Rocks"), edge, edge, 6f, 60f, 40f));
		pieces.Add(piece(fencePiece(label + "_Fences"), edge, edge, 6f, 40f, 30f));
		if (type != GroundIce)
		{
			GroundData.GroundPrefab barge = piece(bargePiece(label + "_Barge"), edge, edge, 6f, 80f, 80f);
			barge.tags = new GroundData.e_groundTag[] { GroundData.e_groundTag.T8_CrossingOrBarge };
			pieces.Add(barge);
			GroundData.GroundPrefab bridge = piece(bridgePiece(label + "_Bridge"), edge, edge, 6f, 60f, 60f);
			bridge.tags = new GroundData.e_groundTag[] { GroundData.e_groundTag.T8_CrossingOrBarge };
			pieces.Add(bridge);
		}

		// Transitions into this type from each other type (they live in this type's bundle, so
		// they are only offered once this type is loaded): funnels, tagged as major transitions,
		// never within 100 units of the last one, never into a type still locked.
		for (int from = 0; from < bundleNames.Length; from++)
		{
			if (from == type)
			{
				continue;
			}
			GroundData.GroundPrefab transition = piece(transitionPiece(label + "_From" + groundLabels[from]), (GroundData.e_edgeType)from, edge, 20f, 60f, 60f,
				rule(GroundData.e_groundRuleType.LessThanZDistanceFromTag, 100f, (int)GroundData.e_groundTag.T3_MajorTransition, 0f),
				rule(GroundData.e_groundRuleType.GroundTypeIsNotUnlocked, 0f, type, 0f));
			transition.isFunnel = true;
			transition.tags = new GroundData.e_groundTag[] { GroundData.e_groundTag.T3_MajorTransition };
			pieces.Add(transition);
		}

		GameObject main = prefabRoot(bundleNames[type], false);
		GroundTypeData data = main.AddComponent<GroundTypeData>();
		data.emptyPrefabNum = PieceEmpty;
		data.tutorialPrefabNum = PieceStart;
		data.ambienceClip = BlankClip("ambience_" + label);
		data.groundPrefabs = pieces.ToArray();
		asset(main);

		List<UnityEngine.Object> assets = new List<UnityEngine.Object>();
		assets.Add(main);
		foreach (GroundData.GroundPrefab gp in pieces)
		{
			assets.Add(gp.prefab);
		}
		return assets.ToArray();
	}

	static GroundData.GroundPrefab piece(Ground ground, GroundData.e_edgeType start, GroundData.e_edgeType end, float probability, float minZfirst, float minZbetween, params GroundData.GroundRule[] rules)
	{
		asset(ground.gameObject);
		GroundData.GroundPrefab gp = new GroundData.GroundPrefab();
		gp.prefab = ground.gameObject;
		gp.enabled = true;
		gp.isFunnel = false;
		gp.tags = new GroundData.e_groundTag[0];
		gp.startEdgeType = start;
		gp.endEdgeType = end;
		gp.probability = probability;
		gp.minZfirst = minZfirst;
		gp.minZbetween = minZbetween;
		gp.groundRules = rules;
		return gp;
	}

	static GroundData.GroundRule rule(GroundData.e_groundRuleType type, float param, int other, float scale)
	{
		GroundData.GroundRule r = new GroundData.GroundRule();
		r.ruleType = type;
		r.ruleParam = param;
		r.otherPrefabNum = other;
		r.probabilityScale = scale;
		return r;
	}

	static Ground tutorialCoinsPiece()
	{
		Ground g = emptyPiece("Alpine_TutorialCoins", 12);
		tutorialTrigger(g, TutorialTrigger.TutorialNum.Coins, 1);
		pickups(g, 5, 5, new float[] { 0, 0, 0, 0, 0 }, new float[] { 3, 5, 7, 9, 11 });
		return g;
	}

	static Ground tutorialPassengersPiece()
	{
		Ground g = emptyPiece("Alpine_TutorialPassengers", 12);
		tutorialTrigger(g, TutorialTrigger.TutorialNum.Pickup, 1);
		characterGroup(g, 7, 3, true);
		return g;
	}

	static Ground tutorialStationPiece()
	{
		Ground g = emptyPiece("Alpine_TutorialStation", 12);
		tutorialTrigger(g, TutorialTrigger.TutorialNum.DropOff, 1);
		dropoff(g, 7, 6);
		return g;
	}

	static Ground tutorialEndPiece()
	{
		Ground g = emptyPiece("Alpine_TutorialEnd", 8);
		tutorialTrigger(g, TutorialTrigger.TutorialNum.End, 3);
		return g;
	}

	static Ground coinsPiece(string name)
	{
		Ground g = emptyPiece(name, 8);
		pickups(g, 0, 3, new float[] { -2, 0, 2, 0, -2, 2 }, new float[] { 1, 3, 3, 5, 7, 7 });
		return g;
	}

	static Ground passengersPiece(string name)
	{
		Ground g = emptyPiece(name, 8);
		characterGroup(g, 5, 2, false);
		pickups(g, 0, 1, new float[] { 0 }, new float[] { 1 });
		return g;
	}

	static Ground stationPiece(string name)
	{
		Ground g = emptyPiece(name, 12);
		dropoff(g, 7, 4);
		return g;
	}

	// Rocks: the three middle cells of one row cannot be crossed; steer round them.
	static Ground rocksPiece(string name)
	{
		Ground g = emptyPiece(name, 8);
		block(g, -2, 5);
		block(g, 0, 5);
		block(g, 2, 5);
		return g;
	}

	// Fences on the left: horizontal fences across columns x -12..-6 between rows at local z 3
	// and 5, and a vertical fence between x -6 and -4 on the row at local z 5.
	static Ground fencePiece(string name)
	{
		Ground g = emptyPiece(name, 8);
		g.horizontalFences = new Ground.Fence[] { fence(0, 2), fence(1, 2), fence(2, 2), fence(3, 2) };
		g.verticalFences = new Ground.Fence[] { fence(3, 2) };
		return g;
	}

	// A river across the row at local z 5: no cell is walkable until the barge arrives at its
	// target column and makes that cell walkable. A sound plays as the train reaches the bank.
	static Ground bargePiece(string name)
	{
		Ground g = emptyPiece(name, 12);
		for (int x = -12; x <= 12; x += 2)
		{
			block(g, x, 5);
		}

		GameObject bargeObject = Obj("Barge", g.transform, new Vector3(-12f, 0f, 5f));
		bargeObject.AddComponent<AudioSource>();
		bargeObject.AddComponent<Animator>();
		Barge barge = bargeObject.AddComponent<Barge>();
		barge.targetMarker = Obj("BargeTargetMarker", g.transform, new Vector3(0f, 0f, 5f));
		barge.arriveSound = BlankClip("barge_arrive");
		barge.gateOpenSound = BlankClip("barge_gate_open");

		GameObject sound = Obj("RiverSound", g.transform, new Vector3(0f, 0f, 3f));
		SphereCollider sphere = sound.AddComponent<SphereCollider>();
		sphere.radius = 1f;
		sphere.isTrigger = true;
		sound.AddComponent<AudioSource>();
		CLaudioTrigger audioTrigger = sound.AddComponent<CLaudioTrigger>();
		audioTrigger.audioClip = BlankClip("river_splash");
		return g;
	}

	// A river across rows at local z 3 to 7 (the two outer columns each side stay dry), crossed
	// at x 4 by the fixed track of the bridge: track laid up to its start (x 4, local z 2,
	// heading +z) is joined by the bridge's track to local z 8. The bridge's cells are walkable:
	// Game lays the piece before the bridge only if the cell after it is.
	static Ground bridgePiece(string name)
	{
		Ground g = emptyPiece(name, 10);
		for (int z = 3; z <= 7; z += 2)
		{
			for (int x = -8; x <= 8; x += 2)
			{
				if (x != 4)
				{
					block(g, x, z);
				}
			}
		}
		GameObject bridge = Obj("Bridge", g.transform, new Vector3(4f, 0f, 2f));
		TrackLocators locators = bridge.AddComponent<TrackLocators>();
		locators.pathStart = Obj("PathStart", g.transform, new Vector3(4f, 0f, 2f));
		locators.pathPoints = new GameObject[0];
		locators.pathEnd = Obj("PathEnd", g.transform, new Vector3(4f, 0f, 8f));
		return g;
	}

	// A funnel into another ground type: only the five middle columns are open in its middle rows.
	static Ground transitionPiece(string name)
	{
		Ground g = emptyPiece(name, 12);
		for (int z = 3; z <= 9; z += 2)
		{
			for (int x = -12; x <= 12; x += 2)
			{
				if (x < -4 || x > 4)
				{
					block(g, x, z);
				}
			}
		}
		return g;
	}

	// ---------- piece helpers ----------

	/// <summary>
	/// A piece of the given length (a multiple of 2), walkable everywhere but its edge columns,
	/// built inactive so that its components wake only in the copies GroundList places.
	/// </summary>
	static Ground emptyPiece(string name, int length)
	{
		GameObject root = prefabRoot(name, false);
		Ground g = root.AddComponent<Ground>();
		g.nextGroundLocator = Obj("NextGroundLocator", root.transform, new Vector3(0f, 0f, length)).transform;

		int rows = length / 2 + 2;
		g.walkableCells = new Ground.WalkableCells[rows];
		for (int r = 0; r < rows; r++)
		{
			g.walkableCells[r] = new Ground.WalkableCells();
			g.walkableCells[r].isWalkable = new bool[13];
			// The outermost columns (x -12 and 12) are the ground's edge: never walkable, so the
			// track never reaches them and GroundList never tests a cell beyond them.
			for (int c = 0; c < 13; c++)
			{
				g.walkableCells[r].isWalkable[c] = c > 0 && c < 12;
			}
		}
		g.minSafeHeights = new float[rows - 1];
		for (int i = 0; i < g.minSafeHeights.Length; i++)
		{
			g.minSafeHeights[i] = 1.5f;
		}
		g.characterGroups = new CharacterGroup[0];
		g.pickupSpawnLocations = new Transform[0];
		g.minPickups = 0;
		g.maxPickups = 0;
		g.horizontalFences = new Ground.Fence[0];
		g.verticalFences = new Ground.Fence[0];
		return g;
	}

	/// <summary>
	/// Makes the cell centred at (x, local z) unwalkable; z is odd (1 = the piece's first row).
	/// </summary>
	static void block(Ground g, int x, int z)
	{
		int row = (z + 1) / 2;
		g.walkableCells[g.walkableCells.Length - 1 - row].isWalkable[(x + 12) / 2] = false;
	}

	static Ground.Fence fence(int cellX, int cellZ)
	{
		Ground.Fence f = new Ground.Fence();
		f.x = cellX;
		f.z = cellZ;
		return f;
	}

	// An object on the piece's centre line at local z with a trigger band across the whole width
	// of the piece, so the train meets it wherever it runs.
	static GameObject band(Ground g, string name, int z)
	{
		GameObject go = Obj(name, g.transform, new Vector3(0f, 0f, z));
		trigger(go, new Vector3(26f, 1f, 1f));
		return go;
	}

	static void tutorialTrigger(Ground g, TutorialTrigger.TutorialNum num, int z)
	{
		GameObject go = band(g, "TutorialTrigger_" + num, z);
		TutorialTrigger t = go.AddComponent<TutorialTrigger>();
		t.tutorialNum = num;
		t.highlightLocator = null;
	}

	static void pickups(Ground g, int min, int max, float[] xs, float[] zs)
	{
		Transform[] spawns = new Transform[xs.Length];
		for (int i = 0; i < xs.Length; i++)
		{
			spawns[i] = Obj("PickupSpawn" + i, g.transform, new Vector3(xs[i], 0f, zs[i])).transform;
		}
		g.pickupSpawnLocations = spawns;
		g.minPickups = min;
		g.maxPickups = max;
	}

	static void characterGroup(Ground g, int z, int count, bool alwaysSpawn)
	{
		GameObject go = band(g, "CharacterGroup", z);
		CharacterGroup group = go.AddComponent<CharacterGroup>();
		group.shouldAlwaysSpawn = alwaysSpawn;
		group.characterSpawnLocations = new Transform[count];
		for (int i = 0; i < count; i++)
		{
			group.characterSpawnLocations[i] = Obj("CharacterSpawn" + i, go.transform, new Vector3(3f + i, 0f, 0f)).transform;
		}
		group.bubbleLocation = Obj("BubbleLocation", go.transform, new Vector3(3f, 2f, 0f)).transform;
		g.characterGroups = new CharacterGroup[] { group };
	}

	static void dropoff(Ground g, int z, int spaces)
	{
		GameObject go = band(g, "Station", z);
		CharacterDropoff station = go.AddComponent<CharacterDropoff>();
		station.characterSpawnLocations = new Transform[spaces];
		for (int i = 0; i < spaces; i++)
		{
			station.characterSpawnLocations[i] = Obj("StationSpace" + i, go.transform, new Vector3(-3f - i, 0f, 0f)).transform;
		}
		station.bubbleLocation = Obj("BubbleLocation", go.transform, new Vector3(-3f, 2f, 0f)).transform;
	}
}
