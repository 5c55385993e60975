using UnityEngine;

/// <summary>
/// A station in a ground piece where passengers get off. Needs a trigger collider on the same
/// GameObject, placed where the train should start stopping: the train engine (layer "TrainEngine")
/// entering it stops the train for a drop-off while there is a free space.
/// </summary>
public class CharacterDropoff : MonoBehaviour
{
	// Scene: one Transform per space; each passenger dropped off stands at the next free one.
	public Transform[] characterSpawnLocations;

	// Scene: where Game puts the happy bubble of each drop-off; may be left null (no bubble).
	public Transform bubbleLocation;

	int numCharactersDroppedOff = 0;

	void Awake()
	{
		// Told at once (the piece is placed when instantiated), so GroundList's next choice already
		// keeps its distance from this station.
		Game.GetInstance().DidSpawnDropoffStationAtZ(transform.position.z);
	}

	public int GetNumCharacterSpacesAvailable()
	{
		return characterSpawnLocations.Length - numCharactersDroppedOff;
	}

	/// <summary>
	/// Places the character with this ID at the next free space and returns it, or null when the
	/// station is full.
	/// </summary>
	public GameObject DropoffCharacter(int characterID)
	{
		if (GetNumCharacterSpacesAvailable() < 1)
		{
			return null;
		}

		Transform space = characterSpawnLocations[numCharactersDroppedOff];
		GameObject prefab = GameManager.GetInstance().characterTypes.GetCharacter(characterID).prefab;
		GameObject character = Instantiate(prefab, space.position, space.rotation);
		character.transform.SetParent(space, true);
		numCharactersDroppedOff++;
		return character;
	}

	void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.layer == LayerMask.NameToLayer("TrainEngine"))
		{
			Game.GetInstance().OnCharacterDropoffCollision(this);
		}
	}
}
