using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The banner towed by the best-score plane: shows the player's best score.
/// </summary>
public class Banner : MonoBehaviour
{
	// Scene: the Text on the banner.
	public Text numberText;

	public void SetNumber(int number)
	{
		numberText.text = CLutil.FormatInteger(number);
	}
}
