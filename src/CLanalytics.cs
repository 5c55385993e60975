/*
 * Sends the game's custom analytics events through Unity Analytics. Each Record method builds a
 * dictionary of named values and posts it with Analytics.CustomEvent under an event name that
 * starts with "LIVE_". Enum arguments are sent as their member names via ToString. The methods
 * share no state, so they can be called in any order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Analytics;

public class CLanalytics : MonoBehaviour {

	/// <summary>
	/// Sent as its member name, so renaming a member changes the value that is reported.
	/// </summary>
	public enum TutorialOutcome
	{
		Crash,
		Completed
	}

	/// <summary>
	/// Each member name becomes the reported value; for example, WatchAd_Skip is sent as the string
	/// "WatchAd_Skip".
	/// </summary>
	public enum ContinueOutcome
	{
		Quit,
		Free_AdsDisabled,
		Coins,
		WatchAd,
        WatchAd_Skip,
        WatchAd_Fail,
        WatchAd_NoAds
	}

	/// <summary>
	/// Sent as the reason in both the AdView and the AdNotAvailable events.
	/// </summary>
	public enum AdViewReason
	{
		Compulsory,
		Continue,
		Refuel,
		Repair
	}

	/// <summary>
	/// Prepended to every event name, giving names such as LIVE_Tutorial and LIVE_End.
	/// </summary>
	private const string eventNamePrefix = "LIVE_";

	public void RecordTutorialOutcome (TutorialOutcome tutorialOutcome)
	{
		string tutorialEvent = eventNamePrefix + "Tutorial";
		Dictionary<string, object> tutorialDict = new Dictionary<string, object> ();
		// Dictionary.Add throws on a duplicate key, so the keys within each method must stay
		// distinct.
		tutorialDict.Add ("Tutorial Outcome", tutorialOutcome.ToString ());
		Analytics.CustomEvent (tutorialEvent, tutorialDict);
    }

	public void RecordContinueOutcome (int continueNum, ContinueOutcome continueOutcome)
	{
		// The continue number goes into the event name, not the data: continueNum 2 gives the
		// event "LIVE_Continue_2", so each continue index is reported as a separate event.
		string continueEvent = eventNamePrefix + "Continue_" + continueNum;
		Dictionary<string, object> continueDict = new Dictionary<string, object> ();
		continueDict.Add ("Continue Outcome", continueOutcome.ToString ());
		Analytics.CustomEvent (continueEvent, continueDict);
	}

	public void RecordEndResult (int numContinuesUsed, int score, int coinsCollected, int passengersCollected, int passengersDroppedOff, int passengersDisappointed, string trainName, int maxPassengers, float gameDuration)
	{
		string endEvent = eventNamePrefix + "End";
		Dictionary<string, object> endDict = new Dictionary<string, object> ();
		endDict.Add ("Num Continues Used", numContinuesUsed);
		endDict.Add ("Score", score);
		endDict.Add ("Coins Collected", coinsCollected);
		endDict.Add ("Passengers Collected", passengersCollected);
		endDict.Add ("Passengers Dropped Off", passengersDroppedOff);
		endDict.Add ("Passengers Disappointed", passengersDisappointed);
		endDict.Add ("Train Name", trainName);
		endDict.Add ("Train Max Passengers", maxPassengers);
		// The duration is the only float in the payload; every other value is sent as the int or
		// string passed in.
		endDict.Add ("Game Duration", gameDuration);
		Analytics.CustomEvent (endEvent, endDict);
    }

	public void RecordUnlock (int unlockID, string unlockName, int totalGamesPlayed, int totalGameTime, int totalDistanceTravelled, int bestScore)
	{
		string unlockEvent = eventNamePrefix + "Unlock";
		Dictionary<string, object> unlockDict = new Dictionary<string, object> ();
		unlockDict.Add ("Unlock ID", unlockID);
		unlockDict.Add ("Unlock Name", unlockName);
		unlockDict.Add ("Total Games Played", totalGamesPlayed);
		unlockDict.Add ("Total Game Time", totalGameTime);
		unlockDict.Add ("Total Distance Travelled", totalDistanceTravelled);
		unlockDict.Add ("Best Score", bestScore);
		Analytics.CustomEvent (unlockEvent, unlockDict);
	}

	/// <summary>
	/// Per-purchase counts and lifetime totals go out together in one event; the method only
	/// forwards values the caller has already worked out.
	/// </summary>
	public void RecordPurchase (int coinDoublersPurchased, int coinTriplersPurchased, int disableAdsPurchased, 
                                int coinsPurchasedSale, int coinsPurchasedFP, int lifetimeCoinsPurchasedSale, int lifetimeCoinsPurchasedFP, int lifetimeCoinsPurchasedTotal, int lifetimeCoinsCollected)
	{
		string purchaseEvent = eventNamePrefix + "Purchase";
		Dictionary<string, object> purchaseDict = new Dictionary<string, object> ();
		purchaseDict.Add ("Coin Doublers Purchased", coinDoublersPurchased);
		purchaseDict.Add ("Coin Triplers Purchased", coinTriplersPurchased);
		purchaseDict.Add ("Disable Ads Purchased", disableAdsPurchased);
		purchaseDict.Add ("Coins Purchased (Sale)", coinsPurchasedSale);
		purchaseDict.Add ("Coins Purchased (FP)", coinsPurchasedFP);
        purchaseDict.Add ("Lifetime Coins Purchased (Sale)", lifetimeCoinsPurchasedSale);
        purchaseDict.Add ("Lifetime Coins Purchased (FP)", lifetimeCoinsPurchasedFP);
        purchaseDict.Add ("Lifetime Coins Purchased (Total)", lifetimeCoinsPurchasedTotal);
        purchaseDict.Add ("Lifetime Coins Collected", lifetimeCoinsCollected);
		Analytics.CustomEvent (purchaseEvent, purchaseDict);
    }

	public void RecordSpend (int coinsSpent, string purchaseType, string itemPurchased, int lifetimeCoinsSpent)
	{
		// Reuses the purchase variable names but reports under the event name "LIVE_Spend".
		string purchaseEvent = eventNamePrefix + "Spend";
		Dictionary<string, object> purchaseDict = new Dictionary<string, object> ();
		purchaseDict.Add ("Coins Spent", coinsSpent);
		purchaseDict.Add ("Purchase Type", purchaseType);
		purchaseDict.Add ("Item Purchased", itemPurchased);
		purchaseDict.Add ("Lifetime Coins Spent", lifetimeCoinsSpent);
		Analytics.CustomEvent (purchaseEvent, purchaseDict);
	}

	public void RecordAdView (AdViewReason adViewReason)
	{
		string adEvent = eventNamePrefix + "AdView";
		Dictionary<string, object> adDict = new Dictionary<string, object> ();
		adDict.Add ("Ad View Reason", adViewReason.ToString ());
		Analytics.CustomEvent (adEvent, adDict);
	}

	/// <summary>
	/// Sends the same payload as RecordAdView under a separate event name, so missing ads are
	/// reported apart from viewed ones.
	/// </summary>
	public void RecordAdNotAvailable (AdViewReason adViewReason)
	{
		string adEvent = eventNamePrefix + "AdNotAvailable";
		Dictionary<string, object> adDict = new Dictionary<string, object> ();
		adDict.Add ("Ad View Reason", adViewReason.ToString ());
		Analytics.CustomEvent (adEvent, adDict);
	}

	public void RecordRating (int stars, CLsaveData.e_ratingStatus ratingStatus)
	{
		string ratingEvent = eventNamePrefix + "Rating";
		Dictionary<string, object> ratingDict = new Dictionary<string, object> ();
		ratingDict.Add ("Stars", stars);
		// The CLsaveData rating status is sent by its member name under the key "Summary".
		ratingDict.Add ("Summary", ratingStatus.ToString ());
		Analytics.CustomEvent (ratingEvent, ratingDict);
	}

	public void RecordPageOpen ()
	{
	}
}
