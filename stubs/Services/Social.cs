// Stand-in for Google Play Games sign-in and leaderboards, as games reach them through Unity's
// Social API (UnityEngine.Social, UnityEngine.SocialPlatforms) plus the plugin's sign-out
// (GooglePlayGames.PlayGamesPlatform). The player is a local one: signing in always succeeds and
// signing out works. A reported score is kept on this machine, in leaderboards.txt under
// Application.persistentDataPath, as a leaderboard keeps it (each player's best per board), and a
// later LoadScores returns it. Reporting and loading need a signed-in player, as with the real
// service.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }

		void Authenticate(Action<bool> callback);
	}

	public interface IScore
	{
		string userID { get; }
		long value { get; }
	}
}

namespace UnityEngine
{
	public static class Social
	{
		internal const string localPlayerID = "LocalPlayer";
		private const string fileName = "leaderboards.txt";

		private static LocalUser user = new LocalUser();

		public static ILocalUser localUser
		{
			get { return user; }
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			if (!user.authenticated)
			{
				Debug.Log("Leaderboard: score " + score + " not reported to " + board + ", no player signed in");
				callback(false);
				return;
			}

			List<Score> scores = readScores();
			Score kept = scores.Find(s => s.leaderboardID == board && s.userID == localPlayerID);
			if (kept == null)
			{
				scores.Add(new Score(board, localPlayerID, score));
			}
			else if (score > kept.value)
			{
				kept.value = score;
			}
			writeScores(scores);

			Debug.Log("Leaderboard: score " + score + " reported to " + board);
			callback(true);
		}

		public static void LoadScores(string leaderboardID, Action<IScore[]> callback)
		{
			if (!user.authenticated)
			{
				callback(new IScore[0]);
				return;
			}

			List<Score> scores = readScores();
			callback(scores.FindAll(s => s.leaderboardID == leaderboardID).ToArray());
		}

		private static string filePath()
		{
			return Path.Combine(Application.persistentDataPath, fileName);
		}

		// One score a line: leaderboard id, player id, value, separated by tabs.
		private static List<Score> readScores()
		{
			List<Score> scores = new List<Score>();
			string path = filePath();
			if (File.Exists(path))
			{
				foreach (string line in File.ReadAllLines(path))
				{
					string[] parts = line.Split('\t');
					if (parts.Length == 3)
					{
						scores.Add(new Score(parts[0], parts[1], long.Parse(parts[2], CultureInfo.InvariantCulture)));
					}
				}
			}
			return scores;
		}

		private static void writeScores(List<Score> scores)
		{
			List<string> lines = new List<string>();
			foreach (Score score in scores)
			{
				lines.Add(score.leaderboardID + "\t" + score.userID + "\t" + score.value.ToString(CultureInfo.InvariantCulture));
			}
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllLines(filePath(), lines);
		}

		internal static void SignOut()
		{
			user.authenticated = false;
		}

		internal static void Reset()
		{
			user = new LocalUser();
		}

		private class LocalUser : ILocalUser
		{
			public bool authenticated { get; set; }

			public void Authenticate(Action<bool> callback)
			{
				authenticated = true;
				Debug.Log("Sign-in: local player signed in");
				callback(true);
			}
		}

		private class Score : IScore
		{
			public string leaderboardID { get; private set; }
			public string userID { get; private set; }
			public long value { get; set; }

			public Score(string leaderboardID, string userID, long value)
			{
				this.leaderboardID = leaderboardID;
				this.userID = userID;
				this.value = value;
			}
		}
	}
}

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		private static readonly PlayGamesPlatform instance = new PlayGamesPlatform();

		public static PlayGamesPlatform Instance
		{
			get { return instance; }
		}

		public void SignOut()
		{
			UnityEngine.Social.SignOut();
			UnityEngine.Debug.Log("Sign-in: local player signed out");
		}
	}
}
