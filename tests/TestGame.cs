using System;
using System.IO;
using Xunit;

// The engine stand-in is static: one game at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game started as the example starts it, in a temporary save folder (deleted on Dispose).
/// Restart() quits and starts again with the same folder.
/// </summary>
public sealed class TestGame : IDisposable
{
	public const int ToStartScreen = 150;	// frames from the start to a settled start screen

	public readonly string folder = Path.Combine(Path.GetTempPath(), "traingame-test-" + Guid.NewGuid().ToString("N"));
	public readonly int seed;
	public Host host { get; private set; }

	public TestGame(int frames = ToStartScreen, int seed = 1)
	{
		this.seed = seed;
		Restart(frames);
	}

	public void Restart(int frames = ToStartScreen)
	{
		host = Host.Start(folder, seed);
		host.Frames(frames);
	}

	/// <summary>
	/// Starts again as after `games` games played: from 3 the start screen shows the ground types and
	/// train buttons.
	/// </summary>
	public void RestartAfterGames(int games)
	{
		UnityEngine.PlayerPrefs.SetInt("totalGamesPlayed", games);
		UnityEngine.PlayerPrefs.Save();
		Restart();
	}

	/// <summary>
	/// Runs typed commands and returns what they printed; a command that reports an error fails the test.
	/// </summary>
	public string Run(params string[] commands)
	{
		string all = "";
		foreach (string command in commands)
		{
			string output = host.Run(command);
			Assert.False(output.StartsWith("error:"), command + ": " + output);
			all += output;
		}
		return all;
	}

	public Game.e_gameState State { get { return Game.GetInstance().gameState; } }

	/// <summary>
	/// Runs frames until the condition holds (true) or maxFrames have run (false).
	/// </summary>
	public bool FramesUntil(Func<bool> condition, int maxFrames = 3000)
	{
		for (int i = 0; i < maxFrames && !condition(); i++)
		{
			host.Frames(1);
		}
		return condition();
	}

	public void Dispose()
	{
		try { Directory.Delete(folder, true); } catch (IOException) { }
	}
}
