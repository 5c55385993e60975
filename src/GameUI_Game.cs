using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

/// <summary>
/// The in-game HUD: distance, best distance, money, passengers, and the pause and Go buttons.
/// Game shows and hides each part as the state changes.
/// </summary>
public class GameUI_Game : MonoBehaviour
{
	// ------------------ Inspector Variables ------------------ 
	public GameObject distanceUI;					// the distance travelled this game
	public Text distanceText;

	public GameObject bestDistanceUI;				// the best score so far
	public Text bestDistanceText;

	public GameObject moneyUI;						// the player's coins
	public Text moneyText;
	public GameObject coinStoreButton;				// shown only when the money is interactive; onClick OnCoinStoreButtonPressed

	public GameObject passengersUI;					// passengers on board / seats
	public Text passengersText;

	public GameObject pauseButton;					// onClick OnPauseButtonPressed
	public Text pauseButtonText;					// "pause" or "resume"

	public GameObject goButton;						// shown while reversing after a continue; onClick OnGoButtonPressed

	// ------------------- member variables -------------------

	private int moneyShown = -1;

	// ---------- Start ----------

	public void _Start() {
		HideDistance ();
		HideBestDistance ();
		HideMoney ();
		HidePassengers ();
		HidePause ();
		HideGo ();
		SetPauseButtonText (false);

		LanguageManager.Instance.OnChangeLanguage += (languageManager) => { if (bestDistanceUI.activeSelf) ShowBestDistance (); };
	}

	// ---------- Distance ----------

	public void ShowDistance() {
		distanceUI.SetActive (true);
	}

	public void HideDistance() {
		distanceUI.SetActive (false);
	}

	public void SetDistanceText() {
		distanceText.text = CLutil.FormatInteger (Game.GetInstance ().distanceTravelledThisGame);
	}

	public void ShowBestDistance() {
		bestDistanceText.text = string.Format (LanguageManager.Instance.GetTextValue ("Game.BestDistanceTextFormat"), CLutil.FormatInteger (GetBestDistance ()));

		bestDistanceUI.SetActive (true);
	}

	// The saved best is only updated when a game's result is recorded, so this game's score counts too.
	public int GetBestDistance() {
		return Mathf.Max (CLsaveData.GetInstance ().bestScore, Game.GetInstance ().distanceTravelledThisGame);
	}

	public void HideBestDistance() {
		bestDistanceUI.SetActive (false);
	}

	// ---------- Money ----------

	/// <summary>
	/// interactive: the coin store button is shown with the money (front-end and continue screens).
	/// </summary>
	public void ShowMoney(bool interactive) {
		moneyUI.SetActive (true);
		coinStoreButton.SetActive (interactive);
	}

	public void HideMoney() {
		moneyUI.SetActive (false);
	}

	// Game calls this every frame; the text is only rewritten when the money changed.
	public void SetMoneyText() {
		if (CLsaveData.GetInstance ().money != moneyShown) {
			ResetMoneyText ();
		}
	}

	public void ResetMoneyText() {
		moneyShown = CLsaveData.GetInstance ().money;
		moneyText.text = CLutil.FormatInteger (moneyShown);
	}

	public void OnCoinStoreButtonPressed() {
		Game.GetInstance ().PlayDefaultButtonSound ();

		Game.GetInstance ().gameUI_coinStore.Show (0);
	}

	// ---------- Passengers ----------

	public void ShowPassengers() {
		passengersUI.SetActive (true);
	}

	public void HidePassengers() {
		passengersUI.SetActive (false);
	}

	public void SetPassengersText() {
		Train train = Game.GetInstance ().train;
		passengersText.text = train.GetNumPassengers () + "/" + train.GetMaxPassengers ();
	}

	// ---------- Pause ----------

	public void ShowPause() {
		pauseButton.SetActive (true);
	}

	public void HidePause() {
		pauseButton.SetActive (false);
	}

	public void SetPauseButtonText(bool paused) {
		pauseButtonText.text = LanguageManager.Instance.GetTextValue (paused ? "Game.ResumeButton" : "Game.PauseButton");
	}

	// Also the back button while Playing, Paused or AboutToContinue.
	public void OnPauseButtonPressed() {
		Game.GetInstance ().HandlePauseButton ();
	}

	// ---------- Go ----------

	public void ShowGo() {
		goButton.SetActive (true);
	}

	public void HideGo() {
		goButton.SetActive (false);
	}

	public void OnGoButtonPressed() {
		if (Game.GetInstance ().gameState == Game.e_gameState.Playing) {
			Game.GetInstance ().PlayDefaultButtonSound ();

			Game.GetInstance ().HandleGoButton ();
		}
	}
}
