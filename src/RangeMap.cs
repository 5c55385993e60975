/// <summary>
/// A clamped linear map from [inMin, inMax] to [outMin, outMax]. Created with new in Game's field
/// initialisers.
/// </summary>
[System.Serializable]
public class RangeMap
{
	public float inMin;
	public float inMax;
	public float outMin;
	public float outMax;

	public RangeMap(float _inMin, float _inMax, float _outMin, float _outMax)
	{
		inMin = _inMin;
		inMax = _inMax;
		outMin = _outMin;
		outMax = _outMax;
	}

	public float ValueForInput(float input)
	{
		return CLutil.MapRange_clamp(input, inMin, inMax, outMin, outMax);
	}
}
