/// <summary>
/// The achievements whose progress CLsaveData counts (GetAchievementCurrentValue).
/// </summary>
public class AchievementTypes
{
	public enum e_achievement
	{
		TotalDifferentPassengersDroppedOff25,	// 25 different characters dropped off
		TotalDifferentPassengersDroppedOff50	// 50 different characters dropped off
	}
}
