using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

/// <summary>
/// The languages the language files hold, one button each, entered from settings. Choosing one
/// changes every text (LanguageManager raises OnChangeLanguage) and keeps the choice in the save
/// data. Closing returns to settings once the hide animation ends.
/// </summary>
public class GameUI_Language : MonoBehaviour
{
	// ------------------ Inspector Variables ------------------ 
	public GameObject languageUI;					// the parent object of all the language UI items

	public Animator languageAnimator;				// bool "onscreen"; false must end in the event onDisappearAnimationCompleted

	public RectTransform languageButtonsContent;	// the language buttons are stacked top-down under this

	[Header("Prefabs")]
	public GameObject prefab_languageButton;		// root has a RectTransform (sizeDelta.y = height) and a Button; a child Text shows the language's name

	// ---------- Start ----------

	public void _Start() {
		Hide ();
	}

	// ---------- Language Screen ----------

	public void Show() {
		// Shown first: the buttons' texts are found among active children only.
		languageUI.SetActive (true);
		languageAnimator.SetBool ("onscreen", true);

		populate ();
	}

	public void Hide() {
		for (int i = languageButtonsContent.childCount - 1; i >= 0; i--) {
			Destroy (languageButtonsContent.GetChild (i).gameObject);
		}

		languageUI.SetActive (false);
	}

	void populate() {
		List<SmartCultureInfo> languages = LanguageManager.Instance.GetSupportedLanguages ();

		float top = 0;
		for (int i = 0; i < languages.Count; ++i) {
			GameObject button = Instantiate (prefab_languageButton);
			button.transform.SetParent (languageButtonsContent, false);

			RectTransform buttonTransform = button.GetComponent<RectTransform> ();
			buttonTransform.anchoredPosition = new Vector2 (0, -top);
			top += buttonTransform.sizeDelta.y + 10;

			// Each language is named in its own language.
			button.GetComponentInChildren<Text> ().text = languages [i].nativeName;

			string languageCode = languages [i].languageCode;
			button.GetComponent<Button> ().onClick.AddListener (() => OnLanguageButtonPressed (languageCode));
		}

		top -= 10;
		languageButtonsContent.sizeDelta = new Vector2 (languageButtonsContent.sizeDelta.x, Mathf.Max (0f, top));
	}

	/// <summary>
	/// languageCode as the language files name it (e.g. "en").
	/// </summary>
	public void OnLanguageButtonPressed(string languageCode) {
		if (languageAnimator.GetBool ("onscreen")) {
			Game.GetInstance ().PlayDefaultButtonSound ();

			LanguageManager.Instance.ChangeLanguage (languageCode);

			CLsaveData.GetInstance ().SetLanguage (languageCode);
			CLsaveData.GetInstance ().Save ();
		}
	}

	private void onDisappearAnimationCompleted() {
		if (Game.GetInstance ().gameState == Game.e_gameState.Language) {
			Game.GetInstance ().SwitchToNextState ();
		} else {
			Debug.LogError ("This shouldn't happen");
		}
	}

	// respond to Android back button
	public void HandleBackButton() {
		if (Game.GetInstance ().gameStateAge > 0.5f) {
			OnLanguageCloseButtonPressed ();
		}
	}

	public void OnLanguageCloseButtonPressed() {
		if (languageAnimator.GetBool ("onscreen")) {
			Game.GetInstance ().PlayDefaultButtonSound ();

			Game.GetInstance ().SetNextGameState (Game.e_gameState.Settings);

			languageAnimator.SetBool ("onscreen", false);
		}
	}
}
