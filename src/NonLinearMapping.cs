using UnityEngine;

/// <summary>
/// A curve given by points (x = input, y = output), in order of input: linear between the points,
/// held at the first and last outputs outside them. Inline tuning data on Game.
/// </summary>
[System.Serializable]
public class NonLinearMapping
{
	// Scene: at least one point, inputs increasing.
	public Vector2[] points;

	public float ValueForInput(float input)
	{
		for(int i = 1; i < points.Length; i++)
		{
			if(input < points[i].x)
			{
				return CLutil.MapRange_clamp(input, points[i-1].x, points[i].x, points[i-1].y, points[i].y);
			}
		}
		return points[points.Length-1].y;
	}
}
