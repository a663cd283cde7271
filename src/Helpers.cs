/*
 * Static helpers for the game: linear value mapping, a persistent random player ID, Pacific-time
 * conversion, countdown text, avatar loading, screen-shape checks, version lookups and decoding of
 * unicode escapes. The two LoadImage coroutines share one disk cache in
 * Application.persistentDataPath, with each file named by GetUrlHash. GetCachedSprites later reads
 * files back from that folder. Each LoadImage coroutine raises OnImageLoaded, waits 0.1 s, then
 * sets a sprite, and falls back to GetDefaultAvatar, which keeps the sprite it loads in
 * DefaultAvatar. The screen checks build on GetScreenAspect and the Screen values.
 */
using UnityEngine;
using System;
using System.IO;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using I2.Loc;
using System.Security.Cryptography;
using System.Linq;

public static class Helpers
{
	/// <summary>
	/// Matches a backslash, a 'u' and exactly four hex digits, and captures the digits as the Value
	/// group that UnicodeEscapeToStringDecoder reads.
	/// </summary>
	static Regex regex = new Regex(@"\\u(?<Value>[0-9a-fA-F]{4})", RegexOptions.None);

	/// <summary>
	/// Maps x from [xMin, xMax] onto [yMin, yMax] along a straight line, e.g. x=5 with 0..10 mapped
	/// onto 100..200 gives 150; an x outside the range extrapolates unless clamping is asked for.
	/// </summary>
	public static float FXLinear(float x, float xMin, float xMax, float yMin, float yMax, bool clampBetweenAreaOfY = false)
	{
		float result = (yMax - yMin) / (xMax - xMin) * (x - xMin) + yMin;
		
		if(!clampBetweenAreaOfY)
		{
			return result;
		}
		else
		{
			// Mathf.Clamp takes the lower bound first, so a reversed range swaps the bounds:
			// yMin=200, yMax=100 and x=15 over 0..10 gives 50, which is clamped up to 100.
			if(yMin<yMax)
			{
				return Mathf.Clamp(result, yMin, yMax);
			}
			else
			{
				return Mathf.Clamp(result, yMax, yMin);//weird when yMin > yMax
			}
		}
	}
	
	/// <summary>
	/// Returns a random number string kept in PlayerPrefs under MaskedUdidHash, so later calls and
	/// later launches get the same value; Random.Range excludes int.MaxValue.
	/// </summary>
	internal static string GetUniqueID()
	{
		var uniqueId = string.Empty;

		if (PlayerPrefs.HasKey("MaskedUdidHash"))
		{
			// A key holding an empty string is treated like a missing key, and a fresh value is
			// saved at once.
			if (PlayerPrefs.GetString("MaskedUdidHash") == string.Empty)
			{
				PlayerPrefs.SetString("MaskedUdidHash", UnityEngine.Random.Range(int.MinValue, int.MaxValue).ToString());
				PlayerPrefs.Save();
			}

			uniqueId = PlayerPrefs.GetString("MaskedUdidHash");
		}
		else
		{
			uniqueId = UnityEngine.Random.Range(int.MinValue, int.MaxValue).ToString();
			PlayerPrefs.SetString("MaskedUdidHash", uniqueId);
			PlayerPrefs.Save();
		}

		return uniqueId;
	}

	/// <summary>
	/// Checks whether date falls between 2:00 on the second Sunday of March and 2:00 on the first
	/// Sunday of November of its own year, with both ends included; the DateTime Kind is ignored.
	/// </summary>
	public static bool IsInDaylightSavingsPSTTime(DateTime date)
	{
		var marchDaylightStart = new DateTime(date.Year, 3, 1);

		// DayOfWeek counts Sunday as 0, so this gives the day of the month of the second Sunday:
		// if March 1 is a Wednesday (3), then (7-3)%7+8 = 12.
		var marchDaylightFirstMonday = (7 - (int)marchDaylightStart.DayOfWeek) % 7 + 8;

		marchDaylightStart = new DateTime(date.Year, 3, marchDaylightFirstMonday, 2, 0, 0);

		var novemberDaylightStart = new DateTime(date.Year, 11, 1);

		// Same formula with +1, which gives the first Sunday: if November 1 is a Sunday, then 0+1
		// = 1.
		var novemberDaylightFirstmonday = (7 - (int)novemberDaylightStart.DayOfWeek) % 7 + 1;

		novemberDaylightStart = new DateTime(date.Year, 11, novemberDaylightFirstmonday, 2, 0, 0);
		
		return date >= marchDaylightStart && date <= novemberDaylightStart;
	}

	/// <summary>
	/// Shifts the time back 8 hours, or back 7 when the daylight-saving window holds; the window
	/// test is applied to the input value.
	/// </summary>
	public static DateTime ConvertDateTimeFromUTCToPST(DateTime timeNow)
	{
		var timeDifference = 8;

		if (IsInDaylightSavingsPSTTime(timeNow)) timeDifference = 7;

		var timeNowUtc = timeNow.Subtract(new TimeSpan(timeDifference, 0, 0));

		return timeNowUtc;
	}

	/// <summary>
	/// Formats a duration as text. One or more whole days become a localized day count only;
	/// otherwise the result is hh:mm:ss, mm:ss or 00:ss, picked by the largest nonzero unit.
	/// withPermanentHours adds a leading 00: to the last two forms.
	/// </summary>
	public static string GetTimeStringFromSeconds(int seconds, bool withPermanentHours = false)
	{
		var stringBuilder = new StringBuilder(50);
		// All units come from the raw input, so hours and days hold totals here; hours is reduced
		// mod 24 only in the days branch.
		var totalMinutes = Mathf.FloorToInt(seconds / 60f);
		var hours = totalMinutes / 60;
		var days  = hours / 24;

		// None to be negative !
		if (seconds < 0)
		{
			seconds = 0;
		}

		stringBuilder.Length = 0;

		// e.g. 90061 s gives 1501 minutes, 25 hours and 1 day, so the result is 1 plus the
		// singular day text, and hours and minutes are dropped.
		if (days > 0)
		{
			hours %= 24;
			stringBuilder.Append(days);
			if (days == 1)
			{
				stringBuilder.Append(" " + ScriptLocalization.Get("InAppPurchase.Day"));
			}
			else
			{
				stringBuilder.Append(" " + ScriptLocalization.Get("InAppPurchase.Days"));
			}
			return stringBuilder.ToString();
		}
		
		// e.g. 3725 s gives 62 total minutes and 1 hour, so the output is 01, then 62-60 = 02
		// minutes, then 3725-3720 = 05 seconds: 01:02:05.
		if (hours > 0)
		{
			if (hours < 10)
			{
				stringBuilder.Append("0");
			}
			
			stringBuilder.Append(hours);
			stringBuilder.Append(":");
			
			// Minutes.
			if (Mathf.CeilToInt(totalMinutes - hours * 60) != 0)
			{
				var minutes = Mathf.CeilToInt(totalMinutes - hours * 60);
				if (minutes < 10)
				{
					stringBuilder.Append("0");
				}
				stringBuilder.Append(minutes);
			}
			else
			{
				stringBuilder.Append("00");
			}
			
			stringBuilder.Append(":");
            
			// Seconds.
			if (Mathf.FloorToInt(seconds - totalMinutes * 60) != 0)
			{
				var value = Mathf.FloorToInt(seconds - totalMinutes * 60);
				if (value < 10)
				{
					stringBuilder.Append("0");
				}
				stringBuilder.Append(value);
			}
			else
			{
				stringBuilder.Append("00");
			}
			
			return stringBuilder.ToString();
		}
		
		// e.g. 125 s gives 2 total minutes and 5 seconds, so the output is 02:05, or 00:02:05 with
		// permanent hours.
		if (totalMinutes > 0)
		{
			// Hours.
			if (withPermanentHours)
			{
				stringBuilder.Append("00:");
			}
			
			// Minutes.
			if (totalMinutes < 10)
			{
				stringBuilder.Append("0");
			}
			stringBuilder.Append(totalMinutes);
			
			stringBuilder.Append(":");
			
			// Seconds.
			if (Mathf.FloorToInt(seconds - totalMinutes * 60) != 0)
			{
				var value = Mathf.FloorToInt(seconds - totalMinutes * 60);
				if (value < 10)
				{
					stringBuilder.Append("0");
				}
				stringBuilder.Append(value);
			}
			else
			{
				stringBuilder.Append("00");
			}
			
			return stringBuilder.ToString();
		}
		
		// e.g. 45 s gives 00:45; zero and negative inputs also end here as 00:00.
		if (seconds / 60 < 1)
		{
			// Hours.
			if (withPermanentHours)
			{
				stringBuilder.Append("00:");
			}
			
			// Minutes.
			stringBuilder.Append("00:");
			
			// Seconds.
			if (seconds < 10)
			{
				stringBuilder.Append("0");
			}
			
			stringBuilder.Append(seconds);
			
			return stringBuilder.ToString();
		}
		
		stringBuilder.Append(totalMinutes);
		stringBuilder.Append("m");
		
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Coroutine that sets a SpriteRenderer's sprite from url. It tries a cached copy under 2 days
	/// old first, then a WWW download, which it caches. A url without 'http' names a sprite under
	/// Resources/Bots. An empty url, a failed download or a missing bot sprite gives the default
	/// avatar. Every path that finishes raises OnImageLoaded once and waits 0.1 s before it assigns
	/// the sprite.
	/// </summary>
	public static IEnumerator LoadImage(SpriteRenderer playerAvatarSprite, string url = "")
	{
		if (!string.IsNullOrEmpty(url))
		{
			var hash         = GetUrlHash(url);
			// The cache file is named only by the url's hash and sits directly in
			// persistentDataPath.
			var cachedFile   = new FileInfo(Application.persistentDataPath + Path.DirectorySeparatorChar + hash);
			
			if (cachedFile.Exists)
			{
				// Age is measured from the file's creation time; an older or unreadable cached
				// file falls through to a fresh request.
				if (cachedFile.CreationTime.AddDays(2) > DateTime.Now)
				{
					using var loadImage = new WWW("file://" + Application.persistentDataPath + Path.DirectorySeparatorChar + hash);
					yield return loadImage;
					// Files of 100 bytes or fewer count as unusable, the same limit the download
					// and GetCachedSprites use.
					if (String.IsNullOrEmpty(loadImage.error) && loadImage.bytes.Count() > 100)
					{
					    if (OnImageLoaded != null) OnImageLoaded();
                        yield return new WaitForSeconds(0.1f);
						// Each read of WWW.texture makes a new texture, so it is read once.
						var texture = loadImage.texture;
						playerAvatarSprite.sprite = Sprite.Create(texture,
						                                          new Rect(0f, 0f,
						                                                   texture.width,
						                                                   texture.height),
						                                          new Vector2(0.5f, 0.5f));
						yield break;
					}
				}
			}
			
			using var wwwRequestUserAvatar = new WWW(url);

			yield return wwwRequestUserAvatar;

			// The request above is made for any non-empty url; only urls containing 'http' use its
			// result, and other urls go to the Resources lookup.
			if (url.Contains("http"))
			{
				if (String.IsNullOrEmpty(wwwRequestUserAvatar.error) &&
				    wwwRequestUserAvatar.bytes.Count() > 100)
				{
					// Overwrites any older cached copy under the same hash before the sprite is
					// built.
					File.WriteAllBytes(
					    Application.persistentDataPath + Path.DirectorySeparatorChar +
					    hash, wwwRequestUserAvatar.bytes);
				    if (OnImageLoaded != null) OnImageLoaded();
                    yield return new WaitForSeconds(0.1f);

                    var texture = wwwRequestUserAvatar.texture;
                    playerAvatarSprite.sprite = Sprite.Create(texture,
					                                          new Rect(0f, 0f, texture.width,
					                                                   texture.height),
					                                          new Vector2(0.5f, 0.5f));
				}
				else
				{
				    if (OnImageLoaded != null) OnImageLoaded();
                    yield return new WaitForSeconds(0.1f);
                    playerAvatarSprite.sprite = GetDefaultAvatar();
				}
			}
			else
			{
				var sprite = Resources.Load<Sprite>("Bots/" + url);
				if (sprite == null)
				{
					sprite = GetDefaultAvatar();
				}
			    if (OnImageLoaded != null) OnImageLoaded();
			    yield return new WaitForSeconds(0.1f);
                playerAvatarSprite.sprite = sprite;
			}
		}
		else
		{
            if (OnImageLoaded != null) OnImageLoaded();
            yield return new WaitForSeconds(0.1f);

            playerAvatarSprite.sprite = GetDefaultAvatar();
		}
	}

	/// <summary>
	/// Formats the string's hash code as 8 uppercase hex digits, e.g. 255 becomes 000000FF and -1
	/// becomes FFFFFFFF.
	/// </summary>
	public static string GetUrlHash(string url)
	{
		return url.GetHashCode().ToString("X8");
	}
	
	/// <summary>
	/// Coroutine that fills cachedSpriteList from every file in persistentDataPath, not only from
	/// avatar cache files. It skips unreadable files and files of 100 bytes or fewer. It stops
	/// after an add once the list, counting sprites it already held, reaches 15.
	/// </summary>
	public static IEnumerator GetCachedSprites (List<Sprite> cachedSpriteList)
	{
		var dir  = new DirectoryInfo(Application.persistentDataPath);
		var files = dir.GetFiles();
		
		foreach (var fileInfo in files)
		{
			using var www = new WWW("file://" + Application.persistentDataPath + Path.DirectorySeparatorChar + fileInfo.Name);
			
			yield return www;
			
			if (String.IsNullOrEmpty(www.error) && www.bytes.Count() > 100)
			{
				var texture = www.texture;
				var sprite = Sprite.Create(texture,
				                           new Rect(0f, 0f, texture.width, texture.height),
				                           new Vector2(0.5f, 0.5f)
				                           );
				
				cachedSpriteList.Add (sprite);
				
				if (cachedSpriteList.Count >= 15) break;
			}
		}
	}

	public delegate void OnImageLoadedHandler();
	/// <summary>
	/// Raised by both LoadImage overloads 0.1 s before the sprite is assigned, so handlers run
	/// while the previous sprite still shows.
	/// </summary>
	public static event OnImageLoadedHandler OnImageLoaded;

	/// <summary>
	/// Same flow as the SpriteRenderer overload, with the same cache files and thresholds, but it
	/// assigns to a UI Image.
	/// </summary>
	public static IEnumerator LoadImage(UnityEngine.UI.Image playerAvatarSprite, string url = "")
	{
		if (!string.IsNullOrEmpty(url))
		{
			var hash = GetUrlHash(url);
			var cachedFile = new FileInfo(Application.persistentDataPath + Path.DirectorySeparatorChar + hash);

			if (cachedFile.Exists)
			{
				if (cachedFile.CreationTime.AddDays(2) > DateTime.Now)
				{
					using var loadImage = new WWW("file://" + Application.persistentDataPath + Path.DirectorySeparatorChar + hash);
					yield return loadImage;
					if (String.IsNullOrEmpty(loadImage.error) && loadImage.bytes.Count() > 100)
					{
					    if (OnImageLoaded != null) OnImageLoaded();
                        yield return new WaitForSeconds(0.1f);
						// Each read of WWW.texture makes a new texture, so it is read once.
						var texture = loadImage.texture;
						playerAvatarSprite.sprite = Sprite.Create(texture,
																  new Rect(0f, 0f,
																		   texture.width,
																		   texture.height),
																  new Vector2(0.5f, 0.5f));
						yield break;
					}
				}
			}

			using var wwwRequestUserAvatar = new WWW(url);

			yield return wwwRequestUserAvatar;

			if (url.Contains("http"))
			{
				if (String.IsNullOrEmpty(wwwRequestUserAvatar.error) &&
					wwwRequestUserAvatar.bytes.Count() > 100)
				{
					File.WriteAllBytes(
						Application.persistentDataPath + Path.DirectorySeparatorChar +
						hash, wwwRequestUserAvatar.bytes);
				    if (OnImageLoaded != null) OnImageLoaded();
                    yield return new WaitForSeconds(0.1f);

                    var texture = wwwRequestUserAvatar.texture;
                    playerAvatarSprite.sprite = Sprite.Create(texture,
															  new Rect(0f, 0f, texture.width,
																	   texture.height),
															  new Vector2(0.5f, 0.5f));
				}
				else
				{
				    if (OnImageLoaded != null) OnImageLoaded();
                    yield return new WaitForSeconds(0.1f);
                    playerAvatarSprite.sprite = GetDefaultAvatar();
				}
			}
			else
			{
				var sprite = Resources.Load<Sprite>("Bots/" + url);
				if (sprite == null)
				{
					sprite = GetDefaultAvatar();
				}
			    if (OnImageLoaded != null) OnImageLoaded();
			    yield return new WaitForSeconds(0.1f);
                playerAvatarSprite.sprite = sprite;
			}
		}
		else
		{
            if (OnImageLoaded != null) OnImageLoaded();
            yield return new WaitForSeconds(0.1f);
            playerAvatarSprite.sprite = GetDefaultAvatar();
		}
	}

    /// <summary>
    /// Filled on first use by GetDefaultAvatar; the field is public, so a sprite set here
    /// beforehand is returned instead of loading one.
    /// </summary>
    public static Sprite DefaultAvatar;
    public static Sprite GetDefaultAvatar()
    {
        // If the load finds nothing, the field stays null and the next call tries again.
        if (DefaultAvatar == null)
            DefaultAvatar = Resources.Load<Sprite>("Bots/iconAvatarDefault");
        return DefaultAvatar;
    }

    /// <summary>
    /// An aspect above 1.51 counts as widescreen, e.g. 1920x1080 at about 1.78; a 3:2 screen at 1.5
    /// does not.
    /// </summary>
    public static bool IsWidescreen()
    {
        return GetScreenAspect() > 1.51f;
    }

    /// <summary>
    /// Rescales a pixel position onto a reference canvas 800 wide and 480 tall on widescreens, or
    /// 600 tall otherwise: (960, 540) on 1920x1080 becomes (400, 240).
    /// </summary>
    public static Vector2 AdjustPositionToScreenScale(Vector2 pos)
    {
        if (IsWidescreen())
            return new Vector2(((pos.x / Screen.width) * 800), ((pos.y / Screen.height) * 480));
        else
            return new Vector2(((pos.x / Screen.width) * 800), ((pos.y / Screen.height) * 600));
    }

    public static float GetScreenAspect()
    {
        return ((float) Screen.width / Screen.height);
    }

    /// <summary>
    /// Estimates the physical diagonal in inches from pixel size and dpi, and 6.5 inches or more
    /// counts as a tablet: 1080x1920 at 400 dpi gives 2.7 by 4.8 inches, about 5.5, so not a
    /// tablet.
    /// </summary>
    public static bool IsTablet()
    {
        var screenWidth = Mathf.Pow(Screen.width / Screen.dpi, 2);
        var screenHeight = Mathf.Pow(Screen.height / Screen.dpi, 2);
        var screenDiagonal = Mathf.Sqrt(screenWidth + screenHeight);

        return screenDiagonal >= 6.5f;
    }

    public static string GetBundleVersion()
    {
        return TrackedBundleVersion.Instance.current.version;
    }

    /// <summary>
    /// Reads the app's versionCode through JNI from the current activity's PackageManager; it
    /// depends on the Android Unity player class, so it needs an Android player.
    /// </summary>
    public static string GetBundleVersionCode()
    {
        string bundleCode = string.Empty;
        using AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        using AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        using AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");
        string packageName = currentActivity.Call<string>("getPackageName");
        using AndroidJavaObject packageInfo =
                packageManager.Call<AndroidJavaObject>("getPackageInfo", packageName, 0);
        bundleCode = packageInfo.Get<int>("versionCode").ToString();
        return bundleCode;
    }

    public static string UnicodeEscapeToStringDecoder(String value)
    {
        var result = regex.Replace(value, m =>
        {
            return ((char)int.Parse(m.Groups["Value"].Value,
                                    System.Globalization.NumberStyles.HexNumber)).ToString();
        });

        return result;
    }
}
