using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One of the editor's level lists: the assigned levels in play order, after the "new level"
/// entry that is the first child of listParent, or the levels not in the game. Dragging an item
/// removes its level from this list's data and adds it where it is dropped.
/// </summary>
public class LevelSelectorList : MonoBehaviour
{
    public enum LevelListType
    {
        Assigned,
        Unassigned
    }

    public LevelListType listType;
    public Transform listParent;
    public ScrollRect scrollRect;
    public LevelListItem itemPrefab;

    public int Count { get { return levels.Count; } }

    LevelDataList levels
    {
        get { return listType == LevelListType.Assigned ? LevelManager.Instance.levels : LevelManager.Instance.unassignedLevels; }
    }

    /// <summary>
    /// Sibling index of the first level item; the assigned list's "new level" entry comes before it.
    /// </summary>
    int firstIndex { get { return listType == LevelListType.Assigned ? 1 : 0; } }

    /// <summary>
    /// Rebuilds the items each time the list is shown, so levels made, copied or deleted in the
    /// editor appear.
    /// </summary>
    void OnEnable()
    {
        // Removed at once, so the new items take the sibling indices the levels map to.
        foreach (LevelListItem item in listParent.GetComponentsInChildren<LevelListItem>())
        {
            DestroyImmediate(item.gameObject);
        }

        for (int i = 0; i < levels.Count; i++)
        {
            LevelData level = levels[i];
            LevelListItem item = Instantiate(itemPrefab, listParent);
            item.name = level.name;
            item.thumbnail.texture = level.thumbnail;
            item.Init(level, this);
        }
    }

    /// <summary>
    /// Index is the item's sibling index under listParent.
    /// </summary>
    public void RemoveLevel(int index)
    {
        levels.levels.RemoveAt(index - firstIndex);
    }

    /// <summary>
    /// Index is the sibling index the item is dropped at under listParent.
    /// </summary>
    public void AddLevel(LevelData level, int index)
    {
        levels.levels.Insert(index - firstIndex, level);
    }
}
