using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

/// <summary>
/// The coin packs sold through CLpurchaseManager, as an overlay over whatever screen opened it
/// (it is not a game state). Show(cost) names the coins still missing for that cost, if any.
/// </summary>
public class GameUI_CoinStore : MonoBehaviour
{
	// ------------------ Inspector Variables ------------------ 
	public GameObject coinStoreUI;					// the parent object of all the coin store UI items

	public Animator coinStoreAnimator;				// bool "onscreen"; false must end in the event onDisappearAnimationCompleted

	public GameObject missingCoinsUI;				// shown when opened for a cost the player can't pay
	public Text missingCoinsText;

	// one entry per coin pack button, same order in each array
	public CLpurchaseManager.e_itemType[] coinPackItemTypes = new CLpurchaseManager.e_itemType[] {	// the coin-pack item each button sells
		CLpurchaseManager.e_itemType.Coins1, CLpurchaseManager.e_itemType.Coins2, CLpurchaseManager.e_itemType.Coins3 };
	public Button[] coinPackButtons;
	public Text[] coinPackTitleTexts;
	public Text[] coinPackPriceTexts;

	// ------------------- member variables -------------------

	CLpurchaseManager.IAPinfo[] coinPackIAPs;

	bool purchasing = false;

	// ---------- Start ----------

	public void _Start() {
		coinPackIAPs = new CLpurchaseManager.IAPinfo[coinPackItemTypes.Length];

		coinStoreAnimator.SetBool ("onscreen", false);
		coinStoreUI.SetActive (false);
	}

	/// <summary>
	/// 0 from the start screen's sale button; a cost from a panel the player could not afford.
	/// </summary>
	public void Show(int cost) {
		int missing = cost - CLsaveData.GetInstance ().money;
		missingCoinsUI.SetActive (missing > 0);
		if (missing > 0) {
			missingCoinsText.text = string.Format (LanguageManager.Instance.GetTextValue ("CoinStore.MissingCoinsTextFormat"), CLutil.FormatCost (missing));
		}

		CLpurchaseManager purchaseManager = GameManager.GetInstance ().GetComponent<CLpurchaseManager> ();
		for (int i = 0; i < coinPackItemTypes.Length; ++i) {
			coinPackIAPs [i] = purchaseManager.GetIAPWithType (coinPackItemTypes [i]);

			coinPackTitleTexts [i].text = coinPackIAPs [i] != null ? coinPackIAPs [i].product.GetLocalizedTitle () : LanguageManager.Instance.GetTextValue ("TrainStore.NotApplicable");
			coinPackPriceTexts [i].text = coinPackIAPs [i] != null ? coinPackIAPs [i].product.GetLocalizedPriceString () : LanguageManager.Instance.GetTextValue ("TrainStore.NotApplicable");
			coinPackButtons [i].interactable = coinPackIAPs [i] != null;
		}

		coinStoreUI.SetActive (true);
		coinStoreAnimator.SetBool ("onscreen", true);
	}

	/// <summary>
	/// Takes the coins, recording the spend first (as GroundTypePanel does), or opens the store for
	/// the missing coins and returns false.
	/// </summary>
	public bool TrySpend(int cost, string purchaseType, string itemPurchased) {
		CLsaveData saveData = CLsaveData.GetInstance ();

		if (saveData.money < cost) {
			Show (cost);
			return false;
		}

		GameManager.GetInstance ().GetComponent<CLanalytics> ().RecordSpend (cost, purchaseType, itemPurchased, saveData.totalMoneyRemoved + cost);
		saveData.RemoveMoney (cost);
		return true;
	}

	private void onDisappearAnimationCompleted() {
		coinStoreUI.SetActive (false);
	}

	/// <summary>
	/// For the back button: true if the store was open and is now closing.
	/// </summary>
	public bool TryToDismissCoinStore() {
		if (coinStoreAnimator.GetBool ("onscreen")) {
			OnCoinStoreCloseButtonPressed ();
			return true;
		}
		return false;
	}

	public void OnCoinStoreCloseButtonPressed() {
		if (coinStoreAnimator.GetBool ("onscreen") && !purchasing) {
			Game.GetInstance ().PlayDefaultButtonSound ();

			coinStoreAnimator.SetBool ("onscreen", false);
		}
	}

	public void OnCoinPackButtonPressed(int index) {
		if (coinStoreAnimator.GetBool ("onscreen") && !purchasing) {
			Game.GetInstance ().PlayDefaultButtonSound ();

			Debug.Log ("Start Purchase: " + coinPackIAPs [index].product.GetLocalizedTitle ());

			purchasing = true;
			GameManager.GetInstance ().GetComponent<CLpurchaseManager> ().StartPurchase (coinPackIAPs [index].product);
		}
	}

	/// <summary>
	/// The store is an overlay that Game does not update, so it waits for the purchase result
	/// itself. CLpurchaseManager grants the coins.
	/// </summary>
	void Update() {
		if (!purchasing) {
			return;
		}

		CLpurchaseManager purchaseManager = GameManager.GetInstance ().GetComponent<CLpurchaseManager> ();
		if (purchaseManager.IsPurchaseInProgress ()) {
			return;
		}

		purchasing = false;

		if (purchaseManager.DidLastPurchaseSucceed ()) {
			Game.GetInstance ().gameUI_dialogManager.ShowStandardDialog (LanguageManager.Instance.GetTextValue ("CoinStore.PurchaseComplete"), LanguageManager.Instance.GetTextValue ("Dialog.OK"), null, false);
		} else if (purchaseManager.GetLastPurchaseFailureReason () != UnityEngine.Purchasing.PurchaseFailureReason.UserCancelled) {
			Game.GetInstance ().gameUI_dialogManager.ShowStandardDialog (LanguageManager.Instance.GetTextValue ("CoinStore.PurchaseFailed"), LanguageManager.Instance.GetTextValue ("Dialog.OK"), null, false);
		}
	}
}
