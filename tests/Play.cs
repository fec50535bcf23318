using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the example does, with saves in a new folder of the test's own.</summary>
static class Play
{
    public static string NewSaveFolder()
    {
        return Path.Combine(Path.GetTempPath(), "hexpuzzle-test-" + Guid.NewGuid().ToString("N"));
    }

    public static Host Start(bool editor = false, string saveFolder = null, string levelsFolder = null)
    {
        UnityEngine.Social.reported.Clear();
        Taptic.played.Clear();
        var host = new Host(SceneBuilder.Build(editor, saveFolder ?? NewSaveFolder(), levelsFolder));
        host.Frames(1);
        return host;
    }
}
