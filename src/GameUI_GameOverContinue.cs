using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

/// <summary>
/// After a crash that Game allows to continue: continue for coins, continue by watching an ad
/// (free when ads are disabled), or decline. A continue leaves for Playing (Game.DoContinue queues
/// it), declining records the game (Game.HandleGameOver) and leaves for GameOver_End. Game does not
/// hide this screen, so it hides itself when its hide animation ends.
/// </summary>
public class GameUI_GameOverContinue : MonoBehaviour
{
	// ------------------ Inspector Variables ------------------ 
	public GameObject gameOverContinueUI;			// the parent object of all the continue UI items

	public Animator gameOverContinueAnimator;		// on this component's object; bool "onscreen"; false must end in the event onDisappearAnimationCompleted

	public Text continueCoinsButtonText;			// the cost
	public Text continueAdButtonText;				// watch an ad, or free when ads are disabled

	// ---------- Start ----------

	public void _Start() {
		Hide ();
	}

	// ---------- Game Over Continue Screen ----------

	public void Show() {
		continueCoinsButtonText.text = string.Format (LanguageManager.Instance.GetTextValue ("GameOverContinue.CoinsButtonTextFormat"), CLutil.FormatCost (Game.GetInstance ().GetContinueCost ()));
		continueAdButtonText.text = LanguageManager.Instance.GetTextValue (CLsaveData.GetInstance ().adsEnabled ? "GameOverContinue.AdButtonText" : "GameOverContinue.FreeButtonText");

		gameOverContinueUI.SetActive (true);
		gameOverContinueAnimator.SetBool ("onscreen", true);
	}

	public void Hide() {
		gameOverContinueUI.SetActive (false);
	}

	public void _Update(float deltaTime) {
		// Nothing runs over time here: the screen waits for a button.
	}

	private void onDisappearAnimationCompleted() {
		if (Game.GetInstance ().gameState == Game.e_gameState.GameOver_Continue) {
			Hide ();
			Game.GetInstance ().SwitchToNextState ();
		} else {
			Debug.LogError ("This shouldn't happen");
		}
	}

	// respond to Android back button: the same as declining
	public void HandleBackButton() {
		if (Game.GetInstance ().gameStateAge > 0.5f) {
			OnNoThanksButtonPressed ();
		}
	}

	public void OnContinueCoinsButtonPressed() {
		if (gameOverContinueAnimator.GetBool ("onscreen")) {
			Game.GetInstance ().PlayDefaultButtonSound ();

			if (Game.GetInstance ().gameUI_coinStore.TrySpend (Game.GetInstance ().GetContinueCost (), "Continue", "Continue " + Game.GetInstance ().GetContinueNum ())) {
				CLsaveData.GetInstance ().Save ();

				doContinue (CLanalytics.ContinueOutcome.Coins);
			}
		}
	}

	public void OnContinueAdButtonPressed() {
		if (gameOverContinueAnimator.GetBool ("onscreen")) {
			Game.GetInstance ().PlayDefaultButtonSound ();

			if (!CLsaveData.GetInstance ().adsEnabled) {
				doContinue (CLanalytics.ContinueOutcome.Free_AdsDisabled);
				return;
			}

			CLanalytics analytics = GameManager.GetInstance ().GetComponent<CLanalytics> ();
			if (GameManager.GetInstance ().GetComponent<CLadManager> ().ShowAd (CLadManager.e_adLocation.Continue, onContinueAdWatched, onContinueAdSkipped, onContinueAdFailed)) {
				analytics.RecordAdView (CLanalytics.AdViewReason.Continue);
			} else {
				analytics.RecordAdNotAvailable (CLanalytics.AdViewReason.Continue);
				analytics.RecordContinueOutcome (Game.GetInstance ().GetContinueNum (), CLanalytics.ContinueOutcome.WatchAd_NoAds);
			}
		}
	}

	// declining the continue ends the game
	public void OnNoThanksButtonPressed() {
		if (gameOverContinueAnimator.GetBool ("onscreen")) {
			Game.GetInstance ().PlayDefaultButtonSound ();

			GameManager.GetInstance ().GetComponent<CLanalytics> ().RecordContinueOutcome (Game.GetInstance ().GetContinueNum (), CLanalytics.ContinueOutcome.Quit);

			// Game defers recording the result of a crash that could still be continued.
			Game.GetInstance ().HandleGameOver ();
			Game.GetInstance ().SetNextGameState (Game.e_gameState.GameOver_End);

			gameOverContinueAnimator.SetBool ("onscreen", false);
		}
	}

	// only a finished ad continues; after a skip or a failure the offer stays open
	void onContinueAdWatched() {
		doContinue (CLanalytics.ContinueOutcome.WatchAd);
	}

	void onContinueAdSkipped() {
		GameManager.GetInstance ().GetComponent<CLanalytics> ().RecordContinueOutcome (Game.GetInstance ().GetContinueNum (), CLanalytics.ContinueOutcome.WatchAd_Skip);
	}

	void onContinueAdFailed() {
		GameManager.GetInstance ().GetComponent<CLanalytics> ().RecordContinueOutcome (Game.GetInstance ().GetContinueNum (), CLanalytics.ContinueOutcome.WatchAd_Fail);
	}

	void doContinue(CLanalytics.ContinueOutcome outcome) {
		// GetContinueNum counts this continue only until DoContinue has run.
		GameManager.GetInstance ().GetComponent<CLanalytics> ().RecordContinueOutcome (Game.GetInstance ().GetContinueNum (), outcome);

		// DoContinue sets the train reversing and queues Playing; the hide animation then switches.
		Game.GetInstance ().DoContinue ();

		gameOverContinueAnimator.SetBool ("onscreen", false);
	}
}
