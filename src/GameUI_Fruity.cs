using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

/// <summary>
/// The prize machine: each spin uses one of the prize spins that boxes give and wins either coins
/// or a temporary coin multiplier. With no spins left the spin button does nothing. Closing returns
/// to the end-of-game screen once the hide animation ends.
/// </summary>
public class GameUI_Fruity : MonoBehaviour
{
	// ------------------ Inspector Variables ------------------ 
	public GameObject fruityUI;					// the parent object of all the prize machine UI items

	public Animator fruityAnimator;				// bool "onscreen"; false must end in the event onDisappearAnimationCompleted

	public Text spinsRemainingText;
	public Text prizeText;						// what the last spin won (empty before the first spin)

	[Header("Prizes")]
	public int[] coinPrizes;					// a coin prize is one of these, equally likely
	[Range(0f,1f)]
	public float multiplierPrizeChance = 0.2f;	// chance that a spin wins the temporary coin multiplier instead
	public int multiplierPrizeMultiple = 2;
	public int multiplierPrizeSeconds = 3600;

	// ---------- Start ----------

	public void _Start() {
		Hide ();
	}

	// ---------- Prize Machine Screen ----------

	public void Show() {
		setSpinsRemainingText ();
		prizeText.text = string.Empty;

		fruityUI.SetActive (true);
		fruityAnimator.SetBool ("onscreen", true);
	}

	public void Hide() {
		fruityUI.SetActive (false);
	}

	void setSpinsRemainingText() {
		spinsRemainingText.text = string.Format (LanguageManager.Instance.GetTextValue ("Fruity.SpinsRemainingTextFormat"), CLsaveData.GetInstance ().spinsRemaining);
	}

	private void onDisappearAnimationCompleted() {
		if (Game.GetInstance ().gameState == Game.e_gameState.Fruity) {
			Game.GetInstance ().SwitchToNextState ();
		} else {
			Debug.LogError ("This shouldn't happen");
		}
	}

	public void OnSpinButtonPressed() {
		CLsaveData saveData = CLsaveData.GetInstance ();

		// With no spins left nothing happens.
		if (!fruityAnimator.GetBool ("onscreen") || !saveData.UseSpin ()) {
			return;
		}

		Game.GetInstance ().PlayDefaultButtonSound ();

		if (Random.value < multiplierPrizeChance) {
			saveData.SetTemporaryCoinMultiplier (multiplierPrizeMultiple, multiplierPrizeSeconds);
			prizeText.text = string.Format (LanguageManager.Instance.GetTextValue ("Fruity.WonMultiplierTextFormat"), multiplierPrizeMultiple, CLutil.Format_HHMMSS (multiplierPrizeSeconds));
		} else {
			int coins = coinPrizes [Random.Range (0, coinPrizes.Length)];
			saveData.AddMoney (coins, true, false);
			prizeText.text = string.Format (LanguageManager.Instance.GetTextValue ("Fruity.WonCoinsTextFormat"), CLutil.FormatCost (coins));
		}

		saveData.Save ();

		setSpinsRemainingText ();
	}

	// respond to Android back button
	public void HandleBackButton() {
		if (Game.GetInstance ().gameStateAge > 0.5f) {
			OnFruityCloseButtonPressed ();
		}
	}

	public void OnFruityCloseButtonPressed() {
		if (fruityAnimator.GetBool ("onscreen")) {
			Game.GetInstance ().PlayDefaultButtonSound ();

			Game.GetInstance ().SetNextGameState (Game.e_gameState.GameOver_End);

			fruityAnimator.SetBool ("onscreen", false);
		}
	}
}
