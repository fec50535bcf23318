/*
 * Drives the level editor with simulated mouse input and named clicks, then checks the level lists
 * held by LevelManager and the JSON files on disk. Each test starts an editor-mode host over its
 * own copy of the default levels folder, so saves, new files and deletes never touch the shipped
 * levels. DragItem presses on a list item's handle, moves halfway, then moves to the target and
 * releases. Names turns a list into its level names so that order can be compared.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The level editor and its level lists.</summary>
public class EditorTests
{
    /// <summary>A copy of the shipped levels in a new folder, for the editor to save into.</summary>
    static string CopyLevels()
    {
        // The folder name comes from a new save folder, so each call gets its own folder.
        // CreateDirectory is needed because File.Copy does not create the target directory.
        string folder = Play.NewSaveFolder() + "-levels";
        Directory.CreateDirectory(folder);
        // GetFiles with a pattern is not recursive, so only the top-level .json files are copied.
        foreach (string file in Directory.GetFiles(SceneBuilder.DefaultLevelsFolder, "*.json"))
        {
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        }
        return folder;
    }

    static string[] Names(LevelDataList list)
    {
        return list.levels.Select(l => l.name).ToArray();
    }

    /// <summary>Drags a list item by its handle to a screen point.</summary>
    static void DragItem(Host host, LevelSelectorList list, string level, Vector3 to)
    {
        // Transform.Find returns null when no child has that name, so a wrong level name fails
        // here with a null reference.
        Vector3 handle = list.listParent.Find(level).Find("Handle").position;
        host.MouseMove(handle);
        host.MouseButton(true);
        // The halfway move gives the drag a position between the press and the release, instead of
        // a single jump to the target.
        host.MouseMove(Vector3.Lerp(handle, to, .5f));
        host.MouseMove(to);
        host.MouseButton(false);
    }

    [Fact]
    public void RaisingATileAndSavingKeepsItInTheLevelsFile()
    {
        string levels = CopyLevels();
        var host = Play.Start(editor: true, levelsFolder: levels);
        Assert.True(host.Click("00_first"));
        Vector3 top = host.TileScreenPoint(4, 3);
        Assert.InRange(top.y, 0f, Screen.height);
        host.MouseMove(top);
        host.MouseButton(true);
        // Dragging up 120 units from the tile's screen point raises tile (4,3). Only a height
        // above 15 is asserted, not an exact value.
        host.MouseMove(top + new Vector3(0f, 120f, 0f));
        host.MouseButton(false);
        int raised = LevelManager.Instance.currentLevel.getTile(4, 3).height;
        Assert.True(raised > 15);

        Assert.True(host.Click("Save"));
        // A second host over the same folder reloads the levels from disk, so the height is read
        // from the saved file. levels[0] is taken to be 00_first.
        Play.Start(editor: true, levelsFolder: levels);
        Assert.Equal(raised, LevelManager.Instance.levels[0].tiles.First(t => t.coordinate.x == 4 && t.coordinate.y == 3).height);
    }

    [Fact]
    public void DraggingAnItemMovesItsLevelBetweenTheListsAndClickingLoadsIt()
    {
        var host = Play.Start(editor: true, levelsFolder: CopyLevels());
        var scene = host.scene;
        Vector3 unassignedTop = scene.unassignedList.transform.position + new Vector3(0f, 400f, 0f);
        DragItem(host, scene.assignedList, "01_fertile", unassignedTop);
        // Taking 01_fertile out of the assigned list keeps the other levels in their relative
        // order.
        Assert.Equal(new[] { "00_first", "02_rain", "03_ending" }, Names(LevelManager.Instance.levels));
        Assert.Equal(new[] { "01_fertile" }, Names(LevelManager.Instance.unassignedLevels));

        // Within a list: the last level dragged above the first.
        Vector3 first = scene.assignedList.listParent.Find("00_first").position;
        // Dropping 90 units above 00_first's position puts 03_ending before it and shifts the
        // others down one place.
        DragItem(host, scene.assignedList, "03_ending", first + new Vector3(0f, 90f, 0f));
        Assert.Equal(new[] { "03_ending", "00_first", "02_rain" }, Names(LevelManager.Instance.levels));

        // A press and a release with no move between them act as a click on the item. This loads
        // that level and opens the editor tools screen.
        host.MouseMove(scene.unassignedList.listParent.Find("01_fertile").position);
        host.MouseButton(true);
        host.MouseButton(false);
        Assert.Equal("01_fertile", LevelManager.Instance.currentLevelData.name);
        Assert.Equal(UiScreen.Id.EditorTools, ScreenManager.instance.currentScreen.id);
    }

    [Fact]
    public void NewCopyAndDeleteMakeAndRemoveLevelFiles()
    {
        string levels = CopyLevels();
        var host = Play.Start(editor: true, levelsFolder: levels);
        Assert.True(host.Click("NewLevel"));
        Assert.Equal("New Level", LevelManager.Instance.currentLevelData.name);
        Assert.Equal(UiScreen.Id.EditorTools, ScreenManager.instance.currentScreen.id);

        Assert.True(host.Click("SaveCopy"));
        // After New Level, SaveCopy and New add "New Level 1" and "New Level 2". Names are made
        // unique with a number, and each new level is written to the folder.
        Assert.True(host.Click("New"));
        Assert.Equal(new[] { "New Level", "New Level 1", "New Level 2" }, Names(LevelManager.Instance.unassignedLevels));
        Assert.True(File.Exists(Path.Combine(levels, "New Level 2.json")));

        // Delete removes the current level, New Level 2, both from disk and from the list, and
        // returns to the editor level select.
        Assert.True(host.Click("Delete"));
        Assert.False(File.Exists(Path.Combine(levels, "New Level 2.json")));
        Assert.Equal(new[] { "New Level", "New Level 1" }, Names(LevelManager.Instance.unassignedLevels));
        Assert.Equal(UiScreen.Id.EditorLevelSelect, ScreenManager.instance.currentScreen.id);
    }
}
