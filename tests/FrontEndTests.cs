/*
 * Drives the example scene through a TestGame handle with text commands such as press, back, up,
 * drag and frames N, and checks the text that the screen command dumps, together with CLsaveData
 * and Game state. Every test begins from ServiceTests.PastTutorial, and several first play a game
 * through with ServiceTests.PlayToEnd. Tests move between screens by pressing handler names such
 * as GameUI_StartScreen.OnTrainScreenButtonPressed. Coins are added with AddMoney and read back
 * from save.money, so each expected balance follows from the steps before it. g.Restart checks
 * which settings survive a new start.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using S = Game.e_gameState;

// The front-end screens (ground types, trains, coin store, free gift, prize machine,
// album, settings, credits, debug menu, the start screen's status) in the example's scene. The
// language screen: LocalizationTests.
public class FrontEndTests
{
	/// <summary>
	/// Looked up through GetInstance on each use, so no instance is kept across g.Restart.
	/// </summary>
	static CLsaveData save { get { return CLsaveData.GetInstance(); } }
	static Game game { get { return Game.GetInstance(); } }

	/// <summary>
	/// Prefixes GameUI_ to the handler, so "StartScreen.OnTrainScreenButtonPressed" presses
	/// GameUI_StartScreen.OnTrainScreenButtonPressed, and leaves reaching the state to
	/// ServiceTests.Enter; callers read the returned string as the new screen's dump.
	/// </summary>
	static string enter(TestGame g, string button, S state) { return ServiceTests.Enter(g, "GameUI_" + button, state); }

	// Presses a button that leads (through Loading or not) to the start screen.
	static string toStart(TestGame g, string button)
	{
		g.Run("press " + button);
		// Waits until the start screen has been the state for over a second, so that a screen
		// reached through Loading has settled before the dump. Unlike enter, it adds no GameUI_
		// prefix, so callers pass panel names such as TrainPanel[1] or full GameUI_ names.
		Assert.True(g.FramesUntil(() => g.State == S.StartScreen && game.gameStateAge > 1f));
		return g.Run("screen");
	}

	[Fact]
	public void GroundTypesSelectAnUnlockedTypeAndBuyALockedOneOnlyWithEnoughCoins()
	{
		using (TestGame g = ServiceTests.PastTutorial(3))
		{
			string screen = enter(g, "StartScreen.OnGroundTypesButtonPressed", S.GroundTypesScreen);
			// Of the four grounds, only Ice (panel 3) is offered for sale, at $250; the other
			// three show just the select button.
			Assert.Contains("[GroundTypesScreen]\n  groundTypeText: Tutorial\n  [selectOrBuyButton]\n  groundTypeText: Alpine\n  [selectOrBuyButton]\n  groundTypeText: Desert\n  [selectOrBuyButton]\n  groundTypeText: Ice\n  [groundTypeBuyButton]\n  groundTypeBuyButtonText: Buy $250\n  [selectOrBuyButton]\n", screen);

			save.AddMoney(100, false, false);
			screen = g.Run("press GroundTypePanel[3].OnSelectOrBuyButtonPressed", "frames 15", "screen");
			// The balance was 0, as the next assert shows: 250 − 100 leaves $150 missing, and the
			// refused purchase takes no coins and unlocks nothing.
			Assert.Contains("missingCoinsText: You need $150 more\n", screen);
			Assert.Equal(100, save.money);
			Assert.False(save.IsUnlocked(SceneBuilder.IceUnlockID));
			// Back closes the coin store only.
			screen = g.Run("back", "frames 15", "screen");
			Assert.StartsWith("state: GroundTypesScreen\n", screen);
			Assert.DoesNotContain("[CoinStore]", screen);

			// Selecting Desert (panel 2) returns to the start screen, which names the chosen
			// ground; driving up for 30 frames then checks that the ground under the train's front
			// is Desert.
			Assert.Contains("ground: Desert\n", toStart(g, "GroundTypePanel[2].OnSelectOrBuyButtonPressed"));
			g.Run("up", "frames 30");
			Assert.Equal(SceneBuilder.GroundDesert, game.groundList.GetGroundTypeAtZ(game.train.GetFrontZ()));

			g.Restart();
			int money = save.money;
			// Adding exactly the unlock cost means a successful purchase brings the balance back
			// to the value kept in money.
			save.AddMoney(SceneBuilder.IceUnlockCost, false, false);
			enter(g, "StartScreen.OnGroundTypesButtonPressed", S.GroundTypesScreen);
			Assert.Contains("ground: Ice\n", toStart(g, "GroundTypePanel[3].OnSelectOrBuyButtonPressed"));
			Assert.Equal(money, save.money);
			Assert.True(save.IsUnlocked(SceneBuilder.IceUnlockID));
			// Once Ice is unlocked its panel has no buy button, and back leads from the ground
			// list to the start screen.
			Assert.DoesNotContain("groundTypeBuyButton", enter(g, "StartScreen.OnGroundTypesButtonPressed", S.GroundTypesScreen));
			Assert.StartsWith("state: StartScreen\n", g.Run("back", "frames 30", "screen"));
		}
	}

	[Fact]
	public void TrainScreenBuysATrainOnlyWithEnoughCoinsSelectsAddsACarriageRefuelsAndRepairs()
	{
		using (TestGame g = ServiceTests.PastTutorial(3))
		{
			save.AddMoney(150, false, false);
			string screen = enter(g, "StartScreen.OnTrainScreenButtonPressed", S.TrainScreen);
			// Diesel (panel 1) costs $200, so the $150 added leaves $50 missing, and nothing is
			// bought or charged.
			Assert.Contains("trainNameText: Diesel\n  seatsText: Seats: 6\n  carriagesText: Carriages: 2/5\n  [buyButton]\n  buyButtonText: Buy $200\n", screen);
			Assert.Contains("missingCoinsText: You need $50 more\n", g.Run("press TrainPanel[1].OnBuyButtonPressed", "frames 15", "screen"));
			Assert.Equal(150, save.money);
			Assert.Null(save.GetOwnedTrain(GameManager.GetInstance().trainTypes.trainTypes[1]));

			// 150 + 250 = 400. The coin store left open by the refused purchase is closed before
			// buying again, and 400 − 200 leaves 200.
			save.AddMoney(250, false, false);
			g.Run("press GameUI_CoinStore.OnCoinStoreCloseButtonPressed");
			toStart(g, "TrainPanel[1].OnBuyButtonPressed");
			Assert.Equal(200, save.money);
			Assert.Equal(6, game.train.GetMaxPassengers());	// Diesel: 2 carriages of 3

			Assert.Contains("Carriages: 2/4\n  fuelText: Fuel: 100%\n  repairText: Condition: 100%\n  [selectButton]\n", enter(g, "StartScreen.OnTrainScreenButtonPressed", S.TrainScreen));
			toStart(g, "TrainPanel[0].OnSelectButtonPressed");
			Assert.Equal(4, game.train.GetMaxPassengers());	// Steam: 2 of 2

			enter(g, "StartScreen.OnTrainScreenButtonPressed", S.TrainScreen);
			toStart(g, "TrainPanel[0].OnAddCarriageButtonPressed");
			// One more carriage on panel 0 costs 200 − 150 = $50 and raises the seats from 4 to 6,
			// which the 3/4 count below also shows.
			Assert.Equal(150, save.money);
			Assert.Equal(6, game.train.GetMaxPassengers());

			// A game's wear; then the ad refuels free and coins repair.
			save.RecordEndResult(0, 0, 0, 0);
			screen = enter(g, "StartScreen.OnTrainScreenButtonPressed", S.TrainScreen);
			// One recorded game takes fuel from 100% to 90% and condition from 100% to 95%.
			Assert.Contains("Carriages: 3/4\n  fuelText: Fuel: 90%\n  repairText: Condition: 95%\n", screen);
			screen = g.Run("press TrainPanel[0].OnRefuelAdButtonPressed", "press TrainPanel[0].OnRepairButtonPressed", "screen");
			Assert.Contains("fuelText: Fuel: 100%\n  repairText: Condition: 100%\n  [addCarriageButton]\n", screen);
			// The ad refuel charges nothing, so the drop from 150 to 130 is the $20 repair.
			Assert.Equal(130, save.money);
			toStart(g, "GameUI_TrainScreen.OnTrainScreenCloseButtonPressed");
		}
	}

	[Fact]
	public void CoinStoreSellsAPackAndBackClosesIt()
	{
		using (TestGame g = ServiceTests.PastTutorial())
		{
			string screen = g.Run("press GameUI_Game.OnCoinStoreButtonPressed", "frames 15", "screen");
			// The store lists its first pack as 500 coins at £0.99.
			Assert.Contains("[CoinStore]\n  [coinPack1]\n  coinPack1Title: 500 coins\n  coinPack1Price: £0.99\n", screen);
			// Called before the pack is pressed so that the purchase is approved. The message is
			// then awaited for up to 100 frames, and the balance of 500 shows that it started at
			// 0.
			StoreStandIn.ApproveNextPurchaseForTest();
			g.Run("press GameUI_CoinStore.OnCoinPackButtonPressed 0");
			Assert.True(g.FramesUntil(() => g.host.Screen().Contains("bodyText: Purchase complete."), 100));
			Assert.Equal(500, save.money);
			g.Run("back", "back", "frames 15");
			// After two backs the store is gone and no quit has been requested.
			Assert.DoesNotContain("[CoinStore]", g.Run("screen"));
			Assert.False(EngineHost.quitRequested);
		}
	}

	[Fact]
	public void TheDebugMenuStartsTheTrainAtOnceOffersContinuesUnderTheMinimumAndForcesTheNextGround()
	{
		using (TestGame g = ServiceTests.PastTutorial())
		{
			enter(g, "StartScreen.OnDebugMenuButtonPressed", S.DebugMenu);
			// Sets force start, presses the ground type button twice, and turns on fast start and
			// infinite continues before closing the menu.
			g.Run("press GameUI_DebugMenu.OnForceStartButtonPressed", "press GameUI_DebugMenu.OnForceStartGroundTypeButtonPressed", "press GameUI_DebugMenu.OnForceStartGroundTypeButtonPressed",
				"press GameUI_DebugMenu.OnFastStartButtonPressed", "press GameUI_DebugMenu.OnInfiniteContinuesButtonPressed");
			toStart(g, "GameUI_DebugMenu.OnDebugMenuCloseButtonPressed");

			// Without fast start the train waits some 90 frames.
			g.Run("up", "frames 15");
			// Fifteen frames after up, the train's front is already past 0.1, so it started at
			// once.
			Assert.True(game.train.GetFrontZ() > 0.1f);
			Assert.True(g.FramesUntil(() => g.State != S.Playing));
			Assert.Equal(S.GameOver_Continue, g.State);
			// The game ended below continueMinScore, yet the continue screen was still offered.
			Assert.True(game.distanceTravelledThisGame < game.continueMinScore);

			// The forced ground is Ice, still locked.
			enter(g, "GameOverContinue.OnNoThanksButtonPressed", S.GameOver_End);
			Assert.Contains("ground: Ice\n", toStart(g, "GameUI_GameOverEnd.OnPlayAgainButtonPressed"));
			Assert.False(save.IsUnlocked(SceneBuilder.IceUnlockID));
		}
	}

	[Fact]
	public void TheEndScreenLeadsToTheFreeGiftPrizeMachineAlbumAndSettingsCredits()
	{
		using (TestGame g = ServiceTests.PastTutorial())
		{
			ServiceTests.PlayToEnd(g);
			int money = save.money;
			// The gift adds exactly $50 to the balance read after the game.
			Assert.Contains("freeGiftText: Your free gift is ready!\n  [claimButton]\n", enter(g, "GameOverEnd.OnFreeGiftButtonPressed", S.FreeGift));
			Assert.Contains("freeGiftText: You got $50!\n", g.Run("press GameUI_FreeGift.OnClaimButtonPressed", "screen"));
			Assert.Equal(money + 50, save.money);
			enter(g, "FreeGift.OnFreeGiftCloseButtonPressed", S.GameOver_End);

			// No spins: nothing happens; one spin wins coins or the multiplier.
			Assert.Contains("[Fruity]\n  spinsRemainingText: Spins left: 0\n  [spinButton]\n  [fruityCloseButton]\n", enter(g, "GameOverEnd.OnFruityButtonPressed", S.Fruity));
			// With zero spins, both the screen and the balance stay as they were.
			Assert.Contains("[Fruity]\n  spinsRemainingText: Spins left: 0\n  [spinButton]\n  [fruityCloseButton]\n", g.Run("press GameUI_Fruity.OnSpinButtonPressed", "screen"));
			Assert.Equal(money + 50, save.money);
			save.AddSpin();
			// The added spin is used up, so the count is back at 0 and a prize is shown; the prize
			// is either coins or the temporary multiplier.
			Assert.Contains("Spins left: 0\n  prizeText: You won ", g.Run("press GameUI_Fruity.OnSpinButtonPressed", "screen"));
			Assert.True(save.money > money + 50 || save.temporaryCoinMultiplierActive);
			Assert.StartsWith("state: GameOver_End\n", g.Run("back", "frames 30", "screen"));

			// Six entries (650 high) in a 400 high view: dragging moves the list between the top, 0, and the end, 250.
			string screen = enter(g, "GameOverEnd.OnAlbumButtonPressed", S.Album);
			// Picks the first character type that the finished game counted as picked up; its
			// album line shows the localized name and the count.
			CharacterTypes.CharacterType met = System.Array.Find(GameManager.GetInstance().characterTypes.characterTypes, c => save.GetPassengerTimesPickedUp(c.characterID) > 0);
			Assert.Contains("[Album (scrolled 0)]\n", screen);
			Assert.Contains(": " + SmartLocalization.LanguageManager.Instance.GetTextValue(met.nameKey) + " / Picked up " + save.GetPassengerTimesPickedUp(met.characterID) + " times\n", screen);
			// Each drag scrolls by the second y minus the first, clamped to 0..250: 0 + 100 = 100,
			// then 100 + 500 is held at 250, then 250 − 500 is held at 0.
			Assert.Contains("[Album (scrolled 100)]", g.Run("drag 300 300 300 400", "screen"));
			Assert.Contains("[Album (scrolled 250)]", g.Run("drag 300 100 300 600", "screen"));
			Assert.Contains("[Album (scrolled 0)]", g.Run("drag 300 600 300 100", "screen"));
			Assert.StartsWith("state: GameOver_End\n", g.Run("back", "frames 30", "screen"));

			enter(g, "GameOverEnd.OnSettingsButtonPressed", S.Settings);
			Assert.Contains("[Credits]\n  creditsText: Train Game / ", enter(g, "Settings.OnCreditsButtonPressed", S.Credits));
			// Back from the credits returns to Settings, the screen they were opened from, not to
			// the end screen.
			Assert.StartsWith("state: Settings\n", g.Run("back", "frames 30", "screen"));
		}
	}

	[Fact]
	public void BatterySaverInSettingsLowersTheQualityUntilItIsTurnedOff()
	{
		using (TestGame g = ServiceTests.PastTutorial())
		{
			ServiceTests.PlayToEnd(g);
			enter(g, "GameOverEnd.OnSettingsButtonPressed", S.Settings);
			Assert.Equal(2, QualitySettings.GetQualityLevel());
			Assert.Contains("settingsBatterySaverButtonText: Battery saver: On\n", g.Run("press GameUI_Settings.OnBatterySaverButtonPressed", "screen"));
			// Turning battery saver on drops the quality level from 2 to 0, and turning it off
			// restores 2.
			Assert.Equal(0, QualitySettings.GetQualityLevel());
			g.Run("press GameUI_Settings.OnBatterySaverButtonPressed");
			Assert.Equal(2, QualitySettings.GetQualityLevel());
		}
	}

	[Fact]
	public void MuteInSettingsSilencesTheGameAndIsKept()
	{
		using (TestGame g = ServiceTests.PastTutorial())
		{
			ServiceTests.PlayToEnd(g);
			enter(g, "GameOverEnd.OnSettingsButtonPressed", S.Settings);
			Assert.Equal(1f, AudioListener.volume);
			Assert.Contains("settingsMuteButtonText: Mute: Yes\n", g.Run("press GameUI_Settings.OnMuteButtonPressed", "screen"));
			Assert.Equal(0f, AudioListener.volume);
			g.Restart();
			// The volume is still 0 after a restart, so the mute choice is kept.
			Assert.Equal(0f, AudioListener.volume);
		}
	}

	[Fact]
	public void TheStartScreenShowsARunningSaleAndCoinMultiplier()
	{
		using (TestGame g = ServiceTests.PastTutorial())
		{
			// A sale starts once three games are played; a prize machine win gave coins x2 for an hour.
			for (int i = 0; i < 3; i++)
			{
				save.RecordEndResult(0, 0, 0, 0);
			}
			save.SetTemporaryCoinMultiplier(2, 3600);
			// Saved before Restart so that the restarted game sees the three recorded games and
			// the multiplier.
			save.Save();
			g.Restart();
			string screen = g.Run("screen");
			// Each pattern also accepts a time a few seconds short, since the clock runs between
			// setting and reading: the 3600-second multiplier shows as 01:00:00 or 00:59:ss, and
			// the sale as 24:00:00 or 23:59:ss.
			Assert.Matches(@"saleButtonText: (24:00:00|23:59:\d\d)\n", screen);
			Assert.Matches(@"coinMultiplierStatusText: Coins x2 for (01:00:00|00:59:\d\d)\n", screen);

			save.SetCoinTriplerOwned(true);
			// Owning the tripler changes the status to Coins x3, with no time shown, one frame
			// later.
			Assert.Contains("coinMultiplierStatusText: Coins x3\n", g.Run("frames 1", "screen"));
		}
	}
}
