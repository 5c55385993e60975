// Stand-in for the Chartboost SDK (ChartboostSDK): a rewarded video is always cached, and showing
// it plays it to the end at once: didCompleteRewardedVideo, then didDismissRewardedVideo and
// didCloseRewardedVideo, as after a real completed view.
using System;
using UnityEngine;

namespace ChartboostSDK
{
	public class CBLocation
	{
		public static readonly CBLocation Default = new CBLocation("Default");

		private readonly string name;

		private CBLocation(string name)
		{
			this.name = name;
		}

		public override string ToString()
		{
			return name;
		}
	}

	// Only named by the failure event, which the stand-in never raises.
	public enum CBImpressionError
	{
	}

	public static class Chartboost
	{
		public static event Action<CBLocation> didCloseRewardedVideo;
		public static event Action<CBLocation, int> didCompleteRewardedVideo;
		public static event Action<CBLocation> didDismissRewardedVideo;
		// Never raised: a video is always there.
#pragma warning disable 0414
		public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;
#pragma warning restore 0414

		public static void cacheRewardedVideo(CBLocation location)
		{
			Debug.Log("Chartboost: rewarded video cached at " + location);
		}

		public static bool hasRewardedVideo(CBLocation location)
		{
			return true;
		}

		public static void showRewardedVideo(CBLocation location)
		{
			Debug.Log("Chartboost: showed rewarded video at " + location + ", watched to the end");
			// No reward is set up on a dashboard here, so the reward amount is 0.
			if (didCompleteRewardedVideo != null)
			{
				didCompleteRewardedVideo(location, 0);
			}
			if (didDismissRewardedVideo != null)
			{
				didDismissRewardedVideo(location);
			}
			if (didCloseRewardedVideo != null)
			{
				didCloseRewardedVideo(location);
			}
		}

		internal static void Reset()
		{
			didCloseRewardedVideo = null;
			didCompleteRewardedVideo = null;
			didDismissRewardedVideo = null;
			didFailToLoadRewardedVideo = null;
		}
	}
}
