using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The player's progress and settings, kept in PlayerPrefs. Load() reads it (GameManager.Awake does,
/// and GetInstance() does if nothing is loaded yet); the methods change it in memory and Save() writes
/// it. Times are UTC seconds since 1970. Money spent on items is taken by the caller (RemoveMoney):
/// BuyTrain, AddCarriage, Refuel, Repair and Unlock only change what is owned.
/// </summary>
public class CLsaveData
{
	public enum e_ratingStatus
	{
		NotSet,		// not asked yet, or asked and put off: asked again after GameManager.ratingMinGames games
		Rated,		// the player went to rate the game
		Declined,	// the player does not want to rate it
		Later		// the player asked to be reminded (for analytics; set NotSet to ask again)
	}

	public class OwnedTrain
	{
		public TrainTypes.TrainType trainType { get; private set; }
		public int numCarriages { get; internal set; }	// carriages it has now (startCarriages when bought)
		public float fuel { get; internal set; }		// 0 to 100
		public float repair { get; internal set; }		// 0 to 100

		public OwnedTrain(TrainTypes.TrainType _trainType, int _numCarriages, float _fuel, float _repair)
		{
			trainType = _trainType;
			numCarriages = _numCarriages;
			fuel = _fuel;
			repair = _repair;
		}

		public bool CanAddCarriage()
		{
			return numCarriages < trainType.maxCarriages;
		}

		public float GetFuelPercentage()
		{
			return fuel;
		}

		public float GetRepairPercentage()
		{
			return repair;
		}
	}

	public struct SaleDetails
	{
		public long startTime;		// when the sale started
		public int duration;		// its length in seconds
		public bool flashSale;		// a short sale (every second sale)
	}

	// Sales start once the player has played a few games: one every timeBetweenSales (start to start),
	// regular and flash sales taking turns.
	private const int minGamesBeforeSales = 3;
	private const long timeBetweenSales = 3 * 24 * 60 * 60;
	private const int saleDuration = 24 * 60 * 60;
	private const int flashSaleDuration = 3 * 60 * 60;

	// The free gift can be claimed once every freeGiftInterval; the first one at once.
	private const long freeGiftInterval = 6 * 60 * 60;
	private const int freeGiftCoins = 50;

	private const float fullPercentage = 100f;

	private static CLsaveData _instance = null;

	public static CLsaveData GetInstance()
	{
		if (_instance == null)
		{
			Load();
		}
		return _instance;
	}

	/// <summary>
	/// Reads the save data from PlayerPrefs, replacing what was loaded before.
	/// </summary>
	public static void Load()
	{
		_instance = new CLsaveData();
		_instance.load();
	}

	// ---------- Money ----------
	public int money { get; private set; }
	public int totalMoneyRemoved { get; private set; }				// lifetime coins spent
	public int totalMoneyCollected { get; private set; }			// lifetime coins earned in the game
	public int totalMoneyPurchasedSale { get; private set; }		// lifetime coins bought in a sale
	public int totalMoneyPurchasedFullPrice { get; private set; }	// lifetime coins bought at full price

	// ---------- Prize spins ----------
	public int spinsRemaining { get; private set; }
	public int spinsUsed { get; private set; }

	// ---------- Coin multipliers ----------
	public bool coinDoublerOwned { get; private set; }
	public bool coinTriplerOwned { get; private set; }
	public bool disableAdsOwned { get; private set; }
	public int temporaryCoinMultiplierMultiple { get; private set; }
	private long temporaryCoinMultiplierEndTime;
	public bool temporaryCoinMultiplierActive { get { return now() < temporaryCoinMultiplierEndTime; } }

	// ---------- Unlocks ----------
	private List<int> unlockedIDs = new List<int>();
	public int lastGroundUnlockID { get; private set; }
	private int numGamesSinceLastGroundUnlocked;
	private int totalPassengersDroppedOff;		// lifetime, what the long-term objectives count

	// ---------- Trains ----------
	private List<OwnedTrain> ownedTrains = new List<OwnedTrain>();
	public OwnedTrain currentTrain { get; private set; }

	// ---------- Results ----------
	public int totalGamesPlayed { get; private set; }
	public int bestScore { get; private set; }
	public int totalDistanceTravelledForward { get; private set; }
	public float totalGameTime { get; private set; }
	public int totalTutorialCompletions { get; private set; }
	private Dictionary<int, int> passengerTimesPickedUp;
	private Dictionary<int, int> passengerTimesDroppedOff;

	// ---------- Tips, sales, free gift, rating ----------
	private Dictionary<int, long> tipsSeenTime = new Dictionary<int, long>();
	private SaleDetails sale;
	private int numSalesStarted;
	private long lastSeenSaleStartTime;
	private long lastFreeGiftTime;
	public e_ratingStatus ratingStatus { get; private set; }
	public int numGamesSinceRatingStatusSet { get; private set; }

	// ---------- Settings ----------
	public bool soundEnabled { get; private set; }
	public bool adsEnabled { get; private set; }
	public bool batterySaverEnabled { get; private set; }
	public bool didGPGSSignOut { get; private set; }
	public bool haveRegisteredForNotifications { get; private set; }
	public string language { get; private set; }	// language code; empty until the player chooses one

	// ---------- Performance settings (set once by Game's performance check) ----------
	public int perfSettingsFrameRate { get; private set; }	// 0 until the check has run
	public bool perfSettingsHalfRes { get; private set; }
	public int perfSettingsQualityLevel { get; private set; }
	public bool perfSettingsAntialiasing { get; private set; }

	// ---------- Money ----------

	/// <summary>
	/// Adds coins. collected: earned in the game (pickups, drop-offs, prizes, gifts); otherwise bought,
	/// and then sale says whether at the sale price. Each kind has its lifetime total for analytics.
	/// </summary>
	public void AddMoney(int amount, bool collected, bool sale)
	{
		money += amount;
		if (collected)
		{
			totalMoneyCollected += amount;
		}
		else if (sale)
		{
			totalMoneyPurchasedSale += amount;
		}
		else
		{
			totalMoneyPurchasedFullPrice += amount;
		}
	}

	public void RemoveMoney(int amount)
	{
		money -= amount;
		totalMoneyRemoved += amount;
	}

	// ---------- Prize spins ----------

	public void AddSpin()
	{
		spinsRemaining++;
	}

	/// <summary>
	/// Uses one spin; false if there was none left.
	/// </summary>
	public bool UseSpin()
	{
		if (spinsRemaining <= 0)
		{
			return false;
		}
		spinsRemaining--;
		spinsUsed++;
		return true;
	}

	// ---------- Coin multipliers ----------

	/// <summary>
	/// 3 with the tripler, else 2 with the doubler, else 1; a running temporary multiplier wins when higher.
	/// </summary>
	public int GetCoinMultiplier()
	{
		int multiplier = coinTriplerOwned ? 3 : (coinDoublerOwned ? 2 : 1);
		if (temporaryCoinMultiplierActive)
		{
			multiplier = Mathf.Max(multiplier, temporaryCoinMultiplierMultiple);
		}
		return multiplier;
	}

	public void SetTemporaryCoinMultiplier(int multiple, int seconds)
	{
		temporaryCoinMultiplierMultiple = multiple;
		temporaryCoinMultiplierEndTime = now() + seconds;
	}

	/// <summary>
	/// Seconds the temporary multiplier still runs, 0 when none is running.
	/// </summary>
	public int GetTemporaryCoinMultiplierTimeLeft()
	{
		return (int)Math.Max(0L, temporaryCoinMultiplierEndTime - now());
	}

	public void SetCoinDoublerOwned(bool owned)
	{
		coinDoublerOwned = owned;
	}

	public void SetCoinTriplerOwned(bool owned)
	{
		coinTriplerOwned = owned;
	}

	/// <summary>
	/// Owning "disable ads" also switches ads off.
	/// </summary>
	public void SetDisableAdsOwned(bool owned)
	{
		disableAdsOwned = owned;
		if (owned)
		{
			adsEnabled = false;
		}
	}

	// ---------- Unlocks ----------

	/// <summary>
	/// An ID of 0 or less needs no unlock.
	/// </summary>
	public bool IsUnlocked(int unlockID)
	{
		return unlockID <= 0 || unlockedIDs.Contains(unlockID);
	}

	public void Unlock(int unlockID)
	{
		if (!IsUnlocked(unlockID))
		{
			unlockedIDs.Add(unlockID);
		}
	}

	/// <summary>
	/// After RecordEndResult: unlocks the first still-locked objective (in array order) whose
	/// passengersRequired the lifetime drop-offs reach; at most one per game.
	/// </summary>
	public bool ProcessUnlocks(int passengersDroppedOffThisGame, out int unlockID)
	{
		foreach (CLlongTermObjectives.LongTermObjective objective in GameManager.GetInstance().longTermObjectives.objectives)
		{
			if (!IsUnlocked(objective.unlockID) && totalPassengersDroppedOff >= objective.passengersRequired)
			{
				Unlock(objective.unlockID);
				unlockID = objective.unlockID;
				return true;
			}
		}
		unlockID = 0;
		return false;
	}

	/// <summary>
	/// A ground type was unlocked: the next games start on it (Game.chooseStartGroundType).
	/// </summary>
	public void RecordGroundUnlocked(int unlockID)
	{
		lastGroundUnlockID = unlockID;
		numGamesSinceLastGroundUnlocked = 0;
	}

	public int GetNumGamesSinceLastGroundUnlocked()
	{
		return numGamesSinceLastGroundUnlocked;
	}

	// ---------- Trains ----------

	/// <summary>
	/// The player's train of this type, or null if it is not owned.
	/// </summary>
	public OwnedTrain GetOwnedTrain(TrainTypes.TrainType trainType)
	{
		foreach (OwnedTrain ownedTrain in ownedTrains)
		{
			if (ownedTrain.trainType == trainType)
			{
				return ownedTrain;
			}
		}
		return null;
	}

	/// <summary>
	/// Adds a new train of this type (start carriages, full fuel and repair) and makes it current.
	/// </summary>
	public OwnedTrain BuyTrain(TrainTypes.TrainType trainType)
	{
		OwnedTrain ownedTrain = new OwnedTrain(trainType, trainType.startCarriages, fullPercentage, fullPercentage);
		ownedTrains.Add(ownedTrain);
		currentTrain = ownedTrain;
		return ownedTrain;
	}

	public void SetCurrentTrain(OwnedTrain ownedTrain)
	{
		currentTrain = ownedTrain;
	}

	public void AddCarriage(OwnedTrain ownedTrain)
	{
		ownedTrain.numCarriages++;
	}

	public void Refuel(OwnedTrain ownedTrain)
	{
		ownedTrain.fuel = fullPercentage;
	}

	public void Repair(OwnedTrain ownedTrain)
	{
		ownedTrain.repair = fullPercentage;
	}

	// ---------- Results ----------

	/// <summary>
	/// At the end of a (non-tutorial) game. Every game ends in a crash, so the current train uses its
	/// type's fuelUsedPerGame of fuel and repairUsedPerGame of repair.
	/// </summary>
	public void RecordEndResult(int score, int distanceReversed, int passengersDroppedOff, int passengersDisappointed)
	{
		totalGamesPlayed++;
		bestScore = Mathf.Max(bestScore, score);
		totalDistanceTravelledForward += score;
		totalPassengersDroppedOff += passengersDroppedOff;
		numGamesSinceRatingStatusSet++;
		numGamesSinceLastGroundUnlocked++;

		currentTrain.fuel = Mathf.Max(0f, currentTrain.fuel - currentTrain.trainType.fuelUsedPerGame);
		currentTrain.repair = Mathf.Max(0f, currentTrain.repair - currentTrain.trainType.repairUsedPerGame);
	}

	public void IncrementTotalGameTime(float deltaTime)
	{
		totalGameTime += deltaTime;
	}

	public void RecordTutorialCompletion()
	{
		totalTutorialCompletions++;
	}

	public void IncrementPassengerTimesPickedUp(int characterID)
	{
		passengerTimesPickedUp[characterID] = GetPassengerTimesPickedUp(characterID) + 1;
	}

	public void IncrementPassengerTimesDroppedOff(int characterID)
	{
		int times;
		passengerTimesDroppedOff.TryGetValue(characterID, out times);
		passengerTimesDroppedOff[characterID] = times + 1;
	}

	public int GetPassengerTimesPickedUp(int characterID)
	{
		int times;
		return passengerTimesPickedUp.TryGetValue(characterID, out times) ? times : 0;
	}

	/// <summary>
	/// Progress towards an achievement: the number of different characters dropped off, up to its target.
	/// </summary>
	public int GetAchievementCurrentValue(AchievementTypes.e_achievement achievement)
	{
		int differentCharacters = 0;
		foreach (int times in passengerTimesDroppedOff.Values)
		{
			if (times > 0)
			{
				differentCharacters++;
			}
		}

		switch (achievement)
		{
			case AchievementTypes.e_achievement.TotalDifferentPassengersDroppedOff25:
				return Mathf.Min(differentCharacters, 25);
			case AchievementTypes.e_achievement.TotalDifferentPassengersDroppedOff50:
				return Mathf.Min(differentCharacters, 50);
		}
		return 0;
	}

	// ---------- Tips ----------

	public void SetSeenTip(int tipID)
	{
		tipsSeenTime[tipID] = now();
	}

	/// <summary>
	/// Seconds since the tip was last seen; int.MaxValue if never.
	/// </summary>
	public int GetTimeSinceLastSeenTip(int tipID)
	{
		long seenTime;
		if (!tipsSeenTime.TryGetValue(tipID, out seenTime))
		{
			return int.MaxValue;
		}
		return (int)Math.Min(int.MaxValue, Math.Max(0L, now() - seenTime));
	}

	// ---------- Sales ----------

	/// <summary>
	/// Starts a sale when none has started for timeBetweenSales and enough games have been played.
	/// </summary>
	public void SetupSales()
	{
		long t = now();
		if (totalGamesPlayed < minGamesBeforeSales)
		{
			return;
		}
		if (sale.startTime > 0 && t < sale.startTime + timeBetweenSales)
		{
			return;
		}

		sale.flashSale = (numSalesStarted % 2) == 1;
		sale.duration = sale.flashSale ? flashSaleDuration : saleDuration;
		sale.startTime = t;
		numSalesStarted++;
	}

	/// <summary>
	/// Seconds left in the running sale (and its details), 0 when no sale is running.
	/// </summary>
	public int GetSaleTimeRemaining(out SaleDetails saleDetails)
	{
		saleDetails = sale;
		return (int)Math.Max(0L, sale.startTime + sale.duration - now());
	}

	/// <summary>
	/// True the first time the sale that started at startTime is seen (the caller then saves).
	/// </summary>
	public bool RecordSaleSeen(long startTime, bool flashSale)
	{
		if (lastSeenSaleStartTime == startTime)
		{
			return false;
		}
		lastSeenSaleStartTime = startTime;
		return true;
	}

	// ---------- Free gift ----------

	/// <summary>
	/// Seconds until the free gift can be claimed, 0 when it can.
	/// </summary>
	public int GetFreeGiftTimeLeft()
	{
		return (int)Math.Max(0L, lastFreeGiftTime + freeGiftInterval - now());
	}

	/// <summary>
	/// Gives the free gift's coins, starts the wait for the next one and returns the coins given.
	/// </summary>
	public int ClaimFreeGift()
	{
		AddMoney(freeGiftCoins, true, false);
		lastFreeGiftTime = now();
		return freeGiftCoins;
	}

	// ---------- Rating ----------

	public void SetRatingStatus(e_ratingStatus status)
	{
		ratingStatus = status;
		numGamesSinceRatingStatusSet = 0;
	}

	// ---------- Settings ----------

	public void SetSoundEnabled(bool enabled)
	{
		soundEnabled = enabled;
	}

	public void SetAdsEnabled(bool enabled)
	{
		adsEnabled = enabled;
	}

	public void SetBatterySaverEnabled(bool enabled)
	{
		batterySaverEnabled = enabled;
	}

	public void SetDidGPGSSignOut(bool signedOut)
	{
		didGPGSSignOut = signedOut;
	}

	public void SetHaveRegisteredForNotifications(bool registered)
	{
		haveRegisteredForNotifications = registered;
	}

	public void SetLanguage(string languageCode)
	{
		language = languageCode;
	}

	public void SetPerfSettings(int frameRate, bool halfRes, int qualityLevel, bool antialiasing)
	{
		perfSettingsFrameRate = frameRate;
		perfSettingsHalfRes = halfRes;
		perfSettingsQualityLevel = qualityLevel;
		perfSettingsAntialiasing = antialiasing;
	}

	// ---------- Load / Save ----------

	private static long now()
	{
		return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
	}

	private void load()
	{
		money = PlayerPrefs.GetInt("money", 0);
		totalMoneyRemoved = PlayerPrefs.GetInt("totalMoneyRemoved", 0);
		totalMoneyCollected = PlayerPrefs.GetInt("totalMoneyCollected", 0);
		totalMoneyPurchasedSale = PlayerPrefs.GetInt("totalMoneyPurchasedSale", 0);
		totalMoneyPurchasedFullPrice = PlayerPrefs.GetInt("totalMoneyPurchasedFullPrice", 0);

		spinsRemaining = PlayerPrefs.GetInt("spinsRemaining", 0);
		spinsUsed = PlayerPrefs.GetInt("spinsUsed", 0);

		coinDoublerOwned = PlayerPrefs.GetInt("coinDoublerOwned", 0) != 0;
		coinTriplerOwned = PlayerPrefs.GetInt("coinTriplerOwned", 0) != 0;
		disableAdsOwned = PlayerPrefs.GetInt("disableAdsOwned", 0) != 0;
		temporaryCoinMultiplierMultiple = PlayerPrefs.GetInt("temporaryCoinMultiplierMultiple", 1);
		temporaryCoinMultiplierEndTime = getLong("temporaryCoinMultiplierEndTime");

		foreach (string s in PlayerPrefs.GetString("unlocks", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
		{
			unlockedIDs.Add(int.Parse(s, CultureInfo.InvariantCulture));
		}
		lastGroundUnlockID = PlayerPrefs.GetInt("lastGroundUnlockID", 0);
		numGamesSinceLastGroundUnlocked = PlayerPrefs.GetInt("numGamesSinceLastGroundUnlocked", 0);
		totalPassengersDroppedOff = PlayerPrefs.GetInt("totalPassengersDroppedOff", 0);

		loadTrains();

		totalGamesPlayed = PlayerPrefs.GetInt("totalGamesPlayed", 0);
		bestScore = PlayerPrefs.GetInt("bestScore", 0);
		totalDistanceTravelledForward = PlayerPrefs.GetInt("totalDistanceTravelledForward", 0);
		totalGameTime = PlayerPrefs.GetFloat("totalGameTime", 0f);
		totalTutorialCompletions = PlayerPrefs.GetInt("totalTutorialCompletions", 0);
		passengerTimesPickedUp = parseIntMap(PlayerPrefs.GetString("passengerTimesPickedUp", ""));
		passengerTimesDroppedOff = parseIntMap(PlayerPrefs.GetString("passengerTimesDroppedOff", ""));

		foreach (KeyValuePair<int, string> entry in parseMap(PlayerPrefs.GetString("tipsSeenTime", "")))
		{
			tipsSeenTime[entry.Key] = long.Parse(entry.Value, CultureInfo.InvariantCulture);
		}
		sale.startTime = getLong("saleStartTime");
		sale.duration = PlayerPrefs.GetInt("saleDuration", 0);
		sale.flashSale = PlayerPrefs.GetInt("saleFlashSale", 0) != 0;
		numSalesStarted = PlayerPrefs.GetInt("numSalesStarted", 0);
		lastSeenSaleStartTime = getLong("lastSeenSaleStartTime");
		lastFreeGiftTime = getLong("lastFreeGiftTime");
		ratingStatus = (e_ratingStatus)PlayerPrefs.GetInt("ratingStatus", (int)e_ratingStatus.NotSet);
		numGamesSinceRatingStatusSet = PlayerPrefs.GetInt("numGamesSinceRatingStatusSet", 0);

		soundEnabled = PlayerPrefs.GetInt("soundEnabled", 1) != 0;
		adsEnabled = PlayerPrefs.GetInt("adsEnabled", 1) != 0;
		batterySaverEnabled = PlayerPrefs.GetInt("batterySaverEnabled", 0) != 0;
		didGPGSSignOut = PlayerPrefs.GetInt("didGPGSSignOut", 0) != 0;
		haveRegisteredForNotifications = PlayerPrefs.GetInt("haveRegisteredForNotifications", 0) != 0;
		language = PlayerPrefs.GetString("language", "");

		perfSettingsFrameRate = PlayerPrefs.GetInt("perfSettingsFrameRate", 0);
		perfSettingsHalfRes = PlayerPrefs.GetInt("perfSettingsHalfRes", 0) != 0;
		perfSettingsQualityLevel = PlayerPrefs.GetInt("perfSettingsQualityLevel", 0);
		perfSettingsAntialiasing = PlayerPrefs.GetInt("perfSettingsAntialiasing", 0) != 0;
	}

	/// <summary>
	/// "trains" holds "typeIndex,carriages,fuel,repair;..." and "currentTrain" the current train's type
	/// index. A first run owns the first train type, as bought.
	/// </summary>
	private void loadTrains()
	{
		TrainTypes.TrainType[] trainTypes = GameManager.GetInstance().trainTypes.trainTypes;

		foreach (string entry in PlayerPrefs.GetString("trains", "").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
		{
			string[] parts = entry.Split(',');
			int typeIndex = int.Parse(parts[0], CultureInfo.InvariantCulture);
			ownedTrains.Add(new OwnedTrain(trainTypes[typeIndex],
				int.Parse(parts[1], CultureInfo.InvariantCulture),
				float.Parse(parts[2], CultureInfo.InvariantCulture),
				float.Parse(parts[3], CultureInfo.InvariantCulture)));
		}

		if (ownedTrains.Count == 0)
		{
			BuyTrain(trainTypes[0]);
			return;
		}

		int currentTypeIndex = PlayerPrefs.GetInt("currentTrain", 0);
		currentTrain = GetOwnedTrain(trainTypes[currentTypeIndex]);
	}

	public void Save()
	{
		PlayerPrefs.SetInt("money", money);
		PlayerPrefs.SetInt("totalMoneyRemoved", totalMoneyRemoved);
		PlayerPrefs.SetInt("totalMoneyCollected", totalMoneyCollected);
		PlayerPrefs.SetInt("totalMoneyPurchasedSale", totalMoneyPurchasedSale);
		PlayerPrefs.SetInt("totalMoneyPurchasedFullPrice", totalMoneyPurchasedFullPrice);

		PlayerPrefs.SetInt("spinsRemaining", spinsRemaining);
		PlayerPrefs.SetInt("spinsUsed", spinsUsed);

		PlayerPrefs.SetInt("coinDoublerOwned", coinDoublerOwned ? 1 : 0);
		PlayerPrefs.SetInt("coinTriplerOwned", coinTriplerOwned ? 1 : 0);
		PlayerPrefs.SetInt("disableAdsOwned", disableAdsOwned ? 1 : 0);
		PlayerPrefs.SetInt("temporaryCoinMultiplierMultiple", temporaryCoinMultiplierMultiple);
		setLong("temporaryCoinMultiplierEndTime", temporaryCoinMultiplierEndTime);

		List<string> unlocks = new List<string>();
		foreach (int id in unlockedIDs)
		{
			unlocks.Add(id.ToString(CultureInfo.InvariantCulture));
		}
		PlayerPrefs.SetString("unlocks", string.Join(",", unlocks.ToArray()));
		PlayerPrefs.SetInt("lastGroundUnlockID", lastGroundUnlockID);
		PlayerPrefs.SetInt("numGamesSinceLastGroundUnlocked", numGamesSinceLastGroundUnlocked);
		PlayerPrefs.SetInt("totalPassengersDroppedOff", totalPassengersDroppedOff);

		TrainTypes.TrainType[] trainTypes = GameManager.GetInstance().trainTypes.trainTypes;
		List<string> trains = new List<string>();
		foreach (OwnedTrain ownedTrain in ownedTrains)
		{
			trains.Add(Array.IndexOf(trainTypes, ownedTrain.trainType).ToString(CultureInfo.InvariantCulture)
				+ "," + ownedTrain.numCarriages.ToString(CultureInfo.InvariantCulture)
				+ "," + ownedTrain.fuel.ToString(CultureInfo.InvariantCulture)
				+ "," + ownedTrain.repair.ToString(CultureInfo.InvariantCulture));
		}
		PlayerPrefs.SetString("trains", string.Join(";", trains.ToArray()));
		PlayerPrefs.SetInt("currentTrain", Array.IndexOf(trainTypes, currentTrain.trainType));

		PlayerPrefs.SetInt("totalGamesPlayed", totalGamesPlayed);
		PlayerPrefs.SetInt("bestScore", bestScore);
		PlayerPrefs.SetInt("totalDistanceTravelledForward", totalDistanceTravelledForward);
		PlayerPrefs.SetFloat("totalGameTime", totalGameTime);
		PlayerPrefs.SetInt("totalTutorialCompletions", totalTutorialCompletions);
		PlayerPrefs.SetString("passengerTimesPickedUp", formatMap(passengerTimesPickedUp));
		PlayerPrefs.SetString("passengerTimesDroppedOff", formatMap(passengerTimesDroppedOff));

		PlayerPrefs.SetString("tipsSeenTime", formatMap(tipsSeenTime));
		setLong("saleStartTime", sale.startTime);
		PlayerPrefs.SetInt("saleDuration", sale.duration);
		PlayerPrefs.SetInt("saleFlashSale", sale.flashSale ? 1 : 0);
		PlayerPrefs.SetInt("numSalesStarted", numSalesStarted);
		setLong("lastSeenSaleStartTime", lastSeenSaleStartTime);
		setLong("lastFreeGiftTime", lastFreeGiftTime);
		PlayerPrefs.SetInt("ratingStatus", (int)ratingStatus);
		PlayerPrefs.SetInt("numGamesSinceRatingStatusSet", numGamesSinceRatingStatusSet);

		PlayerPrefs.SetInt("soundEnabled", soundEnabled ? 1 : 0);
		PlayerPrefs.SetInt("adsEnabled", adsEnabled ? 1 : 0);
		PlayerPrefs.SetInt("batterySaverEnabled", batterySaverEnabled ? 1 : 0);
		PlayerPrefs.SetInt("didGPGSSignOut", didGPGSSignOut ? 1 : 0);
		PlayerPrefs.SetInt("haveRegisteredForNotifications", haveRegisteredForNotifications ? 1 : 0);
		PlayerPrefs.SetString("language", language);

		PlayerPrefs.SetInt("perfSettingsFrameRate", perfSettingsFrameRate);
		PlayerPrefs.SetInt("perfSettingsHalfRes", perfSettingsHalfRes ? 1 : 0);
		PlayerPrefs.SetInt("perfSettingsQualityLevel", perfSettingsQualityLevel);
		PlayerPrefs.SetInt("perfSettingsAntialiasing", perfSettingsAntialiasing ? 1 : 0);

		PlayerPrefs.Save();
	}

	// PlayerPrefs has no long: times are kept as strings.
	private static long getLong(string key)
	{
		return long.Parse(PlayerPrefs.GetString(key, "0"), CultureInfo.InvariantCulture);
	}

	private static void setLong(string key, long value)
	{
		PlayerPrefs.SetString(key, value.ToString(CultureInfo.InvariantCulture));
	}

	// Maps keyed by ID are kept as "id:value;id:value".
	private static Dictionary<int, string> parseMap(string text)
	{
		Dictionary<int, string> map = new Dictionary<int, string>();
		foreach (string entry in text.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
		{
			string[] parts = entry.Split(':');
			map[int.Parse(parts[0], CultureInfo.InvariantCulture)] = parts[1];
		}
		return map;
	}

	private static Dictionary<int, int> parseIntMap(string text)
	{
		Dictionary<int, int> map = new Dictionary<int, int>();
		foreach (KeyValuePair<int, string> entry in parseMap(text))
		{
			map[entry.Key] = int.Parse(entry.Value, CultureInfo.InvariantCulture);
		}
		return map;
	}

	private static string formatMap<T>(Dictionary<int, T> map) where T : IFormattable
	{
		List<string> entries = new List<string>();
		foreach (KeyValuePair<int, T> entry in map)
		{
			entries.Add(entry.Key.ToString(CultureInfo.InvariantCulture) + ":" + entry.Value.ToString(null, CultureInfo.InvariantCulture));
		}
		return string.Join(";", entries.ToArray());
	}
}
