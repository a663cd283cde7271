/*
 * Level holds one level's progress (position, status, difficulty, solved flag, solved variances,
 * category) and converts it to and from a JSON object and UTF-8 bytes. GetJSON builds the object
 * that SerializeJSON encodes and ToString turns back into text, while DeserializeJSON resets the
 * instance and then lets ParseJSON overwrite it from the data. LevelNumber and CurrentVariance are
 * not written by GetJSON or read by ParseJSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

[Serializable]
public class Level
{
    public int LevelPosition;
    public int LevelNumber;

    public enum LevelStatus
    {
        Locked,
        Unlocked,
        Done,
        Perfect,
        Facebook
    }

    public LevelStatus CurrentLevelStatus;
    public LevelController.LevelDifficulty CurrentDifficultLevel;
    public bool IsSolved;
    public List<int> SolvedVariances;
    public int CurrentVariance;
    public LevelController.LevelCategory CurrentLevelCategory;

    /// <summary>
    /// Calling Reset gives a non-null SolvedVariances list, which SetLevelAsSolved and GetJSON use
    /// without a null check.
    /// </summary>
    public Level()
    {
        Reset();
    }

    public Level(int levelPosition, int levelNumber, LevelStatus levelStatus,
        LevelController.LevelDifficulty difficultLevel, bool isSolved, LevelController.LevelCategory levelCategory)
    {
        LevelPosition = levelPosition;
        LevelNumber = levelNumber;
        CurrentLevelStatus = levelStatus;
        CurrentDifficultLevel = difficultLevel;
        IsSolved = isSolved;
        SolvedVariances = new List<int>();
        CurrentLevelCategory = levelCategory;
    }

    /// <summary>
    /// Records each variance once, so solving variance 2 twice leaves SolvedVariances as [2].
    /// </summary>
    public void SetLevelAsSolved(int variance)
    {
        IsSolved = true;
        if (!SolvedVariances.Contains(variance))
        {
            SolvedVariances.Add(variance);
        }
    }

    public JSONObject GetJSON()
    {
        JSONObject data = new JSONObject();
        data.AddField("level_pos", LevelPosition);
        // Enums are stored as their int values and cast back in ParseJSON, so reordering enum
        // members changes what saved numbers mean.
        data.AddField("level_status", (int) CurrentLevelStatus);
        data.AddField("difficulty", (int) CurrentDifficultLevel);
        data.AddField("is_solved", IsSolved);
        JSONObject solvedVariances = new JSONObject(JSONObject.Type.ARRAY);
        foreach (var variance in SolvedVariances)
        {
            solvedVariances.Add(variance);
        }
        data.AddField("solved_variances", solvedVariances);
        data.AddField("category", (int) CurrentLevelCategory);
        return data;
    }

    public void ParseJSON(JSONObject jsonData)
    {
        jsonData.GetField(ref LevelPosition, "level_pos");

        var levelStatus = jsonData.GetField("level_status");
        if (levelStatus != null)
        {
            CurrentLevelStatus = (LevelStatus) (int) levelStatus.n;
        }

        var difficulty = jsonData.GetField("difficulty");
        if (difficulty != null)
        {
            CurrentDifficultLevel = (LevelController.LevelDifficulty) (int) difficulty.n;
        }

        jsonData.GetField(ref IsSolved, "is_solved");

        // The list is replaced rather than merged; if the key is absent or not an array, the level
        // ends up with no solved variances.
        SolvedVariances = new List<int>();
        var solvedVariances = jsonData.GetField("solved_variances");
        if (solvedVariances != null && solvedVariances.IsArray)
        {
            foreach (JSONObject solvedVarianceData in solvedVariances.list)
            {
                // JSON numbers are read from the float field n and truncated to int.
                SolvedVariances.Add((int) solvedVarianceData.n);
            }
        }

        var category = jsonData.GetField("category");
        if (category != null)
        {
            CurrentLevelCategory = (LevelController.LevelCategory) (int) category.n;
        }
        else
        {
            // Data without a category key takes one from difficulty: Easy gives NewDawn, Medium
            // gives Sunset, Hard gives DarkestNight; any other difficulty keeps the current
            // category.
            switch (CurrentDifficultLevel)
            {
                case LevelController.LevelDifficulty.Easy:
                    CurrentLevelCategory = LevelController.LevelCategory.NewDawn;
                    break;
                case LevelController.LevelDifficulty.Medium:
                    CurrentLevelCategory = LevelController.LevelCategory.Sunset;
                    break;
                case LevelController.LevelDifficulty.Hard:
                    CurrentLevelCategory = LevelController.LevelCategory.DarkestNight;
                    break;
            }
        }
    }

    public byte[] SerializeJSON()
    {
        return Encoding.UTF8.GetBytes(GetJSON().ToString());
    }

    public Level DeserializeJSON(byte[] data)
    {
        // Resetting first means keys missing from the data fall back to defaults instead of
        // earlier values; LevelNumber always ends as -1 here because the JSON does not carry it.
        Reset();
        JSONObject jsonData = new JSONObject(Encoding.UTF8.GetString(data), false);
        if (jsonData == null)
        {
            return null;
        }
        ParseJSON(jsonData);
        return this;
    }

    public override string ToString()
    {
        return Encoding.UTF8.GetString(SerializeJSON());
    }

    /// <summary>
    /// A position and number of -1 mark a level not yet placed or numbered.
    /// </summary>
    public void Reset()
    {
        LevelPosition = -1;
        LevelNumber = -1;
        CurrentLevelStatus = LevelStatus.Locked;
        CurrentDifficultLevel = LevelController.LevelDifficulty.Easy;
        IsSolved = false;
        SolvedVariances = new List<int>();
        CurrentLevelCategory = LevelController.LevelCategory.NewDawn;
    }
}
