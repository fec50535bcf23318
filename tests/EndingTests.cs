/*
 * Plays the end of the game from a save that opens on level 2. The test follows the ending
 * cutscene, the credit screens and the thanks screen until the game is back at level 0 under the
 * title. Until steps one frame at a time up to a limit and then asserts, so a sequence that never
 * finishes fails instead of hanging. Prop finds a cutscene entity by its object name. Credit
 * titles are read from the host's text dump, and shader globals, the camera and achievement
 * reports check the rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The ending's cutscene, credits and thanks, then back to level 0.</summary>
public class EndingTests
{
    /// <summary>Runs frames until the condition holds, at most max.</summary>
    static void Until(Host host, Func<bool> condition, int max)
    {
        // The condition is checked before each frame, so a condition that already holds runs no
        // frames. With max 0 the method only asserts.
        for (int i = 0; i < max && !condition(); i++) host.Frames(1);
        Assert.True(condition());
    }

    static CutsceneEntity Prop(string name)
    {
        // Single throws on zero matches or on several, so each prop name must be unique in the
        // scene.
        return UnityEngine.Object.FindObjectsOfType<CutsceneEntity>().Single(e => e.name == name);
    }

    [Fact]
    public void CompletingTheLevelBeforeTheLastPlaysTheEndingAndStartsAgain()
    {
        string saves = Play.NewSaveFolder();
        Directory.CreateDirectory(saves);
        // The save holds key:value lines. CurrentLevel:2 makes the game open on level 2, the one
        // before the last.
        File.WriteAllText(Path.Combine(saves, "savedata.txt"), "CurrentLevel:2\n");
        var host = Play.Start(saveFolder: saves);
        var manager = LevelManager.Instance;
        host.Frames(70);
        Assert.True(host.Click("Next"));
        host.Frames(240);
        // These two pushes, with a pause between them, complete level 2. Until then waits for the
        // next-level button.
        host.Push(4, 3);
        host.Frames(120);
        host.Push(5, 3);
        Until(host, () => NextLevelButton.Instance.button.gameObject.activeInHierarchy, 600);
        Assert.True(host.Click("Next"));
        Until(host, () => manager.onLastLevel, 300);

        var controller = CutsceneController.Instance;
        Assert.True(controller);
        // The cutscene controller must sit under the current level's doodads transform.
        Assert.Same(manager.currentLevel.doodads, controller.transform.parent);
        var flower = Prop("CutsceneFlower0");
        var late = Prop("CutsceneFlower5");
        Until(host, () => flower.visible, 60);
        Assert.Null(flower.child);
        // The water plane's depth and the camera's z are recorded here, so later asserts can check
        // that both have moved to a lower z.
        float planeZ = controller.waterPlane.localPosition.z;
        float cameraZ = HexFallsCamera.Instance.transform.position.z;

        // The credit screens in turn; the front reaches the flower on screen and it grows.
        var seen = new List<string>();
        // Polls every 20 frames and keeps each new credit line in the order first seen. The loop
        // also ends if the last level is left, and the four-title assert would then fail.
        while (manager.onLastLevel && seen.Count < 4)
        {
            host.Frames(20);
            string screen = host.Show().Split('\n').FirstOrDefault(l => l.StartsWith("  text Credit "));
            if (screen != null && !seen.Contains(screen)) seen.Add(screen);
            // By the second credit screen, the level must already be complete and the next button
            // shown.
            if (seen.Count == 2)
            {
                Assert.True(manager.currentLevel.complete);
                Assert.True(NextLevelButton.Instance.button.gameObject.activeInHierarchy);
            }
            // Until the thank-you screen is reached, the late flower stays hidden.
            if (!CreditsSequence.Instance.reachedThankyou) Assert.False(late.visible);
        }
        // Each title is the text after the first ": " in its dump line, trimmed.
        Assert.Equal(new[] { "CREDITS", "DESIGN AND CODE", "MUSIC AND SOUND", "THANK YOU FOR PLAYING" }, seen.Select(s => s.Substring(s.IndexOf(": ") + 2).Trim()));
        Assert.NotNull(flower.child);
        Assert.True(controller.waterPlane.localPosition.z < planeZ);
        Assert.True(HexFallsCamera.Instance.transform.position.z < cameraZ);
        Assert.True(Shader.GetGlobalFloat("_WetnessOffset") > controller.wetnessOffset);
        Assert.True(UnityEngine.Object.FindObjectOfType<ThanksScreen>().animator.GetBool("show"));
        Until(host, () => late.child != null, 120);
        Assert.Contains("CutsceneFlower5", host.Show());

        // The environment fades out, the ending is reported and the game starts again at level 0.
        Until(host, () => Shader.GetGlobalVector("_TintColor").x < 0.01f, 600);
        // The ending achievement must not be reported yet once the fade is done. The next check
        // expects it by the time level 0 is current.
        Assert.DoesNotContain(Social.reported, r => r.id == AchievementManager.AchievementID.ReachEnding.ToString());
        Until(host, () => manager.currentLevelIndex == 0, 600);
        Assert.Contains(Social.reported, r => r.id == AchievementManager.AchievementID.ReachEnding.ToString());
        Assert.True(Title.Instance.show);
        Assert.True(HexFallsCamera.Instance.waitingAboveLevel);
        host.Frames(100);
        Assert.False(UnityEngine.Object.FindObjectOfType<ThanksScreen>().animator.GetBool("show"));
        Assert.True(Shader.GetGlobalVector("_TintColor").x > 0.5f);
    }
}
