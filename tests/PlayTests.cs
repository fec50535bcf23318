/*
 * Plays the first levels from start to finish. The tests cover the title state, entering a level,
 * selecting and pushing a tile, the water and moss simulation up to completion, undo and restart,
 * and the fall into the next level. Enter starts a host, waits 70 frames for the next button,
 * clicks it and waits 240 frames for the descent, and most tests rely on that timing. Heights and
 * TileAt read the current level's tiles so that board states can be compared before and after an
 * action.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Start, enter a level, push, simulation, undo and restart, next level.</summary>
public class PlayTests
{
    static Host Enter(string saveFolder = null)
    {
        var host = Play.Start(saveFolder: saveFolder);
        // By 70 frames the next button is active, as the start test checks. The 240 frames after
        // the click let the camera finish its descent.
        host.Frames(70);
        Assert.True(host.Click("Next"));
        host.Frames(240);
        return host;
    }

    static int[] Heights()
    {
        // Heights follow the order of the level's data tiles, so two arrays compare tile by tile.
        return LevelManager.Instance.currentLevel.data.tiles.Select(t => t.height).ToArray();
    }

    static Tile TileAt(int x, int y)
    {
        return LevelManager.Instance.currentLevel.getTile(x, y);
    }

    [Fact]
    public void StartOpensAtTheSavedLevelUnderTheTitle()
    {
        var host = Play.Start();
        Assert.Equal(0, LevelManager.Instance.currentLevelIndex);
        Assert.True(Title.Instance.show);
        Assert.True(HexFallsCamera.Instance.waitingAboveLevel);
        // The button starts inactive under the title and is active within 70 frames.
        Assert.False(NextLevelButton.Instance.button.gameObject.activeSelf);
        host.Frames(70);
        Assert.True(NextLevelButton.Instance.button.gameObject.activeInHierarchy);

        string saves = Play.NewSaveFolder();
        Directory.CreateDirectory(saves);
        // A save with CurrentLevel:2 must make start open on level 2 while the title still shows.
        File.WriteAllText(Path.Combine(saves, "savedata.txt"), "CurrentLevel:2\n");
        Play.Start(saveFolder: saves);
        Assert.Equal(2, LevelManager.Instance.currentLevelIndex);
        Assert.True(Title.Instance.show);
    }

    [Fact]
    public void NextButtonTakesTheCameraDownAndTheTutorialHandShows()
    {
        Enter();
        Assert.False(HexFallsCamera.Instance.waitingAboveLevel);
        Assert.False(HexFallsCamera.Instance.IsTransitioning);
        Assert.False(Title.Instance.show);
        Assert.True(TutorialHand.instance.isShowing);
        Assert.Equal(4, LevelManager.Instance.currentLevel.interactablePillar.coordinate.x);
        Assert.Equal(3, LevelManager.Instance.currentLevel.interactablePillar.coordinate.y);
    }

    [Fact]
    public void PushDropsTheTileWithMarkerSoundsAndHaptics()
    {
        var host = Enter();
        int height = TileAt(4, 3).height;
        var level = LevelManager.Instance.currentLevel;

        // Hovering selects the pillar under the pointer but leaves its height unchanged.
        host.MouseMove(host.TileScreenPoint(4, 3));
        Assert.Equal(TileAt(4, 3), level.selectedPillar.tile);

        host.MouseButton(true);
        Assert.True(SelectionMarker.Instance.gameObject.activeSelf);
        Assert.False(SelectionMarker.Instance.highlightOnly);
        Assert.Contains("Selection", Taptic.played);
        Assert.Contains(AudioManager.instance.rockSound.audioSourcePool, s => s.isPlaying);
        // A press and release with no drag leave the height as it was. Only Push lowers the tile,
        // here by one.
        host.MouseButton(false);
        Assert.Equal(height, TileAt(4, 3).height);

        host.Push(4, 3);
        Assert.Equal(height - 1, TileAt(4, 3).height);
        Assert.Contains("Medium", Taptic.played);
        Assert.NotEmpty(Object.FindObjectsOfType<ClickEffect>());
    }

    [Fact]
    public void WaterWetsMossSpreadsAndTheLastBloomCompletesTheLevel()
    {
        var host = Enter();
        host.Push(4, 3);
        int petals = 0;
        // The petal count is kept as a maximum, since particles may die out before the loop ends.
        for (int i = 0; i < 600; i++)
        {
            host.Frames(1);
            petals = Mathf.Max(petals, host.scene.environment.petals.particleCount);
        }
        var level = LevelManager.Instance.currentLevel;
        Assert.True(petals > 0);
        Assert.True(TileAt(4, 3).waterLevel > 0);
        Assert.True(TileAt(5, 3).wet);
        Assert.True(TileAt(5, 4).mossy);
        Assert.True(TileAt(5, 4).hasFlower);
        Assert.True(level.complete);
        Assert.Equal(Level.SimulationState.stabilized, level.State);
        // Completion stores 1 under the level's name, the same name:1 form the save file uses.
        Assert.Equal(1, StorageManager.Instance.GetInt("00_first"));
        Assert.True(NextLevelButton.Instance.button.gameObject.activeInHierarchy);
    }

    [Fact]
    public void BigMossGrowsOnTheFertileTileBeforeTheFlowerBlooms()
    {
        string saves = Play.NewSaveFolder();
        Directory.CreateDirectory(saves);
        File.WriteAllText(Path.Combine(saves, "savedata.txt"), "CurrentLevel:1\n");
        var host = Enter(saves);
        host.Push(4, 3);
        var level = LevelManager.Instance.currentLevel;
        var top = level.hexPillars[level.arrayIndex(5, 3)].top;
        bool bigMossFirst = false;
        // The loop stops at the flower or after 900 frames. bigMossFirst records that big moss
        // appeared on (5,3) while (5,4) had no flower yet.
        for (int i = 0; i < 900 && !TileAt(5, 4).hasFlower; i++)
        {
            host.Frames(1);
            if (TileAt(5, 3).hasBigMoss && !TileAt(5, 4).hasFlower)
            {
                bigMossFirst = true;
                // The growing moss's no-shadows material is left out of the wetness.
                Assert.StartsWith("MossyDirtNoShadows", top.sharedMaterial.name);
                Assert.Equal(0f, top.sharedMaterial.GetFloat("_Wetness"));
            }
        }
        Assert.True(bigMossFirst);
        Assert.True(TileAt(5, 4).hasFlower);
    }

    [Fact]
    public void UndoKeysAndRestartPutTheBoardBack()
    {
        var host = Enter();
        int[] start = Heights();

        host.Push(4, 3);
        // The push must change at least one height.
        Assert.NotEqual(start, Heights());
        host.Frames(600);
        Assert.True(NextLevelButton.Instance.button.gameObject.activeInHierarchy);
        // Z undoes the push even after the level has completed, and it also hides the next button.
        host.Key("Z");
        Assert.Equal(start, Heights());
        Assert.False(NextLevelButton.Instance.button.gameObject.activeInHierarchy);

        host.Frames(60);
        host.Push(4, 3);
        // R restarts straight after a push, before the simulation has settled.
        host.Key("R");
        Assert.Equal(start, Heights());

        host.Frames(60);
        host.Push(4, 3);
        host.Frames(600);
        // The Restart button also puts the heights back and hides the next button after
        // completion.
        Assert.True(host.Click("Restart"));
        Assert.Equal(start, Heights());
        Assert.False(NextLevelButton.Instance.button.gameObject.activeInHierarchy);
    }

    [Fact]
    public void CompletedLevelFallsToTheNextLoadedHalfwayAndSavesTheResumePoint()
    {
        var host = Enter();
        host.Push(4, 3);
        host.Frames(600);
        Assert.True(host.Click("Next"));
        Assert.True(HexFallsCamera.Instance.IsTransitioning);
        bool loadedWhileFalling = false;
        // Steps while the camera is still transitioning. loadedWhileFalling is set if level 1
        // becomes current during the fall, which shows the next level loads before the fall ends.
        for (int i = 0; i < 600 && HexFallsCamera.Instance.IsTransitioning; i++)
        {
            host.Frames(1);
            if (LevelManager.Instance.currentLevelIndex == 1 && HexFallsCamera.Instance.IsTransitioning) loadedWhileFalling = true;
        }
        Assert.True(loadedWhileFalling);
        Assert.Equal("01_fertile", LevelManager.Instance.currentLevel.name);
        // Enter was given no save folder, so the resume point is checked in savedata.txt under
        // persistentDataPath.
        Assert.Contains("CurrentLevel:1", File.ReadAllText(Path.Combine(Application.persistentDataPath, "savedata.txt")));
    }
}
