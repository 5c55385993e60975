/*
 * Checks the rules CLsaveData keeps for progress, unlocks, coin multipliers, sales, tips, fuel and
 * repair. playAGame saves a finished tutorial, restarts and plays one unsteered run to its end, so
 * each test can start from a game already played. After every Restart the tests fetch CLsaveData
 * again, since values are checked as loaded from the save.
 */
using Xunit;

// The player's progress (CLsaveData) as the scene loads it.
public class SaveDataTests
{
	/// <summary>
	/// Index 0 is the train owned from the start; 1 is bought in the test and 2 never is.
	/// </summary>
	static TrainTypes.TrainType[] trainTypes { get { return GameManager.GetInstance().trainTypes.trainTypes; } }

	// Saves, starts again past the tutorial and plays a game: the train runs unsteered into the buffer.
	static void playAGame(TestGame g)
	{
		CLsaveData.GetInstance().RecordTutorialCompletion();
		CLsaveData.GetInstance().Save();
		g.Restart();
		g.Run("up");
		// Nothing steers, so the run ends on its own.
		Assert.True(g.FramesUntil(() => g.State == Game.e_gameState.GameOver_End));
	}

	[Fact]
	public void ProgressSurvivesARestart()
	{
		using (TestGame g = new TestGame())
		{
			playAGame(g);
			CLsaveData save = CLsaveData.GetInstance();
			int money = save.money, best = save.bestScore;
			Assert.True(money > 0 && best > 0);
			// Changed after the game so that only Save carries them through the restart.
			save.Unlock(SceneBuilder.IceUnlockID);
			save.BuyTrain(trainTypes[1]);
			save.Save();

			g.Restart();
			save = CLsaveData.GetInstance();
			Assert.Equal(money, save.money);
			Assert.Equal(best, save.bestScore);
			Assert.Equal(1, save.totalGamesPlayed);
			Assert.True(save.IsUnlocked(SceneBuilder.IceUnlockID));
			Assert.Same(trainTypes[1], save.currentTrain.trainType);
			// The starting train is owned, and one game took its fuel from 100 to 90.
			Assert.Equal(90f, save.GetOwnedTrain(trainTypes[0]).fuel);
			// A train type never bought has no owned record.
			Assert.Null(save.GetOwnedTrain(trainTypes[2]));
		}
	}

	[Fact]
	public void AnObjectiveReachedUnlocksItsGroundAtTheGameEndAndTheNextGameStartsThere()
	{
		using (TestGame g = new TestGame())
		{
			CLsaveData save = CLsaveData.GetInstance();
			int id;
			// IDs 0 and -1 are unlocked in a fresh save.
			Assert.True(save.IsUnlocked(0) && save.IsUnlocked(-1));
			// The third value counts toward the Ice requirement; one short of it unlocks nothing.
			save.RecordEndResult(0, 0, SceneBuilder.IcePassengersRequired - 1, 0);
			Assert.False(save.ProcessUnlocks(0, out id));
			Assert.False(save.IsUnlocked(SceneBuilder.IceUnlockID));

			// One more brings the total to the requirement, but the unlock happens only in the
			// game-end processing of the game played next.
			save.RecordEndResult(0, 0, 1, 0);
			playAGame(g);
			save = CLsaveData.GetInstance();
			Assert.True(save.IsUnlocked(SceneBuilder.IceUnlockID));
			Assert.Equal(SceneBuilder.IceUnlockID, save.lastGroundUnlockID);
			Assert.Contains("New ground unlocked: Ice!", g.Run("screen"));
			// An unlock is processed once; asking again finds nothing new.
			Assert.False(save.ProcessUnlocks(0, out id));

			// Two backs lead to the start screen, whose ground is now the one just unlocked.
			string screen = g.Run("frames 30", "back", "frames 30", "back", "frames 60", "screen");
			Assert.Contains("state: StartScreen", screen);
			Assert.Contains("ground: Ice", screen);
		}
	}

	[Fact]
	public void CoinMultiplierIsTheHighestOfOwnedAndRunningTemporary()
	{
		using (TestGame g = new TestGame())
		{
			CLsaveData save = CLsaveData.GetInstance();
			// The multiplier is the highest of the doubler (2), the tripler (3) and a temporary
			// one with time left: temporary 3 with the doubler gives 3, the temporary ended gives
			// 2, the tripler with temporary 2 gives 3.
			Assert.Equal(1, save.GetCoinMultiplier());
			save.SetTemporaryCoinMultiplier(3, 60);
			save.SetCoinDoublerOwned(true);
			Assert.Equal(3, save.GetCoinMultiplier());
			// 59 allows for the clock having ticked since it was set.
			Assert.InRange(save.GetTemporaryCoinMultiplierTimeLeft(), 59, 60);

			save.SetTemporaryCoinMultiplier(5, 0);		// ended
			Assert.Equal(2, save.GetCoinMultiplier());
			Assert.Equal(0, save.GetTemporaryCoinMultiplierTimeLeft());
			save.SetCoinTriplerOwned(true);
			save.SetTemporaryCoinMultiplier(2, 60);
			Assert.Equal(3, save.GetCoinMultiplier());
		}
	}

	[Fact]
	public void ASaleStartsAfterThreeGamesRunsADayAndIsSeenOnTheStartScreen()
	{
		using (TestGame g = new TestGame())
		{
			CLsaveData save = CLsaveData.GetInstance();
			CLsaveData.SaleDetails sale;
			// No sale during the first three games: each SetupSales leaves the time remaining at
			// 0.
			for (int i = 0; i < 3; i++)
			{
				save.SetupSales();
				Assert.Equal(0, save.GetSaleTimeRemaining(out sale));
				save.RecordEndResult(0, 0, 0, 0);
			}
			save.SetupSales();
			// After the third game end a sale starts lasting a day, 86 400 seconds, with 2 seconds
			// allowed for the clock.
			Assert.InRange(save.GetSaleTimeRemaining(out sale), 24 * 3600 - 2, 24 * 3600);
			Assert.False(sale.flashSale);
			long start = sale.startTime;
			save.SetupSales();
			save.GetSaleTimeRemaining(out sale);
			// Calling SetupSales again keeps the running sale rather than starting another.
			Assert.Equal(start, sale.startTime);

			g.Run("frames 2");
			// Given the running sale's own start time it returns false, given another start time
			// true.
			Assert.False(save.RecordSaleSeen(start, false));
			Assert.True(save.RecordSaleSeen(start + 1, false));
		}
	}

	[Fact]
	public void TipTimeRunsFromWhenItWasSeenAndSurvivesARestart()
	{
		using (TestGame g = new TestGame())
		{
			// A tip never seen reads as int.MaxValue seconds.
			Assert.Equal(int.MaxValue, CLsaveData.GetInstance().GetTimeSinceLastSeenTip(7));
			CLsaveData.GetInstance().SetSeenTip(7);
			CLsaveData.GetInstance().Save();

			g.Restart();
			// The seen time is saved, so after the restart it reads as a few seconds ago.
			Assert.InRange(CLsaveData.GetInstance().GetTimeSinceLastSeenTip(7), 0, 2);
		}
	}

	[Fact]
	public void FuelAndRepairGoDownWithGamesAndComeBackAtTheTrainScreen()
	{
		using (TestGame g = new TestGame())
		{
			playAGame(g);
			CLsaveData save = CLsaveData.GetInstance();
			CLsaveData.OwnedTrain train = save.currentTrain;
			// One game takes each train type's per-game use off the full 100.
			Assert.Equal(100f - train.trainType.fuelUsedPerGame, train.fuel);
			Assert.Equal(100f - train.trainType.repairUsedPerGame, train.repair);

			// Back at the start screen before the further games are recorded.
			g.Run("frames 30", "back", "frames 60");
			for (int i = 0; i < 9; i++)
			{
				save.RecordEndResult(0, 0, 0, 0);
			}
			// Nine more game ends use up the rest of the fuel.
			Assert.Equal(0f, train.fuel);
			// With no fuel, the swipe up leads to the train screen instead of a run.
			g.Run("up", "frames 30");		// no fuel: the train screen instead of a run
			Assert.Equal(Game.e_gameState.TrainScreen, g.State);

			// Without enough coins the refuel press opens the coin store and leaves fuel
			// unchanged.
			g.Run("press TrainPanel.OnRefuelButtonPressed");	// too few coins: the coin store
			Assert.Equal(0f, train.fuel);
			save.AddMoney(100, false, false);
			int money = save.money;
			g.Run("press TrainPanel.OnRefuelButtonPressed", "press TrainPanel.OnRepairButtonPressed");
			Assert.Equal(100f, train.fuel);
			Assert.Equal(100f, train.repair);
			// Both buttons fill to 100 and charge the train type's costs.
			Assert.Equal(money - train.trainType.refuelCost - train.trainType.repairCost, save.money);
		}
	}
}
