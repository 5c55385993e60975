// Stand-in for Unity Analytics (UnityEngine.Analytics, the legacy CustomEvent API): each custom
// event is written to the log (Debug.Log, standard error) with its parameters, and reported sent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult
	{
		Ok
	}

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			StringBuilder line = new StringBuilder("Analytics: " + customEventName);
			if (eventData != null)
			{
				foreach (KeyValuePair<string, object> parameter in eventData)
				{
					line.Append(" | " + parameter.Key + "=" + Convert.ToString(parameter.Value, CultureInfo.InvariantCulture));
				}
			}
			Debug.Log(line.ToString());
			return AnalyticsResult.Ok;
		}
	}
}
