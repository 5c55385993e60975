using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

/// <summary>
/// The end-of-game screen: the results, play again, and the way into Settings, FreeGift, Fruity and
/// Album (which all come back here). Once per game, a second after it first shows and once no other
/// dialog (such as an unlock) is open, it offers the rating dialog or a tip, or else shows the
/// end-game ad when ads are enabled. Game does not hide this screen, so it hides itself when its
/// hide animation ends.
/// </summary>
public class GameUI_GameOverEnd : MonoBehaviour
{
	// ------------------ Inspector Variables ------------------ 
	public GameObject gameOverEndUI;				// the parent object of all the end-of-game UI items

	public Animator gameOverEndAnimator;			// on this component's object; bool "onscreen"; false must end in the event onDisappearAnimationCompleted

	public Text scoreText;							// the results of the game just played
	public Text bestText;
	public Text coinsText;
	public Text passengersText;
	// buttons' onClick: OnPlayAgainButtonPressed, OnSettingsButtonPressed, OnFreeGiftButtonPressed,
	// OnFruityButtonPressed, OnAlbumButtonPressed

	public float afterGameDelay = 1f;				// seconds in the state before the rating dialog / tip / ad

	// ------------------- member variables -------------------

	private bool afterGameDone = false;				// rating dialog, tip or ad already offered for this game

	// ---------- Start ----------

	public void _Start() {
		Hide ();
	}

	// ---------- Game Over End Screen ----------

	public void Show() {
		Game game = Game.GetInstance ();

		scoreText.text = string.Format (LanguageManager.Instance.GetTextValue ("GameOverEnd.ScoreTextFormat"), CLutil.FormatInteger (game.distanceTravelledThisGame));
		bestText.text = string.Format (LanguageManager.Instance.GetTextValue ("GameOverEnd.BestTextFormat"), CLutil.FormatInteger (game.gameUI_game.GetBestDistance ()));
		coinsText.text = string.Format (LanguageManager.Instance.GetTextValue ("GameOverEnd.CoinsTextFormat"), CLutil.FormatInteger (game.moneyCollectedThisGame));
		passengersText.text = string.Format (LanguageManager.Instance.GetTextValue ("GameOverEnd.PassengersTextFormat"), CLutil.FormatInteger (game.passengersDroppedOffThisGame));

		gameOverEndUI.SetActive (true);
		gameOverEndAnimator.SetBool ("onscreen", true);
	}

	public void Hide() {
		gameOverEndUI.SetActive (false);
	}

	/// <summary>
	/// Game calls this as it enters the start screen. The tutorial passes straight through
	/// GameOver_End into Loading, so the screen is hidden here too.
	/// </summary>
	public void OnNewGame() {
		afterGameDone = false;

		Hide ();
	}

	public void _Update(float deltaTime) {
		Game game = Game.GetInstance ();

		if (!afterGameDone && !game.currentStateIsExiting && game.gameStateAge >= afterGameDelay && !game.gameUI_dialogManager.IsDialogVisible ()) {
			afterGameDone = true;

			if (!game.TryToShowRatingDialog () && !game.TryToShowTip () && CLsaveData.GetInstance ().adsEnabled) {
				CLanalytics analytics = GameManager.GetInstance ().GetComponent<CLanalytics> ();
				if (GameManager.GetInstance ().GetComponent<CLadManager> ().ShowAd (CLadManager.e_adLocation.EndGame, null, null, null)) {
					analytics.RecordAdView (CLanalytics.AdViewReason.Compulsory);
				} else {
					analytics.RecordAdNotAvailable (CLanalytics.AdViewReason.Compulsory);
				}
			}
		}
	}

	private void onDisappearAnimationCompleted() {
		if (Game.GetInstance ().gameState == Game.e_gameState.GameOver_End) {
			Hide ();
			Game.GetInstance ().SwitchToNextState ();
		} else {
			Debug.LogError ("This shouldn't happen");
		}
	}

	// respond to Android back button: back to the start screen, as play again
	public void HandleBackButton() {
		if (Game.GetInstance ().gameStateAge > 0.5f) {
			OnPlayAgainButtonPressed ();
		}
	}

	public void OnPlayAgainButtonPressed() {
		if (gameOverEndAnimator.GetBool ("onscreen")) {
			Game.GetInstance ().PlayDefaultButtonSound ();

			// Queues Loading, which rebuilds the level and goes on to the start screen.
			Game.GetInstance ().DoRestart ();

			gameOverEndAnimator.SetBool ("onscreen", false);
		}
	}

	public void OnSettingsButtonPressed() {
		leaveFor (Game.e_gameState.Settings);
	}

	public void OnFreeGiftButtonPressed() {
		leaveFor (Game.e_gameState.FreeGift);
	}

	public void OnFruityButtonPressed() {
		leaveFor (Game.e_gameState.Fruity);
	}

	public void OnAlbumButtonPressed() {
		leaveFor (Game.e_gameState.Album);
	}

	void leaveFor(Game.e_gameState state) {
		if (gameOverEndAnimator.GetBool ("onscreen")) {
			Game.GetInstance ().PlayDefaultButtonSound ();

			Game.GetInstance ().SetNextGameState (state);

			gameOverEndAnimator.SetBool ("onscreen", false);
		}
	}
}
