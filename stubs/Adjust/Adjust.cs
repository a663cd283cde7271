// Stand-in for the Adjust SDK (com.adjust.sdk.Adjust, AdjustConfig, AdjustEvent, AdjustAttribution): prints the start and each tracked event;
// the install's attribution comes from the settings ADJUST_NETWORK (default "Organic") and ADJUST_CLICK_LABEL (the tracker link's label; default none).
using System;
using System.Globalization;
using UnityEngine;

namespace com.adjust.sdk
{
	public enum AdjustEnvironment
	{
		Sandbox,
		Production
	}

	public class AdjustAttribution
	{
		public string network { get; set; }
		public string clickLabel { get; set; }
	}

	public class AdjustConfig
	{
		internal readonly string appToken;
		internal readonly AdjustEnvironment environment;
		internal Action<AdjustAttribution> attributionChanged;

		public AdjustConfig(string appToken, AdjustEnvironment environment)
		{
			this.appToken = appToken;
			this.environment = environment;
		}

		public void setAttributionChangedDelegate(Action<AdjustAttribution> attributionChangedDelegate)
		{
			attributionChanged = attributionChangedDelegate;
		}
	}

	public class AdjustEvent
	{
		internal readonly string eventToken;
		internal string revenue;
		internal string transactionId;

		public AdjustEvent(string eventToken)
		{
			this.eventToken = eventToken;
		}

		public void setRevenue(double amount, string currency)
		{
			revenue = amount.ToString(CultureInfo.InvariantCulture) + " " + currency;
		}

		public void setTransactionId(string transactionId)
		{
			this.transactionId = transactionId;
		}

		public void setReceipt(string receipt, string transactionId)
		{
			this.transactionId = transactionId;
		}
	}

	/// <summary>
	/// Start attributes the install to the network and click label that the settings ADJUST_NETWORK and ADJUST_CLICK_LABEL name
	/// (no tracker link: "Organic" without a click label).
	/// </summary>
	public static class Adjust
	{
		public static void start(AdjustConfig adjustConfig)
		{
			AdjustAttribution attribution = new AdjustAttribution
			{
				network = Environment.GetEnvironmentVariable("ADJUST_NETWORK") ?? "Organic",
				clickLabel = Environment.GetEnvironmentVariable("ADJUST_CLICK_LABEL")
			};
			Debug.Log("[Adjust] start " + adjustConfig.appToken + " " + adjustConfig.environment + ": attribution " + attribution.network
				+ (attribution.clickLabel == null ? string.Empty : " label " + attribution.clickLabel));
			if (adjustConfig.attributionChanged != null)
			{
				adjustConfig.attributionChanged(attribution);
			}
		}

		public static void trackEvent(AdjustEvent adjustEvent)
		{
			Debug.Log("[Adjust] trackEvent " + adjustEvent.eventToken
				+ (adjustEvent.revenue == null ? string.Empty : " revenue " + adjustEvent.revenue)
				+ (adjustEvent.transactionId == null ? string.Empty : " transaction " + adjustEvent.transactionId));
		}
	}
}
