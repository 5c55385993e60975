using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The pause panel. Game shows and hides it in HandlePauseButton; resuming goes through the
/// AboutToContinue countdown.
/// </summary>
public class GameUI_Pause : MonoBehaviour
{
	// ------------------ Inspector Variables ------------------ 
	public GameObject pauseUI;						// the parent object of all the pause UI items

	public Animator pauseAnimator;					// bool "onscreen"; no animation event is needed

	public Text versionText;						// product name and version, set once by Game._Start

	// ---------- Start ----------

	public void _Start() {
		Hide ();
	}

	// ---------- Pause Screen ----------

	public void Show() {
		pauseUI.SetActive (true);
		pauseAnimator.SetBool ("onscreen", true);
	}

	public void Hide() {
		pauseAnimator.SetBool ("onscreen", false);
		pauseUI.SetActive (false);
	}

	public void SetVersionText(string text) {
		versionText.text = text;
	}

	// Game plays the button sound and moves Paused -> AboutToContinue.
	public void OnResumeButtonPressed() {
		Game.GetInstance ().HandlePauseButton ();
	}
}
