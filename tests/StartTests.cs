/*
 * Drives a TestGame through its host with text commands such as frames, screen, tap, drag, up,
 * back and press, then checks the game state, the loaded ground, the saved performance settings
 * and which buttons a press can reach. framesToStartScreen advances single frames until the start
 * screen shows, and the restart test compares its counts. Each test disposes its game through a
 * using block.
 */
using System.IO;
using UnityEngine;
using Xunit;

// The start (GameManager and the example host).
public class StartTests
{
	/// <summary>
	/// Returns how many frames passed, stopping at 300, so a result of 300 means the start screen
	/// never came and callers test for less than that.
	/// </summary>
	static int framesToStartScreen(TestGame g)
	{
		int frames = 0;
		while (g.State != Game.e_gameState.StartScreen && frames < 300)
		{
			g.host.Frames(1);
			frames++;
		}
		return frames;
	}

	[Fact]
	public void FirstStartLoadsTheLevelChecksPerformanceAndShowsTheStartScreen()
	{
		using (TestGame g = new TestGame(0))
		{
			Assert.Contains("state: Loading\n", g.Run("frames 1", "screen"));
			Assert.False(Game.GetInstance().groundList.IsGroundTypeLoaded(SceneBuilder.GroundAlpine));

			Assert.True(framesToStartScreen(g) < 300);
			Assert.True(Game.GetInstance().groundList.IsGroundTypeLoaded(SceneBuilder.GroundAlpine));
			Assert.NotEmpty(Object.FindObjectsOfType<Ground>());
			// On the first start the performance check settles on 30 fps and stores it in the save
			// data, the target frame rate and the prefs file.
			Assert.Equal(30, CLsaveData.GetInstance().perfSettingsFrameRate);
			Assert.Equal(30, Application.targetFrameRate);
			Assert.Matches(@"perfSettingsFrameRate\b.*\b30\b", File.ReadAllText(Path.Combine(g.folder, "playerprefs.txt")));

			string screen = g.Run("frames 100", "screen");
			Assert.StartsWith("state: StartScreen\n", screen);
			Assert.Contains("[StartScreen]\n  title: Train Game\n", screen);
			Assert.DoesNotContain("[Loading]", screen);
		}
	}

	[Fact]
	public void StartedAgainTheSavedPerformanceSettingsAreUsedWithoutTheCheck()
	{
		using (TestGame g = new TestGame(0))
		{
			int firstStart = framesToStartScreen(g);
			// As on a device that measured 60 fps: a new check here would measure 30.
			CLsaveData.GetInstance().SetPerfSettings(60, false, 1, false);
			CLsaveData.GetInstance().Save();

			g.Restart(0);
			// With 60 fps already saved the check is skipped, so the start screen must come at
			// least 15 frames sooner than on the first start.
			Assert.True(framesToStartScreen(g) < firstStart - 15);
			Assert.Equal(60, Application.targetFrameRate);
			Assert.Equal(60, CLsaveData.GetInstance().perfSettingsFrameRate);
		}
	}

	[Fact]
	public void ArrowKeyOrSwipeUpStartsARunButATapDoesNot()
	{
		using (TestGame g = new TestGame())
		{
			g.Run("tap", "drag 540 1200 540 800");	// a tap and a swipe down
			Assert.Equal(Game.e_gameState.StartScreen, g.State);
			// After the tap and swipe down left the state unchanged, the up arrow alone must start
			// the run.
			g.Run("up");
			Assert.Equal(Game.e_gameState.Playing, g.State);

			g.Restart();
			g.Run("drag 540 800 540 1200");		// screen y grows upwards
			Assert.Equal(Game.e_gameState.Playing, g.State);
		}
	}

	[Fact]
	public void BackOnTheStartScreenQuits()
	{
		using (TestGame g = new TestGame())
		{
			Assert.False(EngineHost.quitRequested);
			g.Run("back");
			Assert.True(EngineHost.quitRequested);
		}
	}

	[Fact]
	public void PressReachesOnlyTheButtonsThatAShownScreenOffers()
	{
		using (TestGame g = new TestGame())
		{
			// Not a button handler, a hidden screen's button, a button not shown yet: errors that
			// change nothing.
			Assert.StartsWith("error:", g.host.Run("press Game.HandleGameOver"));
			Assert.StartsWith("error:", g.host.Run("press GameUI_Settings.OnMuteButtonPressed"));
			Assert.StartsWith("error:", g.host.Run("press GameUI_StartScreen.OnTrainScreenButtonPressed"));
			Assert.Equal(0, CLsaveData.GetInstance().totalGamesPlayed);
			Assert.True(CLsaveData.GetInstance().soundEnabled);
			Assert.Equal(Game.e_gameState.StartScreen, g.State);

			// The train button shows from the third game on.
			Assert.DoesNotContain("[trainScreenButton]", g.Run("screen"));
			// Three finished games bring the played count to the point where the train button is
			// offered.
			g.RestartAfterGames(3);
			Assert.Contains("[trainScreenButton]", g.Run("screen"));
		}
	}
}
