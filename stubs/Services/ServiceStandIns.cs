// Not outside code: the one place the host's EngineHost.Reset() returns the service stand-ins
// (Chartboost, billing, sign-in, notifications, SmartLocalization) to how a fresh launch finds them.
// Files kept on this machine (the leaderboard) stay.
namespace UnityEngine
{
	internal static class ServiceStandIns
	{
		internal static void Reset()
		{
			ChartboostSDK.Chartboost.Reset();
			Purchasing.StoreStandIn.Reset();
			Social.Reset();
			iOS.NotificationServices.Reset();
			SmartLocalization.LanguageManager.Reset();
		}
	}
}
