using System.Globalization;

/// <summary>
/// Small maths and text helpers shared by the game and its screens.
/// </summary>
public static class CLutil
{
	/// <summary>
	/// Maps value from [inMin, inMax] to [outMin, outMax], clamped to the output range. Either range
	/// may run backwards (e.g. outMin 3, outMax 0).
	/// </summary>
	public static float MapRange_clamp(float value, float inMin, float inMax, float outMin, float outMax)
	{
		float t = (value - inMin) / (inMax - inMin);
		if (t < 0f)
		{
			t = 0f;
		}
		else if (t > 1f)
		{
			t = 1f;
		}
		return outMin + (t * (outMax - outMin));
	}

	/// <summary>
	/// A coin amount as the game shows money: "$" and the integer with thousands separators, e.g. "$1,500".
	/// </summary>
	public static string FormatCost(int cost)
	{
		return "$" + FormatInteger(cost);
	}

	/// <summary>
	/// The integer with thousands separators, the same in every language, e.g. "12,345".
	/// </summary>
	public static string FormatInteger(int value)
	{
		return value.ToString("N0", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Seconds as a countdown: "HH:MM:SS" from an hour up, "MM:SS" below (so 0 gives "00:00").
	/// </summary>
	public static string Format_HHMMSS(int seconds)
	{
		int hours = seconds / 3600;
		int minutes = (seconds / 60) % 60;
		int secs = seconds % 60;
		if (hours > 0)
		{
			return hours.ToString("00") + ":" + minutes.ToString("00") + ":" + secs.ToString("00");
		}
		return minutes.ToString("00") + ":" + secs.ToString("00");
	}
}
