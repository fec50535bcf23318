using System.Collections;
using UnityEngine;

/// <summary>
/// The pause menu: opening it pauses the game and slides the camera sideways to make room for
/// the options and languages screens; closing it unpauses and slides back.
/// </summary>
public class MainMenu : MonoBehaviour
{
    public static MainMenu Instance;

    public GameObject optionsScreen;
    public GameObject languagesScreen;

    /// <summary>
    /// Camera x offset while the menu is open, in world units.
    /// </summary>
    public float slideOffset = -2f;
    public float slideTime = 0.5f;

    /// <summary>
    /// True while the camera slides.
    /// </summary>
    public bool animating;

    bool open;
    float xOffset;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Called by the HUD's menu button.
    /// </summary>
    public void Toggle()
    {
        if (open)
            Close();
        else
            Open();
    }

    void Open()
    {
        open = true;
        LevelManager.Instance.Pause();
        ShowOptions();
        Slide(slideOffset);
    }

    public void Close()
    {
        open = false;
        optionsScreen.SetActive(false);
        languagesScreen.SetActive(false);
        LevelSelect.Instance.Hide();
        LevelManager.Instance.UnPause();
        Slide(0f);
    }

    public void ShowOptions()
    {
        languagesScreen.SetActive(false);
        optionsScreen.SetActive(true);
    }

    public void ShowLanguages()
    {
        optionsScreen.SetActive(false);
        languagesScreen.SetActive(true);
    }

    void Slide(float to)
    {
        StopAllCoroutines();
        StartCoroutine(slide_cr(to));
    }

    /// <summary>
    /// Eases the camera's x offset on unscaled time, since the game is paused while the menu is open.
    /// </summary>
    IEnumerator slide_cr(float to)
    {
        animating = true;
        float from = xOffset;
        float time = 0f;
        while (time < slideTime)
        {
            time += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(time / slideTime);
            xOffset = Mathf.Lerp(from, to, t * t * (3f - 2f * t));
            HexFallsCamera.Instance.SetXOffset(xOffset);
            yield return null;
        }
        animating = false;
    }
}
