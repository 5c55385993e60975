using System.Collections.Generic;
using UnityEngine;
using SmartLocalization;

/// <summary>
/// Opens dialogs, each an instance of the CLdialog prefab under dialogParent; a CLdialog destroys
/// itself after any button press.
/// </summary>
public class GameUI_DialogManager : MonoBehaviour
{
	// ------------------ Inspector Variables ------------------ 
	public Transform dialogParent;					// the UI object the dialogs are created under (above the other screens)

	[Header("Prefabs")]
	public GameObject prefab_dialog;				// root has a CLdialog with all its widgets set (both buttons); button onClicks: CLdialog.OnButton1Pressed / OnButton2Pressed

	public string ratingURL;						// the store page the rating dialog's rate button opens

	// ------------------- member variables -------------------

	// open dialogs, the newest last
	private List<CLdialog> openDialogs = new List<CLdialog> ();

	// ---------- Start ----------

	public void _Start() {
		openDialogs.Clear ();
	}

	// ---------- Dialogs ----------

	public void ShowStandardDialog(string bodyText, string buttonText, CLdialog.ButtonAction buttonAction, bool hideBackground) {
		createDialog (false).Setup_1button (bodyText, buttonText, wrap (buttonAction), hideBackground);
	}

	/// <summary>
	/// The text is typed out, and the button appears (and the back button works) only after it.
	/// </summary>
	public void ShowTutorialDialog(string bodyText, string buttonText, CLdialog.ButtonAction buttonAction, bool hideBackground) {
		createDialog (false).Setup_1button_slow (bodyText, buttonText, wrap (buttonAction), hideBackground);
	}

	/// <summary>
	/// Button 1 is the one the back button presses, so callers put the cancelling answer there.
	/// </summary>
	public void Show2ButtonDialog(string bodyText, string button1Text, CLdialog.ButtonAction button1Action, string button2Text, CLdialog.ButtonAction button2Action) {
		createDialog (true).Setup_2buttons (bodyText, button1Text, wrap (button1Action), button2Text, wrap (button2Action));
	}

	/// <summary>
	/// Later (button 1, also the back button) asks again after GameManager.ratingMinGames more
	/// games; Rate opens the store page and is not asked again.
	/// </summary>
	public void ShowRatingDialog() {
		Show2ButtonDialog (LanguageManager.Instance.GetTextValue ("Dialog.Rating.Body"),
			LanguageManager.Instance.GetTextValue ("Dialog.Rating.Later"), onRatingLater,
			LanguageManager.Instance.GetTextValue ("Dialog.Rating.Rate"), onRatingRate);
	}

	void onRatingLater() {
		Game.GetInstance ().PlayDefaultButtonSound ();

		// The dialog asks for no stars, so 0 is recorded.
		GameManager.GetInstance ().GetComponent<CLanalytics> ().RecordRating (0, CLsaveData.e_ratingStatus.Later);

		// NotSet again restarts the count of games before the next ask.
		CLsaveData.GetInstance ().SetRatingStatus (CLsaveData.e_ratingStatus.NotSet);
		CLsaveData.GetInstance ().Save ();
	}

	void onRatingRate() {
		Game.GetInstance ().PlayDefaultButtonSound ();

		GameManager.GetInstance ().GetComponent<CLanalytics> ().RecordRating (0, CLsaveData.e_ratingStatus.Rated);

		CLsaveData.GetInstance ().SetRatingStatus (CLsaveData.e_ratingStatus.Rated);
		CLsaveData.GetInstance ().Save ();

		Application.OpenURL (ratingURL);
	}

	// Steering is blocked while this is true.
	public bool IsDialogVisible() {
		return openDialogs.Count > 0;
	}

	/// <summary>
	/// For the back button: true if a dialog took it. The newest dialog is closed through its
	/// button 1; a dialog that cannot be dismissed yet (still typing) keeps it without closing.
	/// </summary>
	public bool TryToDismissDialog() {
		if (openDialogs.Count == 0) {
			return false;
		}

		CLdialog dialog = openDialogs [openDialogs.Count - 1];
		if (dialog.CanDismiss ()) {
			dialog.OnButton1Pressed ();
		}
		return true;
	}

	// One prefab serves both kinds: its button 2 shows only in two-button dialogs.
	CLdialog createDialog(bool twoButtons) {
		GameObject newDialog = Instantiate (prefab_dialog);
		newDialog.transform.SetParent (dialogParent, false);

		CLdialog dialog = newDialog.GetComponent<CLdialog> ();
		dialog.button2.gameObject.SetActive (twoButtons);
		openDialogs.Add (dialog);
		return dialog;
	}

	CLdialog.ButtonActionWithSender wrap(CLdialog.ButtonAction action) {
		return delegate (GameObject sender) {
			// Forgotten before the action runs, so an action may open the next dialog.
			openDialogs.Remove (sender.GetComponent<CLdialog> ());

			if (action != null) {
				action ();
			}
		};
	}
}
