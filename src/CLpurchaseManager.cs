using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The in-app purchases through Unity IAP: the coin doubler and tripler, disable ads and the coin
/// packs. A product bought (or restored) is granted in the save data and recorded for analytics.
/// </summary>
public class CLpurchaseManager : MonoBehaviour, IStoreListener {

	public enum e_itemType
	{
		CoinDoubler,
		CoinTripler,
		DisableAds,
		Coins1,
		Coins2,
		Coins3
	}

	/// <summary>
	/// One product: how the store knows it and what it grants. product is the store's product (its
	/// listing gives the title and price), null until the store is initialised (or when the store
	/// does not have it).
	/// </summary>
	[System.Serializable]
	public class IAPinfo
	{
		public e_itemType itemType;
		public string productID;
		public ProductType productType;
		public int coins;				// coin packs: the coins granted

		[System.NonSerialized]
		public Product product;
	}

	public IAPinfo[] IAPs = new IAPinfo[] {
		new IAPinfo { itemType = e_itemType.CoinDoubler,	productID = "coin_doubler",	productType = ProductType.NonConsumable },
		new IAPinfo { itemType = e_itemType.CoinTripler,	productID = "coin_tripler",	productType = ProductType.NonConsumable },
		new IAPinfo { itemType = e_itemType.DisableAds,		productID = "disable_ads",	productType = ProductType.NonConsumable },
		new IAPinfo { itemType = e_itemType.Coins1,			productID = "coins_1",		productType = ProductType.Consumable,		coins = 500 },
		new IAPinfo { itemType = e_itemType.Coins2,			productID = "coins_2",		productType = ProductType.Consumable,		coins = 1500 },
		new IAPinfo { itemType = e_itemType.Coins3,			productID = "coins_3",		productType = ProductType.Consumable,		coins = 4000 }
	};

	private StoreController storeController;

	private bool purchaseInProgress;
	private bool restoreInProgress;
	private bool lastPurchaseSucceeded;
	private PurchaseFailureReason lastPurchaseFailureReason;

	void Start ()
	{
		ProductDefinition[] definitions = new ProductDefinition[IAPs.Length];
		for (int i = 0; i < IAPs.Length; ++i)
		{
			definitions[i] = new ProductDefinition (IAPs[i].productID, IAPs[i].productType);
		}

		UnityPurchasing.Initialize (this, definitions);
	}

	public bool IsInitialised ()
	{
		return storeController != null;
	}

	/// <summary>
	/// null when the store is not initialised or does not have the product.
	/// </summary>
	public IAPinfo GetIAPWithType (e_itemType itemType)
	{
		foreach (IAPinfo iap in IAPs)
		{
			if (iap.itemType == itemType && iap.product != null)
			{
				return iap;
			}
		}
		return null;
	}

	// ---------- Purchase ----------

	public void StartPurchase (Product product)
	{
		purchaseInProgress = true;
		storeController.InitiatePurchase (product);
	}

	public bool IsPurchaseInProgress ()
	{
		return purchaseInProgress;
	}

	public bool DidLastPurchaseSucceed ()
	{
		return lastPurchaseSucceeded;
	}

	public PurchaseFailureReason GetLastPurchaseFailureReason ()
	{
		return lastPurchaseFailureReason;
	}

	// ---------- Restore ----------

	public bool IsRestorePurchasesSupported ()
	{
		return true;
	}

	/// <summary>
	/// Restored products arrive through ProcessPurchase before the store reports the restore done.
	/// </summary>
	public void StartRestorePurchases ()
	{
		restoreInProgress = true;
		storeController.RestoreTransactions (onRestoreFinished);
	}

	public bool IsRestoreInProgress ()
	{
		return restoreInProgress;
	}

	void onRestoreFinished (bool success)
	{
		Debug.Log ("Restore purchases finished: " + (success ? "succeeded" : "failed"));
		restoreInProgress = false;
	}

	// ---------- IStoreListener ----------

	public void OnInitialized (StoreController controller)
	{
		storeController = controller;
		foreach (IAPinfo iap in IAPs)
		{
			iap.product = controller.WithID (iap.productID);
		}
	}

	public void ProcessPurchase (Product product)
	{
		foreach (IAPinfo iap in IAPs)
		{
			if (iap.productID == product.definition.id)
			{
				grant (iap);
			}
		}

		// A restored product also arrives here, with no purchase in progress.
		if (purchaseInProgress)
		{
			lastPurchaseSucceeded = true;
			purchaseInProgress = false;
		}
	}

	public void OnPurchaseFailed (Product product, PurchaseFailureReason failureReason)
	{
		Debug.Log ("Purchase of " + product.definition.id + " failed: " + failureReason);
		lastPurchaseSucceeded = false;
		lastPurchaseFailureReason = failureReason;
		purchaseInProgress = false;
	}

	/// <summary>
	/// Coins bought while a sale runs count as sale coins in the save data and analytics.
	/// </summary>
	void grant (IAPinfo iap)
	{
		CLsaveData saveData = CLsaveData.GetInstance ();

		int coinDoublers = 0;
		int coinTriplers = 0;
		int disableAds = 0;
		int coinsSale = 0;
		int coinsFullPrice = 0;

		switch (iap.itemType)
		{
		case e_itemType.CoinDoubler:
			saveData.SetCoinDoublerOwned (true);
			coinDoublers = 1;
			break;

		case e_itemType.CoinTripler:
			saveData.SetCoinTriplerOwned (true);
			coinTriplers = 1;
			break;

		case e_itemType.DisableAds:
			saveData.SetDisableAdsOwned (true);
			disableAds = 1;
			break;

		default:
			CLsaveData.SaleDetails saleDetails;
			bool sale = saveData.GetSaleTimeRemaining (out saleDetails) > 0;
			saveData.AddMoney (iap.coins, false, sale);
			coinsSale = sale ? iap.coins : 0;
			coinsFullPrice = sale ? 0 : iap.coins;
			break;
		}

		saveData.Save ();

		Debug.Log ("Purchase granted: " + iap.itemType);
		GetComponent<CLanalytics> ().RecordPurchase (coinDoublers, coinTriplers, disableAds, coinsSale, coinsFullPrice,
			saveData.totalMoneyPurchasedSale, saveData.totalMoneyPurchasedFullPrice, saveData.totalMoneyPurchasedSale + saveData.totalMoneyPurchasedFullPrice, saveData.totalMoneyCollected);
	}
}
