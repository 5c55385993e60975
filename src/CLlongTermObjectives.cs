/// <summary>
/// The long-term goals: each unlocks its unlockID (shared with GroundData.GroundType.unlockID) once the
/// player's lifetime total of passengers dropped off reaches passengersRequired. CLsaveData.ProcessUnlocks
/// checks them in array order after each game. Held by GameManager, filled in the inspector.
/// </summary>
[System.Serializable]
public class CLlongTermObjectives
{
	[System.Serializable]
	public class LongTermObjective
	{
		public string editorLabel;			// name sent to analytics
		public int unlockID;				// what reaching the objective unlocks
		public int passengersRequired;		// lifetime passengers dropped off needed
	}

	public LongTermObjective[] objectives = new LongTermObjective[0];

	/// <summary>
	/// The objective that unlocks unlockID, or null if none does.
	/// </summary>
	public LongTermObjective GetObjectiveFromUnlockID(int unlockID)
	{
		foreach (LongTermObjective objective in objectives)
		{
			if (objective.unlockID == unlockID)
			{
				return objective;
			}
		}
		return null;
	}
}
