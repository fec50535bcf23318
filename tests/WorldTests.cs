/*
 * Checks that audio, weather, camera framing, UI scaling, wind and waterfall flags follow the game
 * state, mostly by starting at a chosen level and stepping frames. StartAt writes a new save whose
 * only line is CurrentLevel, so the host opens on that level. Playing and Volume look only at the
 * first audio source in a sound's pool. The camera test changes the screen size and safe area and
 * restores 1920×1080 in a finally block.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Audio, environment, camera and UI scaling, wind and waterfall flow.</summary>
public class WorldTests
{
    static Host StartAt(int level)
    {
        string saves = Play.NewSaveFolder();
        Directory.CreateDirectory(saves);
        // For level 1 the file holds "CurrentLevel:1\n".
        File.WriteAllText(Path.Combine(saves, "savedata.txt"), "CurrentLevel:" + level + "\n");
        return Play.Start(saveFolder: saves);
    }

    static bool Playing(SoundCollection sound)
    {
        // Index 0 throws if the pool is empty, and the other sources in the pool are not checked.
        return sound.audioSourcePool[0].isPlaying;
    }

    static float Volume(SoundCollection sound)
    {
        return sound.audioSourcePool[0].volume;
    }

    [Fact]
    public void SoundFollowsTheGame()
    {
        var host = StartAt(1);
        var scene = host.scene;
        var audio = scene.audioManager;
        var song = audio.songs[0];
        host.Frames(70);
        Assert.Same(song, audio.song);
        Assert.True(Playing(song.music) && Playing(song.pad));
        Assert.True(Playing(scene.windSound) && Playing(scene.birdSound) && Playing(scene.waterSound.lowFlowSound));
        // The environment fields are set directly, and one frame later they set the pad and bird
        // volumes.
        scene.environment.padMix = 0.5f;
        scene.environment.birdVolume = 0.25f;
        host.Frames(1);
        Assert.Equal(0.5f, Volume(song.pad));
        Assert.Equal(0.25f, Volume(scene.birdSound));

        host.Click("Next");
        host.Frames(240);
        // Rain on level 1 is at 0.5, and the rain sound plays at that same volume, checked to 3
        // decimals.
        Assert.Equal(0.5f, Volume(scene.rainSound), 3);
        float water = Volume(scene.waterSound.lowFlowSound);
        host.Push(4, 3);
        host.Frames(10);
        Assert.True(Playing(audio.rockSound));
        // The push increases the water flow, so the low-flow volume rises above the value read
        // before.
        Assert.True(Volume(scene.waterSound.lowFlowSound) > water);
        host.Frames(110);
        Assert.True(Playing(audio.bigMossGrowSound) && Playing(audio.flowerGrowSound) && Playing(song.flourish));

        // Complete, and the next level is in the second band: the song fades out, the next plays there.
        host.Frames(100);
        // After 100 more frames the level is complete and the song's music no longer plays.
        Assert.False(Playing(song.music));
        Assert.True(host.Click("Next"));
        Assert.True(Playing(audio.levelTransitionSound));
        host.Frames(60);
        Assert.Same(audio.songs[1], audio.song);
        Assert.True(Playing(audio.songs[1].music));
    }

    [Fact]
    public void EnvironmentFollowsTheWeatherAndTheCamera()
    {
        var host = StartAt(1);
        var env = host.scene.environment;
        var doodad = Object.FindObjectOfType<DoodadParallax>().transform;
        var cloud = Object.FindObjectOfType<Cloud>().transform;
        // Before the descent the tint's red channel is below 0.1, and after it the channel is 1.
        Assert.True(Shader.GetGlobalVector("_TintColor").x < 0.1f);
        host.Frames(70);
        // Waiting above the level: the doodad rises by a quarter of the camera's height.
        Assert.Equal(5f * 0.25f, doodad.localPosition.y, 3);
        float cloudZ = cloud.localPosition.z;

        host.Click("Next");
        host.Frames(240);
        Assert.Equal(0f, doodad.localPosition.y, 3);
        Assert.NotEqual(cloudZ, cloud.localPosition.z);
        Assert.Equal(0.5f, env.currentRainLevel);
        Assert.True(env.rain.particleCount > 0 && env.rainSplash.particleCount > 0);
        // The timeline eases toward level 1 of its 60.
        Assert.InRange(env.timeline.GetCurrentAnimatorStateInfo(0).normalizedTime, 0.9f / 60f, 1f / 60f);
        Assert.Equal(-26.25f, Shader.GetGlobalVector("_CloudPosition").x, 3);
        Assert.Equal(1f, Shader.GetGlobalVector("_TintColor").x, 3);
        Color fog = Shader.GetGlobalColor("_FogColorTop");
        // InRange needs fogColorTop2's linear red to be no greater than fogColorTop1's, with the
        // global fog red between them.
        Assert.InRange(fog.r, env.fogColorTop2.linear.r, env.fogColorTop1.linear.r);
        var backgrounds = Object.FindObjectOfType<BackgroundManager>().backgrounds;
        // Exactly one background is active, the one at BackgroundIndex.
        Assert.Equal(new[] { env.BackgroundIndex }, Enumerable.Range(0, backgrounds.Length).Where(i => backgrounds[i].gameObject.activeSelf));

        host.Push(4, 3);
        host.Frames(180);
        Assert.True(host.Click("Next"));
        host.Frames(150);
        // Level 2 has full rain.
        Assert.Equal(1f, env.currentRainLevel);

        host.Push(4, 3);
        host.Frames(120);
        host.Push(5, 3);
        host.Frames(145);
        Assert.True(host.Click("Next"));
        host.Frames(240);
        Assert.Equal(3, LevelManager.Instance.currentLevelIndex);
        // Level 3 has no rain.
        Assert.Equal(0f, env.currentRainLevel);
    }

    [Fact]
    public void CameraFramesTheLevelAndTheUiScales()
    {
        var host = Play.Start();
        var scene = host.scene;
        var camera = scene.hexCamera;
        var scaler = scene.zoomScaler.scaler;
        host.Frames(70);
        // The orthographic size is 5 divided by the zoom: 5/1.5 ≈ 3.333 here, against a UI
        // reference height of 720.
        Assert.Equal(5f / 1.5f, scene.mainCamera.orthographicSize, 4);
        Assert.Equal(720f, scaler.referenceResolution.y);

        host.Click("Next");
        host.Frames(10);
        // Motion blur is on during the descent and off once it has ended.
        Assert.True(camera.postProcessing.motionBlurEnabled);
        Assert.NotEqual(Vector4.zero, camera.postProcessing.material.GetVector("_MotionBlur"));
        host.Frames(230);
        Assert.False(camera.postProcessing.motionBlurEnabled);

        uint renders = camera.depthShadowsTexture.updateCount;
        host.Push(4, 3);
        // A push re-renders the depth shadow texture, so its update count goes up.
        Assert.True(camera.depthShadowsTexture.updateCount > renders);
        Assert.Equal(1f, Shader.GetGlobalFloat("_UseShadowMask"));
        // The mask's long axis lies along the light.
        Assert.True(Vector3.Dot(scene.depthShadowsMask.transform.up, scene.directionalLight.transform.forward) > .999f);

        // A level's own zoom limit frames it closer but leaves the UI scale alone.
        LevelManager.Instance.currentLevel.data.zoom = 1.25f;
        host.Frames(1);
        // With zoom 1.25 the size is 5/1.25 = 4, while the UI reference height stays at 720.
        Assert.Equal(4f, scene.mainCamera.orthographicSize, 4);
        Assert.Equal(720f, scaler.referenceResolution.y);

        try
        {
            // On a portrait 1080×1920 screen, the size becomes 5 and the UI reference height
            // becomes 1080.
            Screen.width = 1080;
            Screen.height = 1920;
            Screen.safeArea = new Rect(0, 100, 1080, 1720);
            host.Frames(1);
            Assert.Equal(5f, scene.mainCamera.orthographicSize, 4);
            Assert.Equal(1080f, scaler.referenceResolution.y);
            var baseRect = ScreenManager.instance.baseRect;
            // A safe area running from y 100 to 1820 gives anchors of 100/1920 ≈ 0.052 and
            // 1820/1920 ≈ 0.948.
            Assert.Equal(100f / 1920f, baseRect.anchorMin.y, 4);
            Assert.Equal(1820f / 1920f, baseRect.anchorMax.y, 4);
        }
        finally
        {
            // Restores the landscape screen even when an assert fails, so later tests do not run
            // in portrait.
            Screen.width = 1920;
            Screen.height = 1080;
            Screen.safeArea = new Rect(0, 0, 1920, 1080);
        }
    }

    [Fact]
    public void LeavesDetailWindIsNotGustScaled()
    {
        var host = Play.Start();
        var env = host.scene.environment;
        // No gust wind, and every gust at zero: only the detail winds blow the leaves.
        env.gustWind.octaves = 0;
        env.detailWind.gustOffset = -2f;
        env.detailWind2.gustOffset = -2f;
        host.Frames(1);
        var material = env.GetComponentInChildren<Leaves>().meshRenderer.material;
        // Positive x on both wind vectors shows that the detail winds are not multiplied by the
        // zero gust.
        Assert.True(material.GetVector("_Wind1").x > 0f);
        Assert.True(material.GetVector("_Wind2").x > 0f);
    }

    [Fact]
    public void PointsInAHexAreSpreadEvenly()
    {
        // Uniform over a hex of circumradius R, the mean squared distance from its centre is 5/12 R².
        float sum = 0f;
        for (int i = 0; i < 4000; i++) sum += MathUtils.randomPointInHex().sqrMagnitude;
        // The mean is divided by R² and must land within 0.025 of 5/12 ≈ 0.4167.
        Assert.InRange(sum / 4000 / (MathUtils.hexRadius * MathUtils.hexRadius), 5f / 12f - .025f, 5f / 12f + .025f);
    }

    [Fact]
    public void FilledWaterfallIsFlaggedAsFlowing()
    {
        Play.Start();
        var tile = LevelManager.Instance.currentLevel.getTile(3, 3);
        tile.hasWaterfallFlow = false;
        // The flag starts false on tile (3,3), and this fill call must set it.
        tile.FillWaterfallFlow(0.1f, 0, 2);
        Assert.True(tile.hasWaterfallFlow);
    }
}
