using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The countdown after a pause. Game keeps timeScale at 0 in this state and passes UI time to
/// _Update; when the countdown ends the run goes on (Playing), and Game hides this screen.
/// </summary>
public class GameUI_AboutToContinue : MonoBehaviour
{
	// ------------------ Inspector Variables ------------------ 
	public GameObject aboutToContinueUI;			// the parent object of all the countdown UI items

	public Animator aboutToContinueAnimator;		// bool "onscreen"; no animation event is needed

	public Text countdownText;						// whole seconds left: 3, 2, 1

	public float countdownTime = 3f;				// seconds of UI time before the run goes on

	// ------------------- member variables -------------------

	private float timeLeft = 0f;

	// ---------- Start ----------

	public void _Start() {
		Hide ();
	}

	// ---------- About To Continue Screen ----------

	public void Show() {
		timeLeft = countdownTime;
		setCountdownText ();

		aboutToContinueUI.SetActive (true);
		aboutToContinueAnimator.SetBool ("onscreen", true);
	}

	public void Hide() {
		aboutToContinueAnimator.SetBool ("onscreen", false);
		aboutToContinueUI.SetActive (false);
	}

	public void _Update(float deltaTime) {
		timeLeft -= deltaTime;

		if (timeLeft <= 0f) {
			Game.GetInstance ().SetGameState (Game.e_gameState.Playing);
		} else {
			setCountdownText ();
		}
	}

	void setCountdownText() {
		countdownText.text = "" + Mathf.CeilToInt (timeLeft);
	}
}
