/*
 * Fetches the current time from a web time service each time the component is enabled, converts it
 * to Pacific time through Helpers, then advances CurrentServerPSTTime by one second every second.
 * ServerTimeIsAvailable stays false until the request and parse succeed, and a failed request
 * leaves it false with no retry.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Text.RegularExpressions;

public class TimeController : MonoBehaviour
{
    public static TimeController Instance;

    public DateTime CurrentServerPSTTime;

    private bool serverTimeIsAvailable;

    public bool ServerTimeIsAvailable
    {
        get { return serverTimeIsAvailable; }
    }

    void Awake()
    {
        Instance = this;
    }

    void OnEnable()
    {
        StartCoroutine("SetPacificTime");
    }

    IEnumerator SetPacificTime()
    {
        DateTime timeNow = DateTime.UtcNow;

        WWW www = new WWW("http://nist.time.gov/actualtime.cgi");

        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            // Takes the text inside the time="..." attribute and treats it as microseconds since
            // 1970: 1500000000000000 / 1000 gives 1.5e12 milliseconds.
            const string highperfTimeFind = "(?<=\\btime=\")[^\"]*";
            string utcDateTimeString = Regex.Match(www.text, highperfTimeFind).Value;
            double preciseTimeMilliSec = Convert.ToInt64(utcDateTimeString) / 1000.0;

            timeNow = new DateTime(1970, 1, 1).AddMilliseconds(preciseTimeMilliSec);
        }
        else
        {
            serverTimeIsAvailable = false;
            yield break;
        }

        yield return new WaitForEndOfFrame();
        CurrentServerPSTTime = new DateTime(Helpers.ConvertDateTimeFromUTCToPST(timeNow).Ticks);
        serverTimeIsAvailable = true;

        StartCoroutine(UpdatePSTTime());
    }

    IEnumerator UpdatePSTTime()
    {
        while (true)
        {
            while (serverTimeIsAvailable)
            {
                // Adds a fixed second per wait rather than measuring the elapsed time.
                CurrentServerPSTTime = CurrentServerPSTTime.AddSeconds(1);
                yield return new WaitForSeconds(1.0f);
            }

            yield return new WaitForSeconds(1.0f);
        }
    }
}
