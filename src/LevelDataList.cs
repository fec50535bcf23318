using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ordered list of level assets; a level's index here is its place in the fall. The editor's
/// level lists insert into and remove from levels directly.
/// </summary>
public class LevelDataList : ScriptableObject
{
    public List<LevelData> levels = new List<LevelData>();

    public int Count { get { return levels.Count; } }

    public LevelData this[int index] { get { return levels[index]; } }
}
