/*
 * Drives the settings panel. Show refreshes the battery saver, mute and disable-ads labels from
 * saved data, shows the restore button only where the purchase manager supports restoring, and
 * slides the panel in through the animator's "onscreen" flag. Navigation buttons queue the next
 * game state and clear that flag, and onDisappearAnimationCompleted then switches to the queued
 * state. Toggle buttons flip a saved flag, save at once and rebuild the matching label.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class GameUI_Settings : MonoBehaviour
{
	// ------------------ Inspector Variables ------------------ 
	public GameObject settingsUI;					// the parent object of all the settings UI items

	public Animator settingsAnimator;				// animate showing and hiding the settings UI

	public GameObject settingsRestorePurchasesButton;	// allow player to initiate a IAP Restore Purchases operation

	public Text settingsBatterySaverButtonText;		// the text on the 'battery saver' button in the settings UI, showing whether its 'on' or 'off'

	public Text settingsMuteButtonText;				// the text on the 'mute' button in the settings UI, showing whether it's 'yes' or 'no'

	public Text settingsDisableAdsButtonText;		// the text on the 'disable ads' button in the settings UI, showing whether it's 'yes' or 'no'

	public GameObject GPGSSignInOutButton;			// button to toggle between GPGS sign in and out
	public Text GPGSSignInOutButtonText;			// the text on the GPGS SignIn/Out button

	// ---------- Start ----------

	public void _Start(){
		Hide ();
	}

	// ---------- Settings Game Screen----------

	public void Show() {
		SetBatterySaverButtonText ();
		SetMuteButtonText ();
		SetDisableAdsButtonText ();

		settingsRestorePurchasesButton.SetActive ( GameManager.GetInstance ().GetComponent<CLpurchaseManager> ().IsRestorePurchasesSupported () );

		settingsUI.SetActive (true);
		settingsAnimator.SetBool ("onscreen", true);

		GPGSSignInOutButton.SetActive(true);
		setGPGSSignInOutButtonText();
	}

	public void Hide() {
		settingsUI.SetActive (false);
	}

	/// <summary>
	/// Switches to the state queued by a button press; it is only valid while the game is in the
	/// Settings state and logs an error otherwise.
	/// </summary>
	private void onDisappearAnimationCompleted() {
		if (Game.GetInstance().gameState == Game.e_gameState.Settings)
		{
			Game.GetInstance().SwitchToNextState();
		}
		else
		{
			Debug.LogError("This shouldn't happen");
		}
	}

	/// <summary>
	/// Refreshing every update keeps the sign-in label in step with authentication that completes
	/// after Show.
	/// </summary>
	public void _Update() {
		setGPGSSignInOutButtonText();
	}

	// respond to Android back button
	public void HandleBackButton()
	{
		// The half-second gate ignores a back press that arrives right after the settings state
		// begins.
		if (Game.GetInstance ().gameStateAge > 0.5f) {
			OnSettingsCloseButtonPressed ();
		}
	}

	public void OnSettingsCloseButtonPressed() {
		// Checking the flag makes the close act once: after it is cleared, more presses during the
		// exit animation do nothing.
		if (settingsAnimator.GetBool ("onscreen")) {
			Game.GetInstance ().PlayDefaultButtonSound ();

			// This only queues the state; the switch happens after the panel has left the screen.
			Game.GetInstance().SetNextGameState(Game.e_gameState.GameOver_End);

			settingsAnimator.SetBool ("onscreen", false);
		}
	}
		
	public void SetBatterySaverButtonText() {
		// The format string holds a placeholder for the localised on/off word, so each language
		// controls the word order.
		string text = LanguageManager.Instance.GetTextValue ("Settings.BatterySaverButtonTextFormat");
		string onOff = LanguageManager.Instance.GetTextValue (CLsaveData.GetInstance().batterySaverEnabled ? "Settings.On" : "Settings.Off");

		settingsBatterySaverButtonText.text = string.Format(text, onOff);
	}

	public void SetMuteButtonText() {
		string text = LanguageManager.Instance.GetTextValue ("Settings.MuteButtonTextFormat");
		// The label asks whether sound is muted, so sound enabled maps to "No" and sound disabled
		// to "Yes".
		string yesNo = LanguageManager.Instance.GetTextValue (CLsaveData.GetInstance().soundEnabled ? "Settings.No" : "Settings.Yes");

		settingsMuteButtonText.text = string.Format(text, yesNo);
	}

	public void SetDisableAdsButtonText() {
		string text = LanguageManager.Instance.GetTextValue ("Settings.DisableAdsButtonTextFormat");
		// Likewise, ads enabled means "disable ads: No".
		string yesNo = LanguageManager.Instance.GetTextValue (CLsaveData.GetInstance().adsEnabled ? "Settings.No" : "Settings.Yes");

		settingsDisableAdsButtonText.text = string.Format(text, yesNo);
	}

	public void OnLanguageButtonPressed() {
		if (settingsAnimator.GetBool ("onscreen")) {
			Game.GetInstance ().PlayDefaultButtonSound ();

			Game.GetInstance().SetNextGameState(Game.e_gameState.Language);

			settingsAnimator.SetBool ("onscreen", false);
		}
	}

	public void OnRestorePurchasesButtonPressed() {
		Game.GetInstance ().PlayDefaultButtonSound ();

		GameManager.GetInstance ().GetComponent<CLpurchaseManager> ().StartRestorePurchases ();
	}

	public void OnDisableAdsButtonPressed() {
		if (settingsAnimator.GetBool ("onscreen")) {
			Game.GetInstance ().PlayDefaultButtonSound ();

			// Owners of the disable-ads item, and players who have already turned ads off, simply
			// toggle the setting; anyone else gets a confirm dialog whose No button has no
			// callback.
			if (CLsaveData.GetInstance ().disableAdsOwned || !CLsaveData.GetInstance ().adsEnabled) {
				toggleDisableAds ();
			} else {
                string body = LanguageManager.Instance.GetTextValue("Dialog.DisableAdsConfirm.Body");
                string noText = LanguageManager.Instance.GetTextValue("Dialog.DisableAdsConfirm.No");
                string yesText = LanguageManager.Instance.GetTextValue("Dialog.DisableAdsConfirm.Yes");

                Game.GetInstance ().gameUI_dialogManager.Show2ButtonDialog (body, noText, null, yesText, OnDisableAdsPurchaseConfirm);
			}
		}
	}

	/// <summary>
	/// Confirming queues the Store state and slides the panel away like the other navigation
	/// buttons.
	/// </summary>
	void OnDisableAdsPurchaseConfirm() {
		Game.GetInstance ().PlayDefaultButtonSound ();

		// open the store
		Game.GetInstance().SetNextGameState(Game.e_gameState.Store);

		settingsAnimator.SetBool ("onscreen", false);
	}

	void toggleDisableAds() {
		// Saving right away makes the choice persist before the label is rebuilt from the saved
		// value.
		CLsaveData.GetInstance().SetAdsEnabled( !CLsaveData.GetInstance().adsEnabled );
		CLsaveData.GetInstance().Save ();

		SetDisableAdsButtonText ();
	}
		
	public void OnCreditsButtonPressed() {
		if (settingsAnimator.GetBool ("onscreen")) {
			Game.GetInstance().PlayDefaultButtonSound ();

			Game.GetInstance().SetNextGameState(Game.e_gameState.Credits);

			settingsAnimator.SetBool ("onscreen", false);
		}
	}

	public void OnBatterySaverButtonPressed() {
		Game.GetInstance ().PlayDefaultButtonSound ();

		CLsaveData.GetInstance().SetBatterySaverEnabled( !CLsaveData.GetInstance().batterySaverEnabled );
		CLsaveData.GetInstance().Save ();

		SetBatterySaverButtonText ();

		// Reapplies performance settings from the data just saved.
		Game.GetInstance ().PerfSettingsSetFromSaveData ();
	}

	public void OnMuteButtonPressed() {
		CLsaveData.GetInstance().SetSoundEnabled( !CLsaveData.GetInstance().soundEnabled );
		CLsaveData.GetInstance().Save ();

		SetMuteButtonText ();

		// Volume is applied before the click plays, so the click already follows the new mute
		// setting.
		GameManager.GetInstance ().SetAudioVolume ();

		Game.GetInstance ().PlayDefaultButtonSound ();
	}

	void setGPGSSignInOutButtonText() {
		CLgameCenterManager gameCenterManager = GameManager.GetInstance ().GetComponent<CLgameCenterManager> ();
		if (gameCenterManager.IsAuthenticated_Google()) {
			GPGSSignInOutButtonText.text = LanguageManager.Instance.GetTextValue ("Settings.GPGSSignOut");
		} else {
			GPGSSignInOutButtonText.text = LanguageManager.Instance.GetTextValue ("Settings.GPGSSignIn");
		}
	}

	public void OnGPGSSignInOutButtonPressed() {
		Game.GetInstance ().PlayDefaultButtonSound ();

		CLgameCenterManager gameCenterManager = GameManager.GetInstance ().GetComponent<CLgameCenterManager> ();
		if (gameCenterManager.IsAuthenticated_Google ()) {
			gameCenterManager.SignOut_Google ();

			// Recording an explicit sign-out lets the start screen skip automatic sign-in; signing
			// in again clears the record.
			CLsaveData.GetInstance().SetDidGPGSSignOut(true);
			CLsaveData.GetInstance().Save();
		} else {
			gameCenterManager.StartAuthenticate_Google ();

			CLsaveData.GetInstance().SetDidGPGSSignOut(false);
			CLsaveData.GetInstance().Save();
		}
	}

}
