/*
 * Drives the pause, countdown, continue and game-over screens with typed commands. To reach a
 * score before crashing on purpose it steers by itself: crashPast reads the track's end and
 * direction each pass, plan searches a few pieces of ground ahead for the best path, and the first
 * move of that path is swiped. crashedPast50 gives a game waiting at the continue offer, and
 * reverseAndGo checks what follows a continue: the train backing up, the Go button and the run
 * going on. The static properties fetch Game and CLsaveData on each use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The in-game and game-over screens (pause, countdown, continue, end, dialogs) in the
// example's scene, driven by typed commands.
public class ScreenTests
{
	static Game game { get { return Game.GetInstance(); } }
	static CLsaveData save { get { return CLsaveData.GetInstance(); } }
	static GameUI_Game hud { get { return game.gameUI_game; } }

	/// <summary>
	/// Indexed by direction 0 to 3: up is +z, right +x, down -z, left -x, two units a piece. Down
	/// is never planned, so its key is empty.
	/// </summary>
	static readonly string[] keys = { "up", "right", "", "left" };	// by track direction
	static readonly int[] dx = { 0, 2, 0, -2 };
	static readonly int[] dz = { 2, 0, -2, 0 };

	// The first direction of the best path of `depth` pieces ahead (never down, never onto its
	// own track): the furthest z, then the fewest turns, then nearest the middle.
	static void plan(int x, int z, int d, int depth, HashSet<int> used, ref int[] best, int first, int turns)
	{
		// At the leaf the path is scored as (z, -turns, -|x|) and compared in that order; the
		// first move is kept in the last slot. A leaf at z 12 beats one at z 10 whatever its
		// turns; at equal z one turn beats two.
		if (depth == 0)
		{
			int[] v = { z, -turns, -Math.Abs(x), first };
			// The comparison is strict, so among equal paths the first found is kept, which
			// favours going straight.
			if (best == null || v[0] > best[0] || (v[0] == best[0] && (v[1] > best[1] || (v[1] == best[1] && v[2] > best[2]))))
			{
				best = v;
			}
			return;
		}
		// The current direction is tried first, then up, right and left; down is never tried.
		foreach (int m in new int[] { d, 0, 1, 3 })
		{
			int nx = x + dx[m], nz = z + dz[m];
			// A move may not reverse the direction, leave x between -10 and 10, go where the
			// ground forbids, or enter a cell this path already used.
			if ((m + 2) % 4 != d && nx >= -10 && nx <= 10 && game.groundList.CanMoveFromGroundPosToGroundPos(x, z, nx, nz) && used.Add(nx * 1000 + nz))
			{
				// The first move is fixed at the first step and handed down; a turn is counted
				// whenever the move differs from the current direction.
				plan(nx, nz, m, depth - 1, used, ref best, first < 0 ? m : first, turns + (m != d ? 1 : 0));
				// Freeing the cell lets sibling branches pass through it.
				used.Remove(nx * 1000 + nz);
			}
		}
	}

	// Steers round the obstacles (a swipe each frame) until the score reaches minScore, then turns
	// left into the edge of the ground and waits for the crash.
	static void crashPast(TestGame g, int minScore)
	{
		// At most 3000 passes; it stops as soon as the run ends or the distance reaches minScore.
		for (int i = 0; i < 3000 && g.State == Game.e_gameState.Playing && game.distanceTravelledThisGame < minScore; i++)
		{
			float x, z;
			int segment;
			game.trackList.GetTrackCoordsAndDirection(out x, out z, out segment);
			int d = game.trackList.GetTrackEndDirection();
			int[] best = null;
			// The position is rounded to whole ground coordinates and searched six pieces deep.
			plan(Mathf.RoundToInt(x), Mathf.RoundToInt(z), d, 6, new HashSet<int>(), ref best, -1, 0);
			// With no path found it swipes the current direction.
			g.Run(keys[best == null ? d : best[3]]);
		}
		// Turning left at the edge of the ground crashes the train.
		g.Run("left");
		Assert.True(g.FramesUntil(() => g.State != Game.e_gameState.Playing));
	}

	static TestGame crashedPast50()
	{
		TestGame g = ServiceTests.PastTutorial();
		g.Run("up");
		crashPast(g, 50);
		// A crash past a score of 50 brings the continue offer.
		Assert.Equal(Game.e_gameState.GameOver_Continue, g.State);
		return g;
	}

	// After a continue: the train backs up, Go shows instead of pause, and Go sets it forward again.
	static void reverseAndGo(TestGame g)
	{
		Assert.True(g.FramesUntil(() => g.State == Game.e_gameState.Playing));
		float crashedAt = game.train.GetFrontDistanceFromStart();
		Assert.True(g.FramesUntil(() => hud.goButton.activeSelf));
		Assert.Equal(Train.e_trainState.Reversing, game.train.trainState);
		// After a continue the train has backed up behind where it crashed.
		Assert.True(game.train.GetFrontDistanceFromStart() < crashedAt);
		Assert.False(hud.pauseButton.activeSelf);

		g.Run("press GameUI_Game.OnGoButtonPressed");
		Assert.True(g.FramesUntil(() => game.train.trainState == Train.e_trainState.Normal));
		float stoppedAt = game.train.GetFrontDistanceFromStart();
		g.Run("frames 30");
		Assert.True(game.train.GetFrontDistanceFromStart() > stoppedAt);
		Assert.Equal(Game.e_gameState.Playing, g.State);
		Assert.True(hud.pauseButton.activeSelf);
		Assert.False(hud.goButton.activeSelf);
	}

	[Fact]
	public void PauseHoldsTheRunAndResumeCountsDownBeforePlayingOn()
	{
		using (TestGame g = ServiceTests.PastTutorial())
		{
			g.Run("up");
			Assert.True(g.FramesUntil(() => game.train.GetFrontZ() > 1f));
			float at = game.train.GetFrontDistanceFromStart();
			string screen = g.Run("press GameUI_Game.OnPauseButtonPressed", "frames 60", "screen");
			Assert.StartsWith("state: Paused\n", screen);
			Assert.Contains("pauseButtonText: Resume\n[Pause]\n  versionText: ", screen);
			// Paused for 60 frames, the train has not moved.
			Assert.Equal(at, game.train.GetFrontDistanceFromStart());

			screen = g.Run("press GameUI_Pause.OnResumeButtonPressed", "screen");
			// Resume counts down first: 3 at once and 1 after 60 frames, about 30 frames a count.
			Assert.Contains("[AboutToContinue]\n  countdownText: 3\n", screen);
			Assert.DoesNotContain("[Pause]", screen);
			Assert.Contains("countdownText: 1\n", g.Run("frames 60", "screen"));
			Assert.Equal(at, game.train.GetFrontDistanceFromStart());
			screen = g.Run("frames 30", "screen");
			Assert.StartsWith("state: Playing\n", screen);
			Assert.DoesNotContain("[AboutToContinue]", screen);
			g.Run("frames 10");
			Assert.True(game.train.GetFrontDistanceFromStart() > at);

			// The back button pauses too, and resumes.
			g.Run("back");
			Assert.Equal(Game.e_gameState.Paused, g.State);
			g.Run("back");
			Assert.Equal(Game.e_gameState.AboutToContinue, g.State);
		}
	}

	[Fact]
	public void AContinueForCoinsTakesTheCostAndWithTooFewOpensTheCoinStoreInstead()
	{
		using (TestGame g = crashedPast50())
		{
			int money = save.money;
			Assert.True(money < 25);
			Assert.Contains("continueCoinsButtonText: Continue for $25\n", g.Run("screen"));
			string screen = g.Run("press GameUI_GameOverContinue.OnContinueCoinsButtonPressed", "frames 15", "screen");
			// The shortfall is 25 minus the coins held: with $7 the text reads "You need $18
			// more".
			Assert.Contains("missingCoinsText: You need $" + (25 - money) + " more\n", screen);
			Assert.Equal(money, save.money);
			Assert.Equal(Game.e_gameState.GameOver_Continue, g.State);

			save.AddMoney(30, false, false);
			g.Run("press GameUI_CoinStore.OnCoinStoreCloseButtonPressed", "press GameUI_GameOverContinue.OnContinueCoinsButtonPressed");
			// 30 added, 25 spent: $5 above what was held.
			Assert.Equal(money + 5, save.money);
			Assert.Equal(1, game.numContinuesThisGame);
			reverseAndGo(g);
		}
	}

	[Fact]
	public void AContinueByAdTakesNoCoinsAndTheCostTableEndsTheOffers()
	{
		using (ServiceTests.Log log = new ServiceTests.Log())
		using (TestGame g = crashedPast50())
		{
			save.AddMoney(500, false, false);
			// The continue price rises 25, 50, 100 across one game; an ad continue is offered
			// alongside it each time.
			foreach (int cost in new int[] { 25, 50, 100 })
			{
				Assert.Contains("[continueCoinsButton]\n  continueCoinsButtonText: Continue for $" + cost + "\n  [continueAdButton]\n  continueAdButtonText: Watch an ad to continue\n", g.Run("screen"));
				int money = save.money;
				g.Run("press GameUI_GameOverContinue.OnContinueAdButtonPressed");
				Assert.Equal(money, save.money);
				reverseAndGo(g);
				// A minimum of 0 turns left at once and crashes again.
				crashPast(g, 0);
			}
			Assert.Equal(Game.e_gameState.GameOver_End, g.State);
			Assert.Equal(3, game.numContinuesThisGame);
			Assert.Equal(3, log.Count("Ads: showed placement continue, watched to the end"));
			// After three continues no more are offered.
			Assert.DoesNotContain("[GameOverContinue]", g.Run("screen"));
		}
	}

	[Fact]
	public void DecliningShowsTheResultsAndPlayAgainStartsARunThatEndsWithoutAnOfferUnderTheMinimumScore()
	{
		using (TestGame g = crashedPast50())
		{
			int score = game.distanceTravelledThisGame;
			g.Run("press GameUI_GameOverContinue.OnNoThanksButtonPressed");
			Assert.True(g.FramesUntil(() => g.State == Game.e_gameState.GameOver_End));
			string screen = g.Run("screen");
			// This is the first game, so the best equals the score.
			Assert.Contains("[GameOverEnd]\n  scoreText: Distance: " + score + "\n  bestText: Best: " + score + "\n  coinsText: Coins: " + game.moneyCollectedThisGame
				+ "\n  passengersText: Passengers dropped off: " + game.passengersDroppedOffThisGame + "\n", screen);
			Assert.DoesNotContain("[GameOverContinue]", screen);
			Assert.Equal(score, save.bestScore);
			Assert.Equal(1, save.totalGamesPlayed);

			g.Run("press GameUI_GameOverEnd.OnPlayAgainButtonPressed");
			// The swipe is sent only once the start screen has been up over a second.
			Assert.True(g.FramesUntil(() => g.State == Game.e_gameState.StartScreen && game.gameStateAge > 1f));
			g.Run("up");
			Assert.Equal(Game.e_gameState.Playing, g.State);
			Assert.Equal(0, game.distanceTravelledThisGame);
			Assert.True(g.FramesUntil(() => game.train.GetFrontZ() > 1f));
			crashPast(g, 0);
			Assert.Equal(Game.e_gameState.GameOver_End, g.State);
			// Under a score of 50 the crash goes straight to the end screen.
			Assert.True(game.distanceTravelledThisGame < 50);
			Assert.Contains("bestText: Best: " + score + "\n", g.Run("screen"));
			Assert.Equal(2, save.totalGamesPlayed);
		}
	}

	[Fact]
	public void BackClosesADialogFirstButNotATutorialDialogStillBeingTyped()
	{
		using (TestGame g = new TestGame())
		{
			g.Run("up");
			Assert.True(g.FramesUntil(() => game.gameUI_dialogManager.IsDialogVisible()));
			CLdialog dialog = UnityEngine.Object.FindObjectOfType<CLdialog>();
			g.Run("frames 20", "back", "frames 1");
			// While the tutorial text is still typing, back leaves the dialog up and its button
			// hidden.
			Assert.True(dialog != null && !dialog.button1.gameObject.activeSelf);
			Assert.Equal(Game.e_gameState.Playing, g.State);

			Assert.True(g.FramesUntil(() => dialog.CanDismiss()));
			g.Run("back", "frames 1");
			// Once it can be dismissed, back closes it and the dialog object is destroyed.
			Assert.True(dialog == null);
			Assert.Equal(Game.e_gameState.Playing, g.State);
			g.Run("back");
			// With no dialog left, back pauses.
			Assert.Equal(Game.e_gameState.Paused, g.State);
		}
	}

	[Fact]
	public void AGameThatUnlocksAGroundEndsWithTheUnlockDialogAloneAndTheRatingDialogAfterIt()
	{
		using (TestGame g = crashedPast50())
		{
			// Four earlier games: the drop-offs that unlock Ice, and enough play to be asked for a rating.
			for (int i = 0; i < 4; i++)
			{
				// Integer division rounds down, so the +1 keeps four games at or above the
				// requirement: with 10 required, 4 × 3 = 12.
				save.RecordEndResult(125, 0, SceneBuilder.IcePassengersRequired / 4 + 1, 0);
			}
			g.Run("press GameUI_GameOverContinue.OnNoThanksButtonPressed");
			Assert.True(g.FramesUntil(() => g.State == Game.e_gameState.GameOver_End));
			string screen = g.Run("frames 60", "screen");
			Assert.Contains("[Dialog]\n  bodyText: New ground unlocked: Ice!\n", screen);
			// The rating dialog waits until the unlock dialog is closed.
			Assert.DoesNotContain("Enjoying the game?", screen);
			Assert.Contains("bodyText: Enjoying the game? Please take a moment to rate it!\n", g.Run("press CLdialog.OnButton1Pressed", "frames 1", "screen"));
		}
	}
}
