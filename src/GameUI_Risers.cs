/*
 * Shows short floating text risers inside one container. AddRiser spawns a prefab under the
 * container and configures it, while Hide turns the container off and destroys every riser in it.
 */
using UnityEngine;

public class GameUI_Risers : MonoBehaviour
{
	// ------------------ Inspector Variables ------------------ 

	// Config
	public GameObject risersContainer;
	public GameObject prefab_text_riser;

	//-------------- Member Functions --------------

	public void _Start(){
		Hide ();
	}

	public void Show() {
		risersContainer.SetActive (true);
	}

	public void Hide() {
		risersContainer.SetActive (false);

		// delete all existing text risers
		int childCount = risersContainer.transform.childCount;
		// The loop runs from the last child down, so each remaining index stays valid while
		// children are destroyed.
		for(int i = childCount - 1; i >= 0; i--) {
			Destroy(risersContainer.transform.GetChild(i).gameObject);
		}
	}

	// Instantiate a text riser prefab at specified position
	public void AddRiser(Vector3 pos, string text, Color color, float fromY, float toY, float duration) {
		GameObject newRiser = Instantiate(prefab_text_riser);
		// Passing false keeps the prefab's local layout relative to the container rather than its
		// world position.
		newRiser.transform.SetParent(risersContainer.transform, false);

		newRiser.GetComponent<CLtextRiser> ().Setup (pos, text, color, fromY, toY, duration);
	}

}
