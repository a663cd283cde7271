/*
 * Collects analytics events from across the game into an in-memory queue and hands them to Flurry
 * one at a time, while GameAnalytics progression events and Adjust rank events are sent straight
 * away. Every queueing method first drops the event in the editor, in debug builds and on devices
 * listed in TestDeviceIds. PushNextEventToFlurry takes the oldest entry and picks the Flurry call
 * by its type. A coroutine started on resume calls it every five seconds until the next pause, and
 * pause and quit drain the queue. A rank reported through PlayerPackage.OnGameScoreChanged is
 * stored in PlayerPrefs, so only rises above the stored rank are reported.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Analytics;
using com.adjust.sdk;

public class AnalyticsController : MonoBehaviour {

    /// <summary>
    /// Selects which Flurry call PushNextEventToFlurry makes: a plain event, the start of a timed
    /// event, or its end.
    /// </summary>
    public enum FlurryEventType
    {
        Event,
        BeginLogEvent,
        EndLogEvent
    }
    /// <summary>
    /// One queued entry: the Flurry event name, its parameters and the kind of call. An empty
    /// dictionary makes the push use the overload without parameters.
    /// </summary>
    private struct EventData
    {
        public string eventName;
        public Dictionary<string, string> data;
        public FlurryEventType type;
    }

    /// <summary>
    /// Set to the last instance that ran Awake; Start and other code reach the controller through
    /// it.
    /// </summary>
    public static AnalyticsController Instance;

    /// <summary>
    /// Device IDs compared with GameState.Instance.DeviceId. A listed device queues nothing, and
    /// LogProgressionWithoutScore sends nothing to GameAnalytics from it.
    /// </summary>
    public List<string> TestDeviceIds = new List<string>();

    /// <summary>
    /// Keys passed to Flurry.Instance.StartSession in Awake, one per platform.
    /// </summary>
    [Header("Flurry Settings")]
    [SerializeField]
    private string _iosApiKey = string.Empty;
    [SerializeField]
    private string _androidApiKey = string.Empty;

    /// <summary>
    /// Pending events in arrival order. Entries are only removed from the front, by
    /// PushNextEventToFlurry, so Flurry receives them first in, first out.
    /// </summary>
    private List<EventData> eventQueue = new List<EventData>();

    // Use this for initialization
    void Awake()
    {
        Instance = this;

        // Both platform wrappers are configured before StartSession is called with the two keys.
        FlurryAndroid.SetLogEnabled(false);
        FlurryIOS.SetDebugLogEnabled(false);

        // Set Version as string
        FlurryAndroid.SetVersionName(TrackedBundleVersion.Instance.current.version);
        FlurryIOS.SetAppVersion(TrackedBundleVersion.Instance.current.version);

        // Start session with the API keys
        Flurry.Instance.StartSession(_iosApiKey, _androidApiKey); 
    }
    private void Start()
    {
        // Closes the UserInactiveTime timed event that OnApplicationQuit begins, so the pair spans
        // one quit to the next start. The end is only queued, so it reaches Flurry at the next
        // push.
        LogEndTimedEvent("UserInactiveTime");

        // Track game progress from level 0 (intro)
        if (!PlayerPrefs.HasKey("TrackedLevel0") ){
            // The PlayerPrefs flag limits this intro progression to one run. The flag is set even
            // when LogProgressionWithoutScore drops the event in the editor, a debug build or on a
            // test device, so such runs never send it later. Save writes the flag at once.
            Instance.LogProgressionWithoutScore("ProgressProgression", LevelController.Instance.GetLevelProgress());
            PlayerPrefs.SetInt("TrackedLevel0", 1);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Screens are queued as plain events named after the screen, with no parameters.
    /// </summary>
    public void LogScreen(string screen)
    {
        // This is the gate shared by every queueing method: it fails in the editor, in debug
        // builds, or when this device's ID is in TestDeviceIds.
        if (!Application.isEditor && !Debug.isDebugBuild && !TestDeviceIds.Contains(GameState.Instance.DeviceId))
        {
            eventQueue.Add(new EventData() { eventName = screen, data = new Dictionary<string, string>(), type = FlurryEventType.Event });
        }
    }

    public void LogEvent(string eventID)
    {
        if (!Application.isEditor && !Debug.isDebugBuild && !TestDeviceIds.Contains(GameState.Instance.DeviceId))
        {
            eventQueue.Add(new EventData() { eventName = eventID, data = new Dictionary<string, string>(), type = FlurryEventType.Event });
        }
    }
    /// <summary>
    /// Adds four context parameters to the caller's pair: player level, highest unlocked category
    /// ("notSet" when LevelController has no instance), active energy slots and the current Adjust
    /// network. The dictionary initializer calls Add, so a null caller key, or one equal to a
    /// context name, throws instead of queuing.
    /// </summary>
    public void LogEvent(string eventID, string extraDataKey, string extraDataValue, bool logWithGameAnalytics = true)
    {
        // The category is looked up before the gate, so this runs even when the event is then
        // dropped.
        string levelCategory = "notSet";
        if (LevelController.Instance != null)
        {
            levelCategory = LevelController.Instance.GetHighestUnlockedCategory().ToString();
        }

        if (!Application.isEditor && !Debug.isDebugBuild && !TestDeviceIds.Contains(GameState.Instance.DeviceId))
        {
            eventQueue.Add(new EventData()
            {
                eventName = eventID,
                data = new Dictionary<string, string>() {
                    { extraDataKey, extraDataValue },
                    { "UserLevel", GameState.Instance.Player.PlayerLevel.ToString() },
                    { "LevelCategory", levelCategory },
                    {"EnergyValue", EnergyController.Instance.GetActiveEnergySlots().ToString()},
                    {"AdjustTracker", AdjustIoController.Instance.CurrentNetwork}
                },
                type = FlurryEventType.Event
            });
        }
    }
    /// <summary>
    /// Works like the single-pair overload, but with two caller pairs. The two caller keys must
    /// also differ from each other, or Add throws.
    /// </summary>
    public void LogEvent(string eventID, string extraDataKey1, string extraDataValue1, string extraDataKey2, string extraDataValue2)
    {
        string levelCategory = "notSet";
        if (LevelController.Instance != null)
        {
            levelCategory = LevelController.Instance.GetHighestUnlockedCategory().ToString();
        }

        if (!Application.isEditor && !Debug.isDebugBuild && !TestDeviceIds.Contains(GameState.Instance.DeviceId))
        {
            eventQueue.Add(new EventData()
            {
                eventName = eventID,
                data = new Dictionary<string, string>() {
                    { extraDataKey1, extraDataValue1 },
                    { extraDataKey2, extraDataValue2 },
                    { "UserLevel", GameState.Instance.Player.PlayerLevel.ToString() },
                    { "LevelCategory", levelCategory },
                    {"EnergyValue", EnergyController.Instance.GetActiveEnergySlots().ToString()},
                    {"AdjustTracker", AdjustIoController.Instance.CurrentNetwork}
                },
                type = FlurryEventType.Event
            });
        }
    }
    /// <summary>
    /// Three caller pairs plus the four context parameters give seven entries, and all seven keys
    /// must be distinct.
    /// </summary>
    public void LogEvent(string eventID, string extraDataKey1, string extraDataValue1, string extraDataKey2, string extraDataValue2, string extraDataKey3, string extraDataValue3)
    {
        string levelCategory = "notSet";
        if (LevelController.Instance != null)
        {
            levelCategory = LevelController.Instance.GetHighestUnlockedCategory().ToString();
        }

        if (!Application.isEditor && !Debug.isDebugBuild && !TestDeviceIds.Contains(GameState.Instance.DeviceId))
        {
            eventQueue.Add(new EventData()
            {
                eventName = eventID,
                data = new Dictionary<string, string>() {
                    { extraDataKey1, extraDataValue1 },
                    { extraDataKey2, extraDataValue2 },
                    { extraDataKey3, extraDataValue3 },
                    { "UserLevel", GameState.Instance.Player.PlayerLevel.ToString() },
                    { "LevelCategory", levelCategory },
                    {"EnergyValue", EnergyController.Instance.GetActiveEnergySlots().ToString()},
                    {"AdjustTracker", AdjustIoController.Instance.CurrentNetwork}
                },
                type = FlurryEventType.Event
            });
        }
    }

    /// <summary>
    /// Queues the start of a Flurry timed event. It carries no parameters, so the parameterless
    /// BeginLogEvent is used when it is pushed.
    /// </summary>
    public void LogTimedEvent(string eventID)
    {
        if (!Application.isEditor && !Debug.isDebugBuild && !TestDeviceIds.Contains(GameState.Instance.DeviceId))
        {
            eventQueue.Add(new EventData() { eventName = eventID, data = new Dictionary<string, string>(), type = FlurryEventType.BeginLogEvent });
        }
    }
    /// <summary>
    /// Must use the same name as the LogTimedEvent call it closes, as Start does for
    /// UserInactiveTime.
    /// </summary>
    public void LogEndTimedEvent(string eventID)
    {
        if (!Application.isEditor && !Debug.isDebugBuild && !TestDeviceIds.Contains(GameState.Instance.DeviceId))
        {
            eventQueue.Add(new EventData() { eventName = eventID, data = new Dictionary<string, string>(), type = FlurryEventType.EndLogEvent });
        }
    }

    /// <summary>
    /// Sends a GameAnalytics completion with a score straight away, not through the queue. It is
    /// gated only on the editor and the web player, not on debug builds or TestDeviceIds.
    /// </summary>
    public void LogProgression(string progression01, string progression02, int score)
    {
        if (!Application.isEditor && !Application.isWebPlayer)
        {
            GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(
                GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusComplete, 
                progression01, 
                progression02,
                score
            );
        }
    }
    /// <summary>
    /// Sends a GameAnalytics completion without a score at once, and also queues a Flurry event
    /// named progression01 with one parameter. For example, ("UserLevelProgression", "5") queues
    /// UserLevelProgression with {UserLevelProgression: 5}.
    /// </summary>
    public void LogProgressionWithoutScore(string progression01, string progression02)
    {
        if (!Application.isEditor && !Debug.isDebugBuild && !TestDeviceIds.Contains(GameState.Instance.DeviceId))
        {
            GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(
                GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusComplete, 
                progression01, 
                progression02
            );

            eventQueue.Add(new EventData() { eventName = progression01, data = new Dictionary<string, string>() { { progression01, progression02 } }, type = FlurryEventType.Event });
        }
    }

    /// <summary>
    /// Calls Flurry directly, skipping the queue and its five-second spacing, with the text under
    /// the key Type. It is gated like LogProgression.
    /// </summary>
    public void LogException(string exception)
    {
        if (!Application.isEditor && !Application.isWebPlayer)
        {
            Flurry.Instance.LogEvent
            (
                "ExceptionEvent",  
                new Dictionary<string, string>() {
                    { "Type", exception }
                }
            );
        }
    }

    /// <summary>
    /// Runs until StopAllCoroutines is called on pause. Each pass waits five seconds and then sends
    /// at most one event, so a backlog of 12 events takes about a minute to drain.
    /// </summary>
    private IEnumerator PushEventsToFlurryTask()
    {
        while (true)
        {
            yield return new WaitForSeconds(5.0f);
            PushNextEventToFlurry();
        }
    }

    /// <summary>
    /// Sends the oldest queued event. If Flurry has no instance it returns without removing
    /// anything, so the event waits for a later call.
    /// </summary>
    private void PushNextEventToFlurry()
    {
        if (Flurry.Instance == null) return;

        if (eventQueue.Count > 0)
        {
            // The entry is removed before the Flurry call, so an exception in that call drops the
            // event rather than leaving it queued.
            EventData nextEvent = eventQueue[0];
            eventQueue.RemoveAt(0);

            switch (nextEvent.type)
            {
                case FlurryEventType.Event:
                    // An empty dictionary selects the overload without parameters; the same choice
                    // is made in each case below.
                    if (nextEvent.data.Count == 0)
                    {
                        Flurry.Instance.LogEvent(nextEvent.eventName);
                    }
                    else
                    {
                        Flurry.Instance.LogEvent(nextEvent.eventName, nextEvent.data);
                    }
                    break;
                case FlurryEventType.BeginLogEvent:
                    if (nextEvent.data.Count == 0)
                    {
                        Flurry.Instance.BeginLogEvent(nextEvent.eventName);
                    }
                    else
                    {
                        Flurry.Instance.BeginLogEvent(nextEvent.eventName, nextEvent.data);
                    }
                    break;
                case FlurryEventType.EndLogEvent:
                    if (nextEvent.data.Count == 0)
                    {
                        Flurry.Instance.EndLogEvent(nextEvent.eventName);
                    }
                    else
                    {
                        Flurry.Instance.EndLogEvent(nextEvent.eventName, nextEvent.data);
                    }
                    break;
                default:
                    break;
            }
        }
    }




    /// <summary>
    /// Subscribed only while enabled, so score changes while the component is disabled are not
    /// tracked.
    /// </summary>
    void OnEnable()
    {
        PlayerPackage.OnGameScoreChanged += HandleOnGameScoreChanged;
    }

    void OnDisable()
    {
        PlayerPackage.OnGameScoreChanged -= HandleOnGameScoreChanged;
    }

    /// <summary>
    /// On pause the five-second coroutine is stopped and the queue is drained synchronously; on
    /// resume a new coroutine is started.
    /// </summary>
    void OnApplicationPause(bool isPause)
    {
        if (isPause)
        {
            StopAllCoroutines();

            // The count is read once, so the loop makes exactly that many calls. With 3 queued it
            // makes three calls, and each sends one event if Flurry.Instance exists.
            int eventCount = eventQueue.Count;
            for (int i = 0; i < eventCount; i++)
            {
                PushNextEventToFlurry();
            }
        }
        else
        {
            StartCoroutine(PushEventsToFlurryTask());
        }
    }

    void OnApplicationQuit()
    {
        // Begins UserInactiveTime, which Start ends on the next launch. The loop then sends every
        // queued event, this one included, before the app exits.
        LogTimedEvent("UserInactiveTime");
        while (eventQueue.Count > 0)
        {
            PushNextEventToFlurry();
        }
    }

    /// <summary>
    /// Checks if the score is matching an uppper level on the ranking schema
    /// </summary>
    /// <param name="score">Score.</param>
    void HandleOnGameScoreChanged(long score)
    {
        // We only track the upper level of the user
        int currentUserLevel = GameState.Instance.GetRankForScore(score);

        // Only a rank above the stored one passes. With 4 stored, a score mapping to rank 5 is
        // stored and reported, while rank 5 again or rank 3 does nothing. No Save follows SetInt
        // here, so the value is written whenever PlayerPrefs next saves.
        if (!PlayerPrefs.HasKey("CurrentUserLevel") || PlayerPrefs.GetInt("CurrentUserLevel", 0) < currentUserLevel){
            PlayerPrefs.SetInt("CurrentUserLevel", currentUserLevel);

            // "D" formats the rank as plain digits, so rank 5 becomes the progression02 value "5".
            LogProgressionWithoutScore("UserLevelProgression", currentUserLevel.ToString("D"));

            // Ranks 3, 5, 10, 15, 20, 30, 40, 60, 80 and 100 each replace this with their own
            // token. Any other rank keeps this empty-token event, which is still passed to
            // trackEvent outside the editor.
            AdjustEvent adjustEvent = new AdjustEvent(string.Empty);
            if (!Application.isEditor)
            {
                switch (currentUserLevel)
                {
                    case 3:
                        adjustEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_RANK_3");
                        break;
                    case 5:
                        adjustEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_RANK_5");
                        break;
                    case 10:
                        adjustEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_RANK_10");
                        break;
                    case 15:
                        adjustEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_RANK_15");
                        break;
                    case 20:
                        adjustEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_RANK_20");
                        break;
                    case 30:
                        adjustEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_RANK_30");
                        break;
                    case 40:
                        adjustEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_RANK_40");
                        break;
                    case 60:
                        adjustEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_RANK_60");
                        break;
                    case 80:
                        adjustEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_RANK_80");
                        break;
                    case 100:
                        adjustEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_RANK_100");
                        break;
                }

                Adjust.trackEvent(adjustEvent);
            }
        }
    }
}
