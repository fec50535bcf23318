// The levels: every JSON file of the levels folder, in name order, as LevelData assets.
// Format: JsonUtility.ToJson of a LevelData (fields left out keep their defaults), each doodad written as {"prefab": name in doodadPrefabs, "position", "rotation", "scale"}.
using System;
using System.IO;
using UnityEngine;

public partial class SceneBuilder
{
    [Serializable]
    class DoodadNames
    {
        public DoodadName[] doodads = new DoodadName[0];
    }

    [Serializable]
    class DoodadName
    {
        public string prefab = "";
    }

    partial void LoadLevels()
    {
        levels = ScriptableObject.CreateInstance<LevelDataList>();
        levels.name = "Levels";
        unassignedLevels = ScriptableObject.CreateInstance<LevelDataList>();
        unassignedLevels.name = "UnassignedLevels";

        string[] files = Directory.GetFiles(levelsFolder, "*.json");
        Array.Sort(files, StringComparer.Ordinal);
        foreach (string file in files)
        {
            levels.levels.Add(ReadLevel(file));
        }

        // Sections end after the fertile level and after the rain level; the ending stands alone.
        levelGroupIndices = new[] { 2, 3 };
    }

    LevelData ReadLevel(string file)
    {
        string json = File.ReadAllText(file);
        var level = ScriptableObject.CreateInstance<LevelData>();
        JsonUtility.FromJsonOverwrite(json, level);
        level.name = Path.GetFileNameWithoutExtension(file);

        // The prefab references are not JSON fields: they are found by the name written beside them.
        DoodadNames names = JsonUtility.FromJson<DoodadNames>(json);
        for (int i = 0; level.doodads != null && i < level.doodads.Length; i++)
        {
            level.doodads[i].prefab = doodadPrefabs[names.doodads[i].prefab];
        }
        return level;
    }
}
