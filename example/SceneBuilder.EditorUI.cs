// The editor's UI: the level select screen with the assigned and unassigned level lists (a list
// item prefab with its thumbnail and drag handle, the drop placeholder, the cursor tracker that
// carries a dragged item), and the tools screen with the edit modes, test, unlock all, revert,
// save, save copy, new, delete and the flower templates; the blank level New starts from, and the
// folder the editor's asset database saves levels in.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class SceneBuilder
{
    public LevelSelectorList assignedList, unassignedList;
    public LevelData newLevelData;

    static readonly Vector2 UiListItemSize = new Vector2(300f, 200f);
    static readonly Vector2 UiToolSize = new Vector2(200f, 50f);

    partial void BuildEditorUI()
    {
        // The editor saves levels where the scene reads them.
        UnityEditor.AssetDatabase.folder = levelsFolder;

        // The blank level New starts from: an empty grid of the default size.
        newLevelData = ScriptableObject.CreateInstance<LevelData>();
        newLevelData.name = "New Level";
        newLevelData.tiles = new Tile[newLevelData.gridSize * newLevelData.gridSize];
        for (int i = 0; i < newLevelData.tiles.Length; i++)
        {
            newLevelData.tiles[i] = new Tile { coordinate = new IntVector2(i % newLevelData.gridSize, i / newLevelData.gridSize) };
        }

        var tools = UiNewScreen(UiScreen.Id.EditorTools);
        string[] toolNames = { "Manipulate", "Paint", "Flowers", "Water", "Test", "UnlockAll", "Revert", "Save", "SaveCopy", "New", "Delete" };
        string[] toolMethods =
        {
            nameof(LevelManager.EnterManipulateMode), nameof(LevelManager.EnterPaintMode), nameof(LevelManager.EnterFlowersMode),
            nameof(LevelManager.EnterWaterMode), nameof(LevelManager.TestLevel), nameof(LevelManager.UnlockAllLevels),
            nameof(LevelManager.RevertCurrentLevel), nameof(LevelManager.SaveCurrentLevel), nameof(LevelManager.SaveCopyOfCurrentLevel),
            nameof(LevelManager.NewLevel), nameof(LevelManager.DeleteCurrentLevel)
        };
        string[] toolLabels = { "MANIPULATE", "PAINT", "FLOWERS", "WATER", "TEST", "UNLOCK ALL", "REVERT", "SAVE", "SAVE COPY", "NEW", "DELETE" };
        for (int i = 0; i < toolNames.Length; i++)
        {
            var button = UiButton(tools, toolNames[i], UiTopLeft, new Vector2(120f, -50f - 60f * i), UiToolSize);
            UiLabel(button.gameObject, toolNames[i] + "Label", toolLabels[i]);
            uiLevelManagerCalls.Add((button, toolMethods[i]));
        }

        var templates = Child(tools.gameObject, "FlowerTemplates", true);
        UiSize(templates, UiTopLeft, new Vector2(120f, -50f - 60f * toolNames.Length), UiToolSize);
        Add<Image>(templates);
        var flowerTemplates = Add<FlowerTemplateList>(templates);
        flowerTemplates.dropdown = Add<Dropdown>(templates);

        var levelSelectScreen = UiNewScreen(UiScreen.Id.EditorLevelSelect);
        Add<LevelSelector>(levelSelectScreen.gameObject);

        var item = BuildLevelListItem();
        assignedList = BuildLevelList(levelSelectScreen.gameObject, "Assigned Levels", LevelSelectorList.LevelListType.Assigned, -300f, item);
        unassignedList = BuildLevelList(levelSelectScreen.gameObject, "Unassigned Levels", LevelSelectorList.LevelListType.Unassigned, 300f, item);

        // The assigned list's first entry makes a new level.
        var newLevel = UiButton(assignedList.listParent.gameObject, "NewLevel", UiTopLeft, Vector2.zero, new Vector2(UiListItemSize.x, 100f));
        newLevel.transform.SetAsFirstSibling();
        UiLabel(newLevel.gameObject, "NewLevelLabel", "NEW LEVEL");
        uiLevelManagerCalls.Add((newLevel, nameof(LevelManager.NewLevel)));

        // Carries a dragged item over the lists; last, so it is drawn on top.
        var tracker = Child(levelSelectScreen.gameObject, "Cursor Tracker", true);
        UiSize(tracker, UiCentre, Vector2.zero, Vector2.zero);
        Add<CursorTracker>(tracker);
    }

    /// <summary>
    /// One level: a button that loads it, its thumbnail, and a handle to drag it by. Named for its
    /// level by the list that makes it.
    /// </summary>
    LevelListItem BuildLevelListItem()
    {
        var itemObject = Prefab("LevelListItem", true);
        UiSize(itemObject, UiTopLeft, Vector2.zero, UiListItemSize);
        Add<Image>(itemObject);
        var button = Add<Button>(itemObject);
        var item = Add<LevelListItem>(itemObject);
        button.onClick.AddPersistentListener(item.OnClicked);

        var thumbnail = Child(itemObject, "Thumbnail", true);
        UiSize(thumbnail, UiCentre, new Vector2(-30f, 0f), new Vector2(220f, 180f));
        item.thumbnail = Add<RawImage>(thumbnail);
        item.thumbnail.raycastTarget = false;

        var handle = Child(itemObject, "Handle", true);
        UiSize(handle, new Vector2(1f, .5f), new Vector2(-35f, 0f), new Vector2(50f, 180f));
        Add<Image>(handle);
        var trigger = Add<EventTrigger>(handle);
        var pressed = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
        pressed.callback.AddPersistentListener(item.OnHandlePressed);
        var released = new EventTrigger.Entry { eventID = EventTriggerType.PointerUp };
        released.callback.AddPersistentListener(item.OnHandleReleased);
        trigger.triggers.Add(pressed);
        trigger.triggers.Add(released);

        var dummy = Prefab("LevelListDummy", true);
        UiSize(dummy, UiTopLeft, Vector2.zero, UiListItemSize);
        item.dummyPrefab = dummy.transform;
        return item;
    }

    /// <summary>A scrolling list: the list's rect catches scroll drags, its content stacks the items.</summary>
    LevelSelectorList BuildLevelList(GameObject parent, string name, LevelSelectorList.LevelListType type, float x, LevelListItem item)
    {
        var listObject = Child(parent, name, true);
        UiSize(listObject, UiCentre, new Vector2(x, 0f), new Vector2(UiListItemSize.x + 40f, 1000f));
        Add<Image>(listObject);
        var scrollRect = Add<ScrollRect>(listObject);
        Add<ScrollRectDragInfo>(listObject);
        var viewport = UiStretch(listObject, "Viewport");
        var content = UiStretch(viewport, "Content");
        Add<VerticalLayoutGroup>(content);
        scrollRect.viewport = (RectTransform)viewport.transform;
        scrollRect.content = (RectTransform)content.transform;

        var list = Add<LevelSelectorList>(listObject);
        list.listType = type;
        list.listParent = content.transform;
        list.scrollRect = scrollRect;
        list.itemPrefab = item;
        return list;
    }
}
