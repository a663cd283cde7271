// Stand-in for the Flurry analytics SDK (Analytics.Flurry, FlurryAndroid, FlurryIOS): prints each call.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Analytics
{
	public class Flurry
	{
		public static Flurry Instance { get; } = new Flurry();

		/// <summary>
		/// Both keys are ignored; Flurry starts its session with the key of the running platform.
		/// </summary>
		public void StartSession(string iosApiKey, string androidApiKey)
		{
			Debug.Log("[Flurry] StartSession");
		}

		public void LogEvent(string eventName)
		{
			Debug.Log("[Flurry] LogEvent " + eventName);
		}

		public void LogEvent(string eventName, Dictionary<string, string> parameters)
		{
			Debug.Log("[Flurry] LogEvent " + eventName + Format(parameters));
		}

		/// <summary>
		/// No start time is kept, so no duration is measured, unlike Flurry's timed events.
		/// </summary>
		public void BeginLogEvent(string eventName)
		{
			Debug.Log("[Flurry] BeginLogEvent " + eventName);
		}

		public void BeginLogEvent(string eventName, Dictionary<string, string> parameters)
		{
			Debug.Log("[Flurry] BeginLogEvent " + eventName + Format(parameters));
		}

		public void EndLogEvent(string eventName)
		{
			Debug.Log("[Flurry] EndLogEvent " + eventName);
		}

		public void EndLogEvent(string eventName, Dictionary<string, string> parameters)
		{
			Debug.Log("[Flurry] EndLogEvent " + eventName + Format(parameters));
		}

		private static string Format(Dictionary<string, string> parameters)
		{
			return " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}";
		}
	}

	public static class FlurryAndroid
	{
		public static void SetLogEnabled(bool enabled)
		{
			Debug.Log("[Flurry] SetLogEnabled " + enabled);
		}

		public static void SetVersionName(string versionName)
		{
			Debug.Log("[Flurry] SetVersionName " + versionName);
		}
	}

	public static class FlurryIOS
	{
		public static void SetDebugLogEnabled(bool enabled)
		{
			Debug.Log("[FlurryIOS] SetDebugLogEnabled " + enabled);
		}

		public static void SetAppVersion(string appVersion)
		{
			Debug.Log("[FlurryIOS] SetAppVersion " + appVersion);
		}
	}
}
