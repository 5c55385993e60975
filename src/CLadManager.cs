/*
 * Shows rewarded video ads from one of two providers, chosen by adProvider, and reports the result
 * through the caller's success, skip or fail callback. Start sets up Chartboost only when it is
 * the provider, subscribing its static events and caching a video. ShowAd checks readiness, stores
 * the three callbacks and raises adInProgress. The provider's result handler then clears the flag,
 * runs the matching callback and drops the stored callbacks. A new ShowAd overwrites any callbacks
 * still pending.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using ChartboostSDK;

public class CLadManager : MonoBehaviour {

	/// <summary>
	/// Parameterless callback run when an ad finishes, is skipped or fails.
	/// </summary>
	public delegate void AdResultAction();

	public enum e_adLocation
	{
		EndGame,
		Continue,
		Refuel,
		Repair
	}

    public enum e_adProvider
    {
        UnityAds,
        Chartboost
    }
    [SerializeField]
    public e_adProvider adProvider = e_adProvider.UnityAds;
    public GameObject prefab_chartBoost;

    private AdResultAction  successCallback;
	private AdResultAction  skipCallback;
	private AdResultAction  failCallback;
    
    private GameObject      chartBoost;
    /// <summary>
    /// True from a successful ShowAd until a provider result handler runs; callers poll it through
    /// IsAdInProgress.
    /// </summary>
    private bool            adInProgress;

    // Use this for initialization
    public void Start ()
    {
        switch (adProvider)
        {
        case e_adProvider.Chartboost:
            Debug.Log ("Instantiating ChartBoost Prefab");
            chartBoost = Instantiate (prefab_chartBoost);

            // The Chartboost events are static, so the handlers are subscribed on the class rather
            // than on the instantiated prefab.
            Chartboost.didCloseRewardedVideo       += didCloseRewardedVideo_ChartBoost;
            Chartboost.didCompleteRewardedVideo    += didCompleteRewardedVideo_ChartBoost;
            Chartboost.didDismissRewardedVideo     += didDismissRewardedVideo_ChartBoost;
            Chartboost.didFailToLoadRewardedVideo  += didFailToLoadRewardedVideo_ChartBoost;

            // Requests a video into the cache at the default location, the same location IsAdReady
            // and ShowAd use.
            Chartboost.cacheRewardedVideo (CBLocation.Default);
            break;
        }

        adInProgress = false;
    }

    public bool IsAdInProgress()
    {
        return adInProgress;
    }

    /// <summary>
    /// Maps a location to a Unity Ads placement id; any value outside the four named ones falls
    /// back to "rewardedVideo".
    /// </summary>
    private string stringForLocation (e_adLocation adLocation)
    {
        switch (adLocation)
        {
        case e_adLocation.EndGame:
            return "endGame";
        case e_adLocation.Continue:
            return "continue";
        case e_adLocation.Refuel:
            return "refuel";
        case e_adLocation.Repair:
            return "repair";
        }

        return "rewardedVideo";
    }

    public bool IsAdReady (e_adLocation location)
    {
        // A disabled component reports no ad, so ShowAd then shows nothing and returns false.
        if (!enabled)
        {
            return false;
        }

        switch (adProvider)
        {
        case e_adProvider.UnityAds:
            return Advertisement.IsReady (stringForLocation(location));

        case e_adProvider.Chartboost:
            Debug.Log ("ChartBoost: hasRewardedVideo=" + Chartboost.hasRewardedVideo(CBLocation.Default));
            // The requested location is ignored here; every Chartboost call in this class uses
            // CBLocation.Default.
            return Chartboost.hasRewardedVideo (CBLocation.Default);
        }

        return false;
    }
	
	public bool ShowAd (e_adLocation location, AdResultAction _successCallback, AdResultAction _skipCallback, AdResultAction _failCallback)
	{
		if (IsAdReady (location))
		{
            switch (adProvider)
            {
            case e_adProvider.UnityAds:
                    ShowOptions options = new ShowOptions ()
                    {
                        resultCallback = handleAdResult_UnityAds
                    };
                    // Callbacks are stored before Show so that the result handler finds them.
                    successCallback = _successCallback;
                    skipCallback    = _skipCallback;
                    failCallback    = _failCallback;

                    adInProgress    = true;
                    Advertisement.Show (stringForLocation(location), options);
                    break;
		
		    case e_adProvider.Chartboost:
                    Debug.Log ("ChartBoost: showRewardedVideo");
                    successCallback = _successCallback;
                    skipCallback    = _skipCallback;
                    failCallback    = _failCallback;

                    adInProgress    = true;
                    Chartboost.showRewardedVideo (CBLocation.Default);
                    break;

            default:
                    return false;
            }
			
			return true;
		}
		
		return false;
	}
	
    private void clearCallbacks()
    {
        successCallback = null;
        skipCallback    = null;
        failCallback    = null;
    }

	/// <summary>
	/// Finished runs success and Skipped runs skip, while Failed and any other result run fail; the
	/// stored callbacks are cleared in every case.
	/// </summary>
	private void handleAdResult_UnityAds (ShowResult result)
	{
        adInProgress = false;

		switch (result)
		{
		case ShowResult.Finished:
			if (successCallback != null)
            {
				successCallback();
            }
            clearCallbacks();
			break;
			
		case ShowResult.Skipped:
			if (skipCallback != null)
            {
				skipCallback();
            }
            clearCallbacks();
			break;
			
		case ShowResult.Failed:
		default:
			if (failCallback != null)
            {
				failCallback();
            }
            clearCallbacks();
			break;
		}
	}

    /// <summary>
    /// Close and dismiss both count as a skip. Each Chartboost handler clears the stored callbacks
    /// only when the callback it calls is set.
    /// </summary>
    private void didCloseRewardedVideo_ChartBoost (CBLocation location)
    {
        Debug.Log ("didCloseRewardedVideo_ChartBoost: " + location);

        adInProgress = false;

        if (skipCallback != null)
        {
            Debug.Log ("Calling SKIP callback");
            skipCallback();
            clearCallbacks();
        }
    }
    private void didCompleteRewardedVideo_ChartBoost (CBLocation location, int reward)
    {
        Debug.Log ("didCompleteRewardedVideo_ChartBoost: " + location + " reward=" + reward);

        adInProgress = false;

        if (successCallback != null)
        {
            Debug.Log ("Calling SUCCESS callback");
            successCallback();
            clearCallbacks();
        }
    }
    private void didDismissRewardedVideo_ChartBoost (CBLocation location)
    {
        Debug.Log ("didDismissRewardedVideo_ChartBoost: " + location);

        adInProgress = false;

        if (skipCallback != null)
        {
            Debug.Log ("Calling SKIP callback");
            skipCallback();
            clearCallbacks();
        }
    }
    private void didFailToLoadRewardedVideo_ChartBoost (CBLocation location, CBImpressionError error)
    {
        Debug.Log ("didFailToLoadRewardedVideo_ChartBoost: " + location + " error=" + error);

        adInProgress = false;

        if (failCallback != null)
        {
            Debug.Log ("Calling FAIL callback");
            failCallback();
            clearCallbacks();
        }
    }
}
