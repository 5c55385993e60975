using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class GameUI_Store : MonoBehaviour
{
	// ------------------ Inspector Variables ------------------ 
	public GameObject storeUI;					// the parent object of all the UI items

	public Animator storeAnimator;				// animate showing and hiding the store UI

	public GameObject storeRestorePurchasesButton;	// allow player to initiate a IAP Restore Purchases operation

	// ui sections
	public GameObject refreshingUI;
	public GameObject offlineUI;
	public GameObject activeUI;
	public GameObject purchasingUI;
	public GameObject restoringUI;

	public Button coinMultiplierButton;				// coin multiplier button
	public Text coinMultiplierButtonTitleText;		// coin multiplier - title
	public Text coinMultiplierButtonPriceText;		// coin multiplier - price (2x or 3x)
	public Text coinMultiplierButtonSubtitleText;	// coin multiplier - always same (today only and then forever)

	public Button disableAdsButton;
	public Text disableAdsButtonTitleText;			// disable ads - title
	public Text disableAdsButtonPriceText;			// disable ads - price (e.g. £1.99)
	public Text disableAdsButtonSubtitleText;		// disable ads - always same

	public Button restorePurchasesButton;
	public Text restorePurchasesButtonTitleText;
	public Text restorePurchasesButtonSubtitleText;

	// ------------------- member variables -------------------

	public enum State {
		NotInitialised = 0,
		Offline_NotInitialised,
		Offline_Initialised,
		Active,
		Purchasing,
		Restoring
	};

	State state;
	float stateAge;

	// store the relevant CLpurchaseManager objects to interface with it
	CLpurchaseManager.IAPinfo coinMultiplierIAP;
	CLpurchaseManager.IAPinfo disableAdsIAP;

	// ---------- Start ----------

	public void _Start(){
		state = State.NotInitialised;
		stateAge = 0;

		refreshingUI.SetActive (true);
		offlineUI.SetActive (false);
		activeUI.SetActive (false);
		purchasingUI.SetActive (false);
		restoringUI.SetActive (false);

		// make the cash store hidden by default until it needs showing
		Hide();

		// hook into the onChange event
		LanguageManager.Instance.OnChangeLanguage += onChangeLanguage;
	}

	// ---------- IAP Shop Game Screen ----------

	public void Show() {
		// enable the main GUI
		storeRestorePurchasesButton.SetActive (GameManager.GetInstance ().GetComponent<CLpurchaseManager> ().IsRestorePurchasesSupported ());

		storeUI.SetActive(true);

		storeAnimator.SetBool ("onscreen", true);
	}

	public void Hide() {
		storeUI.SetActive(false);
	}

	private void onDisappearAnimationCompleted() {
		if (Game.GetInstance().gameState == Game.e_gameState.Store)
		{
			Game.GetInstance().SetGameState(Game.e_gameState.GameOver_End);
		}
		else
		{
			Debug.LogError("This shouldn't happen");
		}
	}

	/// <summary>
	/// Titles and subtitles are refreshed here; prices are set again by entering the Active state
	/// once more.
	/// </summary>
	void onChangeLanguage(LanguageManager languageManager) {
		if (!CLsaveData.GetInstance ().coinDoublerOwned) {
			coinMultiplierButtonTitleText.text = LanguageManager.Instance.GetTextValue ("TrainStore.CoinDoublerTitleText");
			coinMultiplierButtonSubtitleText.text = LanguageManager.Instance.GetTextValue ("TrainStore.CoinDoublerSubtitleText");
		} else {
			coinMultiplierButtonTitleText.text = LanguageManager.Instance.GetTextValue ("TrainStore.CoinTriplerTitleText");
			coinMultiplierButtonSubtitleText.text = LanguageManager.Instance.GetTextValue ("TrainStore.CoinTriplerSubtitleText");
		}
		disableAdsButtonTitleText.text = LanguageManager.Instance.GetTextValue ("TrainStore.DisableAdsButtonTitle");
		disableAdsButtonSubtitleText.text = LanguageManager.Instance.GetTextValue ("TrainStore.DisableAdsButtonSubtitle");
		if (state == State.Active) {
			setState (State.NotInitialised);
			setState (State.Active);
		}
	}

	public void _Update() {

		// don't proceed if GUI is disabled / animating away (ensure we've come back to bottom menu)
		if (!this.enabled) {
			return;
		}

		stateAge += GameManager.GetInstance().GetUIDeltaTime();

		// check for pause (e.g. internet connection details changed) or when Unity finished purchasing data initialised
		bool deviceOnline = Application.internetReachability != NetworkReachability.NotReachable;
		bool purchaseActive = GameManager.GetInstance().GetComponent<CLpurchaseManager>().IsPurchaseInProgress();
		bool restoreActive = GameManager.GetInstance ().GetComponent<CLpurchaseManager> ().IsRestoreInProgress ();

		switch (state) {
		case State.NotInitialised:
			if (GameManager.GetInstance ().GetComponent<CLpurchaseManager> ().IsInitialised ()) {
				// Unity's db is initialised, jump to active state
				if (stateAge > 0.5f) {	// short ddelay so we don't immediately switch
					setState (State.Active);
				}
			} else if (!deviceOnline) {
				if (stateAge > 0.5f) {	// short ddelay so we don't immediately switch
					setState (State.Offline_NotInitialised);
				}
			}
			break;

		case State.Offline_NotInitialised:
			// wait for device to go online
			if (deviceOnline && stateAge > 0.5f) {
				// the next thing to happen will be for Unibill (UnityIAP now) to try to initialise
				setState (State.NotInitialised);
			}
			break;

		case State.Offline_Initialised:
			// another chance to get online
			if (deviceOnline && stateAge > 0.5f) {
				setState (State.Active);
			}
			break;
		
		case State.Active:
			if (!deviceOnline) {
				// Going offline from Active waits a full second, tolerating brief connection
				// drops.
				if (stateAge > 1.0f) {
					setState (State.Offline_Initialised);
				}
			} else {
				// these two flags are mutually exclusive - event though we code this as an either / or.
				if (purchaseActive) {
					// start purchasing something
					if (stateAge > 1.0f) {		// ensure we've been showing the 'active' UI for a decent enough period (people kept hitting cross button too early - while this didn't vanish we couldn't just hit Back / A to switch apps)
						// start the purchase
						setState (State.Purchasing);
					}
				} else if (restoreActive) {
					if (stateAge > 1.0f) {
						setState (State.Restoring);
					}
				}
			}
			break;
	
		case State.Purchasing:
			// check if the purchase (started earlier) has finished
			if (!purchaseActive) {
				// Keeps the purchasing panel for at least half a second even if the result comes
				// back at once.
				if (stateAge > 0.5f) {	// ensure the user sees the purchase in progress at least briefly (sometimes its impatient...)

					if (GameManager.GetInstance ().GetComponent<CLpurchaseManager> ().DidLastPurchaseSucceed ()) {
						// show popup dialog to indicate success
						Game.GetInstance ().gameUI_dialogManager.ShowStandardDialog (LanguageManager.Instance.GetTextValue ("CoinStore.PurchaseComplete"), LanguageManager.Instance.GetTextValue ("Dialog.OK"), OnPurchaseComplete, false);
					} else {
						// show popup dialog about WHY purchase failed

						UnityEngine.Purchasing.PurchaseFailureReason errorType = GameManager.GetInstance ().GetComponent<CLpurchaseManager> ().GetLastPurchaseFailureReason ();
						string errorMessage = "";
						switch (errorType) {
						case UnityEngine.Purchasing.PurchaseFailureReason.ExistingPurchasePending:
						case UnityEngine.Purchasing.PurchaseFailureReason.ProductUnavailable:
						case UnityEngine.Purchasing.PurchaseFailureReason.PaymentDeclined:
						case UnityEngine.Purchasing.PurchaseFailureReason.SignatureInvalid:
						case UnityEngine.Purchasing.PurchaseFailureReason.Unknown:
							errorMessage = "Purchase Failed. Please try again later.";
							break;

						case UnityEngine.Purchasing.PurchaseFailureReason.PurchasingUnavailable:
							errorMessage = "Purchasing Unavailable. Please check your device settings and try again.";
							break;

						// A user cancel shows no dialog; errorMessage stays empty and is skipped
						// below.
						case UnityEngine.Purchasing.PurchaseFailureReason.UserCancelled:
							break;
						}

						if (errorMessage != "") {
							Game.GetInstance ().gameUI_dialogManager.ShowStandardDialog (errorMessage, "OK", null, false);
						}
					}

					// once dismissed, go back to Active state
					if (!deviceOnline) {
						setState (State.Offline_Initialised);
					} else {
						setState (State.Active);
					}
				}
			}
			break;

		case State.Restoring:
			// check if the purchase (started earlier) has finished
			if (!restoreActive) {
				if (stateAge > 0.5f) {	// ensure the user sees restoring in progress at least briefly (sometimes its impatient...)
					
					// once dismissed, go back to Active state
					if (!deviceOnline) {
						setState (State.Offline_Initialised);
					} else {
						setState (State.Active);
					}
				}
			}
			break;
		}
	}

	void OnPurchaseComplete() {
		// for now do nothing (it's a popup just to draw attention), if further actions are required (e.g. a special next screen) then implement them later
	}

	void setState(State newState) {
		// The same state is ignored so Active does not query prices and rebuild its labels every
		// call.
		if (newState == state) {
			return;
		}

		state = newState;
		stateAge = 0;

		switch (state) {
		case State.NotInitialised:
			refreshingUI.SetActive (true);
			offlineUI.SetActive (false);
			activeUI.SetActive (false);
			purchasingUI.SetActive (false);
			restoringUI.SetActive(false);
			break;

		case State.Offline_NotInitialised:
			refreshingUI.SetActive (false);
			offlineUI.SetActive (true);
			activeUI.SetActive (false);
			purchasingUI.SetActive (false);
			restoringUI.SetActive(false);
			break;

		case State.Offline_Initialised:
			refreshingUI.SetActive (false);
			offlineUI.SetActive (true);
			activeUI.SetActive (false);
			purchasingUI.SetActive (false);
			restoringUI.SetActive(false);
			break;

		case State.Active:
			// Ownership decides the button: after the doubler is owned it offers the tripler, and
			// once the tripler is owned it shows Owned and is disabled.
			CLsaveData saveData = CLsaveData.GetInstance ();

			if (!saveData.coinDoublerOwned) {

				// show train item prices
				coinMultiplierButtonTitleText.text = LanguageManager.Instance.GetTextValue ("TrainStore.CoinDoublerTitleText");

				coinMultiplierButtonSubtitleText.text = LanguageManager.Instance.GetTextValue ("TrainStore.CoinDoublerSubtitleText");

				// get the product from the Unity IAP API
				coinMultiplierIAP = GameManager.GetInstance().GetComponent<CLpurchaseManager>().GetIAPWithType(CLpurchaseManager.e_itemType.CoinDoubler);

				coinMultiplierButtonPriceText.text = (coinMultiplierIAP != null ? coinMultiplierIAP.product.GetLocalizedPriceString() : LanguageManager.Instance.GetTextValue ("TrainStore.NotApplicable"));
				// A missing product shows "not applicable" and disables the button, so the press
				// handlers below only run with a non-null IAP.
				coinMultiplierButton.interactable = coinMultiplierIAP != null;
			} else {
				coinMultiplierButtonTitleText.text = LanguageManager.Instance.GetTextValue ("TrainStore.CoinTriplerTitleText");
				coinMultiplierButtonSubtitleText.text = LanguageManager.Instance.GetTextValue ("TrainStore.CoinTriplerSubtitleText");

				// get the product from the Unity IAP API
				coinMultiplierIAP = GameManager.GetInstance().GetComponent<CLpurchaseManager>().GetIAPWithType(CLpurchaseManager.e_itemType.CoinTripler);

				if (!saveData.coinTriplerOwned) {
					coinMultiplierButtonPriceText.text = (coinMultiplierIAP != null ? coinMultiplierIAP.product.GetLocalizedPriceString() : LanguageManager.Instance.GetTextValue ("TrainStore.NotApplicable"));
					coinMultiplierButton.interactable = coinMultiplierIAP != null;
				} else {
					coinMultiplierButtonPriceText.text = LanguageManager.Instance.GetTextValue ("TrainStore.OwnedText");
					coinMultiplierButton.interactable = false;
				}
			}

			disableAdsButtonTitleText.text = LanguageManager.Instance.GetTextValue ("TrainStore.DisableAdsButtonTitle");

			disableAdsButtonSubtitleText.text = LanguageManager.Instance.GetTextValue ("TrainStore.DisableAdsButtonSubtitle");

			// get the product from the Unity IAP API
			disableAdsIAP = GameManager.GetInstance().GetComponent<CLpurchaseManager>().GetIAPWithType(CLpurchaseManager.e_itemType.DisableAds);

			if (!saveData.disableAdsOwned) {
				// Unlike the multiplier this fallback is a fixed string that is not localised.
				disableAdsButtonPriceText.text = (disableAdsIAP != null ? disableAdsIAP.product.GetLocalizedPriceString() : "N/A");
				disableAdsButton.interactable = disableAdsIAP != null;
			} else {
				disableAdsButtonPriceText.text = LanguageManager.Instance.GetTextValue ("TrainStore.OwnedText");
				disableAdsButton.interactable = false;
			}

			refreshingUI.SetActive (false);
			offlineUI.SetActive (false);
			activeUI.SetActive (true);
			purchasingUI.SetActive (false);
			restoringUI.SetActive(false);
			break;

		case State.Purchasing:
			refreshingUI.SetActive (false);
			offlineUI.SetActive (false);
			activeUI.SetActive (false);
			purchasingUI.SetActive (true);
			restoringUI.SetActive(false);
			break;

		case State.Restoring:
			refreshingUI.SetActive (false);
			offlineUI.SetActive (false);
			activeUI.SetActive (false);
			purchasingUI.SetActive (false);
			restoringUI.SetActive(true);
			break;
		}
	}

	// respond to Android back button
	public void HandleBackButton()
	{
		// ensure the game state has been active for a short while before responding
		if (Game.GetInstance ().gameStateAge > 0.5f) {
			OnStoreCloseButtonPressed (true);
		}
	}

	public void OnStoreCloseButtonPressed(bool playSound = true) {
		// Only the hide animation is started; onDisappearAnimationCompleted changes the game state
		// once it finishes.
		if (storeAnimator.GetBool ("onscreen") == true) {
			if (playSound) {
				Game.GetInstance().PlayDefaultButtonSound ();
			}

			// tell anim to move off screen
			storeAnimator.SetBool("onscreen", false);
		}
	}



	public void OnCoinMultiplierButtonPressed() {
		Debug.Log("Start Purchase: " + coinMultiplierButtonTitleText.text + " (" + coinMultiplierIAP.product.GetLocalizedTitle () + ")");
		Game.GetInstance().PlayDefaultButtonSound();

		// Switching to Purchasing before the request stops a second press, since the active panel
		// hides.
		setState(State.Purchasing);

		// request the purchase
		GameManager.GetInstance().GetComponent<CLpurchaseManager>().StartPurchase(coinMultiplierIAP.product);
	}

	public void OnDisableAdsButtonPressed() {
		Debug.Log("Start Purchase: " + disableAdsButtonTitleText.text + " (" + disableAdsIAP.product.GetLocalizedTitle () + ")");
		Game.GetInstance().PlayDefaultButtonSound();

		setState(State.Purchasing);

		// request the purchase
		GameManager.GetInstance().GetComponent<CLpurchaseManager>().StartPurchase(disableAdsIAP.product);
	}

	public void OnRestorePurchasesButtonPressed() {
		Debug.Log("Start Restore Purchases");

		// Does nothing where restore is unsupported; the button is normally hidden in that case
		// anyway.
		if (GameManager.GetInstance ().GetComponent<CLpurchaseManager> ().IsRestorePurchasesSupported ()) {
			Game.GetInstance ().PlayDefaultButtonSound ();

			setState (State.Restoring);

			GameManager.GetInstance ().GetComponent<CLpurchaseManager> ().StartRestorePurchases ();
		}
	}
		

}
