/*
 * Tests billing, sign-in and the leaderboard, analytics events and notifications through the
 * screens, and holds helpers the other test classes use. Log captures what Debug.Log writes to
 * standard error so events can be counted. PastTutorial gives a game past the tutorial, PlayToEnd
 * plays an unsteered run to the settled end screen, and Enter presses a button and waits in the
 * state it leads to before reading the screen. In the tests a Log is opened before the TestGame so
 * startup output is caught, and it is disposed after it.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.iOS;
using UnityEngine.Purchasing;
using UnityEngine.SocialPlatforms;
using Xunit;

// Billing, sign-in and leaderboard, notifications, and the ads and analytics joined,
// reached through the example's screens.
public class ServiceTests
{
	/// <summary>
	/// The log (Debug.Log writes to standard error) while it is open.
	/// </summary>
	public sealed class Log : IDisposable
	{
		/// <summary>
		/// The writer in place when the Log was made, put back on Dispose.
		/// </summary>
		readonly TextWriter old = Console.Error;
		readonly StringWriter text = new StringWriter();
		/// <summary>
		/// From here on everything written to standard error goes into the StringWriter until
		/// Dispose.
		/// </summary>
		public Log() { Console.SetError(text); }
		/// <summary>
		/// The text is escaped so it is matched literally; the count is of separate matches in
		/// everything captured so far.
		/// </summary>
		public int Count(string s) { return Regex.Matches(text.ToString(), Regex.Escape(s)).Count; }
		public void Dispose() { Console.SetError(old); }
	}

	internal static TestGame PastTutorial(int games = 0)
	{
		TestGame g = new TestGame();
		CLsaveData.GetInstance().RecordTutorialCompletion();
		CLsaveData.GetInstance().Save();
		// Saved before the restart, so the game starts past the tutorial.
		g.RestartAfterGames(games);
		return g;
	}

	/// <summary>
	/// Runs until the unsteered train has crashed (declining a continue) and the end screen has settled.
	/// </summary>
	internal static void PlayToEnd(TestGame g)
	{
		g.Run("up");
		// Which of the two states comes depends on whether a continue is offered.
		Assert.True(g.FramesUntil(() => g.State == Game.e_gameState.GameOver_End || g.State == Game.e_gameState.GameOver_Continue));
		if (g.State == Game.e_gameState.GameOver_Continue)
		{
			continueWith(g, "OnNoThanksButtonPressed");
		}
		Assert.True(g.FramesUntil(() => g.State == Game.e_gameState.GameOver_End));
		// 60 frames let the end screen settle.
		g.Run("frames 60");
	}

	/// <summary>
	/// Presses a button and waits in the state it leads to until back presses count there.
	/// </summary>
	internal static string Enter(TestGame g, string button, Game.e_gameState state)
	{
		g.Run("press " + button);
		// Back presses and buttons count only after the state has lasted over a second.
		Assert.True(g.FramesUntil(() => g.State == state && Game.GetInstance().gameStateAge > 1f));
		return g.Run("screen");
	}

	// From the end screen: settings, disable ads, confirm; returns the store once it lists the products.
	internal static string OpenStore(TestGame g)
	{
		Enter(g, "GameUI_GameOverEnd.OnSettingsButtonPressed", Game.e_gameState.Settings);
		g.Run("press GameUI_Settings.OnDisableAdsButtonPressed");
		Enter(g, "CLdialog.OnButton2Pressed", Game.e_gameState.Store);
		// The store's main panel shows once it lists the products.
		Assert.True(g.FramesUntil(() => Game.GetInstance().gameUI_store.activeUI.activeInHierarchy));
		return g.Run("screen");
	}

	static void waitForDialog(TestGame g, string text)
	{
		// At most 300 frames; the text is the failure message.
		Assert.True(g.FramesUntil(() => g.host.Screen().Contains(text), 300), text);
	}

	[Fact]
	public void APurchaseFailsWithTheStoresDialogAndGrantsNothingAndRestoreFindsNothing()
	{
		using (Log log = new Log())
		using (TestGame g = PastTutorial())
		{
			PlayToEnd(g);
			string store = OpenStore(g);
			Assert.Contains("coinMultiplierButtonPriceText: £0.99\n", store);
			Assert.Contains("disableAdsButtonTitleText: Disable Ads\n  disableAdsButtonPriceText: £1.99\n", store);
			int money = CLsaveData.GetInstance().money;

			g.Run("press GameUI_Store.OnDisableAdsButtonPressed", "frames 10");
			// The purchase is shown in progress for half a second before its result.
			Assert.True(Game.GetInstance().gameUI_store.purchasingUI.activeInHierarchy);
			waitForDialog(g, "bodyText: Purchase Failed. Please try again later.");
			g.Run("press CLdialog.OnButton1Pressed", "press GameUI_Store.OnRestorePurchasesButtonPressed");
			Assert.True(g.FramesUntil(() => Game.GetInstance().gameUI_store.activeUI.activeInHierarchy));
			// Restore succeeds, yet nothing is granted.
			Assert.Equal(1, log.Count("Restore purchases finished: succeeded"));

			CLsaveData save = CLsaveData.GetInstance();
			Assert.False(save.disableAdsOwned || save.coinDoublerOwned || save.coinTriplerOwned);
			Assert.True(save.adsEnabled);
			Assert.Equal(money, save.money);
			// A failed purchase sends no purchase event.
			Assert.Equal(0, log.Count("LIVE_Purchase"));
		}
	}

	[Fact]
	public void ApprovedPurchasesOfTheDoublerThenTheTriplerMakeCoinsTimesThreeAndAreKept()
	{
		using (Log log = new Log())
		using (TestGame g = PastTutorial())
		{
			PlayToEnd(g);
			OpenStore(g);
			// Each purchase that should succeed is approved just before its press; the one before
			// was not and failed.
			StoreStandIn.ApproveNextPurchaseForTest();
			g.Run("press GameUI_Store.OnCoinMultiplierButtonPressed");
			waitForDialog(g, "bodyText: Purchase complete. Thank you!");
			Assert.Equal(2, CLsaveData.GetInstance().GetCoinMultiplier());
			g.Run("press CLdialog.OnButton1Pressed");
			// Once the doubler is owned, the same button offers the tripler.
			Assert.True(g.FramesUntil(() => g.host.Screen().Contains("coinMultiplierButtonTitleText: Coin Tripler\n")));

			StoreStandIn.ApproveNextPurchaseForTest();
			g.Run("press GameUI_Store.OnCoinMultiplierButtonPressed");
			waitForDialog(g, "bodyText: Purchase complete. Thank you!");
			Assert.Equal(3, CLsaveData.GetInstance().GetCoinMultiplier());
			Assert.Equal(1, log.Count("LIVE_Purchase | Coin Doublers Purchased=1"));
			Assert.Equal(1, log.Count("LIVE_Purchase | Coin Doublers Purchased=0 | Coin Triplers Purchased=1"));

			g.Restart();
			Assert.True(CLsaveData.GetInstance().coinDoublerOwned && CLsaveData.GetInstance().coinTriplerOwned);
			Assert.Equal(3, CLsaveData.GetInstance().GetCoinMultiplier());
		}
	}

	static long[] leaderboard()
	{
		long[] values = null;
		// The scores are read right after the call, so the result is null unless the callback has
		// already run.
		Social.LoadScores(GameManager.GetInstance().GetComponent<CLgameCenterManager>().leaderboardID_Google,
			scores => values = Array.ConvertAll(scores, s => s.value));
		return values;
	}

	[Fact]
	public void TheScoreReachesTheLeaderboardAndSigningOutInSettingsStopsTheAutomaticSignIn()
	{
		using (TestGame g = PastTutorial())
		{
			// Signed in automatically after the splash.
			Assert.True(Social.localUser.authenticated);
			PlayToEnd(g);
			// The one score on the board is this game's distance.
			Assert.Equal(new long[] { Game.GetInstance().distanceTravelledThisGame }, leaderboard());

			const string button = "GPGSSignInOutButtonText: ";
			Assert.Contains(button + "Sign out of Google Play Games\n", Enter(g, "GameUI_GameOverEnd.OnSettingsButtonPressed", Game.e_gameState.Settings));
			g.Run("press GameUI_Settings.OnGPGSSignInOutButtonPressed");
			Assert.Contains(button + "Sign in to Google Play Games\n", g.Run("screen"));
			Assert.False(Social.localUser.authenticated);

			// The sign-out is kept: the restart does not sign in again.
			g.Restart(300);
			Assert.False(Social.localUser.authenticated);

			// Signing in again from settings brings the automatic sign-in back.
			PlayToEnd(g);
			Enter(g, "GameUI_GameOverEnd.OnSettingsButtonPressed", Game.e_gameState.Settings);
			g.Run("press GameUI_Settings.OnGPGSSignInOutButtonPressed");
			Assert.Contains(button + "Sign out of Google Play Games\n", g.Run("screen"));
			g.Restart(300);
			// Signing in from settings brings back the automatic sign-in after a restart.
			Assert.True(Social.localUser.authenticated);
		}
	}

	static void continueWith(TestGame g, string button)
	{
		// The offer must have been up over 0.6 s before the press.
		Assert.True(g.FramesUntil(() => g.State == Game.e_gameState.GameOver_Continue && Game.GetInstance().gameStateAge > 0.6f));
		g.Run("press GameUI_GameOverContinue." + button);
		Assert.True(g.FramesUntil(() => g.State != Game.e_gameState.GameOver_Continue));
	}

	[Fact]
	public void TheTutorialContinueSpendAdViewAndEndEventsReachTheLog()
	{
		using (Log log = new Log())
		using (TestGame g = new TestGame())
		{
			// The first game is the tutorial: its dialogs are dismissed as they come.
			g.Run("up");
			// Each frame the check dismisses any visible dialog, using the host directly, until
			// the tutorial is over.
			Assert.True(g.FramesUntil(() => {
				if (Game.GetInstance().gameUI_dialogManager.IsDialogVisible())
				{
					g.host.Run("press CLdialog.OnButton1Pressed");
				}
				return g.State == Game.e_gameState.StartScreen && Game.GetInstance().gameStateAge > 1f;
			}));
			Assert.Equal(1, log.Count("Analytics: LIVE_Tutorial | Tutorial Outcome=Completed\n"));

			CLsaveData.GetInstance().AddMoney(30, false, false);
			// Continues stay on offer, so one game reaches all three choices; the 30 coins pay for
			// the first at 25.
			GameManager.GetInstance().infiniteContinues = true;
			g.Run("up");
			continueWith(g, "OnContinueCoinsButtonPressed");
			continueWith(g, "OnContinueAdButtonPressed");
			continueWith(g, "OnNoThanksButtonPressed");
			Assert.True(g.FramesUntil(() => g.State == Game.e_gameState.GameOver_End));
			g.Run("frames 60");

			// Each event must appear exactly once; the end event ends in " |" because more fields
			// follow it.
			foreach (string e in new string[] {
				"LIVE_Spend | Coins Spent=25 | Purchase Type=Continue | Item Purchased=Continue 1 | Lifetime Coins Spent=25\n",
				"LIVE_Continue_1 | Continue Outcome=Coins\n",
				"LIVE_AdView | Ad View Reason=Continue\n",
				"LIVE_Continue_2 | Continue Outcome=WatchAd\n",
				"LIVE_Continue_3 | Continue Outcome=Quit\n",
				"LIVE_End | Num Continues Used=2 | Score=" + Game.GetInstance().distanceTravelledThisGame + " |",
				"LIVE_AdView | Ad View Reason=Compulsory\n" })
			{
				Assert.True(log.Count("Analytics: " + e) == 1, e);
			}
		}
	}

	[Fact]
	public void NotificationsAreRegisteredOnceAfterThreeGamesAndRemindOfTheFreeGift()
	{
		using (Log log = new Log())
		using (TestGame g = PastTutorial())
		{
			// The free gift is claimed after the third game only.
			for (int game = 1; game <= 4; game++)
			{
				PlayToEnd(g);
				if (game == 3)
				{
					Enter(g, "GameUI_GameOverEnd.OnFreeGiftButtonPressed", Game.e_gameState.FreeGift);
					g.Run("press GameUI_FreeGift.OnClaimButtonPressed");
					Enter(g, "GameUI_FreeGift.OnFreeGiftCloseButtonPressed", Game.e_gameState.GameOver_End);
				}
				Enter(g, "GameUI_GameOverEnd.OnPlayAgainButtonPressed", Game.e_gameState.StartScreen);
				// Registration happens at the third play-again and is not repeated at the fourth.
				Assert.Equal(game >= 3 ? 1 : 0, log.Count("Notifications: registered"));
			}
			Assert.True(CLsaveData.GetInstance().haveRegisteredForNotifications);
			// Exactly one notification is scheduled.
			LocalNotification reminder = Assert.Single(NotificationServices.scheduledLocalNotifications);
			Assert.Equal("Free gift", reminder.alertTitle);
			// The reminder fires about six hours after it was scheduled.
			Assert.InRange((reminder.fireDate - DateTime.Now).TotalHours, 5.9, 6.0);
		}
	}
}
