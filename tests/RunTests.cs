using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using D = Game.e_direction;
using S = Game.e_gameState;

// The run (TrackList, TrackLocators, Train) in the example's scene: steering, score,
// ground ahead, the buffer, crashes and the reverse after a continue. Seeds fix the ground.
public class RunTests
{
	static Game game { get { return Game.GetInstance(); } }
	static TrackList track { get { return Game.GetInstance().trackList; } }
	static Train train { get { return Game.GetInstance().train; } }

	// A normal run on Alpine (a fresh save would start the tutorial), chosen on the ground types
	// screen, then `up` on the start screen.
	static TestGame startRun(int seed, System.Action beforeRun = null)
	{
		TestGame g = new TestGame(TestGame.ToStartScreen, seed);
		g.RestartAfterGames(3);
		if (beforeRun != null)
		{
			beforeRun();
		}
		g.Run("press GameUI_StartScreen.OnGroundTypesButtonPressed", "frames 20", "press GroundTypePanel[1].OnSelectOrBuyButtonPressed");
		Assert.True(g.FramesUntil(() => g.State == S.StartScreen && game.gameStateAge > 1f));
		Assert.False(game.isTutorial);
		g.Run("up");
		Assert.Equal(S.Playing, g.State);
		return g;
	}

	static void steer(TestGame g, string command, D direction)
	{
		g.Run(command);
		Assert.True(g.FramesUntil(() => game.currentDirection == direction, 100), command);
	}

	static Vector3 trackEnd()
	{
		Vector3 pos;
		float rot;
		track.GetTrackEndPositionAndRotation(out pos, out rot);
		return pos;
	}

	static int shownDistance(TestGame g)
	{
		return int.Parse(Regex.Match(g.Run("screen"), @"distanceText: (\d+)\n").Groups[1].Value);
	}

	// Runs until the buffer stands still half a unit past the track end (the next cell is refused).
	static float waitForBlockedBuffer(TestGame g)
	{
		Assert.True(g.FramesUntil(() => track.GetBufferDistancePastEnd() >= 0.5f, 1500));
		float buffer = track.GetBufferDistance();
		float front = train.GetFrontDistanceFromStart();
		g.Run("frames 15");
		Assert.Equal(buffer, track.GetBufferDistance());
		Assert.True(train.GetFrontDistanceFromStart() > front);
		return buffer;
	}

	[Fact]
	public void ARunIsSteeredScoredAndEndsWhenTheTrainRunsIntoTheStoppedBuffer()
	{
		using (TestGame g = startRun(1))
		{
			g.Run("frames 150");
			int distance = shownDistance(g);
			Assert.True(distance > 0);

			// Each turn is laid as steered, and the train follows the track through them.
			steer(g, "left", D.Left);
			steer(g, "down", D.Down);
			steer(g, "left", D.Left);
			steer(g, "up", D.Up);
			Vector3 end = trackEnd();
			Assert.Equal(-4f, end.x);
			Assert.True(g.FramesUntil(() => train.GetFrontPos().x < -3.99f && train.GetFrontZ() > end.z));

			// New ground is laid ahead, then ground of another type.
			float groundAhead = game.groundList.GetNextGroundPos().z;
			Assert.True(g.FramesUntil(() => g.host.Screen().Contains("ground: Desert\n")));
			Assert.True(game.groundList.GetNextGroundPos().z > groundAhead);
			Assert.True(shownDistance(g) > distance);

			// A river ahead: the buffer stops, the train runs into it and the game is over.
			float buffer = waitForBlockedBuffer(g);
			Assert.True(g.FramesUntil(() => g.State != S.Playing));
			Assert.Equal(S.GameOver_End, g.State);
			Assert.Equal(Train.e_trainState.Crashed, train.trainState);
			Assert.Equal(buffer, train.GetFrontDistanceFromStart());
			distance = game.distanceTravelledThisGame;
			Assert.Contains("best: " + distance + " ", g.Run("frames 30", "screen"));

			g.Restart();
			Assert.Equal(distance, CLsaveData.GetInstance().bestScore);
		}
	}

	// Desert, the next type on seed 1, can't be had: its bundle is missing, has no asset named after
	// it, or its main asset has no GroundTypeData. The loader releases and drops it, and the run goes
	// on on Alpine.
	[Theory]
	[InlineData("groundtype_missing", null)]
	[InlineData("groundtype_broken", "other")]
	[InlineData("groundtype_broken", "groundtype_broken")]
	public void AGroundTypeThatCannotBeLoadedIsDroppedAndTheRunGoesOn(string bundle, string mainAsset)
	{
		GameObject loaded = null;
		using (TestGame g = startRun(1, () =>
		{
			AssetBundle.Register("groundtype_broken", () => new Object[] { loaded = new GameObject(mainAsset) });
			game.groundData.groundTypes[SceneBuilder.GroundDesert].assetBundleName = bundle;
		}))
		{
			Assert.True(g.FramesUntil(() => game.nextGroundTypeNum == SceneBuilder.GroundDesert));
			g.Run("frames 30");
			Assert.True(game.groundList.IsLoadingComplete());
			Assert.False(game.groundList.IsGroundTypeLoaded(SceneBuilder.GroundDesert));
			// A bundle that was loaded is unloaded with its assets.
			Assert.True(loaded == null);
			string screen = g.Run("frames 300", "screen");
			Assert.Equal(S.Playing, g.State);
			Assert.Contains("ground: Alpine\n", screen);
		}
	}

	[Fact]
	public void TurnsBackOrIntoBlockedCellsAreRefusedAndADeadEndStopsTheBufferUntilATurnLeadsOut()
	{
		using (TestGame g = startRun(1))
		{
			g.Run("frames 150");
			// Down while heading up: refused, the track goes on straight.
			int segments = track.GetNumTrackSegments();
			g.Run("down", "frames 60");
			Assert.Equal(D.Up, game.currentDirection);
			Assert.Equal(0, track.GetTrackEndDirection());
			Assert.True(track.GetNumTrackSegments() > segments + 2);
			Assert.Equal(0f, trackEnd().x);

			// Left to the edge of the ground: the buffer waits there.
			steer(g, "left", D.Left);
			waitForBlockedBuffer(g);
			Assert.Equal(-9f, trackEnd().x);
			// Up leads out of the dead end.
			steer(g, "up", D.Up);
			Assert.True(g.FramesUntil(() => track.GetBufferDistancePastEnd() < 0f));

			// Left into the edge is refused; the track goes on up to a fence, where the buffer waits.
			g.Run("left");
			float fenceBuffer = waitForBlockedBuffer(g);
			Assert.Equal(D.Up, game.currentDirection);
			Assert.Equal(new Vector3(-10f, 0f, 58f), trackEnd());

			steer(g, "right", D.Right);
			Assert.True(g.FramesUntil(() => track.GetBufferDistance() > fenceBuffer + 2f));
			Assert.Equal(S.Playing, g.State);
		}
	}

	[Fact]
	public void ALoopCrossingItsOwnTrainHoldsTheBufferAndTheTrainRunsIntoIt()
	{
		using (TestGame g = startRun(1))
		{
			g.Run("frames 270");
			steer(g, "right", D.Right);
			steer(g, "down", D.Down);
			steer(g, "left", D.Left);
			// Heading for the train's own track, the lookahead warns of the crash.
			Assert.True(g.FramesUntil(() => train.GetBubbleType() == Train.e_bubbleType.AboutToCrash));
			Assert.True(g.FramesUntil(() => g.State != S.Playing));
			Assert.Equal(S.GameOver_End, g.State);
			Assert.Equal(Train.e_trainState.Crashed, train.trainState);
			// The buffer stopped at the crossing, short of the track end: the train hit it there.
			Assert.True(track.GetBufferDistancePastEnd() < 0f);
			Assert.True(train.GetFrontDistanceFromStart() < track.GetBufferDistance());
			Assert.Equal(Train.e_bubbleType.Crashed, train.GetBubbleType());
		}
	}

	[Fact]
	public void ACrashInANormalGameWritesTheScreenshotWithTheScore()
	{
		using (TestGame g = startRun(1))
		{
			string shot = Path.Combine(g.folder, "screenshot.png");
			Assert.False(File.Exists(shot));
			Assert.True(g.FramesUntil(() => g.State != S.Playing));
			Assert.True(File.Exists(shot));
			Assert.Equal("I took my train " + game.distanceTravelledThisGame + " along the line!", game.screenShotScoreText.text);
		}
	}

	[Fact]
	public void InTheFirstGameSinceTheStartTheLookaheadWarnsOfTheTrainsOwnTrack()
	{
		// No level load before it: the lookahead's contact with the buffer at the start ends after
		// the train's reset has zeroed the count.
		using (TestGame g = ServiceTests.PastTutorial())
		{
			g.Run("up", "frames 270");
			steer(g, "right", D.Right);
			steer(g, "down", D.Down);
			steer(g, "left", D.Left);
			Assert.True(g.FramesUntil(() => train.GetBubbleType() == Train.e_bubbleType.AboutToCrash || g.State != S.Playing));
			Assert.Equal(Train.e_bubbleType.AboutToCrash, train.GetBubbleType());
		}
	}

	[Fact]
	public void AfterAContinueTheTrainReversesUntilGoAndTheRunGoesOn()
	{
		using (TestGame g = startRun(2))
		{
			// Right to x 4, then up over a bridge: its fixed track is joined after the laid track.
			g.Run("frames 150");
			steer(g, "right", D.Right);
			Assert.True(g.FramesUntil(() => trackEnd().x > 2f));
			steer(g, "up", D.Up);
			Assert.Equal(4f, trackEnd().x);
			Assert.True(g.FramesUntil(() => track.IsFixedTrack(track.GetNumTrackSegments() - 1)));
			Assert.True(g.FramesUntil(() => !track.IsFixedTrack(track.GetNumTrackSegments() - 1)));

			Assert.True(g.FramesUntil(() => g.State != S.Playing));
			Assert.Equal(S.GameOver_Continue, g.State);
			Assert.True(game.distanceTravelledThisGame >= game.continueMinScore);
			float crashedAt = train.GetFrontDistanceFromStart();
			float endDistance = track.GetTrackEndDistance();
			Assert.Contains("[GameOverContinue]", g.Run("frames 30", "screen"));

			g.Run("press GameUI_GameOverContinue.OnContinueAdButtonPressed");
			Assert.True(g.FramesUntil(() => g.State == S.Playing));
			Assert.Equal(1, game.numContinuesThisGame);
			Assert.Equal(Train.e_trainState.StartingToReverse, train.trainState);
			Assert.True(g.FramesUntil(() => train.trainState == Train.e_trainState.Reversing));

			// Once the train is back 8 units, Go is offered and the buffer follows the train back,
			// taking the track ahead with it.
			Assert.True(g.FramesUntil(() => g.host.Screen().Contains("[goButton]")));
			Assert.True(train.GetFrontDistanceFromStart() <= crashedAt - game.reverseMinDistance);
			Assert.True(g.FramesUntil(() => track.GetTrackEndDistance() < endDistance));
			Assert.True(track.GetBufferDistance() < endDistance);
			g.Run("press GameUI_Game.OnGoButtonPressed");
			Assert.Equal(Train.e_trainState.StoppingReversing, train.trainState);
			Assert.True(g.FramesUntil(() => train.trainState == Train.e_trainState.Normal));
			string screen = g.Run("screen");
			Assert.Contains("[pauseButton]", screen);
			Assert.DoesNotContain("[goButton]", screen);

			// The train goes forward again and the track can be steered round the blocked cell.
			float front = train.GetFrontDistanceFromStart();
			steer(g, "left", D.Left);
			Assert.True(g.FramesUntil(() => train.GetFrontDistanceFromStart() > front + 4f));
			Assert.Equal(S.Playing, g.State);
		}
	}

	[Fact]
	public void TheRiverWaitsForTheBargeWhichCarriesTheTrackAcrossWithItsSounds()
	{
		using (ServiceTests.Log log = new ServiceTests.Log())
		using (TestGame g = startRun(14))
		{
			Assert.True(g.FramesUntil(() => Object.FindObjectOfType<Barge>() != null));
			Barge barge = Object.FindObjectOfType<Barge>();
			float riverZ = barge.transform.position.z;
			Assert.True(g.FramesUntil(() => track.GetTrackEndZ() >= riverZ - 2f));
			Assert.NotEqual(0f, barge.transform.position.x);

			// The first barge comes to the track's column, opens and the train goes over on it.
			Assert.True(g.FramesUntil(() => train.GetFrontZ() > riverZ + 1f));
			Assert.Equal(0f, barge.transform.position.x, 1);
			Assert.True(barge.GetComponent<Animator>().GetBool("open"));
			Assert.Equal(S.Playing, g.State);
			Assert.Equal(1, log.Count("Sound: barge_arrive"));
			Assert.Equal(1, log.Count("Sound: barge_gate_open"));
			Assert.True(log.Count("Sound: river_splash") > 0);
		}
	}
}
