/*
 * Checks that the level select is locked on a fresh start. With a save that has the first two
 * levels complete, it opens the select, steps to level 2 and plays it. Stepping the selection sets
 * full rain and moves the camera down.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The level select.</summary>
public class LevelSelectTests
{
    [Fact]
    public void SelectLevelOpensOnceALevelIsCompleteAndPlaysTheRainyLevel()
    {
        var host = Play.Start();
        Assert.True(host.Click("Menu"));
        Assert.False(Object.FindObjectOfType<SelectLevelMenuItem>().button.interactable);
        // Click is expected to fail while the select item is not interactable.
        Assert.False(host.Click("SelectLevel"));

        string saves = Play.NewSaveFolder();
        Directory.CreateDirectory(saves);
        // Completed levels are stored as name:1 lines. With 00_first and 01_fertile done, the
        // select opens.
        File.WriteAllText(Path.Combine(saves, "savedata.txt"), "CurrentLevel:1\n00_first:1\n01_fertile:1\n");
        host = Play.Start(saveFolder: saves);
        Assert.True(host.Click("Menu"));
        Assert.True(host.Click("SelectLevel"));
        Assert.True(LevelSelect.Instance.showing);
        float y = Camera.main.transform.position.y;
        Assert.True(host.Click("NextLevel"));
        Assert.True(host.Click("NextLevel"));
        Assert.Equal(2, LevelSelect.Instance.selectedIndex);
        Assert.Equal(1f, Environment.Instance.currentRainLevel);
        host.Frames(60);
        // After 60 frames the camera's y is lower by transitionMoveDistance, within 0.1.
        Assert.InRange(Camera.main.transform.position.y, y - HexFallsCamera.transitionMoveDistance - .1f, y - HexFallsCamera.transitionMoveDistance + .1f);

        Assert.True(host.Click("Play"));
        Assert.Equal(2, LevelManager.Instance.currentLevelIndex);
        Assert.Equal("02_rain", LevelManager.Instance.currentLevel.name);
        Assert.False(LevelManager.Instance.paused);
        Assert.False(LevelSelect.Instance.showing);
    }
}
