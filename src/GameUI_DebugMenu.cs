using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

/// <summary>
/// The start screen's debug menu: toggles GameManager's debug switches. Closing returns to the
/// start screen once the hide animation ends. Forced starts take effect at the next level load.
/// </summary>
public class GameUI_DebugMenu : MonoBehaviour
{
	// ------------------ Inspector Variables ------------------ 
	public GameObject debugMenuUI;					// the parent object of all the debug menu UI items

	public Animator debugMenuAnimator;				// bool "onscreen"; false must end in the event onDisappearAnimationCompleted

	public Text forceStartButtonText;				// the text on each switch's button, showing its value
	public Text forceStartGroundTypeButtonText;
	public Text fastStartButtonText;
	public Text infiniteContinuesButtonText;
	public Text showFakeFriendsScoresButtonText;

	// ---------- Start ----------

	public void _Start() {
		Hide ();
	}

	// ---------- Debug Menu Screen ----------

	public void Show() {
		setButtonTexts ();

		debugMenuUI.SetActive (true);
		debugMenuAnimator.SetBool ("onscreen", true);
	}

	public void Hide() {
		debugMenuUI.SetActive (false);
	}

	string onOff(bool value) {
		return LanguageManager.Instance.GetTextValue (value ? "Settings.On" : "Settings.Off");
	}

	void setButtonTexts() {
		GameManager gameManager = GameManager.GetInstance ();

		forceStartButtonText.text = string.Format (LanguageManager.Instance.GetTextValue ("DebugMenu.ForceStartTextFormat"), onOff (gameManager.forceStart));
		forceStartGroundTypeButtonText.text = string.Format (LanguageManager.Instance.GetTextValue ("DebugMenu.ForceStartGroundTypeTextFormat"), LanguageManager.Instance.GetTextValue (Game.GetInstance ().groundData.groundTypes [gameManager.forceStartGroundType].nameKey));
		fastStartButtonText.text = string.Format (LanguageManager.Instance.GetTextValue ("DebugMenu.FastStartTextFormat"), onOff (gameManager.fastStart));
		infiniteContinuesButtonText.text = string.Format (LanguageManager.Instance.GetTextValue ("DebugMenu.InfiniteContinuesTextFormat"), onOff (gameManager.infiniteContinues));
		showFakeFriendsScoresButtonText.text = string.Format (LanguageManager.Instance.GetTextValue ("DebugMenu.ShowFakeFriendsScoresTextFormat"), onOff (gameManager.showFakeFriendsScores));
	}

	public void OnForceStartButtonPressed() {
		Game.GetInstance ().PlayDefaultButtonSound ();
		GameManager.GetInstance ().forceStart = !GameManager.GetInstance ().forceStart;
		setButtonTexts ();
	}

	/// <summary>
	/// Steps the forced start to the next ground type, wrapping round.
	/// </summary>
	public void OnForceStartGroundTypeButtonPressed() {
		Game.GetInstance ().PlayDefaultButtonSound ();
		int numGroundTypes = Game.GetInstance ().groundData.groundTypes.Length;
		GameManager.GetInstance ().forceStartGroundType = (GameManager.GetInstance ().forceStartGroundType + 1) % numGroundTypes;
		setButtonTexts ();
	}

	public void OnFastStartButtonPressed() {
		Game.GetInstance ().PlayDefaultButtonSound ();
		GameManager.GetInstance ().fastStart = !GameManager.GetInstance ().fastStart;
		setButtonTexts ();
	}

	public void OnInfiniteContinuesButtonPressed() {
		Game.GetInstance ().PlayDefaultButtonSound ();
		GameManager.GetInstance ().infiniteContinues = !GameManager.GetInstance ().infiniteContinues;
		setButtonTexts ();
	}

	public void OnShowFakeFriendsScoresButtonPressed() {
		Game.GetInstance ().PlayDefaultButtonSound ();
		GameManager.GetInstance ().showFakeFriendsScores = !GameManager.GetInstance ().showFakeFriendsScores;
		setButtonTexts ();
	}

	private void onDisappearAnimationCompleted() {
		if (Game.GetInstance ().gameState == Game.e_gameState.DebugMenu) {
			Game.GetInstance ().SwitchToNextState ();
		} else {
			Debug.LogError ("This shouldn't happen");
		}
	}

	// respond to Android back button
	public void HandleBackButton() {
		if (Game.GetInstance ().gameStateAge > 0.5f) {
			OnDebugMenuCloseButtonPressed ();
		}
	}

	public void OnDebugMenuCloseButtonPressed() {
		if (debugMenuAnimator.GetBool ("onscreen")) {
			Game.GetInstance ().PlayDefaultButtonSound ();

			Game.GetInstance ().SetNextGameState (Game.e_gameState.StartScreen);

			debugMenuAnimator.SetBool ("onscreen", false);
		}
	}
}
