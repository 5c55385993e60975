using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

/// <summary>
/// Score markers across the track: one at the player's best score and one at each leaderboard
/// score (or at made-up test scores), placed at world z = score * 2 above the ground's safe height,
/// under Game.ui_3d. Game adds them for each new ground piece's stretch of scores; a marker goes
/// once the player's score passes it.
/// </summary>
public class GameUI3D : MonoBehaviour
{
	// Scene: the marker, with a Text (in its children) for its label.
	public GameObject prefab_scoreMarker;

	Dictionary<int, GameObject> markers = new Dictionary<int, GameObject>();
	List<IScore> leaderboardScores = new List<IScore>();

	/// <summary>
	/// Removes every marker and fetches the leaderboard's scores for the next game.
	/// </summary>
	public void ClearAllScores()
	{
		foreach(GameObject marker in markers.Values)
		{
			Object.Destroy(marker);
		}
		markers.Clear();

		Social.LoadScores(GetComponent<CLgameCenterManager>().leaderboardID_Google, onScoresLoaded);
	}

	void onScoresLoaded(IScore[] scores)
	{
		leaderboardScores.Clear();
		leaderboardScores.AddRange(scores);
	}

	/// <summary>
	/// Markers for the best score and the leaderboard's scores from fromScore to toScore.
	/// </summary>
	public void AddFriendsScores(int fromScore, int toScore)
	{
		addBestScore(fromScore, toScore);
		foreach(IScore score in leaderboardScores)
		{
			if(score.value >= fromScore && score.value <= toScore)
			{
				addMarker((int)score.value, score.userID + "\n" + CLutil.FormatInteger((int)score.value));
			}
		}
	}

	/// <summary>
	/// Markers for the best score and made-up scores (about one every 10) from fromScore to toScore.
	/// </summary>
	public void AddTestScores(int fromScore, int toScore)
	{
		addBestScore(fromScore, toScore);
		for(int score = fromScore; score <= toScore; score++)
		{
			if(Random.value < 0.1f)
			{
				addMarker(score, "Test " + score + "\n" + CLutil.FormatInteger(score));
			}
		}
	}

	/// <summary>
	/// The markers the score has just passed go.
	/// </summary>
	public void HandleCurrentScoreIncrease(int oldScore, int newScore)
	{
		for(int score = oldScore + 1; score <= newScore; score++)
		{
			GameObject marker;
			if(markers.TryGetValue(score, out marker))
			{
				Object.Destroy(marker);
				markers.Remove(score);
			}
		}
	}

	void addBestScore(int fromScore, int toScore)
	{
		int bestScore = CLsaveData.GetInstance().bestScore;
		if(bestScore > 0 && bestScore >= fromScore && bestScore <= toScore)
		{
			addMarker(bestScore, CLutil.FormatInteger(bestScore));
		}
	}

	// One marker per score: the first one added there keeps it.
	void addMarker(int score, string label)
	{
		if(markers.ContainsKey(score))
		{
			return;
		}
		float z = score * 2f;
		Vector3 pos = new Vector3(0f, Game.GetInstance().groundList.GetMinSafeHeightAtZ(z), z);
		GameObject marker = Object.Instantiate(prefab_scoreMarker, pos, Quaternion.identity);
		marker.transform.SetParent(Game.GetInstance().ui_3d.transform, true);
		marker.GetComponentInChildren<Text>().text = label;
		markers.Add(score, marker);
	}
}
