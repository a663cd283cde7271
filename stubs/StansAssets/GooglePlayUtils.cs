// Stand-in for Stan's Assets' GooglePlayUtils: the advertising id is the setting DEVICE_ID, or one made for this run.
using System;
using UnityEngine;

public class GP_AdvertisingIdLoadResult
{
	public string id { get; private set; }

	public GP_AdvertisingIdLoadResult(string id)
	{
		this.id = id;
	}
}

public class GooglePlayUtils : SA_Singleton<GooglePlayUtils>
{
	private static readonly string madeId = Guid.NewGuid().ToString();

	public static event Action<GP_AdvertisingIdLoadResult> ActionAdvertisingIdLoaded;

	public void GetAdvertisingId()
	{
		Debug.Log("[GooglePlay] GetAdvertisingId");
		string id = Environment.GetEnvironmentVariable("DEVICE_ID");
		if (ActionAdvertisingIdLoaded != null)
		{
			ActionAdvertisingIdLoaded(new GP_AdvertisingIdLoadResult(string.IsNullOrEmpty(id) ? madeId : id));
		}
	}
}
