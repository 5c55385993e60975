using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

/// <summary>
/// The "game over" text. Game only calls _Start, so this watches Game's state itself: when a
/// game-over state begins and Game.gameOverHaveSeenGameOverText is still false (Game clears it for
/// each new game and after a continue), the text shows for showTime seconds of UI time, or until
/// the game-over states are left.
/// </summary>
public class GameUI_GameOverText : MonoBehaviour
{
	// ------------------ Inspector Variables ------------------ 
	public GameObject gameOverTextUI;				// the parent object of the text; this component must sit on an object that stays active

	public Animator gameOverTextAnimator;			// bool "onscreen"; no animation event is needed

	public Text gameOverText;

	public float showTime = 2f;						// seconds of UI time the text stays up

	// ------------------- member variables -------------------

	private float timeLeft = 0f;

	// ---------- Start ----------

	public void _Start() {
		Hide ();
	}

	void Show() {
		gameOverText.text = LanguageManager.Instance.GetTextValue ("GameOverText.GameOver");
		timeLeft = showTime;

		gameOverTextUI.SetActive (true);
		gameOverTextAnimator.SetBool ("onscreen", true);
	}

	void Hide() {
		gameOverTextAnimator.SetBool ("onscreen", false);
		gameOverTextUI.SetActive (false);
	}

	void Update() {
		Game game = Game.GetInstance ();
		bool gameOver = game.gameState == Game.e_gameState.GameOver_Continue || game.gameState == Game.e_gameState.GameOver_End;

		// Not while a continue is leaving: DoContinue has already cleared the flag for the next crash.
		if (gameOver && !game.currentStateIsExiting && !game.gameOverHaveSeenGameOverText) {
			game.gameOverHaveSeenGameOverText = true;
			Show ();
		} else if (gameOverTextUI.activeSelf) {
			timeLeft -= GameManager.GetInstance ().GetUIDeltaTime ();
			if (!gameOver || timeLeft <= 0f) {
				Hide ();
			}
		}
	}
}
