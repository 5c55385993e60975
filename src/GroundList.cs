/*
 * Manages which ground types are loaded from asset bundles and builds the track from ground prefab
 * pieces placed along z. The Set...Required methods edit a wanted list. From Idle, each
 * LoadingTick call first starts unloading one loaded type that is no longer wanted; otherwise it
 * starts loading the first wanted type not yet loaded. A coroutine moves the state on when that
 * work ends, and processLoadedGroundType registers the loaded type's GroundTypeData so
 * ChooseRandomGroundPrefabNum can pick from it. AddGroundPrefabNum instantiates the chosen piece
 * and records its z span, edge type, tags and spacing data, which the query methods and later
 * choices read.
 */
using UnityEngine;
using SmartLocalization;
using System;
using System.Collections;
using System.Collections.Generic;

public class GroundList : MonoBehaviour {
	
	/// <summary>
	/// Source of the per-type settings; Awake copies its groundTypes array, so it must be assigned
	/// before Awake runs.
	/// </summary>
	public GroundData groundData;
	
	/// <summary>
	/// Indexed by ground type number; loadGroundType and several rule parameters index into it.
	/// </summary>
	private GroundData.GroundType[] groundTypes;
	
	//----------------------------------------
	
	private struct GroundTypeListEntry {
		
		/// <summary>
		/// z from which the entry's value applies, up to the next entry's startZ.
		/// </summary>
		public float		startZ;
		public int			groundType;
	}
	/// <summary>
	/// Ordered by increasing startZ because AddGroundPrefabNum only appends; GetGroundTypeAtZ
	/// depends on that order.
	/// </summary>
	private List<GroundTypeListEntry> groundTypeList;
	
	//----------------------------------------
	
	private struct GroundListEntry {
		
		/// <summary>
		/// Set to null by RemoveGroundBeforeZ once the piece is destroyed; the entry itself stays
		/// in the list.
		/// </summary>
		public Ground		ground;
		public int			groundTypeNum;
		public GroundData.e_edgeType	endEdgeType;
		public bool			isFunnel;
		/// <summary>
		/// startPos is where the piece was placed; endPos is its nextGroundLocator position rounded
		/// to whole units.
		/// </summary>
		public Vector3		startPos;
		public Vector3		endPos;
	}
	/// <summary>
	/// One entry per placed piece in placement order, so z grows along the list; the last entry's
	/// end edge type constrains the next choice.
	/// </summary>
	private List<GroundListEntry> groundList;
	
	//----------------------------------------
	
	private Dictionary<int, float>	groundPrefabLastZ;
	
	/// <summary>
	/// Keyed by tag value and holding the end z of the latest piece carrying that tag; a missing
	/// key means the tag has not appeared since the last Reset.
	/// </summary>
	private Dictionary<int, float>	groundTagLastZ;
	
	//----------------------------------------
	
	public Dictionary<int, GroundTypeData>		groundTypeData
	{
		// Holds only types whose load produced a GroundTypeData; having a key here is what counts
		// as loaded, and unloading removes the key before any bundle work.
		get;
		private set;
	}
	
	//----------------------------------------
	
	public bool				debugLoading;
	/// <summary>
	/// Shown only while debugLoading is set, during unloading and loading respectively.
	/// </summary>
	public GameObject		unloadingIndicator;
	public GameObject		loadingIndicator;
	
	/// <summary>
	/// Bundles and a copy of their assets, keyed by ground type, kept so unloading can destroy the
	/// assets and release the bundle.
	/// </summary>
	private Dictionary<int, AssetBundle>	loadedAssetBundles;
	private Dictionary<int, UnityEngine.Object[]> loadedAssetBundleObjects;
	
	/// <summary>
	/// Type being loaded, read by the load coroutine and processLoadedGroundType; -1 when no load
	/// is in progress.
	/// </summary>
	private int				loadGroundType					= -1;
	/// <summary>
	/// Order matters: tryToStartLoading loads the first entry that is not yet loaded.
	/// </summary>
	private List<int>		wantGroundTypes					= new List<int>(10);

	/// <summary>
	/// Hand-off from the load coroutine to processLoadedGroundType, which reads and then clears it.
	/// </summary>
	private GameObject		mainLoadedObject;
	
	private enum e_loadingState
	{
		Idle,
		Unloading,
		Loading,
		FinishedLoading,
	}
	/// <summary>
	/// Only one load or unload runs at a time; LoadingTick starts new work only from Idle or
	/// FinishedLoading.
	/// </summary>
	private e_loadingState	loadingState;
	/// <summary>
	/// Seconds since the last state change, in unscaled time, used only in the log.
	/// </summary>
	private float			loadingStateAge					= 0.0f;
	
	private float			totalAge						= 0.0f;
	
	private AsyncOperation	unloadAsyncOperation;
	
	//----------------------------------------
	
	void Awake() 
	{
		// The sizes given below are capacity hints only; the tag count sizes the tag and bundle
		// maps.
		groundTypes = groundData.groundTypes;
		groundTypeData 				= new Dictionary<int, GroundTypeData>(groundTypes.Length);
		groundTypeList 				= new List<GroundTypeListEntry>(100);
		groundList 					= new List<GroundListEntry>(100);
		groundPrefabLastZ 			= new Dictionary<int, float>(300);
		int numTags = Enum.GetNames(typeof(GroundData.e_groundTag)).Length;
		groundTagLastZ 				= new Dictionary<int, float>(numTags);
		
		loadedAssetBundles 			= new Dictionary<int, AssetBundle>(numTags);
		loadedAssetBundleObjects	= new Dictionary<int, UnityEngine.Object[]>(numTags);
	}
	
	
	/// <summary>
	/// Records the new state, resets its age and syncs the two indicators; with debugLoading off,
	/// both indicators are hidden whatever the state.
	/// </summary>
	private void setLoadingState( e_loadingState newState )
	{
		Debug.Log("Loading State changed to " + newState + " at time " + totalAge + " (" + loadingStateAge + " since last change)");
		
		loadingState = newState;
		loadingStateAge = 0.0f;
		
		bool unloadShow = false;
		bool loadShow = false;
		
		if (debugLoading)
		{
			switch (loadingState)
			{
				case e_loadingState.Idle:
				{
					unloadShow = false;
					loadShow = false;
				}
				break;
				
				case e_loadingState.Unloading:
				{
					unloadShow = true;
					loadShow = false;
				}
				break;
				
				case e_loadingState.Loading:
				{
					unloadShow = false;
					loadShow = true;
				}
				break;

				case e_loadingState.FinishedLoading:
				{
					unloadShow = false;
					loadShow = false;
				}
				break;
			}
		}
		
		// SetActive is only called when the visibility actually changes.
		if (unloadingIndicator != null && unloadingIndicator.activeSelf != unloadShow)
		{
			unloadingIndicator.SetActive(unloadShow);
		}
		if (loadingIndicator != null && loadingIndicator.activeSelf != loadShow)
		{
			loadingIndicator.SetActive(loadShow);
		}
	}
	
	/// <summary>
	/// Wants every enabled type by its index in groundTypes; types missing from the new list are
	/// unloaded by later ticks.
	/// </summary>
	public void SetAllGroundTypesRequired()
	{
		wantGroundTypes.Clear();
		for (int i=0; i<groundTypes.Length; i++)
		{
			if (groundTypes[i].enabled)
			{
				wantGroundTypes.Add(i);
			}
		}
	}
	
	/// <summary>
	/// Replaces the whole wanted list, so all other loaded types will be unloaded, one per idle
	/// tick.
	/// </summary>
	public void SetOnlyGroundTypeRequired( int groundType )
	{
		wantGroundTypes.Clear();
		wantGroundTypes.Add(groundType);
	}
	
	/// <summary>
	/// Appends without duplicates; the new type is loaded after those already ahead of it in the
	/// list.
	/// </summary>
	public void SetGroundTypeRequired( int groundType )
	{
		if (wantGroundTypes.Contains(groundType) == false)
		{
			wantGroundTypes.Add(groundType);
		}
	}
	
	/// <summary>
	/// Takes effect on the next idle tick, which starts unloading the type if it is loaded.
	/// </summary>
	public void SetGroundTypeNotRequired( int groundType )
	{
		wantGroundTypes.Remove(groundType);
	}
	
	public bool IsGroundTypeLoaded( int groundType )
	{
		return (groundTypeData.ContainsKey(groundType));
	}
	
	public int GetNumLoadedGroundTypes()
	{
		return (groundTypeData.Count);
	}
	
	/// <summary>
	/// False during unloading, loading and the FinishedLoading hand-off;
	/// ChooseRandomGroundPrefabNum treats that as not loaded in its load rules.
	/// </summary>
	public bool IsLoadingComplete()
	{
		return (loadingState == e_loadingState.Idle);
	}
	
	public void TestTick()
	{
	}
	
	/// <summary>
	/// Drives the load state machine and must be called repeatedly: each call starts at most one
	/// operation, and a finished load is only processed by a later call.
	/// </summary>
	public void LoadingTick()
	{
		loadingStateAge += Time.unscaledDeltaTime;
		totalAge += Time.unscaledDeltaTime;
		
		switch (loadingState)
		{
			case e_loadingState.Idle:
			{
				// Unloading takes priority, so unwanted types are released before new ones are
				// loaded.
				if (tryToStartUnloading())
				{
					Debug.Log("Started unloading");
				}
				else
				if (tryToStartLoading())
				{
					Debug.Log("Started loading");
				}
			}
			break;
			
			case e_loadingState.Unloading:
			{
				// do nothing
			}
			break;
			
			case e_loadingState.Loading:
			{
				// do nothing
			}
			break;

			case e_loadingState.FinishedLoading:
			{
				// Registers the loaded type or drops it, then chains straight into the next wanted
				// type without passing through Idle.
				processLoadedGroundType();
				
				loadGroundType = -1;
				
				if (tryToStartLoading())
				{
					Debug.Log("Started loading");
				}
				else
				{
					setLoadingState(e_loadingState.Idle);
				}
			}
			break;
		}
	}
	
	#region Loading/Unloading Main
	
	/// <summary>
	/// Starts the coroutine for the first wanted type not yet in groundTypeData; a type whose load
	/// failed has been removed from the wanted list, so it is not retried.
	/// </summary>
	private bool tryToStartLoading()
	{
		foreach (int groundType in wantGroundTypes)
		{
			if (IsGroundTypeLoaded(groundType) == false)
			{
				Debug.Log("Starting loading ground type " + groundType );
				
				loadGroundType = groundType;
				setLoadingState(e_loadingState.Loading);

				// bundle
				StartCoroutine(doLoad_AssetBundle());
				
				return true;
			}
		}
		
		return false;
	}
	
	private bool tryToStartUnloading()
	{
		// Only type numbers 0 to 9 are checked; the first one that is loaded but unwanted is
		// unloaded.
		for (int groundType=0; groundType<10; groundType++)
		{
			if (IsGroundTypeLoaded(groundType) && wantGroundTypes.Contains(groundType) == false)
			{
				Debug.Log("Starting unloading ground type " + groundType );
				
				setLoadingState(e_loadingState.Unloading);
				// bundle
				StartCoroutine(doUnload_AssetBundle(groundType));
				
				return true;
			}
		}
		
		return false;
	}
	
	#endregion
	
	#region Loading/Unloading Asset Bundles
	
	IEnumerator doLoad_AssetBundle()
	{
		// The bundle file in StreamingAssets and its main asset share the configured bundle name.
		string path = System.IO.Path.Combine(Application.streamingAssetsPath, groundTypes[loadGroundType].assetBundleName);
		string assetName = groundTypes[loadGroundType].assetBundleName;
		Debug.Log("LOAD[1] " + path + " / " + assetName);
		
		// The existence check only logs; the request is made either way.
		if (System.IO.File.Exists(path))
		{
			Debug.Log("Asset Bundle file exists");
		}
		else
		{
			Debug.LogError("Asset Bundle file doesn't exist!");
		}
		
		float t3 = Time.realtimeSinceStartup;
		
		WWW www = new WWW(path);
		yield return www;
		
		float t5 = Time.realtimeSinceStartup;
		Debug.Log("LOAD[2] " + (t5-t3));
		
		AssetBundle bundle = www.assetBundle;
		www.Dispose();
		
		if (bundle != null)
		{
			loadedAssetBundles[loadGroundType] = bundle;
		}
		else
		{
			Debug.LogError("bundle is NULL");
			// Nothing to load: processLoadedGroundType finds no main object and drops the type.
			setLoadingState(e_loadingState.FinishedLoading);
			yield break;
		}
		
		AssetBundleRequest abr = bundle.LoadAllAssetsAsync();
		yield return abr;
		
		float t7 = Time.realtimeSinceStartup;
		Debug.Log("LOAD[3] " + (t7-t5));		
		
		// A copy of the asset array is kept so doUnload_AssetBundle can destroy each asset later.
		loadedAssetBundleObjects[loadGroundType] = abr.allAssets.Clone() as UnityEngine.Object[];

		foreach (UnityEngine.Object o in abr.allAssets)
		{
			// The bundle's main object is the asset whose name matches the bundle name. If none
			// matches, mainLoadedObject stays null (processLoadedGroundType clears it) and the
			// type is dropped.
			if (o.name == assetName)
			{
				mainLoadedObject = o as GameObject;
			}
		}
		
		setLoadingState(e_loadingState.FinishedLoading);
	}
	
	IEnumerator doUnload_AssetBundle( int groundType )
	{
		// Removed first so the type stops counting as loaded straight away.
		groundTypeData.Remove(groundType);
		if (loadedAssetBundles.ContainsKey(groundType))
		{
			float _t1 = Time.realtimeSinceStartup;
			
			int i = 0;
			foreach (UnityEngine.Object o in loadedAssetBundleObjects[groundType])
			{
				UnityEngine.Object.Destroy(o);
				++i;
				// Destroys five assets, then waits 0.01 s before the next five; for example, 12
				// assets give two waits inside the loop plus the one after it.
				if(i%5 == 0)
				{
					yield return new WaitForSeconds(0.01f);
				}
			}
			
			yield return new WaitForSeconds(0.01f);
			
			float _t2 = Time.realtimeSinceStartup;
			Debug.Log("Unloaded Assets from AssetBundle " + groundType + " in " + (_t2-_t1) + " seconds");
				
			float t1 = Time.realtimeSinceStartup;
			
			// Unload(true) also unloads the objects loaded from the bundle.
			loadedAssetBundles[groundType].Unload(true);
			
			float t2 = Time.realtimeSinceStartup;
			Debug.Log("Unloaded AssetBundle " + groundType + " in " + (t2-t1) + " seconds");
		
			loadedAssetBundles.Remove(groundType);
			loadedAssetBundleObjects.Remove(groundType);
		}
		
		// Waits for unused assets to be released before returning to Idle, which lets the next
		// tick start more work.
		yield return Resources.UnloadUnusedAssets();
		
		setLoadingState(e_loadingState.Idle);
	}
	
	#endregion
	
	#region Loading/Unloading for Resources
	
	/// <summary>
	/// Loads the type's main object from Resources by its dataPrefabPath and hands it on the same
	/// way the bundle path does.
	/// </summary>
	IEnumerator doLoad_Resources()
	{
		float t3 = Time.realtimeSinceStartup;
		
		Debug.Log("LOAD");
		
		ResourceRequest rr = Resources.LoadAsync<GameObject>(groundTypes[loadGroundType].dataPrefabPath);
		
		float t4 = Time.realtimeSinceStartup;
		
		Debug.Log("LOAD STARTED " + (t4-t3));
		
		yield return rr;
		
		float t5 = Time.realtimeSinceStartup;
		
		Debug.Log("LOAD FINISHED " + (t5-t4));
		
		mainLoadedObject = rr.asset as GameObject;
		
		setLoadingState(e_loadingState.FinishedLoading);
	}
	
	/// <summary>
	/// Resources counterpart of doUnload_AssetBundle: drops the registered data and releases unused
	/// assets.
	/// </summary>
	IEnumerator doUnload_Resources( int groundType )
	{
		groundTypeData.Remove(groundType);
		
		yield return Resources.UnloadUnusedAssets();
		
		setLoadingState(e_loadingState.Idle);
	}
	
	#endregion

	#region Loading/Unloading General
		
	/// <summary>
	/// Runs once per finished load while loadGroundType is still set; the type becomes loaded only
	/// if the main object carries a GroundTypeData.
	/// </summary>
	private void processLoadedGroundType()
	{
		Debug.Log("processLoadedGroundType START");
		
		int groundType = loadGroundType;
		
		GroundTypeData typeData = null;
		if (mainLoadedObject != null)
		{
			Debug.Log("Successfully loaded resource: " + mainLoadedObject.name);
			
			typeData = mainLoadedObject.GetComponent<GroundTypeData>();
		}
		
		mainLoadedObject = null;
		
			// The data is only registered if the component is there. Otherwise the type never
			// counts as loaded: its bundle is unloaded and it is no longer wanted, so
			// tryToStartLoading moves on to the next type.
			if (typeData != null)
			{
				Debug.Log("Got GroundTypeData with " + typeData.groundPrefabs.Length + " ground pieces");
				
				// check some stuff
				for (int r=0; r<typeData.groundPrefabs.Length; r++)
				{
					// The prefab checks only log warnings; the data is registered whatever they
					// find.
					GroundData.GroundPrefab gp = typeData.groundPrefabs[r];
					if (gp.enabled == false)
					{
						Debug.LogWarning("Ground type " + groundType + " prefab " + r + " is disabled");
					}
					// A probability of 0 or above 100 is reported unless it is the one exempt
					// value; the z limits below follow the same pattern.
					if (gp.probability == 0.0f || gp.probability > 100.0f)
					{
						if (gp.probability != 9999.0f)
						{
							Debug.LogWarning("Ground type " + groundType + " prefab " + r + " has base probability set to " + gp.probability);
						}
					}
					if (gp.minZfirst > 1000.0f && gp.minZfirst != 999999.0f)
					{
						Debug.LogWarning("Ground type " + groundType + " prefab " + r + " has minZfirst set to " + gp.minZfirst);
					}
					if (gp.minZbetween == 0.0f || gp.minZbetween > 1000.0f)
					{
						if (gp.minZbetween != 999999.0f)
						{
							Debug.LogWarning("Ground type " + groundType + " prefab " + r + " has minZbetween set to " + gp.minZbetween);
						}
					}
				}
				
				// Overwrites any earlier entry for this type.
				groundTypeData[groundType] = typeData;
			}
			else
			{
				Debug.Log("Resource didn't contain a GroundTypeData component");
				if (loadedAssetBundles.ContainsKey(groundType))
				{
					loadedAssetBundles[groundType].Unload(true);
					loadedAssetBundles.Remove(groundType);
					loadedAssetBundleObjects.Remove(groundType);
				}
				SetGroundTypeNotRequired(groundType);
			}
		
		Debug.Log("processLoadedGroundType END");
	}
	
	#endregion

	#region Game Management
	
	/// <summary>
	/// Destroys every placed piece, newest first, and clears the type bands, spacing and tag
	/// records so spacing and tag rules start over; loaded ground types are kept.
	/// </summary>
	public void Reset()
	{
		groundTypeList.Clear();
		while (groundList.Count > 0)
		{
			GroundListEntry gle = groundList[groundList.Count-1];
			groundList.RemoveAt(groundList.Count-1);
			
			if (gle.ground != null && gle.ground.gameObject != null)
			{
				GameObject.Destroy(gle.ground.gameObject);
			}
		}
		
		groundPrefabLastZ.Clear();
		groundTagLastZ.Clear();
	}
	
	/// <summary>
	/// Checks every configured type, enabled or not.
	/// </summary>
	public bool ContainsGroundWithUnlockID( int unlockID )
	{
		// count the ground we want
		for (int ground=0; ground<groundTypes.Length; ground++)
		{
			if (groundTypes[ground].unlockID == unlockID)
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Returns the end z of the last funnel ending before trackZ, or -99999 if there is none; for
	/// example, funnels ending at 40 and 90 with trackZ 60 give 40. The walk stops at the first
	/// funnel ending at or after trackZ, relying on z increasing along the list.
	/// </summary>
	public float GetLastFunnelZBefore( float trackZ )
	{
		float lastFunnel = -99999.0f;
		
		for (int i=0; i<groundList.Count; i++)
		{
			if (groundList[i].isFunnel == true)
			{
				if (groundList[i].endPos.z < trackZ)
				{
					lastFunnel = groundList[i].endPos.z;
				}
				else
				{
					i = groundList.Count;
					break;
				}
			}
		}
		
		return (lastFunnel);
	}
	
	/// <summary>
	/// Destroys every piece ending before beforeZ but keeps its entry with ground set to null, so
	/// indices and the data of later entries stay intact.
	/// </summary>
	public void RemoveGroundBeforeZ( float beforeZ )
	{
		for (int i=0; i<groundList.Count; i++)
		{
			if (groundList[i].ground != null)
			{
				GroundListEntry gle = groundList[i];
				if (gle.endPos.z < beforeZ)
				{
					GameObject.Destroy(gle.ground.gameObject);
					gle.ground = null;
					// GroundListEntry is a struct, so the changed copy has to be written back.
					groundList[i] = gle;
					
					// if the setting of the next ground type changed we may
					// no longer need this ground loaded
					if (i < groundList.Count-1)
					{
						bool stillNeeded = false;
						// The type is only checked when the next piece has a different type, and
						// it is released if no later piece uses it. For example, with types
						// 1,1,2,2 and the second piece removed, the next piece is type 2 and
						// nothing after it uses 1, so type 1 is no longer wanted.
						if (gle.groundTypeNum != groundList[i+1].groundTypeNum)
						{
							for (int j=i+1; j<groundList.Count && stillNeeded == false; j++)
							{
								if (groundList[j].groundTypeNum == gle.groundTypeNum)
								{
									stillNeeded = true;
								}
							}
							
							if (stillNeeded == false)
							{
								Debug.LogWarning("Mark ground type " + gle.groundTypeNum + " as not required because it isn't used any more");
								SetGroundTypeNotRequired(gle.groundTypeNum);
							}
						}
					}
				}
			}
		}
	}


	/// <summary>
	/// Decides whether a move between two points is allowed by the pieces' walkable grids and
	/// fences; returns true when no piece near both points blocks it.
	/// </summary>
	public bool CanMoveFromGroundPosToGroundPos( float x1, float z1, float x2, float z2 )
	{
		foreach (GroundListEntry gle in groundList)
		{
			// A piece is checked when both z values lie within 2 units of its span and are not
			// both before its start or both after its end.
			if (z1 > gle.startPos.z - 2.0f && z1 < gle.endPos.z + 2.0f &&
				z2 > gle.startPos.z - 2.0f && z2 < gle.endPos.z + 2.0f )
			{
				if ((z1 < gle.startPos.z && z2 < gle.startPos.z) == false &&
					(z1 > gle.endPos.z && z2 > gle.endPos.z) == false )
				{
					// Grid cells are 2 units wide: with startPos.z 100 and z 105, cz is round(6/2)
					// = 3; x = -4 gives cx = round(-2) + 6 = 4.
					int cz1 = Mathf.RoundToInt((z1-(gle.startPos.z-1)) / 2);
					int cz2 = Mathf.RoundToInt((z2-(gle.startPos.z-1)) / 2);
					int cx1 = Mathf.RoundToInt(x1 / 2) + 6;
					int cx2 = Mathf.RoundToInt(x2 / 2) + 6;

					// Down here we're in reverse... because Row 0 is at furthest N and goes S
					// whereas the position of the ground increases from S to N
					int numCells = gle.ground.walkableCells.Length;
					// For example, with 10 rows, cz 3 reads row 10-3-1 = 6; either point on an
					// unwalkable cell blocks the move.
					if (gle.ground.walkableCells[numCells - cz1 - 1].isWalkable[cx1] == false ||
						gle.ground.walkableCells[numCells - cz2 - 1].isWalkable[cx2] == false)
					{
						return false;
					}
					
					if (cz1 != cz2)
					{
						int minZ = Mathf.Min(cz1, cz2);
						int maxZ = Mathf.Max(cz1, cz2);
						foreach (Ground.Fence horizontalFence in gle.ground.horizontalFences)
						{
							// A horizontal fence blocks a z move in column cx1 when its z lies in
							// [minZ, maxZ).
							if (cx1 == horizontalFence.x &&
								minZ <= horizontalFence.z &&
								maxZ > horizontalFence.z)
							{
								return false;
							}
						}
					}
					
					if (cx1 != cx2)
					{
						int minX = Mathf.Min(cx1, cx2);
						int maxX = Mathf.Max(cx1, cx2);
						foreach (Ground.Fence verticalFence in gle.ground.verticalFences)
						{
							// A vertical fence blocks an x move when it sits on row cz1-1 and its
							// x lies in [minX, maxX).
							if (cz1-1 == verticalFence.z && 
								minX <= verticalFence.x &&
								maxX > verticalFence.x)
							{
								return false;
							}
						}
					}
				}	
			}
		}
	
		return true;
	}
	
	/// <summary>
	/// Looks for a TrackLocators child whose pathStart lies within 0.1 units of pos and whose y
	/// angle is within 1 degree of rot; returns null if none matches.
	/// </summary>
	public TrackLocators GetFixedTrackAtPos( Vector3 pos, float rot )
	{
		// first find the ground where this pos might be
		foreach (GroundListEntry gle in groundList)
		{
			// The bounds are strict, so a pos exactly on a piece boundary matches neither piece;
			// other pieces are still searched if this one has no match.
			if (pos.z > gle.startPos.z && pos.z < gle.endPos.z)
			{
				// yep this is the ground the position is on...
				
				// now look at the track locators in this ground element
				TrackLocators[] tls = gle.ground.gameObject.GetComponentsInChildren<TrackLocators>();
				
				foreach (TrackLocators tl in tls)
				{
					// get the position of the locator
					Transform pathStartTrans = tl.pathStart.transform;
					Vector3 tlPos = pathStartTrans.position;
					
					// first check position
					Vector3 dif = tlPos - pos;
					
					if (dif.magnitude < 0.1f) 
					{
						// position is close enough, now check rotation
						Vector3 tlRot = pathStartTrans.eulerAngles;
						
						// DeltaAngle handles wrap-around, so 359 and 1 differ by 2 degrees.
						float difY = Mathf.DeltaAngle(tlRot.y, rot);
						
						if (Mathf.Abs(difY) < 1.0f)
						{
							// rotation is close enough, so this is the right one!
							return (tl);
						}
					}
				}
			}
		}
		
		
		return null;		// didn't find anything
	}
	
	#endregion
	
	/// <summary>
	/// Returns the groundType of the last band whose startZ is at or below z, or 0 if there are no
	/// bands or z lies below the first; for example, bands from 0 and 120 give the second band's
	/// value for z 130.
	/// </summary>
	public int GetGroundTypeAtZ( float z )
	{
		int groundType = 0;
		foreach (GroundTypeListEntry gtle in groundTypeList)
		{
			if (gtle.startZ > z)
			{
				return (groundType);
			}
			groundType = gtle.groundType;
		}
		
		return (groundType);
	}
	
	/// <summary>
	/// Largest GetMinSafeHeightAt value among pieces whose span includes z, ends included, so both
	/// pieces count on a shared boundary; 0 if none.
	/// </summary>
	public float GetMinSafeHeightAtZ( float z )
	{
		float minSafeHeight = 0.0f;
		
		foreach (GroundListEntry gle in groundList)
		{
			if (z >= gle.startPos.z && z <= gle.endPos.z)
			{
				minSafeHeight = Mathf.Max(minSafeHeight, gle.ground.GetMinSafeHeightAt(z));
			}
		}
		
		return (minSafeHeight);
	}

	/// <summary>
	/// Builds a weighted list of enabled prefabs from enabled loaded types, then picks one. The
	/// result encodes type and prefab as type*1000 + prefab, so type 2 prefab 15 gives 2015. Needs
	/// at least one placed piece, since the start edge must match the last piece's end edge.
	/// </summary>
	public int ChooseRandomGroundPrefabNum( float z )
	{
		// set up a list of the probabilities of the
		// ground prefabs that match the conditions we need
		
		GroundData.e_edgeType startEdgeType = groundList[groundList.Count-1].endEdgeType;
		
		// Up to 100 candidates are kept; later ones are discarded with a warning and add nothing
		// to the total.
		int[]	groundPrefabCandidateNum 	= new int[100];
		float[]	groundPrefabCandidateProb 	= new float[100];
		
		float	totStartingProb				= 0.0f;
		
		// count up the ground we can use
		int		numCandidates				= 0;
		foreach (KeyValuePair<int, GroundTypeData> entry in groundTypeData)
		{
			int groundTypeNum = entry.Key;
			GroundTypeData typeData = entry.Value;
			
			if (typeData.enabled)
			{
				for (int i=0; i<typeData.groundPrefabs.Length; i++)
				{
					GroundData.GroundPrefab groundPrefab = typeData.groundPrefabs[i];
					
					if (groundPrefab.enabled)
					{
						// is this ground suitable at this z?
						if (z >= groundPrefab.minZfirst &&
							groundPrefab.startEdgeType == startEdgeType)
						{
							// This key is shared with groundPrefabLastZ: a prefab is eligible
							// again only once z has moved minZbetween past the end of its last
							// use.
							int doubleNum = (groundTypeNum * 1000) + i;
							
							if (groundPrefabLastZ.ContainsKey(doubleNum) == false || 
								z >= groundPrefabLastZ[doubleNum] + groundPrefab.minZbetween)
							{
								{
									// Each matching rule multiplies the base probability, so two
									// matching rules with scales 0.5 and 0.2 give p times 0.1, and
									// a scale of 0 removes the prefab.
									float p = groundPrefab.probability;
									
									foreach (GroundData.GroundRule rule in groundPrefab.groundRules)
									{
										switch (rule.ruleType)
										{
											case GroundData.e_groundRuleType.LessThanZDistanceFromStart:
											{
												if (z < rule.ruleParam)
												{
													p *= rule.probabilityScale;
												}
											}
											break;
											
											case GroundData.e_groundRuleType.MoreThanZDistanceFromStart:
											{
												if (z >= rule.ruleParam)
												{
													p *= rule.probabilityScale;
												}
											}
											break;
											
											case GroundData.e_groundRuleType.NextGroundTypeIsNotLoaded:
											{
												// Counts as not loaded while any load or unload is
												// in progress.
												if (IsLoadingComplete() == false || !IsGroundTypeLoaded(Game.GetInstance().nextGroundTypeNum))
												{
													p *= rule.probabilityScale;
												}
											}
											break;
											
											case GroundData.e_groundRuleType.GroundTypeIsNotLoaded:
											{
												int otherGroundType = rule.otherPrefabNum;

												if (IsLoadingComplete() == false || !IsGroundTypeLoaded(otherGroundType))
												{
													p *= rule.probabilityScale;
												}
											}
											break;
											
											case GroundData.e_groundRuleType.DEPRECATED_ShouldNotSpawnCharacters:
											break;
											
											case GroundData.e_groundRuleType.LessThanZDistanceFromTag:
											{
												int tagNum = rule.otherPrefabNum;
												
												if (groundTagLastZ.ContainsKey(tagNum) == true && 
													z < groundTagLastZ[tagNum] + rule.ruleParam)
												{
													p *= rule.probabilityScale;
												}
											}
											break;
											
											case GroundData.e_groundRuleType.MoreThanZDistanceFromTag:
											{
												int tagNum = rule.otherPrefabNum;
												
												if (groundTagLastZ.ContainsKey(tagNum) == true && 
													z >= groundTagLastZ[tagNum] + rule.ruleParam)
												{
													p *= rule.probabilityScale;
												}
											}
											break;
											
											case GroundData.e_groundRuleType.ShouldNotSpawnDropOffStation:
											{
												if (!Game.GetInstance().ShouldSpawnDropoffStationAtZ(z))
												{
													p *= rule.probabilityScale;
												}
											}
											break;
											
											case GroundData.e_groundRuleType.GroundTypeIsNotUnlocked:
											{
												int otherGroundType = rule.otherPrefabNum;
												// otherPrefabNum indexes groundTypes here, so it is
												// a type number; an unlockID of 0 or less means
												// nothing needs unlocking.
												int unlockID = groundTypes[otherGroundType].unlockID;

												// if we don't need to unlock anything to get it, ignore it
												if (unlockID > 0)
												{
													// if we need to unlock it, apply it
													if (!CLsaveData.GetInstance().IsUnlocked(unlockID))
													{
														p *= rule.probabilityScale;
													}
												}
											}
											break;
											
											case GroundData.e_groundRuleType.TagHasNotYetAppeared:
											{
												int tagNum = rule.otherPrefabNum;
												
												if (groundTagLastZ.ContainsKey(tagNum) == false)
												{
													p *= rule.probabilityScale;
												}
											}
											break;
											
											case GroundData.e_groundRuleType.TagHasAppeared:
											{
												int tagNum = rule.otherPrefabNum;
												
												if (groundTagLastZ.ContainsKey(tagNum) == true)
												{
													p *= rule.probabilityScale;
												}
											}
											break;
											
											case GroundData.e_groundRuleType.LessThanPassengersPickedUpSoFar:
											{
												int howMany = (int)rule.ruleParam;
													
												if (Game.GetInstance().passengersCollectedThisGame < howMany)
												{
													p *= rule.probabilityScale;
												}
											}
											break;
											
											case GroundData.e_groundRuleType.MoreThanPassengersPickedUpSoFar:
											{
												int howMany = (int)rule.ruleParam;
													
												if (Game.GetInstance().passengersCollectedThisGame > howMany)
												{
													p *= rule.probabilityScale;
												}
											}
											break;
											
											default:
											{
												Debug.LogError("Unknown rule type");
											}
											break;
										}
									}
									
									// if this choice has any probability of occurring, add it to the list of candidates
									if (p > 0.0f)
									{
										if (numCandidates < groundPrefabCandidateNum.Length)
										{
											groundPrefabCandidateNum[numCandidates] = doubleNum;
											groundPrefabCandidateProb[numCandidates] = p;
											totStartingProb += p;
											numCandidates++;
										}
										else
										{
											Debug.LogWarning("Too many candidate prefabs - discarding...");
										}
									}
								}
							}
						}
					}
				}
			}
		}
		
		// now looking at all the candidates, compute a selection
		
		float rnd 			= UnityEngine.Random.Range(0.0f, totStartingProb);
		float limit			= 0.0f;
		
		int c = 0;
		for (c=0; c<numCandidates; c++)
		{
			float p = groundPrefabCandidateProb[c];
			// Walks the cumulative weights until rnd falls within one: with weights 10, 30, 60 and
			// rnd 35, 35 > 10 moves limit to 10, then 35 <= 40 picks the second candidate.
			if (rnd > limit + p)
			{
				limit += p;
			}
			else
			{
				return (groundPrefabCandidateNum[c]);
			}
		}
		
		// Reached when there are no candidates and the total is 0; the 0 returned then decodes as
		// type 0, prefab 0.
		Debug.Log("No valid ground available!");
		return (0);
	}
	
	/// <summary>
	/// End locator of the newest piece, where the next piece goes.
	/// </summary>
	public Vector3 GetNextGroundPos()
	{
		return (groundList[groundList.Count-1].ground.nextGroundLocator.transform.position);
	}
	
	/// <summary>
	/// Places the prefab at (x, 0, z) under the game's ground parent and records it; the type must
	/// be in groundTypeData or the dictionary lookup throws.
	/// </summary>
	public GameObject AddGroundPrefabNum( int groundTypeNum, int prefabNum, float x, float z )
	{
		int doubleNum = (groundTypeNum * 1000) + prefabNum;
		GroundData.GroundPrefab groundPrefab = groundTypeData[groundTypeNum].groundPrefabs[prefabNum];
		
		GroundListEntry gle = new GroundListEntry();
		gle.groundTypeNum = groundTypeNum;
		gle.endEdgeType = groundPrefab.endEdgeType;
		gle.isFunnel = groundPrefab.isFunnel;
		gle.startPos = new Vector3(x, 0, z);
		
		GameObject go = GameObject.Instantiate(groundPrefab.prefab, gle.startPos, Quaternion.identity);
		go.transform.parent = Game.GetInstance().groundParent;
		
		Ground g = go.GetComponent<Ground>();
		gle.ground = g;
		
		Vector3 end = g.nextGroundLocator.transform.position;
		// Rounded to whole units, so an end z of 139.98 is stored as 140.
		gle.endPos = new Vector3(Mathf.Round(end.x), Mathf.Round(end.y), Mathf.Round(end.z));
		
		groundList.Add(gle);

		int endEdgeType = (int)groundPrefab.endEdgeType;
		
		// The first piece starts the band list at z 0; later pieces add a band only when their end
		// edge value is below 20 and differs from the current band's value.
		if (groundList.Count == 1)
		{
			// first ground
			GroundTypeListEntry gtle = new GroundTypeListEntry();
			gtle.startZ = 0.0f;
			gtle.groundType = endEdgeType;
			groundTypeList.Add(gtle);
			Debug.Log("Ground Type " + gtle.groundType + " from " + gtle.startZ);
		}
		else
		if (endEdgeType < 20)
		{
			// set the ground type
			if (endEdgeType != groundTypeList[groundTypeList.Count - 1].groundType)
			{
				GroundTypeListEntry gtle = new GroundTypeListEntry();
				// The new band starts halfway along the piece: z 100 with end 140 gives 120.
				gtle.startZ = (z + gle.endPos.z)/2.0f;
				gtle.groundType = endEdgeType;
				groundTypeList.Add(gtle);
				Debug.Log("Ground Type " + gtle.groundType + " from " + gtle.startZ);
			}
		}
		
		// Records this prefab's end z for minZbetween spacing, and the same z for each of its tags
		// for the tag rules.
		groundPrefabLastZ[doubleNum] = gle.endPos.z;
		
		int numTags = groundPrefab.tags.Length;
		for (int t=0; t<numTags; t++)
		{
			int tagNum = (int)groundPrefab.tags[t];
			groundTagLastZ[tagNum] = gle.endPos.z;
		}
				
		return (go);
	}
}
