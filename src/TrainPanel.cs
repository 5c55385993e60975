using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

/// <summary>
/// One train type on the train screen (prefab GameUI_TrainScreen.prefab_train_screen_panel_1):
/// buy it, or for an owned train select it, add a carriage, refuel and repair it (coins or an ad).
/// Too few coins opens the coin store. Each action reports back to GameUI_TrainScreen.
/// </summary>
public class TrainPanel : MonoBehaviour
{
	// ------------------ Inspector Variables ------------------ 
	public Text trainNameText;
	public Text seatsText;
	public Text carriagesText;
	public Text fuelText;
	public Text repairText;

	public GameObject detailUI;				// shown only when expanded (the current train): the add carriage, refuel and repair buttons
	public float expandedHeight = 300;		// RectTransform height when expanded / collapsed (the train screen lays panels out by it)
	public float collapsedHeight = 100;

	// buyButton and selectButton must sit OUTSIDE detailUI: collapsed panels (the other trains) need them
	public GameObject buyButton;			// not owned: buy for trainCost (the bought train becomes the current one)
	public Text buyButtonText;
	public GameObject selectButton;			// owned but not the current train
	public GameObject addCarriageButton;	// owned and another carriage can be added
	public Text addCarriageButtonText;
	public GameObject refuelButton;			// owned and not full: refuel for coins
	public Text refuelButtonText;
	public GameObject refuelAdButton;		// owned and not full: refuel by watching an ad
	public GameObject repairButton;			// owned and not fully repaired: repair for coins
	public Text repairButtonText;
	public GameObject repairAdButton;		// owned and not fully repaired: repair by watching an ad

	// ------------------- member variables -------------------

	TrainTypes.TrainType trainType;
	public CLsaveData.OwnedTrain ownedTrain { get; private set; }

	public void Populate(TrainTypes.TrainType _trainType, CLsaveData.OwnedTrain _ownedTrain) {
		trainType = _trainType;
		ownedTrain = _ownedTrain;

		trainNameText.text = LanguageManager.Instance.GetTextValue (trainType.nameKey);

		bool owned = ownedTrain != null;
		int numCarriages = owned ? ownedTrain.numCarriages : trainType.startCarriages;

		seatsText.text = string.Format (LanguageManager.Instance.GetTextValue ("TrainPanel.SeatsTextFormat"), trainType.seatsPerCarriage * numCarriages);
		carriagesText.text = string.Format (LanguageManager.Instance.GetTextValue ("TrainPanel.CarriagesTextFormat"), numCarriages, trainType.maxCarriages);

		fuelText.gameObject.SetActive (owned);
		repairText.gameObject.SetActive (owned);

		buyButton.SetActive (!owned);
		selectButton.SetActive (owned && ownedTrain != CLsaveData.GetInstance ().currentTrain);
		addCarriageButton.SetActive (owned && ownedTrain.CanAddCarriage ());
		bool canRefuel = owned && ownedTrain.GetFuelPercentage () < 100;
		refuelButton.SetActive (canRefuel);
		refuelAdButton.SetActive (canRefuel);
		bool canRepair = owned && ownedTrain.GetRepairPercentage () < 100;
		repairButton.SetActive (canRepair);
		repairAdButton.SetActive (canRepair);

		buyButtonText.text = string.Format (LanguageManager.Instance.GetTextValue ("TrainPanel.BuyButtonTextFormat"), CLutil.FormatCost (trainType.trainCost));
		addCarriageButtonText.text = string.Format (LanguageManager.Instance.GetTextValue ("TrainPanel.AddCarriageButtonTextFormat"), CLutil.FormatCost (trainType.extraCarriageCost));
		refuelButtonText.text = string.Format (LanguageManager.Instance.GetTextValue ("TrainPanel.RefuelButtonTextFormat"), CLutil.FormatCost (trainType.refuelCost));
		repairButtonText.text = string.Format (LanguageManager.Instance.GetTextValue ("TrainPanel.RepairButtonTextFormat"), CLutil.FormatCost (trainType.repairCost));

		if (owned) {
			fuelText.text = string.Format (LanguageManager.Instance.GetTextValue ("TrainPanel.FuelTextFormat"), Mathf.RoundToInt (ownedTrain.GetFuelPercentage ()));
			repairText.text = string.Format (LanguageManager.Instance.GetTextValue ("TrainPanel.RepairTextFormat"), Mathf.RoundToInt (ownedTrain.GetRepairPercentage ()));
		}
	}

	public void Expand() {
		detailUI.SetActive (true);
		setHeight (expandedHeight);
	}

	public void Collapse() {
		detailUI.SetActive (false);
		setHeight (collapsedHeight);
	}

	void setHeight(float height) {
		RectTransform rt = GetComponent<RectTransform> ();
		rt.sizeDelta = new Vector2 (rt.sizeDelta.x, height);
	}

	public void OnBuyButtonPressed() {
		Game.GetInstance ().PlayDefaultButtonSound ();

		if (ownedTrain == null && Game.GetInstance ().gameUI_coinStore.TrySpend (trainType.trainCost, "Buy Train", "Buy " + trainType.editorLabel)) {
			ownedTrain = CLsaveData.GetInstance ().BuyTrain (trainType);
			CLsaveData.GetInstance ().Save ();

			Game.GetInstance ().gameUI_trainScreen.OnTrainPanelDidBuy (this);
		}
	}

	public void OnSelectButtonPressed() {
		Game.GetInstance ().PlayDefaultButtonSound ();

		CLsaveData.GetInstance ().SetCurrentTrain (ownedTrain);
		CLsaveData.GetInstance ().Save ();

		// The train screen rebuilds the train (Game.RecreateTrain) as it closes.
		Game.GetInstance ().gameUI_trainScreen.OnTrainPanelDidSelect (this);
	}

	public void OnAddCarriageButtonPressed() {
		Game.GetInstance ().PlayDefaultButtonSound ();

		if (ownedTrain.CanAddCarriage () && Game.GetInstance ().gameUI_coinStore.TrySpend (trainType.extraCarriageCost, "Buy Carriage", "Carriage for " + trainType.editorLabel)) {
			CLsaveData.GetInstance ().AddCarriage (ownedTrain);
			CLsaveData.GetInstance ().Save ();

			Game.GetInstance ().gameUI_trainScreen.OnTrainPanelDidBuy (this);
		}
	}

	public void OnRefuelButtonPressed() {
		Game.GetInstance ().PlayDefaultButtonSound ();

		if (Game.GetInstance ().gameUI_coinStore.TrySpend (trainType.refuelCost, "Refuel", "Refuel " + trainType.editorLabel)) {
			refuel ();
		}
	}

	public void OnRefuelAdButtonPressed() {
		Game.GetInstance ().PlayDefaultButtonSound ();

		showAd (CLadManager.e_adLocation.Refuel, CLanalytics.AdViewReason.Refuel, refuel);
	}

	public void OnRepairButtonPressed() {
		Game.GetInstance ().PlayDefaultButtonSound ();

		if (Game.GetInstance ().gameUI_coinStore.TrySpend (trainType.repairCost, "Repair", "Repair " + trainType.editorLabel)) {
			repair ();
		}
	}

	public void OnRepairAdButtonPressed() {
		Game.GetInstance ().PlayDefaultButtonSound ();

		showAd (CLadManager.e_adLocation.Repair, CLanalytics.AdViewReason.Repair, repair);
	}

	void showAd(CLadManager.e_adLocation location, CLanalytics.AdViewReason reason, CLadManager.AdResultAction onWatched) {
		CLanalytics analytics = GameManager.GetInstance ().GetComponent<CLanalytics> ();

		// Only a finished ad refuels or repairs; a skipped or failed one changes nothing.
		if (GameManager.GetInstance ().GetComponent<CLadManager> ().ShowAd (location, onWatched, null, null)) {
			analytics.RecordAdView (reason);
		} else {
			analytics.RecordAdNotAvailable (reason);
		}
	}

	// Saved after OnTrainPanelDidRefuel, which marks the fuel tip as seen.
	void refuel() {
		CLsaveData.GetInstance ().Refuel (ownedTrain);
		Game.GetInstance ().gameUI_trainScreen.OnTrainPanelDidRefuel (this);
		CLsaveData.GetInstance ().Save ();

		Populate (trainType, ownedTrain);
	}

	void repair() {
		CLsaveData.GetInstance ().Repair (ownedTrain);
		CLsaveData.GetInstance ().Save ();

		Populate (trainType, ownedTrain);
	}
}
