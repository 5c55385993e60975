using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

/// <summary>
/// The free coin gift: claimable when CLsaveData's gift timer has run out, otherwise it shows the
/// time left. Closing returns to the end-of-game screen once the hide animation ends.
/// </summary>
public class GameUI_FreeGift : MonoBehaviour
{
	// ------------------ Inspector Variables ------------------ 
	public GameObject freeGiftUI;				// the parent object of all the free gift UI items

	public Animator freeGiftAnimator;			// bool "onscreen"; false must end in the event onDisappearAnimationCompleted

	public Text freeGiftText;					// ready / claimed / time until the next gift
	public GameObject claimButton;				// shown while a gift is ready

	// ---------- Start ----------

	public void _Start() {
		Hide ();
	}

	// ---------- Free Gift Screen ----------

	public void Show() {
		int timeLeft = CLsaveData.GetInstance ().GetFreeGiftTimeLeft ();

		if (timeLeft <= 0) {
			freeGiftText.text = LanguageManager.Instance.GetTextValue ("FreeGift.ReadyText");
		} else {
			freeGiftText.text = string.Format (LanguageManager.Instance.GetTextValue ("FreeGift.NextGiftTextFormat"), CLutil.Format_HHMMSS (timeLeft));
		}
		claimButton.SetActive (timeLeft <= 0);

		freeGiftUI.SetActive (true);
		freeGiftAnimator.SetBool ("onscreen", true);
	}

	public void Hide() {
		freeGiftUI.SetActive (false);
	}

	private void onDisappearAnimationCompleted() {
		if (Game.GetInstance ().gameState == Game.e_gameState.FreeGift) {
			Game.GetInstance ().SwitchToNextState ();
		} else {
			Debug.LogError ("This shouldn't happen");
		}
	}

	public void OnClaimButtonPressed() {
		if (freeGiftAnimator.GetBool ("onscreen") && CLsaveData.GetInstance ().GetFreeGiftTimeLeft () <= 0) {
			Game.GetInstance ().PlayDefaultButtonSound ();

			int coins = CLsaveData.GetInstance ().ClaimFreeGift ();
			CLsaveData.GetInstance ().Save ();

			freeGiftText.text = string.Format (LanguageManager.Instance.GetTextValue ("FreeGift.ClaimedTextFormat"), CLutil.FormatCost (coins));
			claimButton.SetActive (false);
		}
	}

	public void OnFreeGiftCloseButtonPressed() {
		if (freeGiftAnimator.GetBool ("onscreen")) {
			Game.GetInstance ().PlayDefaultButtonSound ();

			Game.GetInstance ().SetNextGameState (Game.e_gameState.GameOver_End);

			freeGiftAnimator.SetBool ("onscreen", false);
		}
	}
}
