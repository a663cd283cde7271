/*
 * Keeps the game's three difficulty lists of Level objects and the per-category unlock flags,
 * restores and saves them as JSON in PlayerPrefs, chooses which level and variance to play next,
 * and loads that level's scene. LoadValues must run first, since most category checks index the
 * flag array it creates. The pickers return a shared Level with CurrentVariance set, and LoadLevel
 * records it in currentLoadedLevel and currentLevelName before loading the scene half a second
 * later. Both fields are read back to avoid repeating a level and to spot one that is already
 * loaded. Finished rounds and score changes arrive through static events from other controllers,
 * update statuses and unlock flags, and are announced through this class's own static events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

/// <summary>
/// Reached through the static Instance and owns every Level object, so status changes made here are
/// seen by any caller holding the same lists or Level references.
/// </summary>
public class LevelController : MonoBehaviour
{
    // Events
    public delegate void OnUnlockLevelHandler(Level level);

    /// <summary>
    /// Raised from HandleOnRoundFinished with the level that a finished round just moved from
    /// Locked to Unlocked.
    /// </summary>
    public static event OnUnlockLevelHandler OnUnlockLevel;
    public delegate void OnLevelCompletedHandler(int levelId);

    public static event OnLevelCompletedHandler OnLevelCompleted;
    public delegate void OnStartLevelHandler();

    /// <summary>
    /// Raised only by StartLevel and carries no data.
    /// </summary>
    public static event OnStartLevelHandler OnStartLevel;
    public delegate void OnChangeLevelCategoryHandler(LevelCategory levelCategory);

    /// <summary>
    /// Raised by LoadLevel on each real load, with the category of the level about to be loaded,
    /// before the scene load is scheduled.
    /// </summary>
    public static event OnChangeLevelCategoryHandler OnChangeLevelCategory;
    public delegate void OnLoadingLevelStartedHandler();

    /// <summary>
    /// Raised by LoadLevel when a new scene load is about to be scheduled, not when the requested
    /// level is already the loaded one.
    /// </summary>
    public static event OnLoadingLevelStartedHandler OnLoadingLevelStarted;
    public delegate void OnResetLoadedLevelHandler();

    /// <summary>
    /// Raised by LoadLevel instead of a reload when position, variance and difficulty all match the
    /// loaded level, so listeners can reset that level in place.
    /// </summary>
    public static event OnResetLoadedLevelHandler OnResetLoadedLevel;
    public delegate void OnUnlockCategoryHandler(LevelCategory levelCategory);

    /// <summary>
    /// Raised by HandleOnGameScoreChanged when the score reaches a category's point threshold; at
    /// most once per score change.
    /// </summary>
    public static event OnUnlockCategoryHandler OnUnlockCategory;


    // Enums

    public enum LevelDifficulty
    {
        /// <summary>
        /// The first three values double as indexes 0 to 2 in GetLevelDifficulty, and the order
        /// Easy &lt; Medium &lt; Hard is relied on when raising the player's level.
        /// </summary>
        Easy,
        Medium,
        Hard,
        /// <summary>
        /// ParseJSON takes None to mean keep the parsed difficulty, and GetLevelListByDifficulty
        /// maps it to EasyLevels.
        /// </summary>
        None
    }

    /// <summary>
    /// The int value of each category indexes isCategoryUnlocked, both points arrays and
    /// categoryLevelCounts, and several loops run over 0 to 4, so adding or reordering values means
    /// all of those must follow.
    /// </summary>
    public enum LevelCategory
    {
        NewDawn,
        EndlessPaths,
        Sunset,
        TheAncientCube,
        DarkestNight
    }

    public static int MaxLevelCount = 143;

    /// <summary>
    /// Set in Awake; the last controller to wake replaces any earlier one.
    /// </summary>
    public static LevelController Instance;
    /// <summary>
    /// Each list is filled in the inspector and later updated in place by ParseJSON, which matches
    /// saved entries by LevelPosition within one list.
    /// </summary>
    public List<Level> EasyLevels;
    public List<Level> MediumLevels;
    public List<Level> HardLevels;

    /// <summary>
    /// The Level whose scene LoadLevel last scheduled, null until the first load. The random
    /// pickers read it to avoid handing back the same level.
    /// </summary>
    private Level currentLoadedLevel;
    /// <summary>
    /// Scene name built by LoadLevel as Level_NNN_V; for example level number 7 with variance 2
    /// gives Level_007_2. Its last character is read back as the variance.
    /// </summary>
    private string currentLevelName;
    /// <summary>
    /// Index of a category unlocked by a score change and not yet acknowledged; -1 means none is
    /// pending, and UnlockCategory sets it back to -1.
    /// </summary>
    private int categoryToUnlock = -1;

    [SerializeField]
    private int minimumAmountOfLevelsToUnlockMedium;

    [SerializeField]
    private int minimumAmountOfLevelsToUnlockHard;

    /// <summary>
    /// Indexed by LevelCategory value. LoadValues unlocks a category when the score reaches either
    /// this entry or the matching one in pointsToGetLevelCategory, but only when no saved unlock
    /// array exists.
    /// </summary>
    [SerializeField]
    private int[] oldPointsToGetLevelCategory;

    /// <summary>
    /// Indexed by LevelCategory value; HandleOnGameScoreChanged unlocks a locked category once the
    /// total score is at least its entry.
    /// </summary>
    [SerializeField]
    private int[] pointsToGetLevelCategory;

    /// <summary>
    /// Overwritten in LoadValues by SetCategoryLevelCounts with counts taken from the three level
    /// lists.
    /// </summary>
    [SerializeField]
    private int[] categoryLevelCounts;

    public Color[] LightCategoryColors;
    public Color[] DarkCategoryColors;

    /// <summary>
    /// Persisted by SaveValues and restored by LoadValues only on the path where conversion is
    /// already done.
    /// </summary>
    public bool FirstTimePerfectLevelSyncDone;

    /// <summary>
    /// One flag per category, indexed by LevelCategory value. It stays null until LoadValues
    /// creates it, and methods that index it directly need that to have happened first;
    /// GetHighestUnlockedCategory alone checks for null.
    /// </summary>
    private bool[] isCategoryUnlocked;

    // Methods
    public JSONObject GetJSON(LevelDifficulty difficulty)
    {
        // A difficulty of None yields the easy list here. Each level serializes itself, and the
        // result is an object with a single levels array, the shape ParseJSON reads back.
        var levels = GetLevelListByDifficulty(difficulty);
        var jsonData = new JSONObject();

        var jsonLevels = new JSONObject(JSONObject.Type.ARRAY);

        foreach (var level in levels)
        {
            jsonLevels.Add(level.GetJSON());
        }

        jsonData.AddField("levels", jsonLevels);

        return jsonData;
    }

    /// <summary>
    /// Returns the loaded level with CurrentVariance set back to the variance of the scene that was
    /// actually loaded, or null when nothing has been loaded yet.
    /// </summary>
    public Level GetCurrentLoadedLevel()
    {
        if (currentLoadedLevel != null)
        {
            currentLoadedLevel.CurrentVariance = GetPreLoadedLevelVariance();
            return currentLoadedLevel;
        }

        return null;
    }

    /// <summary>
    /// Scans from the last category down, so the highest index with a true flag wins; for example
    /// flags true, false, true, false, false give Sunset. With no flag set, or before LoadValues,
    /// it reports NewDawn.
    /// </summary>
    public LevelCategory GetHighestUnlockedCategory()
    {
        if (isCategoryUnlocked == null)
        {
            return LevelCategory.NewDawn;
        }

        for (int i = isCategoryUnlocked.Length - 1; i >= 0; i--)
        {
            if (isCategoryUnlocked[i])
            {
                return (LevelCategory)i;
            }
        }

        return LevelCategory.NewDawn;
    }

    public int GetOldPointsForLevelCategory(LevelCategory levelCategory)
    {
        return oldPointsToGetLevelCategory[(int)levelCategory];
    }

    public int GetPointsForLevelCategory(LevelCategory levelCategory)
    {
        return pointsToGetLevelCategory[(int)levelCategory];
    }

    /// <summary>
    /// Needs LoadValues to have created the flag array.
    /// </summary>
    public bool IsLevelCategoryUnlocked(LevelCategory levelCategory)
    {
        return isCategoryUnlocked[(int)levelCategory];
    }

    /// <summary>
    /// Unknown values, None included, fall back to EasyLevels. The returned list is the live field,
    /// so callers that add to or remove from it change the controller's state.
    /// </summary>
    public List<Level> GetLevelListByDifficulty(LevelDifficulty difficulty)
    {
        switch (difficulty)
        {
            case LevelDifficulty.Easy:
                return EasyLevels;
            case LevelDifficulty.Medium:
                return MediumLevels;
            case LevelDifficulty.Hard:
                return HardLevels;
        }

        return EasyLevels;
    }

    /// <summary>
    /// Builds a fresh list in a fixed order: matching easy levels first, then medium, then hard,
    /// each in list order. Callers that take the first three levels or a 1-based position depend on
    /// that order.
    /// </summary>
    public List<Level> GetLevelListByCategory(LevelCategory category)
    {
        var levelList = new List<Level>();

        foreach (var level in EasyLevels)
        {
            if (level.CurrentLevelCategory == category)
            {
                levelList.Add(level);
            }
        }

        foreach (var level in MediumLevels)
        {
            if (level.CurrentLevelCategory == category)
            {
                levelList.Add(level);
            }
        }

        foreach (var level in HardLevels)
        {
            if (level.CurrentLevelCategory == category)
            {
                levelList.Add(level);
            }
        }

        return levelList;
    }

    /// <summary>
    /// Merges saved data into the existing Level objects instead of replacing them. Each JSON entry
    /// is parsed once into a throwaway Level only to read its LevelPosition; the first level in the
    /// list with that position then parses the same entry. Entries without a matching position are
    /// dropped, and levels with no entry keep their inspector values.
    /// </summary>
    public void ParseJSON(JSONObject jsonData, ref List<Level> levels, LevelDifficulty overrideDifficult = LevelDifficulty.None)
    {
        var jsonLevels = jsonData.GetField("levels");

        // A missing or non-array levels field leaves every level untouched.
        if (jsonLevels != null && jsonLevels.IsArray)
        {
            foreach (var levelData in jsonLevels.list)
            {
                var tempLevel = new Level();
                tempLevel.ParseJSON(levelData);

                foreach (var level in levels)
                {
                    if (level.LevelPosition == tempLevel.LevelPosition)
                    {
                        level.ParseJSON(levelData);
                        // LoadValues passes each list's own difficulty here, so a saved difficulty
                        // cannot move a level into another list's difficulty.
                        if (overrideDifficult != LevelDifficulty.None)
                        {
                            level.CurrentDifficultLevel = overrideDifficult;
                        }
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Expects a JSON array of level numbers, read as floats and truncated to int. Matching is by
    /// LevelNumber across all three lists; levels are only promoted to Perfect, never demoted, and
    /// numbers without a level are ignored.
    /// </summary>
    public void ParsePerfectLevelJson(JSONObject jsonData)
    {
        var perfectLevels = new List<int>();
        foreach (var levelData in jsonData.list)
        {
            perfectLevels.Add((int)levelData.n);
        }

        CheckLevelsForPerfectState(ref EasyLevels, perfectLevels);
        CheckLevelsForPerfectState(ref MediumLevels, perfectLevels);
        CheckLevelsForPerfectState(ref HardLevels, perfectLevels);
    }

    /// <summary>
    /// Counts Done and Perfect levels over all three lists and formats them against the combined
    /// list size; for example 12 finished levels out of 60 give 12/60.
    /// </summary>
    public string GetLevelProgress()
    {
        var levelCount = 0;
        foreach (var levelInfo in EasyLevels)
        {
            if (levelInfo.CurrentLevelStatus == Level.LevelStatus.Perfect ||
                levelInfo.CurrentLevelStatus == Level.LevelStatus.Done)
            {
                levelCount += 1;
            }
        }

        foreach (var levelInfo in MediumLevels)
        {
            if (levelInfo.CurrentLevelStatus == Level.LevelStatus.Perfect ||
                levelInfo.CurrentLevelStatus == Level.LevelStatus.Done)
            {
                levelCount += 1;
            }
        }

        foreach (var levelInfo in HardLevels)
        {
            if (levelInfo.CurrentLevelStatus == Level.LevelStatus.Perfect ||
                levelInfo.CurrentLevelStatus == Level.LevelStatus.Done)
            {
                levelCount += 1;
            }
        }

        return levelCount + "/" + (EasyLevels.Count + MediumLevels.Count + HardLevels.Count);
    }

    /// <summary>
    /// Same count as GetLevelProgress but as a number; UnlockFacebookLevel and ConvertLevelUnlock
    /// compare it against fixed thresholds.
    /// </summary>
    public int GetLevelDone()
    {
        var levelCount = 0;
        foreach (var levelInfo in EasyLevels)
        {
            if (levelInfo.CurrentLevelStatus == Level.LevelStatus.Perfect ||
                levelInfo.CurrentLevelStatus == Level.LevelStatus.Done)
            {
                levelCount += 1;
            }
        }

        foreach (var levelInfo in MediumLevels)
        {
            if (levelInfo.CurrentLevelStatus == Level.LevelStatus.Perfect ||
                levelInfo.CurrentLevelStatus == Level.LevelStatus.Done)
            {
                levelCount += 1;
            }
        }

        foreach (var levelInfo in HardLevels)
        {
            if (levelInfo.CurrentLevelStatus == Level.LevelStatus.Perfect ||
                levelInfo.CurrentLevelStatus == Level.LevelStatus.Done)
            {
                levelCount += 1;
            }
        }

        return levelCount;
    }

    /// <summary>
    /// Counts only Perfect levels, leaving Done ones out; HandleOnRoundFinished copies this into
    /// GoldenShotsCount.
    /// </summary>
    public int GetPerfects()
    {
        var levelCount = 0;
        foreach (var levelInfo in EasyLevels)
        {
            if (levelInfo.CurrentLevelStatus == Level.LevelStatus.Perfect)
            {
                levelCount += 1;
            }
        }

        foreach (var levelInfo in MediumLevels)
        {
            if (levelInfo.CurrentLevelStatus == Level.LevelStatus.Perfect)
            {
                levelCount += 1;
            }
        }

        foreach (var levelInfo in HardLevels)
        {
            if (levelInfo.CurrentLevelStatus == Level.LevelStatus.Perfect)
            {
                levelCount += 1;
            }
        }

        return levelCount;
    }

    /// <summary>
    /// Returns level numbers, not positions, in easy, medium, hard order, which is the form
    /// ParsePerfectLevelJson reads.
    /// </summary>
    public List<int> GetPerfectLevelIds()
    {
        var perfectLevelIds = new List<int>();

        foreach (var levelInfo in EasyLevels)
        {
            if (levelInfo.CurrentLevelStatus == Level.LevelStatus.Perfect)
            {
                perfectLevelIds.Add(levelInfo.LevelNumber);
            }
        }

        foreach (var levelInfo in MediumLevels)
        {
            if (levelInfo.CurrentLevelStatus == Level.LevelStatus.Perfect)
            {
                perfectLevelIds.Add(levelInfo.LevelNumber);
            }
        }

        foreach (var levelInfo in HardLevels)
        {
            if (levelInfo.CurrentLevelStatus == Level.LevelStatus.Perfect)
            {
                perfectLevelIds.Add(levelInfo.LevelNumber);
            }
        }

        return perfectLevelIds;
    }

    /// <summary>
    /// Like GetLevelProgress but counting only Perfect levels.
    /// </summary>
    public string GetPerfectStats()
    {
        var levelCount = 0;
        foreach (var levelInfo in EasyLevels)
        {
            if (levelInfo.CurrentLevelStatus == Level.LevelStatus.Perfect)
            {
                levelCount += 1;
            }
        }

        foreach (var levelInfo in MediumLevels)
        {
            if (levelInfo.CurrentLevelStatus == Level.LevelStatus.Perfect)
            {
                levelCount += 1;
            }
        }

        foreach (var levelInfo in HardLevels)
        {
            if (levelInfo.CurrentLevelStatus == Level.LevelStatus.Perfect)
            {
                levelCount += 1;
            }
        }

        return levelCount + "/" + (EasyLevels.Count + MediumLevels.Count + HardLevels.Count);
    }

    /// <summary>
    /// Entry point for showing a level. If the same position, variance and difficulty are already
    /// loaded, it only raises OnResetLoadedLevel and returns the loaded level without touching the
    /// scene.
    /// </summary>
    public Level LoadLevel(int levelPos, int variance, LevelDifficulty difficulty)
    {
        if (IsPreLoadedLevel(levelPos, variance, difficulty))
        {
            if (OnResetLoadedLevel != null)
            {
                OnResetLoadedLevel();
            }

            return currentLoadedLevel;
        }

        if (OnLoadingLevelStarted != null)
        {
            OnLoadingLevelStarted();
        }

        var level = GetLevelAtPos(levelPos, difficulty);
        // An unknown position falls back to the first level of that difficulty in GetLevelAtPos,
        // and the scene name uses that level's number. D3 pads to three digits, so number 45 with
        // variance 3 gives Level_045_3.
        currentLevelName = "Level_" + level.LevelNumber.ToString("D3") + "_" + variance;

        // Set before the delayed load, so IsPreLoadedLevel and the pickers already treat this
        // level as loaded during the half-second wait.
        currentLoadedLevel = level;
        currentLoadedLevel.CurrentVariance = variance;

        if (OnChangeLevelCategory != null)
        {
            OnChangeLevelCategory(level.CurrentLevelCategory);
        }

        // Cancelling first means only the last of several quick LoadLevel calls loads a scene,
        // using whatever currentLevelName holds when the timer fires. The string must match the
        // method name DelayedLevelLoad.
        CancelInvoke("DelayedLevelLoad");
        Invoke("DelayedLevelLoad", 0.5f);

        return currentLoadedLevel;
    }

    /// <summary>
    /// Loads in single mode, replacing the scenes that are open.
    /// </summary>
    private void DelayedLevelLoad()
    {
        SceneManager.LoadScene(currentLevelName);
    }

    /// <summary>
    /// Picks the next level across all categories. Candidates are playable levels in unlocked
    /// categories with fewer than three solved variances, while solvedLevelCount is counted over
    /// every level regardless of those filters.
    /// </summary>
    public Level GetRandomLevel()
    {
        var levels = new List<Level>();
        levels.AddRange(GetLevelListByDifficulty(LevelDifficulty.Easy));
        levels.AddRange(GetLevelListByDifficulty(LevelDifficulty.Medium));
        levels.AddRange(GetLevelListByDifficulty(LevelDifficulty.Hard));

        var solvedLevelCount = 0;
        var levelList = new List<Level>();
        for (int i = 0; i < levels.Count; i++)
        {
            // IsLevelCategoryUnlocked needs the flag array from LoadValues.
            if (IsLevelCategoryUnlocked(levels[i].CurrentLevelCategory) &&
                (levels[i].CurrentLevelStatus != Level.LevelStatus.Locked &&
                 levels[i].CurrentLevelStatus != Level.LevelStatus.Facebook) &&
                levels[i].SolvedVariances.Count < 3)
            {
                levelList.Add(levels[i]);
            }

            if (levels[i].IsSolved)
            {
                solvedLevelCount += 1;
            }
        }

        // When everything is solved or nothing qualifies, every level in all three lists becomes a
        // candidate, locked ones included.
        if (levels.Count == solvedLevelCount || levelList.Count == 0)
        {
            levelList.Clear();
            levelList.AddRange(GetLevelListByDifficulty(LevelDifficulty.Easy));
            levelList.AddRange(GetLevelListByDifficulty(LevelDifficulty.Medium));
            levelList.AddRange(GetLevelListByDifficulty(LevelDifficulty.Hard));
        }

        var levelResult = new Level();

        // The first three picks are fixed by how many levels are solved: with 0 solved the first
        // candidate, with 1 the second, with 2 the third. From three solved on, GetNewLevel picks
        // at random while steering away from the loaded level.
        switch (solvedLevelCount)
        {
            case 0:
                levelResult = levelList[0];
                break;
            case 1:
                levelResult = levelList[1];
                break;
            case 2:
                levelResult = levelList[2];
                break;
            default:
                levelResult = GetNewLevel(levelList, Random.Range(0, levelList.Count));
                break;
        }

        DebugController.Log("#### GetRandomLevel - level: " + levelResult);

        // Chooses the lowest variance not yet solved; for example solved variances 1 and 3 give 2,
        // and with all three solved it starts again at 1. This writes to the shared Level object.
        if (!levelResult.SolvedVariances.Contains(1))
        {
            levelResult.CurrentVariance = 1;
        }
        else if (!levelResult.SolvedVariances.Contains(2))
        {
            levelResult.CurrentVariance = 2;
        }
        else if (!levelResult.SolvedVariances.Contains(3))
        {
            levelResult.CurrentVariance = 3;
        }
        else
        {
            levelResult.CurrentVariance = 1;
        }

        return levelResult;
    }

    /// <summary>
    /// Like GetRandomLevel but limited to one category, and the currently loaded position is
    /// excluded from the candidates. A fixed pick past the end of the candidates falls back to the
    /// pick across all categories.
    /// </summary>
    public Level GetRandomLevel(LevelCategory levelCategory)
    {
        var levels = new List<Level>();
        levels.AddRange(GetLevelListByCategory(levelCategory));

        DebugController.Log("GetRandomLevel - category: " + levelCategory + " levels count: " + levels.Count);

        // Position -1 means nothing is loaded yet, so no position is excluded.
        int lvlPos = -1;

        if (currentLoadedLevel != null)
        {
            lvlPos = currentLoadedLevel.LevelPosition;
            DebugController.Log("GetRandomLevel - level position: " + lvlPos);
        }

        var solvedLevelCount = 0;
        var levelList = new List<Level>();
        for (int i = 0; i < levels.Count; i++)
        {
            if (levels[i] == null)
            {
                continue;
            }

            if (levels[i].CurrentLevelCategory == levelCategory)
            {
                // The exclusion compares position only, so a level at the loaded position in
                // another difficulty is skipped as well.
                if (lvlPos == -1 || lvlPos != levels[i].LevelPosition)
                {
                    if ((levels[i].CurrentLevelStatus != Level.LevelStatus.Locked &&
                         levels[i].CurrentLevelStatus != Level.LevelStatus.Facebook) &&
                        levels[i].SolvedVariances.Count < 3)
                    {
                        levelList.Add(levels[i]);
                    }
                }
            }
                

            // solvedLevelCount covers the whole category, the excluded and locked levels included,
            // so it can be larger than the candidate count.
            if (levels[i].IsSolved)
            {
                solvedLevelCount += 1;
            }
        }

        DebugController.Log("GetRandomLevel - category: " + levelCategory + " solvedLevelCnt: " + solvedLevelCount + " levelCount: " + levelList.Count);
        // The fallback resets the candidates to the full category list, which puts the loaded
        // level back in.
        if (levels.Count == solvedLevelCount || levelList.Count == 0)
        {
            DebugController.Log("#### GetRandomLevel - we solved all levels");
            levelList.Clear();
            levelList.AddRange(GetLevelListByCategory(levelCategory));
        }

        var levelResult = new Level();

        // The fixed picks mirror the overload without a category, but each checks the candidate
        // count and hands off to the all-category pick when short; for example with 2 solved and
        // only 2 candidates, GetRandomLevel() decides.
        switch (solvedLevelCount)
        {
            case 0:
                if (levelList[0] != null)
                {
                    levelResult = levelList[0];
                }
                else
                {
                    levelResult = GetRandomLevel();
                }
                break;
            case 1:
                if (levelList.Count > 1)
                {
                    levelResult = levelList[1];
                }
                else
                {
                    levelResult = GetRandomLevel();
                }
                break;
            case 2:
                if (levelList.Count > 2)
                {
                    levelResult = levelList[2];
                }
                else
                {
                    levelResult = GetRandomLevel();
                }
                break;
            default:
                levelResult = GetNewLevel(levelList, Random.Range(0, levelList.Count));
                break;
        }

        // A null entry that came in through the fallback list is replaced by the all-category
        // pick.
        if (levelResult == null)
        {
            levelResult = GetRandomLevel();
        }

        DebugController.Log("#### GetRandomLevel with category - level: " + levelResult);

        if (!levelResult.SolvedVariances.Contains(1))
        {
            levelResult.CurrentVariance = 1;
        }
        else if (!levelResult.SolvedVariances.Contains(2))
        {
            levelResult.CurrentVariance = 2;
        }
        else if (!levelResult.SolvedVariances.Contains(3))
        {
            levelResult.CurrentVariance = 3;
        }
        else
        {
            levelResult.CurrentVariance = 1;
        }

        return levelResult;
    }

    /// <summary>
    /// Ignores category unlocks and solved variances; only Locked and the Facebook status exclude a
    /// level. The variance is 1, 2 or 3, since Random.Range with ints excludes the upper bound.
    /// Returns null when no level of that difficulty is playable.
    /// </summary>
    public Level GetRandomLevelForDifficulty(LevelDifficulty difficulty)
    {
        var levels = GetLevelListByDifficulty(difficulty);

        var playableLevels = new List<Level>();

        for (int i = 0; i < levels.Count; i++)
        {
            if (levels[i].CurrentLevelStatus != Level.LevelStatus.Locked &&
                levels[i].CurrentLevelStatus != Level.LevelStatus.Facebook)
            {
                playableLevels.Add(levels[i]);
            }
        }

        if (playableLevels.Count > 0)
        {
            var level = GetNewLevel(playableLevels, Random.Range(0, playableLevels.Count));
            level.CurrentVariance = Random.Range(1, 4);
            return level;
        }

        return null;
    }

    /// <summary>
    /// Same rules as GetRandomLevelForDifficulty, restricted to one category instead of one
    /// difficulty.
    /// </summary>
    public Level GetRandomLevelForCategory(LevelCategory category)
    {
        var levels = GetLevelListByCategory(category);

        var playableLevels = new List<Level>();

        for (int i = 0; i < levels.Count; i++)
        {
            if (levels[i].CurrentLevelStatus != Level.LevelStatus.Locked &&
                levels[i].CurrentLevelStatus != Level.LevelStatus.Facebook)
            {
                playableLevels.Add(levels[i]);
            }
        }

        if (playableLevels.Count > 0)
        {
            var level = GetNewLevel(playableLevels, Random.Range(0, playableLevels.Count));
            level.CurrentVariance = Random.Range(1, 4);
            return level;
        }

        return null;
    }

    /// <summary>
    /// Counts every level that is neither Locked nor in the Facebook status, so Unlocked levels
    /// count along with Done and Perfect ones.
    /// </summary>
    public int GetFinishedLevelCountByDifficulty(LevelDifficulty levelDifficulty)
    {

        var levels = GetLevelListByDifficulty(levelDifficulty);

        var finishedLevelCount = 0;
        for (int i = 0; i < levels.Count; i++)
        {
            if (levels[i].CurrentLevelStatus != Level.LevelStatus.Locked &&
                levels[i].CurrentLevelStatus != Level.LevelStatus.Facebook)
            {
                finishedLevelCount += 1;
            }
        }

        return finishedLevelCount;
    }

    /// <summary>
    /// Works on variance 1 scenes only and loads additively after unloading the previous one; for
    /// example 3 then 4 unloads Level_003_1 and adds Level_004_1. It leaves currentLoadedLevel and
    /// currentLevelName unchanged.
    /// </summary>
    public void LoadLevelForScreenshot(int lastLevel, int newLevel)
    {
        string sceneName = "Level_" + lastLevel.ToString("D3") + "_1";

        if (!string.IsNullOrEmpty(sceneName))
        {
            SceneManager.UnloadSceneAsync(sceneName);
        }

        sceneName = "Level_" + newLevel.ToString("D3") + "_1";

        SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
    }

    /// <summary>
    /// Searches Easy, Medium, then Hard by casting 0 to 2 to the enum; the first list holding the
    /// number wins, and an unknown number reports Easy.
    /// </summary>
    public LevelDifficulty GetLevelDifficulty(int levelNumber)
    {
        for (int i = 0; i < 3; i++)
        {
            LevelDifficulty levelDifficulty = (LevelDifficulty)i;
            List<Level> levels = GetLevelListByDifficulty(levelDifficulty);

            foreach (Level level in levels)
            {
                if (level.LevelNumber == levelNumber)
                {
                    return levelDifficulty;
                }
            }
        }

        return LevelDifficulty.Easy;
    }

    public LevelCategory GetLevelCategory(int levelNumber)
    {
        return GetLevelCategoryByLevelNumber(levelNumber);
    }

    /// <summary>
    /// A match stores a position, not a level number, so the position is first resolved within the
    /// match's difficulty; a position with no level reports NewDawn.
    /// </summary>
    public LevelCategory GetLevelCategory(MultiplayerMatch match)
    {
        int levelNumber = GetLevelNumberByPositionAndDifficulty(match.Level, match.CurrentDifficultLevel);
        if (levelNumber == -1)
        {
            return LevelCategory.NewDawn;
        }

        return GetLevelCategoryByLevelNumber(levelNumber);
    }

    /// <summary>
    /// Only relays the OnStartLevel event; no level state changes here.
    /// </summary>
    public void StartLevel()
    {
        if (OnStartLevel != null)
        {
            OnStartLevel();
        }
    }

    /// <summary>
    /// Falls back to the first level of the difficulty when no position matches, so a non-empty
    /// list returns a level for any position.
    /// </summary>
    public Level GetLevelAtPos(int pos, LevelDifficulty difficulty)
    {
        List<Level> levelList = GetLevelListByDifficulty(difficulty);
        foreach (Level level in levelList)
        {
            if (level.LevelPosition == pos)
            {
                return level;
            }
        }

        return levelList[0];
    }

    /// <summary>
    /// Returns the 1-based place of a position within the category's easy, medium, hard order, or 0
    /// when it is not found. For example, if the category holds positions 4, 9 and 2 in that order,
    /// position 9 gives 2; with duplicate positions the first one wins.
    /// </summary>
    public int GetCorrectLevelPositionOfCategory(int levelPosition, LevelCategory levelCategory)
    {
        var levels = GetLevelListByCategory(levelCategory);

        int positionInCategory = 1;
        foreach (Level level in levels)
        {
            if (level.LevelPosition == levelPosition)
            {
                return positionInCategory;
            }

            positionInCategory += 1;
        }

        return 0;
    }

    /// <summary>
    /// Same as GetCorrectLevelPositionOfCategory, but matched by level number.
    /// </summary>
    public int GetCorrectLevelPositionOfCategoryByLevelNumber(int levelNumber, LevelCategory levelCategory)
    {
        var levels = GetLevelListByCategory(levelCategory);

        int positionInCategory = 1;
        foreach (Level level in levels)
        {
            if (level.LevelNumber == levelNumber)
            {
                return positionInCategory;
            }

            positionInCategory += 1;
        }

        return 0;
    }

    /// <summary>
    /// Passes the all-category pick to LoadLevel, which only resets the scene if that exact level
    /// and variance are already loaded.
    /// </summary>
    public void PreLoadLevel()
    {
        var level = GetRandomLevel();
        LoadLevel(level.LevelPosition, level.CurrentVariance, level.CurrentDifficultLevel);
    }

    /// <summary>
    /// A locked category falls back to the all-category pick instead of loading from it.
    /// </summary>
    public void PreLoadLevel(LevelCategory levelCategory)
    {
        if (!isCategoryUnlocked[(int)levelCategory])
        {
            PreLoadLevel();
            return;
        }

        var level = GetRandomLevel(levelCategory);
        LoadLevel(level.LevelPosition, level.CurrentVariance, level.CurrentDifficultLevel);
    }

    /// <summary>
    /// Converts every level in the Facebook status. Easy ones become Unlocked; medium ones become
    /// Unlocked only when more than 17 levels are done and Locked otherwise, and hard ones likewise
    /// above 45. For example 20 done levels unlock medium and lock hard. HandleOnRoundFinished
    /// reads the pref written at the end.
    /// </summary>
    public void UnlockFacebookLevel()
    {
        UnlockFacebookLevel(EasyLevels, Level.LevelStatus.Unlocked);
        int doneLevelCount = Instance.GetLevelDone();
        if (doneLevelCount > 17)
        {
            UnlockFacebookLevel(MediumLevels, Level.LevelStatus.Unlocked);
        }
        else
        {
            UnlockFacebookLevel(MediumLevels, Level.LevelStatus.Locked);
        }

        if (doneLevelCount > 45)
        {
            UnlockFacebookLevel(HardLevels, Level.LevelStatus.Unlocked);
        }
        else
        {
            UnlockFacebookLevel(HardLevels, Level.LevelStatus.Locked);
        }

        PlayerPrefs.SetInt("IsPlayerUnlockedFacebookLevels", 1);
    }

    /// <summary>
    /// Only clears the pending index so that GetCategoryIndexToUnlock reports -1; the flag itself
    /// was already set in HandleOnGameScoreChanged.
    /// </summary>
    public void UnlockCategory()
    {
        categoryToUnlock = -1;
    }

    /// <summary>
    /// Starts at index 1 and leaves the NewDawn flag as it is. Each category, even one already
    /// unlocked, gets up to three more of its Locked levels opened, and the result is saved at
    /// once.
    /// </summary>
    public void UnlockAllCategories()
    {
        for (int index = 1; index < isCategoryUnlocked.Length; index++)
        {
            isCategoryUnlocked[index] = true;
            UnlockFirstThreeLevelsAfterUnlockCategory((LevelCategory)index);
        }

        SaveValues();
    }

    /// <summary>
    /// Reads the counts filled by SetCategoryLevelCounts.
    /// </summary>
    public int GetLevelCountOfCategory(LevelCategory levelCategory)
    {
        return categoryLevelCounts[(int)levelCategory];
    }

    /// <summary>
    /// Counts Done and Perfect levels of the category across all three lists.
    /// </summary>
    public int GetFinishedLevelCountOfCategory(LevelCategory levelCategory)
    {
        var levelCount = 0;
        foreach (var levelInfo in EasyLevels)
        {
            if (levelInfo.CurrentLevelCategory == levelCategory)
            {
                if (levelInfo.CurrentLevelStatus == Level.LevelStatus.Done ||
                    levelInfo.CurrentLevelStatus == Level.LevelStatus.Perfect)
                {
                    levelCount += 1;
                }
            }
        }

        foreach (var levelInfo in MediumLevels)
        {
            if (levelInfo.CurrentLevelCategory == levelCategory)
            {
                if (levelInfo.CurrentLevelStatus == Level.LevelStatus.Done ||
                    levelInfo.CurrentLevelStatus == Level.LevelStatus.Perfect)
                {
                    levelCount += 1;
                }
            }
        }

        foreach (var levelInfo in HardLevels)
        {
            if (levelInfo.CurrentLevelCategory == levelCategory)
            {
                if (levelInfo.CurrentLevelStatus == Level.LevelStatus.Done ||
                    levelInfo.CurrentLevelStatus == Level.LevelStatus.Perfect)
                {
                    levelCount += 1;
                }
            }
        }

        return levelCount;
    }

    /// <summary>
    /// Returns -1 when no unlock is pending.
    /// </summary>
    public int GetCategoryIndexToUnlock()
    {
        return categoryToUnlock;
    }

    #region Private_Methods

    /// <summary>
    /// Runs before OnEnable, so Instance is set by the time the event handlers are attached.
    /// </summary>
    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Only levels currently in the Facebook status change; every other status is kept.
    /// </summary>
    void UnlockFacebookLevel(List<Level> levels, Level.LevelStatus levelStatus)
    {
        foreach (var level in levels)
        {
            if (level.CurrentLevelStatus == Level.LevelStatus.Facebook)
            {
                level.CurrentLevelStatus = levelStatus;
            }
        }
    }

    /// <summary>
    /// Returns levelList[index] unless that is the loaded level, meaning the same position and
    /// difficulty. It then steps to the next entry, or to the previous one at the end of the list;
    /// for example with 3 candidates and index 2 matching, index 1 is returned. A one-entry list
    /// returns the loaded level anyway.
    /// </summary>
    private Level GetNewLevel(List<Level> levelList, int index)
    {
        Level pickedLevel = levelList[index];
        if (currentLoadedLevel != null)
        {
            if (pickedLevel.LevelPosition == currentLoadedLevel.LevelPosition &&
                pickedLevel.CurrentDifficultLevel == currentLoadedLevel.CurrentDifficultLevel)
            {
                if (levelList.Count > index + 1)
                {
                    pickedLevel = levelList[index + 1];
                }
                else if ((index - 1) >= 0)
                {
                    pickedLevel = levelList[index - 1];
                }
            }
        }

        return pickedLevel;
    }

    /// <summary>
    /// Returns -1 for a position with no level in that difficulty.
    /// </summary>
    private int GetLevelNumberByPositionAndDifficulty(int position, LevelDifficulty levelDifficulty)
    {
        List<Level> levelList = GetLevelListByDifficulty(levelDifficulty);

        foreach (Level level in levelList)
        {
            if (level.LevelPosition == position)
            {
                return level.LevelNumber;
            }
        }

        return -1;
    }

    /// <summary>
    /// Rebuilds each category list in turn by casting 0 to 4; an unknown number reports NewDawn.
    /// </summary>
    private LevelCategory GetLevelCategoryByLevelNumber(int levelNumber)
    {
        for (int i = 0; i < 5; i++)
        {
            LevelCategory category = (LevelCategory)i;
            List<Level> levelList = GetLevelListByCategory(category);
            foreach (Level level in levelList)
            {
                if (level.LevelNumber == levelNumber)
                {
                    return category;
                }
            }
        }

        return LevelCategory.NewDawn;
    }

    private void DestroyLevel()
    {
        DestroyCurrentPlayRoom();
    }

    /// <summary>
    /// Reads only the last character of the scene name, so variances must stay single digits; for
    /// example Level_012_3 gives 3. Before any load it reports 1.
    /// </summary>
    private int GetPreLoadedLevelVariance()
    {
        if (string.IsNullOrEmpty(currentLevelName))
        {
            return 1;
        }

        string varianceString = currentLevelName.Substring(currentLevelName.Length - 1, 1);

        return int.Parse(varianceString);
    }

    /// <summary>
    /// All three of position, variance and difficulty must match. The variance is read from the
    /// loaded scene name, because the random pickers overwrite CurrentVariance on the shared Level
    /// objects.
    /// </summary>
    private bool IsPreLoadedLevel(int levelPos, int variance, LevelDifficulty difficulty)
    {
        if (currentLoadedLevel == null)
        {
            return false;
        }

        if (currentLoadedLevel.LevelPosition == levelPos && variance == GetPreLoadedLevelVariance() && difficulty == currentLoadedLevel.CurrentDifficultLevel)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Handlers attach while the component is enabled and detach in OnDisable. The events are
    /// static, so leaving a handler attached would keep calling a disabled or destroyed controller.
    /// </summary>
    private void OnEnable()
    {
        SaveController.OnSaveGameLoaded += HandleOnSaveGameLoaded;
        GuiController.OnBackButtonClicked += HandleOnBackButtonClicked;
        GameController.OnRoundFinished += HandleOnRoundFinished;
        PlayerPackage.OnGameScoreChanged += HandleOnGameScoreChanged;
    }

    private void OnDisable()
    {
        SaveController.OnSaveGameLoaded -= HandleOnSaveGameLoaded;
        GuiController.OnBackButtonClicked -= HandleOnBackButtonClicked;
        GameController.OnRoundFinished -= HandleOnRoundFinished;
        PlayerPackage.OnGameScoreChanged -= HandleOnGameScoreChanged;
    }

    /// <summary>
    /// Promotes matching levels to Perfect in place; levels missing from the number list keep their
    /// status.
    /// </summary>
    void CheckLevelsForPerfectState(ref List<Level> levels, List<int> perfectLevelNumbers)
    {
        foreach (var level in levels)
        {
            if (!perfectLevelNumbers.Contains(level.LevelNumber))
            {
                continue;
            }

            if (level.CurrentLevelStatus != Level.LevelStatus.Perfect)
            {
                level.CurrentLevelStatus = Level.LevelStatus.Perfect;
            }
        }
    }

    /// <summary>
    /// Handles the end of a multiplayer round. The match's position and difficulty identify one
    /// level in its category, whose status, score awards and solved variance are updated. At most
    /// one further Locked level of the category is then opened, and the result screen follows after
    /// a delay.
    /// </summary>
    void HandleOnRoundFinished(MultiplayerMatch match, bool perfect)
    {
        bool hasUnlockedLevel = false;
        Level unlockedLevel = null;

        List<Level> levelList = new List<Level>();
        LevelCategory levelCategory = GetLevelCategory(match);
        levelList = GetLevelListByCategory(levelCategory);

        for (int i = 0; i < levelList.Count; i++)
        {
            if (levelList[i].LevelPosition == match.Level &&
                levelList[i].CurrentDifficultLevel == match.CurrentDifficultLevel)
            {
                if (!levelList[i].IsSolved)
                {
                    // Progress is recorded when the local player created the match, when the level
                    // is not in the Facebook status, or once those levels have been unlocked for
                    // this player.
                    if (match.MatchData.PlayerCreated.PlayerId == GameState.Instance.Player.PlayerId ||
                        levelList[i].CurrentLevelStatus != Level.LevelStatus.Facebook ||
                        PlayerPrefs.GetInt("IsPlayerUnlockedFacebookLevels", 0) == 1)
                    {
                        levelList[i].CurrentLevelStatus = Level.LevelStatus.Done;
                        hasUnlockedLevel = true;
                        GameController.Instance.AddGameScore(GameController.GameScoreType.FinishNewLevel);
                    }
                }

                // This difficulty award is given on every finish, first or repeated.
                switch (match.CurrentDifficultLevel)
                {
                    case LevelDifficulty.Easy:
                        GameController.Instance.AddGameScore(GameController.GameScoreType.FinishLevelEasy);
                        break;
                    case LevelDifficulty.Medium:
                        GameController.Instance.AddGameScore(GameController.GameScoreType.FinishLevelMiddle);
                        break;
                    case LevelDifficulty.Hard:
                        GameController.Instance.AddGameScore(GameController.GameScoreType.FinishLevelHard);
                        break;
                }

                // The first-time check reads the status before it is set to Perfect below; moving
                // that assignment above this test would turn every first perfect into a repeat
                // award.
                if (perfect)
                {
                    if (levelList[i].CurrentLevelStatus != Level.LevelStatus.Perfect)
                    {
                        GameController.Instance.AddGameScore(GameController.GameScoreType.FirstTimeLevelPerfect);
                    }
                    else
                    {
                        switch (match.CurrentDifficultLevel)
                        {
                            case LevelDifficulty.Easy:
                                GameController.Instance.AddGameScore(GameController.GameScoreType.PerfectLevelEasy);
                                break;
                            case LevelDifficulty.Medium:
                                GameController.Instance.AddGameScore(GameController.GameScoreType.PerfectLevelMiddle);
                                break;
                            case LevelDifficulty.Hard:
                                GameController.Instance.AddGameScore(GameController.GameScoreType.PerfectLevelHard);
                                break;
                        }
                    }

                    if (match.MatchData.PlayerCreated.PlayerId == GameState.Instance.Player.PlayerId ||
                        levelList[i].CurrentLevelStatus != Level.LevelStatus.Facebook ||
                        PlayerPrefs.GetInt("IsPlayerUnlockedFacebookLevels", 0) == 1)
                    {
                        levelList[i].CurrentLevelStatus = Level.LevelStatus.Perfect;
                        // Recounts all perfects after the change, so the count includes this
                        // level.
                        GameState.Instance.Player.GoldenShotsCount = Instance.GetPerfects();
                    }
                }

                // Recorded whether or not the status could be changed above.
                levelList[i].SetLevelAsSolved(match.Variance);

                break;
            }
        }

        // A level is opened only when this round made an unsolved level Done and its category is
        // unlocked; the first Locked level in easy, medium, hard order is the one opened.
        if (isCategoryUnlocked[(int)levelCategory] && hasUnlockedLevel)
        {
            levelList.Clear();
            levelList.AddRange(GetLevelListByCategory(levelCategory));

            for (int i = 0; i < levelList.Count; i++)
            {
                if (levelList[i].CurrentLevelStatus == Level.LevelStatus.Locked)
                {
                    levelList[i].CurrentLevelStatus = Level.LevelStatus.Unlocked;
                    unlockedLevel = levelList[i];

                    // Relies on the enum order Easy < Medium < Hard, and never lowers the player's
                    // level.
                    if (levelList[i].CurrentDifficultLevel == LevelDifficulty.Medium && GameState.Instance.Player.PlayerLevel < LevelDifficulty.Medium)
                    {
                        GameState.Instance.Player.PlayerLevel = LevelDifficulty.Medium;
                    }

                    if (levelList[i].CurrentDifficultLevel == LevelDifficulty.Hard && GameState.Instance.Player.PlayerLevel < LevelDifficulty.Hard)
                    {
                        GameState.Instance.Player.PlayerLevel = LevelDifficulty.Hard;
                    }

                    break;
                }
            }
        }

        if (unlockedLevel != null)
        {
            if (OnUnlockLevel != null)
            {
                OnUnlockLevel(unlockedLevel);
            }

            // The longer wait gives unlock listeners 3.3 seconds before the result screen, against
            // 1 second when nothing was unlocked.
            StartCoroutine(OpenResultScreenAfterUnlockAnimation(match));
        }
        else
        {
            StartCoroutine(OpenResultScreenAfterDelay(match));
        }
    }

    IEnumerator OpenResultScreenAfterDelay(MultiplayerMatch match)
    {
        yield return new WaitForSeconds(1f);
        GuiController.Instance.OpenResultScreen(match);
    }

    IEnumerator OpenResultScreenAfterUnlockAnimation(MultiplayerMatch match)
    {
        yield return new WaitForSeconds(3.3f);

        GuiController.Instance.OpenResultScreen(match);
    }

    void HandleOnBackButtonClicked()
    {
        if (GameState.Instance.CurrentGameScreen == GameState.GameScreen.PlayRoom)
        {
            PopupController.Instance.ShowCancelGamePopup();
        }
    }

    /// <summary>
    /// Walks categories from index 1, so NewDawn is never unlocked here. It skips unlocked ones and
    /// stops after the first locked category whose threshold the score meets; for example with
    /// EndlessPaths and Sunset both locked and both thresholds met, only EndlessPaths unlocks now,
    /// and Sunset waits for the next score change.
    /// </summary>
    void HandleOnGameScoreChanged(long score)
    {
        for (int i = 1; i < isCategoryUnlocked.Length; i++)
        {
            if (!isCategoryUnlocked[i])
            {
                var levelCategory = (LevelCategory)i;
                if (GetPointsForLevelCategory(levelCategory) <= score)
                {
                    isCategoryUnlocked[i] = true;
                    UnlockFirstThreeLevelsAfterUnlockCategory(levelCategory);
                    categoryToUnlock = i;
                    if (OnUnlockCategory != null)
                    {
                        OnUnlockCategory(levelCategory);
                    }

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Opens up to three Locked levels in easy, medium, hard order, counting only the levels it
    /// changes; a category with fewer locked levels has all of them opened.
    /// </summary>
    private void UnlockFirstThreeLevelsAfterUnlockCategory(LevelCategory levelCategory)
    {
        var levels = GetLevelListByCategory(levelCategory);

        var unlockedCount = 0;
        foreach (var level in levels)
        {
            if (level.CurrentLevelStatus == Level.LevelStatus.Locked)
            {
                unlockedCount += 1;
                level.CurrentLevelStatus = Level.LevelStatus.Unlocked;
                if (unlockedCount == 3)
                {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Unloads the current level scene only when GetSceneByName finds it among the loaded scenes,
    /// then frees assets no longer referenced.
    /// </summary>
    void DestroyCurrentPlayRoom()
    {
        if (!string.IsNullOrEmpty(currentLevelName))
        {
            Scene currentScene = SceneManager.GetSceneByName(currentLevelName);

            if (currentScene.IsValid())
            {
                SceneManager.UnloadSceneAsync(currentLevelName);

                Resources.UnloadUnusedAssets();
            }
        }
    }

    /// <summary>
    /// Preloads a random level once the save has loaded, but only after the tutorial has been
    /// shown.
    /// </summary>
    void HandleOnSaveGameLoaded()
    {
        if (TutorialController.Instance.IsTutorialWasShown())
        {
            PreLoadLevel();
        }
    }

    #endregion

    #region Load_Save
    /// <summary>
    /// Restores the level lists and category flags from PlayerPrefs and must run before anything
    /// that indexes isCategoryUnlocked. The IsLevelConvertionDone flag splits the path: converted
    /// saves rebuild flags from the pro version, the saved array or the score, while unconverted
    /// ones either start with NewDawn only or go through ConvertLevelUnlock once.
    /// </summary>
    public void LoadValues()
    {
        var loadedEasyLevelsObject = new JSONObject(PlayerPrefs.GetString("easyLevels"));
        // Each list is parsed with its own difficulty as the override.
        ParseJSON(loadedEasyLevelsObject, ref EasyLevels, LevelDifficulty.Easy);

        var loadedMediumLevelsObject = new JSONObject(PlayerPrefs.GetString("mediumLevels"));
        ParseJSON(loadedMediumLevelsObject, ref MediumLevels, LevelDifficulty.Medium);

        var loadedHardLevelsObject = new JSONObject(PlayerPrefs.GetString("hardLevels"));
        ParseJSON(loadedHardLevelsObject, ref HardLevels, LevelDifficulty.Hard);

        isCategoryUnlocked = new bool[5];

        if (PlayerPrefs.GetInt("IsLevelConvertionDone", 0) == 1)
        {
            // The pro version unlocks every category, NewDawn included, without reading the saved
            // array.
            if (IAPController.Instance.PlayerHasProVersion)
            {
                for (int i = 0; i < isCategoryUnlocked.Length; i++)
                {
                    isCategoryUnlocked[i] = true;
                }
            }
            else
            {
                if (GameState.Instance.Player == null)
                {
                    return;
                }

                var loadedUnlockedCategories =
                    new JSONObject(PlayerPrefs.GetString("unlockedCategories"));
                // An empty or missing save parses to no array.
                if (!loadedUnlockedCategories.IsArray)
                {
                    long playerScore = GameState.Instance.Player.PlayerScore;
                    for (int i = 0; i < isCategoryUnlocked.Length; i++)
                    {
                        // A score at or above either array's entry unlocks the category; for
                        // example an old threshold of 500, a current one of 800 and a score of 600
                        // unlock it.
                        if (playerScore >= GetOldPointsForLevelCategory((LevelCategory)i) ||
                            playerScore >= GetPointsForLevelCategory((LevelCategory)i))
                        {
                            isCategoryUnlocked[i] = true;
                        }
                        else
                        {
                            isCategoryUnlocked[i] = false;
                        }
                    }

                    // Tops up every unlocked category to three levels with the Unlocked status.
                    CheckForThreeUnlockedLevelsOfCategory();
                }
                else
                {
                    if (loadedUnlockedCategories.IsArray)
                    {
                        var categoryIndex = 0;
                        // Flags are restored by their position in the saved array, which
                        // SaveValues writes in category order.
                        foreach (var categoryIsUnlocked in loadedUnlockedCategories.list)
                        {
                            isCategoryUnlocked[categoryIndex] = categoryIsUnlocked.b;
                            categoryIndex += 1;
                        }
                    }
                }

                for (int i = 0; i < isCategoryUnlocked.Length; i++)
                    isCategoryUnlocked[i] = GameState.Instance.Player.PlayerScore >= GetPointsForLevelCategory((LevelCategory)i);
            }

            FirstTimePerfectLevelSyncDone =
                    PlayerPrefs.GetInt("firstTimePerfectLevelSyncDone", 0) == 1;
            SetCategoryLevelCounts();
        }
        else
        {
            // When the tutorial has not been shown, conversion is marked done without converting
            // and only NewDawn is unlocked; otherwise ConvertLevelUnlock derives the flags from
            // progress.
            if (PlayerPrefs.GetInt("IsTutorialWasShown", 0) == 0)
            {
                PlayerPrefs.SetInt("IsLevelConvertionDone", 1);
                SetCategoryLevelCounts();
                isCategoryUnlocked[(int)LevelCategory.NewDawn] = true;
            }
            else
            {
                ConvertLevelUnlock();
                SetCategoryLevelCounts();
            }
        }
    }

    /// <summary>
    /// NewDawn always unlocks, Sunset above 17 done levels, DarkestNight above 45, and EndlessPaths
    /// and TheAncientCube by score; for example 30 done levels unlock NewDawn and Sunset but not
    /// DarkestNight. The conversion flag written at the end keeps LoadValues from running this
    /// again.
    /// </summary>
    private void ConvertLevelUnlock()
    {
        var doneLevelCount = GetLevelDone();
        isCategoryUnlocked[(int)LevelCategory.NewDawn] = true;

        if (doneLevelCount > 17)
        {
            isCategoryUnlocked[(int)LevelCategory.Sunset] = true;
        }

        if (doneLevelCount > 45)
        {
            isCategoryUnlocked[(int)LevelCategory.DarkestNight] = true;
        }
        isCategoryUnlocked[(int)LevelCategory.EndlessPaths] = GameState.Instance.Player.PlayerScore >= GetPointsForLevelCategory(LevelCategory.EndlessPaths);
        isCategoryUnlocked[(int)LevelCategory.TheAncientCube] = GameState.Instance.Player.PlayerScore >= GetPointsForLevelCategory(LevelCategory.TheAncientCube);
        CheckUnlockOfNewCategories();

        PlayerPrefs.SetInt("IsLevelConvertionDone", 1);
    }

    /// <summary>
    /// Only the two score-based categories get their first three Locked levels opened here;
    /// categories unlocked by done-level counts are left as they are.
    /// </summary>
    private void CheckUnlockOfNewCategories()
    {
        if (isCategoryUnlocked[(int)LevelCategory.EndlessPaths])
            UnlockFirstThreeLevelsAfterUnlockCategory(LevelCategory.EndlessPaths);

        if (isCategoryUnlocked[(int)LevelCategory.TheAncientCube])
            UnlockFirstThreeLevelsAfterUnlockCategory(LevelCategory.TheAncientCube);
    }

    /// <summary>
    /// Only levels with status Unlocked are counted, not Done or Perfect ones; for example 2
    /// Unlocked levels lead to one more Locked level being opened. A category whose levels are all
    /// finished opens nothing, because none of them is Locked.
    /// </summary>
    private void CheckForThreeUnlockedLevelsOfCategory()
    {
        for (int i = 0; i < isCategoryUnlocked.Length; i++)
        {
            if (isCategoryUnlocked[i])
            {
                var levels = GetLevelListByCategory((LevelCategory)i);

                var foundUnlockedLevels = 0;
                for (int levelIndex = 0; levelIndex < levels.Count; levelIndex++)
                {
                    if (levels[levelIndex].CurrentLevelStatus == Level.LevelStatus.Unlocked)
                    {
                        foundUnlockedLevels += 1;
                    }
                }

                if (foundUnlockedLevels < 3)
                {
                    // One locked level is unlocked per missing level, up to three unlocked.
                    for (int j = 0; j < 3 - foundUnlockedLevels; j++)
                    {
                        foreach (var level in levels)
                        {
                            if (level.CurrentLevelStatus == Level.LevelStatus.Locked)
                            {
                                DebugController.Log("CheckForThreeUnlockedLevelsOfCategory - level: " + level.LevelNumber);
                                level.CurrentLevelStatus = Level.LevelStatus.Unlocked;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Allocates five entries, one per LevelCategory value, replacing whatever the inspector held.
    /// </summary>
    private void SetCategoryLevelCounts()
    {
        categoryLevelCounts = new int[5];
        for (int i = 0; i < categoryLevelCounts.Length; i++)
            categoryLevelCounts[i] = CalcLevelCountOfCategory((LevelCategory)i);
    }

    private int CalcLevelCountOfCategory(LevelCategory levelCategory)
    {
        int levelCount = 0;
        foreach (var levelInfo in EasyLevels)
        {
            if (levelInfo.CurrentLevelCategory == levelCategory)
            {
                levelCount += 1;
            }
        }

        foreach (var levelInfo in MediumLevels)
        {
            if (levelInfo.CurrentLevelCategory == levelCategory)
            {
                levelCount += 1;
            }
        }

        foreach (var levelInfo in HardLevels)
        {
            if (levelInfo.CurrentLevelCategory == levelCategory)
            {
                levelCount += 1;
            }
        }

        return levelCount;
    }

    /// <summary>
    /// Writes each difficulty list in the format ParseJSON reads, then the category flags as a JSON
    /// array of booleans in category order and the sync flag as 0 or 1. Needs the flag array from
    /// LoadValues.
    /// </summary>
    public void SaveValues()
    {
        PlayerPrefs.SetString("easyLevels", GetJSON(LevelDifficulty.Easy).ToString());
        PlayerPrefs.SetString("mediumLevels", GetJSON(LevelDifficulty.Medium).ToString());
        PlayerPrefs.SetString("hardLevels", GetJSON(LevelDifficulty.Hard).ToString());

        var unlockedCategories = new JSONObject(JSONObject.Type.ARRAY);

        for (int i = 0; i < isCategoryUnlocked.Length; i++)
        {
            unlockedCategories.Add(isCategoryUnlocked[i]);
        }

        PlayerPrefs.SetString("unlockedCategories", unlockedCategories.ToString());
        PlayerPrefs.SetInt("firstTimePerfectLevelSyncDone", FirstTimePerfectLevelSyncDone ? 1 : 0);
    }

    #endregion
}
