// Stand-in for Unity Ads (UnityEngine.Advertisements, the Ads SDK 3.x shape the game calls): every
// placement is ready, and a shown ad reports at once, through the callback, that it was watched to
// the end.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		public static bool IsReady(string placementId)
		{
			return true;
		}

		public static void Show(string placementId, ShowOptions showOptions)
		{
			Debug.Log("Ads: showed placement " + placementId + ", watched to the end");
			if (showOptions != null && showOptions.resultCallback != null)
			{
				showOptions.resultCallback(ShowResult.Finished);
			}
		}
	}
}
