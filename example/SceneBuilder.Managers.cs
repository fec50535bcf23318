// The scene's managers: progress, settings, achievements, languages and the level manager.
using UnityEngine;

public partial class SceneBuilder
{
    partial void BuildManagers()
    {
        var managers = Root("Managers");
        settingsManager = Add<SettingsManager>(managers);
        storageManager = Add<StorageManager>(managers);
        achievementManager = Add<AchievementManager>(managers);
        localizationManager = Add<LocalizationManager>(managers);
        levelManager = Add<LevelManager>(Root("LevelManager"));
        levelManager.editorMode = editor;
    }

    partial void WireManagers()
    {
        levelManager.levels = levels;
        levelManager.unassignedLevels = unassignedLevels;
        levelManager.newLevelData = newLevelData;
        levelManager.levelGroupIndices = levelGroupIndices;
        levelManager.blankLevelPrefab = levelPrefab;
        levelManager.flowerPrefab = flowerPrefab;
        levelManager.rockGrassPrefab = rockGrassPrefab;
        levelManager.rockGrassSunnyPrefab = rockGrassSunnyPrefab;
        levelManager.dirstGrassPrefab = dirtGrassPrefab;
    }
}
