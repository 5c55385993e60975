using UnityEngine;

/// <summary>
/// A point on a tutorial ground piece that brings up a tutorial dialog. Needs a trigger collider on
/// the same GameObject; the train engine (layer "TrainEngine") entering it tells Game.
/// </summary>
public class TutorialTrigger : MonoBehaviour
{
	/// <summary>
	/// Declared in the order the triggers come along the tutorial track: Game only acts on a
	/// trigger whose value is greater than the last one's, so repeats and earlier ones are ignored.
	/// </summary>
	public enum TutorialNum
	{
		Coins,
		Pickup,
		DropOff,
		End,
	}

	// Scene: which dialog this trigger brings up.
	public TutorialNum tutorialNum;

	// Scene: what the dialog highlights (e.g. the coins or the station); may be left null for no highlight.
	public Transform highlightLocator;

	void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.layer == LayerMask.NameToLayer("TrainEngine"))
		{
			Game.GetInstance().OnTutorialTriggered(this);
		}
	}
}
