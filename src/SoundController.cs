/*
 * Plays background music and sound effects by loading clips by name from the Sounds resources
 * folder. A MusicType or SoundType maps to a configured clip name, random among several for some
 * effect types. Effects then pass a per-type throttle, take an AudioSource from a pool of child
 * objects capped by SoundEffectSourcePoolSize, and get a per-type volume. The music and effect
 * switches write mixer parameters rather than stopping sources. Awake sets the static Instance,
 * and ball, box and options events trigger sounds or the menu music.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Audio;

public class SoundController : MonoBehaviour
{
    /// <summary>
    /// Set to the last instance that ran Awake; other code reaches the controller through it.
    /// </summary>
    public static SoundController Instance;

    [SerializeField] private AudioSource musicAudioSource;
    [SerializeField] private AudioMixer mainAudioMixer;
    [SerializeField] private AudioMixerGroup effectAudioMixerGroup;

    /// <summary>
    /// Decibel values written to the mixer; -80 dB is the bottom of Unity's mixer range, so "off"
    /// silences the group while its sources keep playing.
    /// </summary>
    private const float OffVolume = -80f;
    private const float OnVolume = -3f;

    #region sounds

    [SerializeField] private string menuMusic;
    [SerializeField] private string gameMusic;

    /// <summary>
    /// Types backed by an array pick one entry at random on each play; an empty array yields an
    /// empty name, which PlaySound rejects with a warning.
    /// </summary>
    [SerializeField] private string[] uiButtonClickSounds;
    [SerializeField] private string[] ballSpawnSounds;
    [SerializeField] private string[] ballHitWallSounds;
    [SerializeField] private string[] ballHitBoxSounds;
    [SerializeField] private string[] ballHitFinalSounds;
    [SerializeField] private string[] resultWinSounds;
    [SerializeField] private string[] resultLossSounds;
    [SerializeField] private string[] ballDestroyedSounds;
    [SerializeField] private string[] ballShotCanceledSounds;
    [SerializeField] private string goldenShotSound;
    [SerializeField] private string winBoxOpeningSound;
    [SerializeField] private string versusPlayersSound;
    [SerializeField] private string versusEndSound;
    [SerializeField] private string resultCountSound;
    [SerializeField] private string levelUnlockSound;
    [SerializeField] private string versusStartSound;
    [SerializeField] private string gameScoreSound;
    [SerializeField] private string inputRestrictionSound;
    [SerializeField] private string ballHitPortalSound;
    [SerializeField] private string activateSwitchSound;
    [SerializeField] private string deactivateSwitchSound;
    [SerializeField] private string unlockCategorySound;
    [SerializeField] private string addEnergyLongSound;
    [SerializeField] private string addEnergyShortSound;
    [SerializeField] private string removeEnergySound;

    #endregion

    #region ball velocity->sound volume

    /// <summary>
    /// BallHitWall volume comes from passing the ball's velocity magnitude and these two ranges to
    /// Helpers.FXLinear.
    /// </summary>
    [SerializeField] private Vector2 ballSoundVolumeMinMax = new Vector2(0f, 1f);
    [SerializeField] private Vector2 ballVelocityMinMax = new Vector2(0f, 30f);

    #endregion

    /// <summary>
    /// Minimum seconds between two accepted requests for the same SoundType; see
    /// CanPlayEffectSound.
    /// </summary>
    [SerializeField] private float minSoundDelay = 0.1f;
    /// <summary>
    /// Upper bound on pooled effect sources; they are created lazily, one per request, until this
    /// count is reached.
    /// </summary>
    [SerializeField] private int SoundEffectSourcePoolSize = 8;

    private int currentRandomSoundIndex;

    /// <summary>
    /// Both start true; only the property setters below reach the mixer, so writing these fields
    /// alone leaves the volume unchanged.
    /// </summary>
    private bool isMusicOn = true;
    private bool isSoundOn = true;

    /// <summary>
    /// Time of the last request per SoundType, refused requests included.
    /// </summary>
    private Dictionary<SoundType, float> soundEffectPlayTimes = new Dictionary<SoundType, float>();
    /// <summary>
    /// Re-sorted by PlayTime, ascending, after every pick.
    /// </summary>
    private List<SoundSource> soundEffectSourcePool = new List<SoundSource>();

    public bool IsMusicOn
    {
        get { return isMusicOn; }
        // Writes the exposed "MusicVolume" mixer parameter on every set, even when the value is
        // unchanged.
        set
        {
            isMusicOn = value;
            mainAudioMixer.SetFloat("MusicVolume", value ? OnVolume : OffVolume);
        }
    }

    public bool IsSoundOn
    {
        get { return isSoundOn; }
        set
        {
            isSoundOn = value;
            mainAudioMixer.SetFloat("EffectVolume", value ? OnVolume : OffVolume);
        }
    }

    /// <summary>
    /// Turning music on restarts the menu track from the beginning, whatever was playing before.
    /// </summary>
    public void EnableMusic()
    {
        IsMusicOn = true;
        PlayMusic(MusicType.Menu);
    }

    public void DisableMusic()
    {
        IsMusicOn = false;
    }

    public void EnableSound()
    {
        IsSoundOn = true;
    }

    public void DisableSound()
    {
        IsSoundOn = false;
    }

    public void PlayMusic(MusicType musicType)
    {
        // While music is off the current clip is left as it is; the mixer has it silenced.
        if (!IsMusicOn) return;

        var musicString = GetMusicStringByType(musicType);
        if (string.IsNullOrEmpty(musicString))
        {
            Debug.LogWarning("Unable to play null music!");
            return;
        }

        // The result is cast with "as", so a missing asset and a non-audio asset both give null.
        AudioClip audioClip = Resources.Load("Sounds/" + musicString) as AudioClip;
        if (audioClip == null)
        {
            Debug.LogWarning("Unable to play music '" + musicString + " not found!");
        }

        musicAudioSource.clip = audioClip;
        // Assigning a clip stops the source, so the new clip is rewound and played.
        musicAudioSource.time = 0;
        musicAudioSource.Play();
    }

    public void PlaySound(SoundType soundType)
    {
        // Passes zero velocity, so a BallHitWall played through this overload gets the volume
        // computed for magnitude 0.
        PlaySound(soundType, Vector3.zero);
    }

    public void PlaySound(SoundType soundType, Vector3 ballVelocity, float delay)
    {
        // The wait runs as a coroutine on this component; WaitForSeconds uses scaled time, and the
        // sound is dropped if the GameObject is deactivated before the delay ends.
        StartCoroutine(PlaySoundAfterDelay(soundType, ballVelocity,delay));
    }

    IEnumerator PlaySoundAfterDelay(SoundType soundType, Vector3 ballVelocity, float delay)
    {
        yield return new WaitForSeconds(delay);
        PlaySound(soundType, ballVelocity);
    }

    public void PlaySound(SoundType soundType, Vector3 ballVelocity)
    {
        // The on/off check, name lookup and clip load come before the throttle, so a muted request
        // or a missing clip never stamps a play time.
        if (!isSoundOn) return;

        var soundString = GetSoundStringByType(soundType);
        if (string.IsNullOrEmpty(soundString))
        {
            Debug.LogWarning("Unable to play null sound!");
            return;
        }

        AudioClip audioClip = Resources.Load("Sounds/" + soundString) as AudioClip;
        if (audioClip == null)
        {
            Debug.LogWarning("Unable to play sound '" + soundString + " not found!");
            return;
        }

        // A throttled request returns before any pooled source is taken.
        if (!CanPlayEffectSound(soundType))
            return;

        var currentAudioSource = GetEffectSoundSourceFromPool();
        // The volume is set on the pooled source itself rather than passed to PlayOneShot.
        currentAudioSource.volume = GetSoundVolumeByType(soundType, ballVelocity.magnitude);
        currentAudioSource.PlayOneShot(audioClip);
    }

    /// <summary>
    /// Returns true for the first request of a type, and afterwards only when at least
    /// minSoundDelay has passed since the last request; the stored time is updated either way. With
    /// 0.1: a play at 1.00, a request at 1.05 is refused and stored, one at 1.12 is refused too
    /// (1.12 &lt; 1.15), and one at 1.30 plays.
    /// </summary>
    private bool CanPlayEffectSound(SoundType soundType)
    {
        bool canPlaySound = true;
        if (soundEffectPlayTimes.ContainsKey(soundType))
        {
            canPlaySound = Time.time >= soundEffectPlayTimes[soundType] + minSoundDelay;
            soundEffectPlayTimes[soundType] = Time.time;
        }
        else
        {
            soundEffectPlayTimes.Add(soundType, Time.time);
        }
        return canPlaySound;
    }

    /// <summary>
    /// Below the size cap, each call creates a child source with Id = count + 1, so Ids run 1, 2, 3
    /// and so on. At the cap, it reuses the source chosen by GetFreeOrOldestSoundSource, stamps
    /// Time.time as its PlayTime and writes it back into the list by Id.
    /// </summary>
    private AudioSource GetEffectSoundSourceFromPool()
    {
        SoundSource currentSoundSource;
        if (soundEffectSourcePool.Count < SoundEffectSourcePoolSize)
        {
            int soundSourceId = soundEffectSourcePool.Count + 1;
            var audioSource = CreateNewAudioSource(soundSourceId);
            currentSoundSource = new SoundSource { Id = soundSourceId, Source = audioSource, PlayTime = Time.time };
            soundEffectSourcePool.Add(currentSoundSource);
        }
        else
        {
            currentSoundSource = GetFreeOrOldestSoundSource();
            currentSoundSource.PlayTime = Time.time;
            soundEffectSourcePool[soundEffectSourcePool.FindIndex(s => s.Id == currentSoundSource.Id)] = currentSoundSource;
        }

        // Keeps the pool ordered by last play time so index 0 is the least recently started source
        // when every source is busy. SoundSource is a struct, so the updated copy is written back
        // to its list entry above.
        soundEffectSourcePool.Sort((a,b) => a.PlayTime.CompareTo(b.PlayTime));
        
        return currentSoundSource.Source;
    }

    /// <summary>
    /// Reached only once the pool is at its cap. Because the list is sorted by PlayTime, the first
    /// idle source found is the idle one started longest ago; if every source is busy, index 0 is
    /// the least recently started, and PlayOneShot layers the new clip on it.
    /// </summary>
    SoundSource GetFreeOrOldestSoundSource()
    {
        foreach (var soundSource in soundEffectSourcePool)
        {
            if (!soundSource.IsPlaying()) 
                return soundSource;
        }

        return soundEffectSourcePool[0];
    }

    /// <summary>
    /// Parents the new object to this controller without keeping world position, and routes it to
    /// the effect mixer group so the EffectVolume switch applies to it.
    /// </summary>
    AudioSource CreateNewAudioSource(int index)
    {
        var newSoundGameObject = new GameObject("SoundEffectSource_" + index);
        newSoundGameObject.transform.SetParent(transform, false);
        var newAudioSource = newSoundGameObject.AddComponent<AudioSource>();
        newAudioSource.outputAudioMixerGroup = effectAudioMixerGroup;
        return newAudioSource;
    }

    /// <summary>
    /// A value type: a copy taken from the list must be written back for a PlayTime change to
    /// persist.
    /// </summary>
    private struct SoundSource
    {
        public int Id;
        public float PlayTime;
        public AudioSource Source;

        public bool IsPlaying()
        {
            return Source.isPlaying;
        }
    }

    /// <summary>
    /// The options subscription is made here, not in OnEnable, so OnDisable does not remove it.
    /// </summary>
    void Awake()
    {
        Instance = this;
        OptionController.OnOptionsLoaded += HandleOnOptionsLoaded;
    }

    /// <summary>
    /// Game event handlers are attached only while the component is enabled.
    /// </summary>
    public void OnEnable()
    {
        BallController.OnBallDestroyed += HandleOnBallDestroyed;
        BallController.OnBallShotCancelInitialized += HandleOnBallShotCanceled;
        WinBoxTrigger.OnBallHitBoxTrigger += HandleOnBallHitBox;
    }

    public void OnDisable()
    {
        BallController.OnBallDestroyed -= HandleOnBallDestroyed;
        BallController.OnBallShotCancelInitialized -= HandleOnBallShotCanceled;
        WinBoxTrigger.OnBallHitBoxTrigger -= HandleOnBallHitBox;
    }

    void HandleOnBallDestroyed()
    {
        PlaySound(SoundType.BallDestroyed);
    }

    void HandleOnBallShotCanceled()
    {
        PlaySound(SoundType.BallShotCanceled);
    }

    void HandleOnBallHitBox(GameObject ball)
    {
        // The golden-shot sound plays only when GameController holds exactly one try at the moment
        // the ball reaches the box.
        if (GameController.Instance.CurrentTries.Count == 1)
            PlaySound(SoundType.GoldenShot);
    }

    private void HandleOnOptionsLoaded()
    { 
        // Starts the menu music after options have loaded, provided music is still on at that
        // point.
        if (isMusicOn)
            PlayMusic(MusicType.Menu);
    }

    private string GetMusicStringByType(MusicType musicType)
    {
        switch (musicType)
        {
            case MusicType.Menu:
                return menuMusic;
            case MusicType.Game:
                return gameMusic;
            default:
                // An unknown music type gives an empty name, which PlayMusic turns into a warning.
                return string.Empty;
        }
    }

    /// <summary>
    /// Array-backed types go through GetRandomString; single-name types return their field as it
    /// is, which is empty if never set. An unlisted type logs a warning and ends with an empty
    /// string.
    /// </summary>
    private string GetSoundStringByType(SoundType soundType)
    {
        switch (soundType)
        {
            case SoundType.UIButtonClick:
                return GetRandomString(uiButtonClickSounds);
            case SoundType.BallSpawn:
                return GetRandomString(ballSpawnSounds);
            case SoundType.BallHitWall:
                return GetRandomString(ballHitWallSounds);
            case SoundType.BallHitBox:
                return GetRandomString(ballHitBoxSounds);
            case SoundType.BallHitFinal:
                return GetRandomString(ballHitFinalSounds);
            case SoundType.ResultWin:
                return GetRandomString(resultWinSounds);
            case SoundType.ResultLoss:
                return GetRandomString(resultLossSounds);
            case SoundType.BallDestroyed:
                return GetRandomString(ballDestroyedSounds);
            case SoundType.BallShotCanceled:
                return GetRandomString(ballShotCanceledSounds);
            case SoundType.GoldenShot:
                return goldenShotSound;
            case SoundType.WinBoxOpening:
                return winBoxOpeningSound;
            case SoundType.VersusPlayers:
                return versusPlayersSound;
            case SoundType.VersusEnd:
                return versusEndSound;
            case SoundType.ResultCount:
                return resultCountSound;
            case SoundType.LevelUnlock:
                return levelUnlockSound;
            case SoundType.VersusStart:
                return versusStartSound;
            case SoundType.GameScore:
                return gameScoreSound;
            case SoundType.InputRestriction:
                return inputRestrictionSound;
            case SoundType.BallHitPortal:
                return ballHitPortalSound;
            case SoundType.ActivateSwitch:
                return activateSwitchSound;
            case SoundType.DeactivateSwitch:
                return deactivateSwitchSound;
            case SoundType.UnlockCategory:
                return unlockCategorySound;
            case SoundType.AddEnergyShort:
                return addEnergyShortSound;
            case SoundType.AddEnergyLong:
                return addEnergyLongSound;
            case SoundType.RemoveEnergy:
                return removeEnergySound;
            default:
                Debug.LogWarning("SoundType '" + soundType + "' not defined, unable to get Sound!");
                break;
        }

        return string.Empty;
    }

    /// <summary>
    /// Fixed volumes per type: ResultWin and ResultLoss share 1.2, and any type not listed plays at
    /// 1.
    /// </summary>
    private float GetSoundVolumeByType(SoundType soundType, float velocity)
    {
        switch (soundType)
        {
            case SoundType.UIButtonClick:
                return 0.5f;
            case SoundType.BallHitBox:
                return 0.5f;
            case SoundType.BallHitFinal:
                return 1.0f;
            case SoundType.BallHitPortal:
                return 1.0f;
            case SoundType.ActivateSwitch:
                return 1.0f;
            case SoundType.DeactivateSwitch:
                return 1.0f;
            case SoundType.UnlockCategory:
                return 1.0f;
            case SoundType.AddEnergyShort:
                return 1.0f;
            case SoundType.AddEnergyLong:
                return 1.0f;
            case SoundType.RemoveEnergy:
                return 1.0f;
            case SoundType.BallSpawn:
                return 0.3f;
            case SoundType.WinBoxOpening:
                return 0.4f;
            case SoundType.ResultWin:
            case SoundType.ResultLoss:
                return 1.2f;
            // Only BallHitWall depends on the velocity passed to PlaySound.
            case SoundType.BallHitWall:
                return Helpers.FXLinear(velocity,
                    ballVelocityMinMax.x,
                    ballVelocityMinMax.y,
                    ballSoundVolumeMinMax.x,
                    ballSoundVolumeMinMax.y);
            default:
                return 1f;
        }
    }

    private string GetRandomString(string[] sounds)
    {
        if (sounds.Length == 0) return string.Empty;
        // With int bounds Random.Range excludes the maximum, so a three-entry array gives index 0,
        // 1 or 2.
        currentRandomSoundIndex = Random.Range(0, sounds.Length);
        return sounds[currentRandomSoundIndex];
    }

    #region public enums

    public enum MusicType
    {
        Menu,
        Game
    }

    /// <summary>
    /// A value needs a case in GetSoundStringByType to be playable; otherwise it hits the warning
    /// branch.
    /// </summary>
    public enum SoundType
    {
        UIButtonClick,
        BallSpawn,
        BallHitWall,
        BallHitBox,
        BallHitFinal,
        ResultWin,
        ResultLoss,
        BallDestroyed,
        BallShotCanceled,
        GoldenShot,
        WinBoxOpening,
        VersusPlayers,
        VersusEnd,
        ResultCount,
        LevelUnlock,
        VersusStart,
        GameScore,
        InputRestriction,
        BallHitPortal,
        ActivateSwitch,
        DeactivateSwitch,
        UnlockCategory,
        AddEnergyShort,
        AddEnergyLong,
        RemoveEnergy
    }

    #endregion
}
