using UnityEngine;
using GooglePlayGames;

/// <summary>
/// Google Play Games Services ("GPGS") through Unity's Social API: the player's sign-in and
/// sign-out, and the leaderboard of game scores (distance travelled). The service keeps a score
/// only for a signed-in player.
/// </summary>
public class CLgameCenterManager : MonoBehaviour {

	public string leaderboardID_Google = "leaderboard_distance";

	public void StartAuthenticate_Google ()
	{
		Social.localUser.Authenticate (onAuthenticated_Google);
	}

	void onAuthenticated_Google (bool success)
	{
		Debug.Log ("GPGS sign-in " + (success ? "succeeded" : "failed"));
	}

	public void SignOut_Google ()
	{
		PlayGamesPlatform.Instance.SignOut ();
	}

	public bool IsAuthenticated_Google ()
	{
		return Social.localUser.authenticated;
	}

	public void PostScore (int score)
	{
		Social.ReportScore (score, leaderboardID_Google, onScorePosted);
	}

	void onScorePosted (bool success)
	{
		Debug.Log ("GPGS score post " + (success ? "succeeded" : "failed"));
	}
}
