using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A group of passengers waiting beside the track in a ground piece (listed in Ground.characterGroups,
/// which calls Initialise). Needs a trigger collider on the same GameObject, placed where the train
/// should start stopping: the train engine (layer "TrainEngine") entering it stops the train for a
/// pickup, the train's lookahead (layer "TrainLookahead") entering it tells Game a group is coming.
/// </summary>
public class CharacterGroup : MonoBehaviour
{
	// Scene: one Transform per character; the characters stand there and count towards Game's pacing.
	public Transform[] characterSpawnLocations;

	// Scene: spawn even when Game's pacing would leave the group empty.
	public bool shouldAlwaysSpawn = false;

	// Scene: where a bubble appears; may be left null (the bubble then sits 2 units above the group).
	public Transform bubbleLocation;

	List<GameObject> characters;
	List<int> characterIDs;
	GameObject bubble;

	/// <summary>
	/// Places a character at every spawn location, or none when spawn is false.
	/// </summary>
	public void Initialise(bool spawn)
	{
		characters = new List<GameObject>(characterSpawnLocations.Length);
		characterIDs = new List<int>(characterSpawnLocations.Length);

		if (spawn)
		{
			foreach (Transform spawnLocation in characterSpawnLocations)
			{
				CharacterTypes.CharacterType characterType = GameManager.GetInstance().characterTypes.GetRandomCharacter();
				GameObject character = Instantiate(characterType.prefab, spawnLocation.position, spawnLocation.rotation);
				character.transform.SetParent(spawnLocation, true);

				characters.Add(character);
				characterIDs.Add(characterType.characterID);
			}
		}
	}

	public int GetNumCharacters()
	{
		return characters.Count;
	}

	/// <summary>
	/// Hands the first waiting character over to Game (which reparents it and flies it to the
	/// train), or returns null with characterID -1 when the group is empty.
	/// </summary>
	public GameObject GetFirstCharacter(out int characterID)
	{
		if (characters.Count < 1)
		{
			characterID = -1;
			return null;
		}

		GameObject character = characters[0];
		characterID = characterIDs[0];
		characters.RemoveAt(0);
		characterIDs.RemoveAt(0);
		return character;
	}

	public void AddBubble(GameObject bubblePrefab)
	{
		RemoveBubble();

		bubble = Instantiate(bubblePrefab);
		if (bubbleLocation != null)
		{
			bubble.transform.SetParent(bubbleLocation, false);
		}
		else
		{
			bubble.transform.SetParent(transform, false);
			bubble.transform.localPosition = new Vector3(0f, 2f, 0f);
		}
	}

	public void RemoveBubble()
	{
		if (bubble != null)
		{
			Destroy(bubble);
			bubble = null;
		}
	}

	void OnTriggerEnter(Collider other)
	{
		int otherCollider_layer = other.gameObject.layer;

		if (otherCollider_layer == LayerMask.NameToLayer("TrainEngine"))
		{
			Game.GetInstance().OnCharacterGroupCollision(this);
		}
		else if (otherCollider_layer == LayerMask.NameToLayer("TrainLookahead"))
		{
			// Only a group with someone waiting counts as coming up (Game shows the "full" bubble for it).
			if (GetNumCharacters() > 0)
			{
				Game.GetInstance().OnCharacterGroupLookaheadCollision(this);
			}
		}
	}
}
