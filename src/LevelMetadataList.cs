using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Progress of every level, in level order. Each level's move count is stored in StorageManager
/// under the level's name, where 0 means not complete.
/// </summary>
public class LevelMetadataList
{
    public List<LevelMetadata> levels = new List<LevelMetadata>();

    /// <summary>
    /// The level after the furthest complete one, so a level unlocks when the one before it is
    /// complete.
    /// </summary>
    public int maxIndexUnlocked;

    /// <summary>
    /// The first level not complete, so the level select never skips a level left unplayed.
    /// </summary>
    public int maxSelectableLevel;

    /// <summary>
    /// Section ends, read as the song bands are: section i holds the levels from the entry before
    /// it (0 for the first) up to, not including, entry i. Example: {3, 7} gives levels 0-2 and 3-6.
    /// </summary>
    int[] levelGroupIndices;

    public LevelMetadata this[int index] { get { return levels[index]; } }

    public void Init(LevelDataList levelDataList, int[] levelGroupIndices)
    {
        this.levelGroupIndices = levelGroupIndices;

        levels.Clear();
        for (int i = 0; i < levelDataList.Count; i++)
        {
            var metadata = new LevelMetadata();
            metadata.name = levelDataList[i].name;
            metadata.numMoves = StorageManager.Instance.GetInt(metadata.name);
            metadata.complete = metadata.numMoves > 0;
            levels.Add(metadata);
        }

        UpdateLevelsUnlocked();
    }

    /// <summary>
    /// Keeps the fewest moves of every completion and saves them.
    /// </summary>
    public void SetLevelComplete(int index, int moves)
    {
        var metadata = levels[index];
        if (!metadata.complete || moves < metadata.numMoves)
        {
            metadata.numMoves = moves;
        }
        metadata.complete = true;

        StorageManager.Instance.SetInt(metadata.name, metadata.numMoves);
        StorageManager.Instance.Save();

        UpdateLevelsUnlocked();
    }

    public void Reset()
    {
        foreach (var metadata in levels)
        {
            metadata.complete = false;
            metadata.numMoves = 0;
            StorageManager.Instance.SetInt(metadata.name, 0);
        }
        StorageManager.Instance.SetInt(StorageManager.SaveKey.HasResetProgress, 1);
        StorageManager.Instance.Save();

        UpdateLevelsUnlocked();
    }

    /// <summary>
    /// Editor only: every level is marked complete for this run, and nothing is saved.
    /// </summary>
    public void CompleteAll()
    {
        foreach (var metadata in levels)
        {
            metadata.complete = true;
        }

        UpdateLevelsUnlocked();
    }

    public void UpdateLevelsUnlocked()
    {
        int lastIndex = Mathf.Max(0, levels.Count - 1);

        maxIndexUnlocked = 0;
        for (int i = 0; i < levels.Count; i++)
        {
            if (levels[i].complete)
            {
                maxIndexUnlocked = Mathf.Min(i + 1, lastIndex);
            }
        }

        maxSelectableLevel = 0;
        while (maxSelectableLevel < lastIndex && levels[maxSelectableLevel].complete)
        {
            maxSelectableLevel++;
        }
    }

    /// <summary>
    /// Unlocks each complete section and, once every level before the ending is complete, the
    /// all-levels achievement; a part done is reported as progress in percent.
    /// </summary>
    public void CheckAchievements()
    {
        int start = 0;
        for (int i = 0; i < levelGroupIndices.Length; i++)
        {
            int end = levelGroupIndices[i];
            Report(AchievementManager.AchievementID.LevelsCompleteSection1 + i, start, end);
            start = end;
        }

        // The ending is completed by the credits, not recorded here, so it is left out.
        Report(AchievementManager.AchievementID.LevelsComplete, 0, levels.Count - 1);
    }

    void Report(AchievementManager.AchievementID id, int start, int end)
    {
        int numComplete = 0;
        for (int i = start; i < end; i++)
        {
            if (levels[i].complete)
            {
                numComplete++;
            }
        }

        if (numComplete == end - start)
        {
            AchievementManager.Instance.UnlockAchievement(id);
        }
        else if (numComplete > 0)
        {
            AchievementManager.Instance.SetAchievementProgress(id, numComplete * 100 / (end - start));
        }
    }
}
