// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK.GameAnalytics, GA_Progression): prints each progression event.
using UnityEngine;

namespace GameAnalyticsSDK
{
	public class GA_Progression
	{
		/// <summary>
		/// Only Complete is defined; the GameAnalytics SDK also has Undefined, Start and Fail.
		/// </summary>
		public enum GAProgressionStatus
		{
			GAProgressionStatusComplete
		}
	}

	public static class GameAnalytics
	{
		public static void NewProgressionEvent(GA_Progression.GAProgressionStatus progressionStatus, string progression01, string progression02)
		{
			Debug.Log("[GameAnalytics] NewProgressionEvent " + progressionStatus + " " + progression01 + ":" + progression02);
		}

		public static void NewProgressionEvent(GA_Progression.GAProgressionStatus progressionStatus, string progression01, string progression02, int score)
		{
			Debug.Log("[GameAnalytics] NewProgressionEvent " + progressionStatus + " " + progression01 + ":" + progression02 + " score " + score);
		}
	}
}
