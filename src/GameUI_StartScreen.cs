using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class GameUI_StartScreen : MonoBehaviour
{
	// ------------------ Inspector Variables ------------------ 
	public GameObject startScreenUI;				// the parent object of all the start screen UI items

	public Animator logoAnimator;					// animate showing and hiding the logo over time

	public Button debugMenuButton;					// opens the debug menu (debug build only)

	public Button groundTypesButton;				// opens the ground types screen

	public Animator saleButtonAnimator;				// animate showing and hiding the sale button as required
	public Text saleButtonText;						// the text label on the sale button (timer)

	public GameObject groundTypesButtonUI;			// the groundTypes button (disabled at start, can't see bottom of screen yet)
	public GameObject trainButtonUI;				// the button to go to the train screen
	public GameObject trainButtonNumberOverlay;		// a number to indicate the number of purchases a player can make
	public Text trainButtonNumberOverlayText;		// text for the above

	public GameObject coinMultiplierStatusUI;		// bon owned or offer to purchase one
	public Text coinMultiplierStatusText;			// status text for CM on start screen

	// ------------------- member variables -------------------

	public bool splashImagesDone { get; private set; }

	private float autoAuthenticateCountdown = 0.0f;	// after a short time, trigger G+ auth

	// ---------- Start ----------

	public void _Start(){
		splashImagesDone = false;

		Hide ();
	}

	// ---------- Start Game Screen ----------

	public void Show() {
		// update the image on the groundTypes button
		// be careful to get the outline base image, if it exists - the groundType preview uses the non-outline image
		int selectedGroundType = Game.GetInstance().startGroundType;
		GroundData.GroundType groundType = Game.GetInstance ().groundData.groundTypes[selectedGroundType];

		// The outline sprite is preferred; the plain one is the fallback when no outline exists.
		groundTypesButton.image.sprite = groundType.sprite_outline != null ? groundType.sprite_outline : groundType.sprite;

		// show this button after x games played (so we can see below the roadsigns)
		groundTypesButtonUI.SetActive (CLsaveData.GetInstance ().totalGamesPlayed >= 3);

		// how many purchases are availableto visit (extra carriage & new train)?
		int numPurchasesAvailable = getNumPurchasesAvailable ();
		if (numPurchasesAvailable > 0) {
			trainButtonNumberOverlayText.text = "" + numPurchasesAvailable;
			trainButtonNumberOverlay.SetActive (true);
		} else {
			trainButtonNumberOverlay.SetActive (false);
		}

		// show the train store button after x games played (so we can see below roadsigns)
		trainButtonUI.SetActive (CLsaveData.GetInstance ().totalGamesPlayed >= 3);

		startScreenUI.SetActive (true);

		// if splash images are showing, postpone logo anim onto screen later (otherwise part of it is hidden behind the splashes)
		if (splashImagesDone) {
			logoAnimator.SetBool ("onscreen", true);
		}

		// cancel any pending auto triggering of the G+ SignIn process
		autoAuthenticateCountdown = 0;
	}

	public void Hide() {
		startScreenUI.SetActive (false);

		// reset sale button (this could be moved to a _Start() function in Game)
		saleButtonAnimator.gameObject.SetActive(true);	// workaround for a unity animator bug that doesn't Update (anim StateMachineBehaviours) on an unenabled object
		saleButtonAnimator.SetBool("onscreen", false);

		logoAnimator.SetBool ("onscreen", false);
	}

	public void _Update(float deltaTime) {
		// show the current coin multiplier (if any)
		// priority - CW2 > CW3 > temp
		int coinMultiplier = CLsaveData.GetInstance().GetCoinMultiplier();
		// Ownership and the current multiplier must both match, so a temporary multiplier running
		// over an owned one shows the timed text instead.
		if (CLsaveData.GetInstance ().coinDoublerOwned && coinMultiplier == 2) {
			coinMultiplierStatusText.text = LanguageManager.Instance.GetTextValue ("FrontEnd.CoinMultiplier_x2");
			coinMultiplierStatusUI.SetActive (true);
		} else if (CLsaveData.GetInstance ().coinTriplerOwned && coinMultiplier == 3) {
			coinMultiplierStatusText.text = LanguageManager.Instance.GetTextValue ("FrontEnd.CoinMultiplier_x3");
			coinMultiplierStatusUI.SetActive (true);
		} else if (CLsaveData.GetInstance ().temporaryCoinMultiplierActive) {
			int temporaryMultiple = CLsaveData.GetInstance ().temporaryCoinMultiplierMultiple;
			string temporaryMultiplierFormat = LanguageManager.Instance.GetTextValue ("FrontEnd.CoinMultiplier_variableFormat");
			coinMultiplierStatusText.text = string.Format(temporaryMultiplierFormat, temporaryMultiple, CLutil.Format_HHMMSS (CLsaveData.GetInstance ().GetTemporaryCoinMultiplierTimeLeft ()));
			coinMultiplierStatusUI.SetActive (true);
		} else {
			coinMultiplierStatusUI.SetActive (false);
		}

		// check for any active sale

		CLsaveData.SaleDetails saleDetails;
		int saleTimeRemaining = CLsaveData.GetInstance ().GetSaleTimeRemaining (out saleDetails);

		if (saleTimeRemaining > 0) {
			// only trigger the vertical movement when necessary
			if (!saleButtonAnimator.GetBool ("onscreen")) {
				saleButtonAnimator.SetBool ("onscreen", true);
			}

			saleButtonText.text = CLutil.Format_HHMMSS(saleTimeRemaining);

			// mark as seen
			if (CLsaveData.GetInstance ().RecordSaleSeen (saleDetails.startTime, saleDetails.flashSale)) {
				CLsaveData.GetInstance ().Save ();
			}
		} else if (saleButtonAnimator.GetBool ("onscreen")) {
			saleButtonText.text = "00:00";
			saleButtonAnimator.SetBool ("onscreen", false);
		}

		// countdown before auto-PlayServices SignIn
		if (autoAuthenticateCountdown > 0.0f) {
			// The countdown runs on UI time, not the deltaTime argument.
			autoAuthenticateCountdown -= GameManager.GetInstance().GetUIDeltaTime ();

			// time-up, go for auth
			if (autoAuthenticateCountdown <= 0.0f) {
				GameManager.GetInstance ().GetComponent<CLgameCenterManager> ().StartAuthenticate_Google ();
			}
		}
	}

	public void OnSplashImagesDone() {
		logoAnimator.SetBool ("onscreen", true);

		splashImagesDone = true;

		// trigger G+ auth
		if (CLsaveData.GetInstance ().didGPGSSignOut) {
			Debug.Log ("Not automatically signing into GPGS because the player previously signed out");
		} else {
			// Sign-in starts about one second after the splashes, unless Show resets the countdown
			// first.
			autoAuthenticateCountdown = 1;	// second(s)
		}
	}

	public void OnDebugMenuButtonPressed() {
		// only do this from the main start screen
		if (Game.GetInstance().gameState == Game.e_gameState.StartScreen)
		{
			Game.GetInstance ().PlayDefaultButtonSound ();

			Game.GetInstance().SetGameState(Game.e_gameState.DebugMenu);
		}
		else
		{
			Debug.LogError("This shouldn't happen");
		}
	}

	public void OnSaleButtonPressed() {
		// only do this from the main start screen
		if (Game.GetInstance().gameState == Game.e_gameState.StartScreen)
		{
			Game.GetInstance ().PlayDefaultButtonSound ();

			Game.GetInstance().gameUI_coinStore.Show(0);	// 0 = train tab
		}
		else
		{
			Debug.LogError("This shouldn't happen");
		}
	}

	public void OnGroundTypesButtonPressed() {
		// only do this from the main start screen
		if (Game.GetInstance().gameState == Game.e_gameState.StartScreen)
		{
			Game.GetInstance ().PlayDefaultButtonSound ();

			Game.GetInstance().SetGameState(Game.e_gameState.GroundTypesScreen);
		}
		else
		{
			Debug.LogError("This shouldn't happen");
		}
	}

	public void OnTrainScreenButtonPressed() {
		// only do this from the main start screen
		if (Game.GetInstance().gameState == Game.e_gameState.StartScreen)
		{
			Game.GetInstance ().PlayDefaultButtonSound ();

			Game.GetInstance().SetGameState(Game.e_gameState.TrainScreen);
		}
		else
		{
			Debug.LogError("This shouldn't happen");
		}
	}

	// not a great function name. returns number of purchases available in shop, which corresponds to buyable items
	int getNumPurchasesAvailable() {
		TrainTypes trainTypes = GameManager.GetInstance().trainTypes;
		int money = CLsaveData.GetInstance().money;

		bool canAddCarriage = false;
		bool canBuyNewTrain = false;

		// iterate over the trainTypes
		foreach(TrainTypes.TrainType trainType in trainTypes.trainTypes)
		{
			CLsaveData.OwnedTrain ownedTrain = CLsaveData.GetInstance().GetOwnedTrain(trainType);

			if (ownedTrain != null)
			{
				// we own this train
				if (ownedTrain.CanAddCarriage() == true)
				{
					// Only the current train counts for carriages; other owned trains are skipped.
					if (ownedTrain == CLsaveData.GetInstance().currentTrain)
					{
						if(money >= trainType.extraCarriageCost)
						{
							canAddCarriage = true;
						}
					}
				}
			}
			else
			{
				if (money >= trainType.trainCost)
				{
					canBuyNewTrain = true;
				}
			}
		}

		// tally up the total
		return (canAddCarriage ? 1 : 0) + (canBuyNewTrain ? 1 : 0);
	}
}
