using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

/// <summary>Progress with cloud sync, and achievements.</summary>
public class ProgressTests
{
    /// <summary>
    /// ProgressLevels/00_achievements: pushing 2,1 wets three mossy sunny tiles whose flowers have
    /// died; pushing the big moss of 4,4 down one drains it into 5,4 and the big moss grows back.
    /// 0,6 is a dry sunny tile, so the level never completes. 01_end is there to be the last level.
    /// </summary>
    static string LevelsFolder([CallerFilePath] string file = "")
    {
        return Path.Combine(Path.GetDirectoryName(file), "ProgressLevels");
    }

    static void Until(Host host, Func<bool> done, int maxFrames)
    {
        bool met = done();
        for (int i = 0; i < maxFrames && !met; i++)
        {
            host.Frames(1);
            met = done();
        }
        Assert.True(met);
    }

    /// <summary>Takes the next button down to the level and waits until it takes a push.</summary>
    static void EnterLevel(Host host)
    {
        Until(host, () => host.Click("Next"), 200);
        Until(host, Stable, 600);
    }

    static bool Stable()
    {
        return LevelManager.Instance.currentLevel.State == Level.SimulationState.stabilized && !HexFallsCamera.Instance.IsTransitioning;
    }

    static bool Reported(string id)
    {
        return Social.reported.Any(r => r.id == id && r.progress == 100);
    }

    static string SavedGame(string lines)
    {
        string folder = Play.NewSaveFolder();
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "savedata.txt"), lines);
        return folder;
    }

    [Fact]
    public void ProgressIsSavedReloadedMergedWithTheCloudAndClearedByNewGame()
    {
        string folder = Play.NewSaveFolder();
        var host = Play.Start(saveFolder: folder);
        EnterLevel(host);
        host.Push(4, 3);
        Until(host, () => LevelManager.Instance.currentLevel.complete, 900);

        // Another device has level 0 in more moves and level 1 complete.
        File.WriteAllText(Path.Combine(folder, "cloud.json"), "{\"00_first\": 4, \"01_fertile\": 3}");
        host = Play.Start(saveFolder: folder);
        var metadata = LevelManager.Instance.metadata;
        Assert.True(metadata[0].complete);
        Assert.Equal(1, metadata[0].numMoves);
        Assert.False(metadata[1].complete);
        Assert.Equal(1, metadata.maxIndexUnlocked);

        host.Frames(2);
        Assert.Equal(1, metadata[0].numMoves);
        Assert.True(metadata[1].complete);
        Assert.Equal(3, metadata[1].numMoves);
        Assert.Equal(2, metadata.maxIndexUnlocked);
        Assert.Equal(2, metadata.maxSelectableLevel);

        Assert.True(host.Click("Menu"));
        host.Frames(30);
        Assert.True(host.Click("NewGame"));
        Assert.All(metadata.levels, m => Assert.False(m.complete));
        Assert.Equal(0, metadata.maxIndexUnlocked);

        File.Delete(Path.Combine(folder, "cloud.json"));
        Play.Start(saveFolder: folder);
        Assert.All(LevelManager.Instance.metadata.levels, m => Assert.Equal(0, m.numMoves));
    }

    [Fact]
    public void AchievementsAreReported()
    {
        var host = Play.Start(levelsFolder: LevelsFolder());
        EnterLevel(host);
        host.Push(2, 1);
        Until(host, () => Social.reported.Count(r => r.id == "ReviveFlower") == 3, 900);
        Assert.True(Reported("GrowThree"));
        Assert.True(Reported("GrowFlower"));
        Until(host, Stable, 600);
        host.Push(4, 4);
        Until(host, () => Reported("UselessMove"), 900);

        // Levels 1 and 2 complete: completing level 0 completes both sections and all levels; the
        // level select then plays the ending.
        host = Play.Start(saveFolder: SavedGame("CurrentLevel:0\n01_fertile:1\n02_rain:2\n"));
        EnterLevel(host);
        host.Push(4, 3);
        Until(host, () => Reported("LevelsComplete"), 900);
        Assert.True(Reported("LevelsCompleteSection1"));
        Assert.True(Reported("LevelsCompleteSection2"));
        Assert.True(host.Click("Menu"));
        host.Frames(30);
        Assert.True(host.Click("SelectLevel"));
        host.Frames(30);
        for (int i = 0; i < 3; i++) Assert.True(host.Click("NextLevel"));
        Assert.True(host.Click("Play"));
        Until(host, () => Reported("ReachEnding"), 2400);

        string show = host.Show();
        Assert.Contains("LevelsComplete 100", show);
        Assert.Contains("ReachEnding 100", show);
        Assert.Contains("haptics: Selection", show);
        Assert.Contains("Medium", show);
    }

    [Fact]
    public void ACompletionInMoreMovesKeepsTheFewerSaved()
    {
        string folder = SavedGame("CurrentLevel:2\n02_rain:1\n");
        var host = Play.Start(saveFolder: folder);
        EnterLevel(host);
        host.Push(4, 3);
        Until(host, Stable, 900);
        host.Push(5, 3);
        Until(host, () => LevelManager.Instance.currentLevel.complete, 1200);

        Assert.Equal(1, LevelManager.Instance.metadata[2].numMoves);
        Assert.Contains("02_rain:1", File.ReadAllLines(Path.Combine(folder, "savedata.txt")));
    }
}
