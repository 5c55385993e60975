/*
 * Runs seeded games in the example's scene and follows passengers, pickups and the tutorial.
 * normalRun records a finished tutorial and saves before restarting, so the run that follows is
 * not the tutorial; a plain new TestGame starts in the tutorial. Tests wait with FramesUntil on
 * train states or the per-game counters in Game, then compare the printed screen, the train and
 * the save. The dialog and dismiss helpers wait for a CLdialog that can be dismissed and match its
 * body against the current language's text, so the tutorial tests follow the dialogs in the order
 * the triggers come.
 */
using System.IO;
using System.Linq;
using SmartLocalization;
using UnityEngine;
using Xunit;

// Passengers, pickups and the tutorial (CharacterGroup, CharacterDropoff,
// CharacterGroupsLookahead, Pickup, TutorialTrigger) in the example's scene.
// Seed 29: a normal run laid straight ahead collects a coin, boards 2 at a group, gets a box,
// boards 2 more, then drops all 4 at a station. Seed 3: a third group meets a full train.
public class PassengerTests
{
	// A normal run (the tutorial already done), started with a swipe up.
	static TestGame normalRun(int seed)
	{
		// The seed fixes the track and what is laid on it, which the counts in the tests below
		// depend on.
		TestGame g = new TestGame(0, seed);
		CLsaveData.GetInstance().RecordTutorialCompletion();
		// Saving before Restart keeps the completion; without it the restarted game would be the
		// tutorial again.
		CLsaveData.GetInstance().Save();
		g.Restart();
		// The swipe up starts the run from the start screen.
		g.Run("up");
		return g;
	}

	/// <summary>
	/// Both properties call GetInstance on every use, so they still reach the current objects after
	/// a restart.
	/// </summary>
	static Game game { get { return Game.GetInstance(); } }
	static CLsaveData save { get { return CLsaveData.GetInstance(); } }

	static bool trainIs(Train.e_trainState state) { return game.train.trainState == state; }

	// Waits for a dialog that can be dismissed, checks its text and returns the screen.
	static string dialog(TestGame g, string key)
	{
		// The key is the failure message, so a missing dialog names the one expected.
		Assert.True(g.FramesUntil(() => Object.FindObjectOfType<CLdialog>() != null && Object.FindObjectOfType<CLdialog>().CanDismiss()), key);
		string screen = g.Run("screen");
		// The trailing newline makes the whole body match, not just a prefix of it.
		Assert.Contains("bodyText: " + LanguageManager.Instance.GetTextValue(key) + "\n", screen);
		return screen;
	}

	static void dismiss(TestGame g, string key)
	{
		dialog(g, key);
		// Time stands still while a tutorial dialog is up and runs again once it is dismissed.
		Assert.Equal(0f, Time.timeScale);	// the game waits for the player
		g.Run("press CLdialog.OnButton1Pressed");
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void ARunReachingAGroupStopsBoardsItsPassengersAndGoesOn()
	{
		using (TestGame g = normalRun(29))
		{
			Assert.True(g.FramesUntil(() => trainIs(Train.e_trainState.StoppingForPickup)));
			// Taken before boarding: the nearest group ahead that still has people, so it can be
			// checked for removal later.
			CharacterGroup group = Object.FindObjectsOfType<CharacterGroup>().Where(c => c.GetNumCharacters() > 0).OrderBy(c => c.transform.position.z).First();
			Assert.Contains("passengersText: 0/4\n", g.Run("screen"));

			// The train is still stopping when the first passenger is counted, so boarding goes
			// one passenger at a time.
			Assert.True(g.FramesUntil(() => game.passengersCollectedThisGame == 1));
			Assert.True(trainIs(Train.e_trainState.StoppingForPickup));
			Assert.True(g.FramesUntil(() => trainIs(Train.e_trainState.Normal)));
			string screen = g.Run("screen");
			Assert.Contains("passengers: 2 ", screen);
			Assert.Contains("passengersText: 2/4\n", screen);
			Assert.Equal(2, game.train.GetNumPassengers());
			float z = game.train.GetFrontZ();
			g.Run("frames 30");
			// More than one unit in 30 frames shows the train is moving again, not just marked
			// Normal.
			Assert.True(game.train.GetFrontZ() > z + 1f);
			// A destroyed Unity object compares equal to null, which is how its removal shows
			// here.
			Assert.True(group == null);		// the emptied group is removed
		}
	}

	[Fact]
	public void AStationTakesThePassengersOffAndPaysCoinsWithARiser()
	{
		using (TestGame g = normalRun(29))
		{
			Assert.True(g.FramesUntil(() => trainIs(Train.e_trainState.StoppingForDropoff)));
			CharacterDropoff station = Object.FindObjectOfType<CharacterDropoff>();
			int money = save.money;
			Assert.Equal(4, game.train.GetNumPassengers());

			Assert.True(g.FramesUntil(() => game.passengersDroppedOffThisGame == 1));
			string screen = g.Run("screen");
			// Each passenger dropped off pays $5 and shows a riser; four of them make the $20
			// checked below.
			Assert.Contains("TextRiser(Clone): $5\n", screen);
			Assert.Equal(money + 5, save.money);
			Assert.True(trainIs(Train.e_trainState.StoppingForDropoff));

			Assert.True(g.FramesUntil(() => trainIs(Train.e_trainState.Normal)));
			screen = g.Run("screen");
			Assert.Contains("dropped off: 4 ", screen);
			Assert.Contains("passengersText: 0/4\n", screen);
			Assert.Equal(money + 20, save.money);
			// The 4 passengers fill the station's 4 spaces.
			Assert.Equal(0, station.GetNumCharacterSpacesAvailable());
		}
	}

	[Fact]
	public void CoinsAndBoxesOnTheTrackRaiseMoneyAndPrizeSpins()
	{
		using (TestGame g = normalRun(29))
		{
			// On seed 29 the first pickup met is a coin worth 1.
			Assert.True(g.FramesUntil(() => save.money == 1));
			Assert.Contains("TextRiser(Clone): $1\n", g.Run("screen"));
			Assert.Equal(1, game.moneyCollectedThisGame);

			// The box pays a prize spin, not money.
			Assert.True(g.FramesUntil(() => save.spinsRemaining == 1));
			Assert.Contains("TextRiser(Clone): " + LanguageManager.Instance.GetTextValue("Game.1PrizeSpin") + "\n", g.Run("screen"));
			Assert.Equal(1, game.boxesCollectedThisGame);
		}
	}

	[Fact]
	public void TheFirstGameIsTheTutorialEachTriggerBringsItsDialogAndFinishingItIsRecorded()
	{
		using (TestGame g = new TestGame())
		{
			g.Run("up");
			Assert.True(game.isTutorial);
			dismiss(g, "Dialog.TutorialCoins");
			dismiss(g, "Dialog.TutorialPickup");
			// The tutorial train takes on 3 passengers.
			Assert.Contains("passengersText: 3/4\n", dialog(g, "Dialog.TutorialPassengers"));
			dismiss(g, "Dialog.TutorialPassengers");
			dismiss(g, "Dialog.TutorialDropoff");
			Assert.Contains("dropped off: 3 ", dialog(g, "Dialog.TutorialComplete"));
			// Completion is recorded only when the last dialog is dismissed, not when it shows.
			Assert.Equal(0, save.totalTutorialCompletions);
			dismiss(g, "Dialog.TutorialComplete");

			Assert.True(g.FramesUntil(() => g.State == Game.e_gameState.StartScreen));
			Assert.Equal(1, save.totalTutorialCompletions);
			// The count is also written to the prefs file in the game's folder.
			Assert.Contains("totalTutorialCompletions\ti\t1", File.ReadAllText(Path.Combine(g.folder, "playerprefs.txt")));
			g.Run("frames 30", "up");
			Assert.Equal(Game.e_gameState.Playing, g.State);
			Assert.False(game.isTutorial);
			// Tutorial triggers are laid only in the tutorial.
			Assert.Empty(Object.FindObjectsOfType<TutorialTrigger>());
		}
	}

	[Fact]
	public void AFullTrainLeavesTheNextGroupDisappointed()
	{
		using (TestGame g = normalRun(3))
		{
			// No spaces left means the train is full.
			Assert.True(g.FramesUntil(() => game.train.GetNumSpaces() == 0));
			// The lookahead sees the next group coming: the train shows it is full.
			Assert.True(g.FramesUntil(() => game.train.GetBubbleType() == Train.e_bubbleType.Full));
			Assert.True(g.FramesUntil(() => game.passengersDisappointedThisGame > 0));
			// The third group's 2 passengers are the ones left behind; the 4 aboard stay
			// collected.
			Assert.Equal(2, game.passengersDisappointedThisGame);
			Assert.True(trainIs(Train.e_trainState.Normal));
			Assert.Equal(4, game.passengersCollectedThisGame);
			Assert.NotNull(GameObject.Find("Bubble_Sad(Clone)"));
		}
	}

	[Fact]
	public void AFullStationEndsTheDropOff()
	{
		using (TestGame g = normalRun(29))
		{
			Assert.True(g.FramesUntil(() => Object.FindObjectOfType<CharacterDropoff>() != null));
			CharacterDropoff station = Object.FindObjectOfType<CharacterDropoff>();
			// Each call fills one space while any is free, so after three only one of the 4 is
			// left for the train.
			for (int i = 0; i < 3; i++)
			{
				Assert.NotNull(station.DropoffCharacter(1));	// 3 of its 4 spaces taken before the train comes
			}

			Assert.True(g.FramesUntil(() => trainIs(Train.e_trainState.StoppingForDropoff)));
			int money = save.money;
			Assert.True(g.FramesUntil(() => trainIs(Train.e_trainState.Normal)));
			// The passenger already left the train but is counted only on reaching the station.
			g.Run("frames 15");		// the last passenger's walk to the station
			Assert.Equal(1, game.passengersDroppedOffThisGame);
			Assert.Equal(3, game.train.GetNumPassengers());
			Assert.Equal(money + 5, save.money);
			// With all 4 spaces taken the station refuses another character and returns null.
			Assert.Null(station.DropoffCharacter(1));

			// Met again while full, it does not stop the train.
			game.OnCharacterDropoffCollision(station);
			Assert.True(trainIs(Train.e_trainState.Normal));
		}
	}

	[Fact]
	public void TutorialTriggersOutOfOrderAreIgnored()
	{
		using (TestGame g = new TestGame())
		{
			g.Run("up");
			dialog(g, "Dialog.TutorialCoins");
			TutorialTrigger coins = Object.FindObjectsOfType<TutorialTrigger>().First(t => t.tutorialNum == TutorialTrigger.TutorialNum.Coins);
			g.Run("press CLdialog.OnButton1Pressed");

			// The coins trigger has already fired, so firing it again must bring no dialog.
			game.OnTutorialTriggered(coins);	// a repeat
			g.Run("frames 10");
			Assert.False(game.gameUI_dialogManager.IsDialogVisible());

			dismiss(g, "Dialog.TutorialPickup");
			// Once the pickup step is reached, the earlier coins trigger is ignored too.
			game.OnTutorialTriggered(coins);	// an earlier one
			g.Run("frames 10");
			Assert.False(game.gameUI_dialogManager.IsDialogVisible());
			// The expected order goes on unchanged after the ignored triggers.
			dismiss(g, "Dialog.TutorialPassengers");
		}
	}

	[Fact]
	public void ACrashInTheTutorialBringsTheFailedDialogAndRestartsIt()
	{
		using (TestGame g = new TestGame())
		{
			// After 200 frames a left swipe steers off the ground and crashes.
			g.Run("up", "frames 200", "left");	// steer into the edge of the ground
			dialog(g, "Dialog.TutorialFailed");
			Assert.True(trainIs(Train.e_trainState.Crashed));
			// The crash leaves the game in Playing while the failed dialog waits.
			Assert.Equal(Game.e_gameState.Playing, g.State);
			g.Run("press CLdialog.OnButton1Pressed");

			Assert.True(g.FramesUntil(() => g.State == Game.e_gameState.StartScreen));
			// A failed tutorial records no completion, so the next game is the tutorial again.
			Assert.Equal(0, save.totalTutorialCompletions);
			g.Run("frames 30", "up");
			Assert.Equal(Game.e_gameState.Playing, g.State);
			Assert.True(game.isTutorial);
			dialog(g, "Dialog.TutorialCoins");
		}
	}
}
