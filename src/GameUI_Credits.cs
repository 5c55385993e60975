using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

/// <summary>
/// The credits, entered from settings. Closing returns to settings once the hide animation ends.
/// </summary>
public class GameUI_Credits : MonoBehaviour
{
	// ------------------ Inspector Variables ------------------ 
	public GameObject creditsUI;				// the parent object of all the credits UI items

	public Animator creditsAnimator;			// bool "onscreen"; false must end in the event onDisappearAnimationCompleted

	public Text creditsText;					// the credits themselves

	// ---------- Start ----------

	public void _Start() {
		Hide ();
	}

	// ---------- Credits Screen ----------

	public void Show() {
		creditsText.text = LanguageManager.Instance.GetTextValue ("Credits.Text");

		creditsUI.SetActive (true);
		creditsAnimator.SetBool ("onscreen", true);
	}

	public void Hide() {
		creditsUI.SetActive (false);
	}

	private void onDisappearAnimationCompleted() {
		if (Game.GetInstance ().gameState == Game.e_gameState.Credits) {
			Game.GetInstance ().SwitchToNextState ();
		} else {
			Debug.LogError ("This shouldn't happen");
		}
	}

	// respond to Android back button
	public void HandleBackButton() {
		if (Game.GetInstance ().gameStateAge > 0.5f) {
			OnCreditsCloseButtonPressed ();
		}
	}

	public void OnCreditsCloseButtonPressed() {
		if (creditsAnimator.GetBool ("onscreen")) {
			Game.GetInstance ().PlayDefaultButtonSound ();

			Game.GetInstance ().SetNextGameState (Game.e_gameState.Settings);

			creditsAnimator.SetBool ("onscreen", false);
		}
	}
}
