using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The passengers: each character has an ID (kept in the save data and carried by the train) and a
/// prefab. Groups ask for random characters; within one level no character is handed out twice until
/// every one has been, and Reset (at each new level) starts over. Held by GameManager.
/// </summary>
[System.Serializable]
public class CharacterTypes
{
	[System.Serializable]
	public class CharacterType
	{
		public int characterID;			// unique, stable: the save data counts by it
		public string nameKey;			// localization key of the name (album)
		public GameObject prefab;		// the character placed in groups and at drop-offs
	}

	public CharacterType[] characterTypes = new CharacterType[0];

	private List<int> handedOutThisLevel = new List<int>();

	public void Reset()
	{
		handedOutThisLevel.Clear();
	}

	/// <summary>
	/// A random character not yet handed out this level; once all have been, any of them again.
	/// </summary>
	public CharacterType GetRandomCharacter()
	{
		List<CharacterType> available = new List<CharacterType>();
		foreach (CharacterType characterType in characterTypes)
		{
			if (!handedOutThisLevel.Contains(characterType.characterID))
			{
				available.Add(characterType);
			}
		}
		if (available.Count == 0)
		{
			handedOutThisLevel.Clear();
			available.AddRange(characterTypes);
		}

		CharacterType chosen = available[Random.Range(0, available.Count)];
		handedOutThisLevel.Add(chosen.characterID);
		return chosen;
	}

	/// <summary>
	/// The character with this ID, or null if there is none.
	/// </summary>
	public CharacterType GetCharacter(int characterID)
	{
		foreach (CharacterType characterType in characterTypes)
		{
			if (characterType.characterID == characterID)
			{
				return characterType;
			}
		}
		return null;
	}
}
