using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// On the Game Manager object. Keeps the character groups the train's lookahead has met, with the
/// track segment the lookahead was on, so Game knows when a group is coming up (the "full" bubble)
/// and can drop the groups the train has passed or whose track was taken away.
/// </summary>
public class CharacterGroupsLookahead : MonoBehaviour
{
	class CharacterGroupEntry
	{
		public CharacterGroup characterGroup;
		public int trackSectionNum;
	}

	List<CharacterGroupEntry> characterGroups = new List<CharacterGroupEntry>(10);

	public void Reset()
	{
		characterGroups.Clear();
	}

	public void AddCharacterGroupAtTrackSection(CharacterGroup characterGroup, int trackSectionNum)
	{
		// A group met again (the lookahead moved back and forward) keeps only its newest segment.
		RemoveCharacterGroup(characterGroup);

		CharacterGroupEntry entry = new CharacterGroupEntry();
		entry.characterGroup = characterGroup;
		entry.trackSectionNum = trackSectionNum;
		characterGroups.Add(entry);
	}

	/// <summary>
	/// The lowest track segment holding a group, or int.MaxValue when there are none.
	/// </summary>
	public int GetFirstCharacterGroupTrackSectionNum()
	{
		int first = int.MaxValue;
		foreach (CharacterGroupEntry entry in characterGroups)
		{
			first = Mathf.Min(first, entry.trackSectionNum);
		}
		return first;
	}

	public void RemoveAllCharacterGroupsBeforeTrackSection(int trackSectionNum)
	{
		characterGroups.RemoveAll(entry => entry.trackSectionNum < trackSectionNum);
	}

	public void RemoveAllCharacterGroupsFromTrackSection(int trackSectionNum)
	{
		characterGroups.RemoveAll(entry => entry.trackSectionNum >= trackSectionNum);
	}

	public void RemoveCharacterGroup(CharacterGroup characterGroup)
	{
		characterGroups.RemoveAll(entry => entry.characterGroup == characterGroup);
	}
}
