/*
 * Shortens a URL through the service that BalancingController selects and broadcasts the result
 * together with the share type through a static event. RequestShortUrl starts the GetShortLink
 * coroutine with a callback that raises the event. The Bitly request is a GET returning plain
 * text, and the Google request posts JSON and reads the id field of the response. Instance is set
 * in Awake for global access.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class LinkShorter : MonoBehaviour
{
	public static LinkShorter Instance;
	const string BitlyAccessToken = "YOUR_BITLY_ACCESS_TOKEN";
	const string GoogleAccessToken = "YOUR_GOOGLE_API_KEY";

	public static event ShortUrlArrivedAction OnRequestedShortUrlArrived;

	public delegate void ShortUrlArrivedAction(string shortUrl, ShareController.ShareTypeFromScreen shareTypeFromScreen);

	void Awake()
	{
		Instance = this;
	}

	public void RequestShortUrl(string url, ShareController.ShareTypeFromScreen shareTypeFromScreen)
	{
		StartCoroutine(GetShortLink(url, (shortUrl) =>
		{
			if (OnRequestedShortUrlArrived != null)
			{
				OnRequestedShortUrlArrived(shortUrl, shareTypeFromScreen);
			}
		}));
	}

	IEnumerator GetShortLink(string longUrl, Action<string> callback)
	{
		WWW www = null;
		// Starts as the long URL, so a failed request or an unknown service still hands listeners
		// a usable link.
		string shortUrl = longUrl;
		switch (BalancingController.Instance.ShortenerService)
		{
		case UrlShortener.Bitly:
			

			// format=txt makes Bitly return the short link as the plain response body, which is
			// used as is.
			string getUrl = "https://api-ssl.bitly.com/v3/shorten?access_token=" + BitlyAccessToken + "&longUrl=" + WWW.EscapeURL(longUrl) + "&format=txt";
			www = new WWW(getUrl);
			
			yield return www;
			
			if (www.error != null)
			{
				Debug.LogError(www.error);
				// On a failed request listeners get the long URL.
				break;
			}
			
			shortUrl = www.text;


			break;
		

		case UrlShortener.Google:
			

			string url = "https://www.googleapis.com/urlshortener/v1/url?key=" + GoogleAccessToken;

			// The key is masked before the URL is logged.
			DebugController.Log("[url]: " + url.Replace(GoogleAccessToken, "***"));

			string jsonString = "{'longUrl':'" + longUrl + "'}";
				
			DebugController.Log("[GetShortLink] jsonString: " + jsonString);


			Dictionary<string, string> header = new Dictionary<string, string>();
			header.Add("Content-Type", "application/json");
			
			www = new WWW(url, new System.Text.UTF8Encoding().GetBytes(jsonString), header);
				
			yield return www;
				
			DebugController.Log("[GetShortLink] responseData: " + www.text);

			

			if (www.error != null)
			{
				DebugController.LogError(www.error);
				break;
			}

			

			Dictionary<string, string> googleData = parseGoogleResponse(www.text);

			
			
			// The id field of the response holds the short link.
			shortUrl = googleData["id"];
			
			
			break;
		default:

			break;
		}

		// The callback, and with it the event, fires only for a non-empty result.
		if (shortUrl != string.Empty)
		{
			DebugController.Log("[GetShortLink] responseData: " + shortUrl);
			// Unity treats a yielded string as a one-frame wait, so the callback runs on the next
			// frame.
			yield return shortUrl;
			callback(shortUrl);
		}
	}

	[ContextMenu("Trigger short url creation")]
	public void TriggerShortUrlCreation()
	{
		RequestShortUrl("http://www.google.com", ShareController.ShareTypeFromScreen.NativeShareLevelScreen);
	}

	/// <summary>
	/// Maps each top-level key of the JSON response to its string value.
	/// </summary>
	private Dictionary<string, string> parseGoogleResponse(string googleResponse)
	{
		Dictionary<string, string> googleResponseData	= new Dictionary<string, string>();
		
		JSONObject jsonObject	= new JSONObject(googleResponse, false);

		DebugController.Log("[parseGoogleResponse jsonObject] " + jsonObject.print(false));

		foreach(string key in jsonObject.keys)
		{
			googleResponseData.Add(key, jsonObject.GetField(key).str);
		}
		
		return googleResponseData;
	}
}
