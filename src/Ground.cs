/*
 * Sets up one ground segment. On Awake it resizes the per-row safe heights and asks the Game
 * singleton which character groups spawn and how many pickups, then reports what it spawned back
 * to the Game. At runtime, world x and z are mapped to 2-unit grid cells to read safe heights or
 * toggle walkability, with rows stored in reverse z order. Editor gizmos draw the pickup spots,
 * walkable grid, fences and safe-height bars using the same cell layout.
 */
using UnityEngine;
using System.Linq;

public class Ground : MonoBehaviour
{
    public Transform nextGroundLocator;

    [Header("Characters")]
	public CharacterGroup[] characterGroups;

	[Header("Pickups")]
    public int minPickups = 0;
    public int maxPickups = 2;

    public Transform[] pickupSpawnLocations;

	[Header("Navigation")]
	public WalkableCells[] walkableCells;

	public Fence[] horizontalFences;
	public Fence[] verticalFences;

	[Header("Safe heights")]
	public float[] minSafeHeights;

	[System.Serializable]
	public class WalkableCells
	{
		public bool[] isWalkable;
	}

	[System.Serializable]
	public class Fence
	{
		public int x;
		public int z;
	}

	void Awake()
	{
		// Get the first character group
		int firstGroundCharacterGroup = Mathf.RoundToInt(nextGroundLocator.transform.localPosition.z / 2);
		int maxGroundCharacterGroup = (walkableCells.Length - 2);

        // Pads or truncates the array to walkableCells.Length - 1, filling new slots with 1.5.
        // With 6 rows and 3 set heights, entries 3 and 4 become 1.5.
        if (minSafeHeights == null)
        {
            Debug.LogWarning(name + " has no Min Safe Heights set. Using defaults");

            minSafeHeights = new float[walkableCells.Length - 1];

            for (int i = 0; i < minSafeHeights.Length; ++i)
            {
                minSafeHeights[i] = 1.5f;
            }
        }
        else if (minSafeHeights.Length != (walkableCells.Length - 1))
        {
            Debug.LogWarning(name + " has " + minSafeHeights.Length + " Min Safe Heights set. Should have " + (walkableCells.Length - 1) + ". Attempting to fix.");

            float[] copyOfExistingMinSafeHeights = minSafeHeights;
            minSafeHeights = new float[walkableCells.Length - 1];

            for (int i = 0; i < minSafeHeights.Length; ++i)
            {
                if (i < copyOfExistingMinSafeHeights.Length)
                {
                    minSafeHeights[i] = copyOfExistingMinSafeHeights[i];
                }
                else
                {
                    minSafeHeights[i] = 1.5f;
                }
            }
        }

		// Groups are visited in random order. A group that must always spawn, or that the Game
		// approves at its z, is initialised active and reported with its spawn-location count; the
		// rest are initialised inactive.
		int[] shuffleIndexList = Enumerable.Range(0, characterGroups.Length).OrderBy(x => Random.value).ToArray();

        for (int i = 0; i < shuffleIndexList.Length; ++i)
        {
            CharacterGroup characterGroup = characterGroups[shuffleIndexList[i]];

            float zPos = characterGroup.transform.position.z;

            if (characterGroup.shouldAlwaysSpawn || Game.GetInstance().ShouldSpawnCharacterGroupAtZ(zPos))
            {
                int maxSpawns = characterGroup.characterSpawnLocations.Length;

                characterGroup.Initialise(true);
                Game.GetInstance().DidSpawnCharacterGroupAtZ(zPos, maxSpawns);
            }
            else
            {
                characterGroup.Initialise(false);
            }
        }

        if (pickupSpawnLocations.Length > 0 && maxPickups > 0)
        {
            float zPos = transform.position.z;
            int numPickupsToSpawn = Game.GetInstance().GetMaxPickupsToSpawnAtZ(zPos);

            // The Game's count is clamped to this ground's range, so a request of 5 with min 0 and
            // max 2 spawns at most 2.
            numPickupsToSpawn = Mathf.Clamp(numPickupsToSpawn, minPickups, maxPickups);

            if (numPickupsToSpawn > 0)
            {
                // Picks distinct random spawn points; Take yields fewer when there are fewer
                // locations than requested.
                int[] shufflePickupSpawnIndexList = Enumerable.Range(0, pickupSpawnLocations.Length).OrderBy(x => Random.value).Take(numPickupsToSpawn).ToArray();

                int numPickupsSpawned = 0;

                for (int i = 0; i < shufflePickupSpawnIndexList.Length; ++i)
                {
                    Transform spawnLocation = pickupSpawnLocations[shufflePickupSpawnIndexList[i]];

                    GameObject prefab = Game.GetInstance().GetRandomPickupPrefab();

                    if (spawnLocation != null && prefab != null)
                    {
                        GameObject pickup = Instantiate(prefab, spawnLocation.position, Quaternion.identity);
                        pickup.transform.parent = transform;

                        ++numPickupsSpawned;
                    }
                    else
                    {
                        Debug.LogWarning(name + " has an unset pickup prefab");
                    }
                }

                // Only pickups actually instantiated are reported, since null locations or prefabs
                // are logged and skipped.
                Game.GetInstance().DidSpawnPickupsAtZ(zPos, numPickupsSpawned);
            }
        }
	}

    public float GetMinSafeHeightAt(float _z)
    {
        // Rounds the offset from this ground's origin and halves it with >>1 to get a 2-unit row:
        // origin 100 and z 104.6 give 5 >> 1 = 2. The arithmetic shift floors negatives, so points
        // behind the origin fall out of range and return 20.
        int z = Mathf.RoundToInt(_z - transform.position.z) >> 1;

        if((z >= 0) && (z < minSafeHeights.Length))
            return minSafeHeights[z];

        return 20;
    }

	public void MakeGroundUnwalkableAt(float _x, float _z)
	{
		int x = Mathf.RoundToInt(_x + 12) >> 1;
		int z = Mathf.RoundToInt(_z - transform.position.z) >> 1;

		// The column is round(x + 12) >> 1, so x from -12 to 12 maps to columns 0 to 12. Rows are
		// reversed, so local z 0 writes element Length - 2 (4 of 6). Coordinates off the grid
		// throw IndexOutOfRangeException.
		walkableCells[walkableCells.Length - (z + 2)].isWalkable[x] = false;
	}

	public void MakeGroundWalkableAt(float _x, float _z)
	{
		int x = Mathf.RoundToInt(_x + 12) >> 1;
		int z = Mathf.RoundToInt(_z - transform.position.z) >> 1;

		walkableCells[walkableCells.Length - (z + 2)].isWalkable[x] = true;
	}

	void OnDrawGizmos()
	{
        Gizmos.color = Color.yellow;

        Vector3 center = new Vector3(0, 0.45f, 0);
        Vector3 size = new Vector3(0.6f, 0.8f, 0.6f);

        foreach (Transform pickupSpawnLocation in pickupSpawnLocations)
        {
            if (pickupSpawnLocation == null)
            {
                Debug.LogWarning("Pickup Spawn Locations array size is incorrect (" + name + ")");
                continue;
            }

            Gizmos.matrix = pickupSpawnLocation.localToWorldMatrix;
            Gizmos.DrawWireCube(center, size);
        }
	}

	void OnDrawGizmosSelected()
	{
        Vector3 pos = Vector3.zero;
        Vector3 size = Vector3.zero;

        Color white = new Color(1, 1, 1, 0.5f);
        Color red = new Color(1, 0, 0, 0.5f);
        Color green = new Color(0, 1, 0, 0.5f);

		size.x = 2f;
		size.y = 0.01f;
		size.z = 2f;

		pos.y = 0;

		pos.z = -3;

        Gizmos.matrix = transform.localToWorldMatrix;

        for (int i = 0, len = walkableCells.Length; i < len; ++i)
        {
            pos.z += 2;
            for (int x = 0; x < 13; ++x)
            {
                pos.x = (x * 2) - 12;

                // Rows start at local z -1 and step by 2, reading the array from its end, which
                // matches the reversed index used by the walkability setters.
                Gizmos.color = (walkableCells[(len - i) - 1].isWalkable[x]) ? white : red;

                Gizmos.DrawCube(pos, size);
            }
        }

		Gizmos.color = red;

		size.x = 2f;
		size.y = 2;
		size.z = 0.6f;

		pos.y = 1;

		foreach (Fence horizFence in horizontalFences)
		{
			pos.x = (horizFence.x - 6) * 2;
			pos.z = (horizFence.z) * 2;

			Gizmos.DrawCube(pos, size);
		}

		size.x = 0.6f;
		size.z = 2f;

		foreach (Fence vertFence in verticalFences)
		{
			// Vertical fences are shifted one unit in x and z, so they sit on cell edges rather
			// than cell centres.
			pos.x = (vertFence.x - 6) * 2 + 1;
			pos.z = (vertFence.z) * 2 + 1;

			Gizmos.DrawCube(pos, size);
		}

		Gizmos.color = green;
        Gizmos.matrix = transform.localToWorldMatrix;

		pos.x = 0f;
		size.x = 14;
        size.y = 0.5f;
		size.z = 0.1f;

		for (int i = 0; i < minSafeHeights.Length; ++i)
		{
			// Each bar's bottom sits at the safe height for row i, drawn at z = i * 2.
			pos.y = minSafeHeights[i] + (size.y / 2f);
			pos.z = i * 2;
			Gizmos.DrawCube(pos, size);
		}
	}
}
