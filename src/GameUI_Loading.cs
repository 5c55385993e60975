using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

/// <summary>
/// Shown while Game loads a level (the Loading state); Game hides it when the state ends.
/// </summary>
public class GameUI_Loading : MonoBehaviour
{
	// ------------------ Inspector Variables ------------------ 
	public GameObject loadingUI;					// the parent object of all the loading UI items

	public Text loadingText;						// "Loading" followed by 0-3 dots that cycle

	// ------------------- member variables -------------------

	private float age = 0f;

	// ---------- Start ----------

	public void _Start() {
		Hide ();
	}

	// ---------- Loading Screen ----------

	public void Show() {
		age = 0f;
		setLoadingText ();

		loadingUI.SetActive (true);
	}

	public void Hide() {
		loadingUI.SetActive (false);
	}

	public void _Update(float deltaTime) {
		age += deltaTime;
		setLoadingText ();
	}

	void setLoadingText() {
		// One more dot every half second, back to none after three.
		int dots = Mathf.FloorToInt (age * 2f) % 4;
		loadingText.text = LanguageManager.Instance.GetTextValue ("Loading.LoadingText") + new string ('.', dots);
	}
}
