/*
 * Drives the main menu options by clicking buttons by name. Results are read from the audio mixer,
 * the screen, button labels and the saved settings after a restart with the same save folder.
 * Volume reads an exposed mixer parameter, and Label returns the text of the first button with a
 * given name. Options is the fixed set of buttons whose labels are compared across languages.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Settings, language, menu and pause.</summary>
public class MenuTests
{
    /// <summary>
    /// The order is kept in both Select calls, so Zip pairs each English label with its French one.
    /// </summary>
    static readonly string[] Options = { "Sound", "Music", "Haptics", "LevelNumbers", "Fullscreen", "Language" };

    static float Volume(string name)
    {
        float value;
        // GetFloat returns false for an unknown exposed parameter, which fails the assert before
        // the value is used.
        Assert.True(AudioManager.instance.mixer.GetFloat(name, out value));
        return value;
    }

    static string Label(string button)
    {
        // First throws if no button has that name. The text comes from the first TextMeshProUGUI
        // found under the button.
        return UnityEngine.Object.FindObjectsOfType<Button>().First(b => b.name == button).GetComponentInChildren<TextMeshProUGUI>().text;
    }

    [Fact]
    public void SettingsDriveTheMixerHapticsFullscreenAndExitAndSurviveARestart()
    {
        string saves = Play.NewSaveFolder();
        var host = Play.Start(saveFolder: saves);
        Assert.True(host.Click("Menu"));
        Assert.True(host.Click("Sound"));
        Assert.True(host.Click("Music"));
        Assert.True(host.Click("Haptics"));
        // -80 dB is the mixer's lowest level, so both sound effects and music are muted.
        Assert.Equal(-80f, Volume("SoundEffectVolume"));
        Assert.Equal(-80f, Volume("MusicVolume"));
        Assert.Equal("Haptics : Off /", Label("Haptics"));
        bool fullScreen = Screen.fullScreen;
        Assert.True(host.Click("Fullscreen"));
        Assert.Equal(!fullScreen, Screen.fullScreen);
        // The label shows the new state, so going from windowed it reads ON.
        Assert.Equal(fullScreen ? "FULLSCREEN : OFF /" : "FULLSCREEN : ON /", Label("Fullscreen"));

        host = Play.Start(saveFolder: saves);
        Assert.Equal(-80f, Volume("SoundEffectVolume"));
        Assert.Equal(-80f, Volume("MusicVolume"));
        host.Frames(70);
        Assert.True(host.Click("Next"));
        host.Frames(240);
        host.Push(4, 3);
        // Haptics was turned off before the restart, so the push plays no taptic pattern.
        Assert.Empty(Taptic.played);

        Assert.True(host.Click("Menu"));
        Assert.True(host.Click("Music"));
        // Toggling music a second time brings its volume back to 0 dB.
        Assert.Equal(0f, Volume("MusicVolume"));
        Assert.True(host.Click("Exit"));
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void ChoosingTheSecondLanguageRelabelsTheOptionsAndIsRestored()
    {
        string saves = Play.NewSaveFolder();
        var host = Play.Start(saveFolder: saves);
        Assert.True(host.Click("Menu"));
        string[] english = Options.Select(Label).ToArray();
        Assert.True(host.Click("Language"));
        Assert.Equal(new[] { "ENGLISH /", "FRANÇAIS /" }, UnityEngine.Object.FindObjectsOfType<LanguageMenuItem>().Select(item => item.label.text));
        Assert.True(host.Click("FRANÇAIS"));

        Assert.True(MainMenu.Instance.optionsScreen.activeSelf);
        string[] french = Options.Select(Label).ToArray();
        // Every option label must change with the language, not just some of them.
        Assert.All(english.Zip(french), pair => Assert.NotEqual(pair.First, pair.Second));
        Assert.Equal("Son : Oui /", Label("Sound"));
        Assert.Equal("LANGUE : FRANÇAIS /", Label("Language"));

        // A restart with the same save folder brings back the French labels.
        host = Play.Start(saveFolder: saves);
        Assert.True(host.Click("Menu"));
        Assert.Equal(french, Options.Select(Label).ToArray());
    }

    [Fact]
    public void TheMenuPausesAndSlidesTheCameraAsideUntilClosed()
    {
        var host = Play.Start();
        float x = Camera.main.transform.position.x;
        Assert.True(host.Click("Menu"));
        Assert.True(LevelManager.Instance.paused);
        // Opening the menu pauses the game through a time scale of 0, and closing it sets the
        // scale back to 1.
        Assert.Equal(0f, Time.timeScale);
        Assert.True(MainMenu.Instance.animating);
        host.Frames(40);
        Assert.False(MainMenu.Instance.animating);
        // After the slide, the camera's x is offset by slideOffset, compared to 2 decimal places.
        Assert.Equal(x + MainMenu.Instance.slideOffset, Camera.main.transform.position.x, 2);

        Assert.True(host.Click("Menu"));
        Assert.False(LevelManager.Instance.paused);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(MainMenu.Instance.optionsScreen.activeSelf);
        host.Frames(40);
        Assert.Equal(x, Camera.main.transform.position.x, 2);
    }
}
