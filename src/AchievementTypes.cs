/// <summary>
/// The achievements whose progress CLsaveData counts (GetAchievementCurrentValue).
/// </summary>
public class AchievementTypes
{
	public enum e_achievement
	{
		TotalDifferentPassengersDroppedOff25,
		TotalDifferentPassengersDroppedOff50
	}
}
