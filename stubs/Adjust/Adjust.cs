// Stand-in for the Adjust SDK (com.adjust.sdk.Adjust, AdjustConfig, AdjustEvent, AdjustAttribution): prints the start and each tracked event;
// no tracker link led to this install, so its attribution is the organic one.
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
	/// No tracker link was clicked before the install, so start attributes it to the network "Organic" without a click label.
	/// </summary>
	public static class Adjust
	{
		public static void start(AdjustConfig adjustConfig)
		{
			Debug.Log("[Adjust] start " + adjustConfig.appToken + " " + adjustConfig.environment + ": attribution Organic");
			if (adjustConfig.attributionChanged != null)
			{
				adjustConfig.attributionChanged(new AdjustAttribution { network = "Organic" });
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
