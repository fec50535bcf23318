// The scene's managers: progress, settings, achievements, languages and the level manager.
using UnityEngine;

public partial class SceneBuilder
{
    /// <summary>
    /// The four service managers share one root, while the level manager gets its own root and
    /// takes the editor flag.
    /// </summary>
    partial void BuildManagers()
    {
        var managers = Root("Managers");
        Add<SettingsManager>(managers);
        Add<StorageManager>(managers);
        Add<AchievementManager>(managers);
        Add<LocalizationManager>(managers);
        levelManager = Add<LevelManager>(Root("LevelManager"));
        levelManager.editorMode = editor;
    }

    /// <summary>
    /// Hands over the level lists, the blank level, the group indices and the prefabs, so it must
    /// run after all of these exist; any field still unset at that point is passed on as null.
    /// </summary>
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
        levelManager.dirtGrassPrefab = dirtGrassPrefab;
    }
}
