using UnityEngine;

/// <summary>
/// Browses the levels reached so far from the paused menu, moving the camera up or down the fall
/// to preview the selected one, and plays the one chosen.
/// </summary>
public class LevelSelect : MonoBehaviour
{
    public static LevelSelect Instance;

    public GameObject screen;

    /// <summary>
    /// Whether the pillars' sunbeams show while previewing.
    /// </summary>
    public bool showSunbeams;
    public float smoothTime = 0.25f;

    public bool showing;
    public int selectedIndex;

    float yOffset;
    float yVelocity;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// While showing, the camera follows the selection on unscaled time, as the game is paused;
    /// afterwards it settles back on the current level once the game runs again.
    /// </summary>
    void Update()
    {
        if (showing)
        {
            // Each level sits transitionMoveDistance above the next.
            float target = (LevelManager.Instance.currentLevelIndex - selectedIndex) * HexFallsCamera.transitionMoveDistance;
            yOffset = Mathf.SmoothDamp(yOffset, target, ref yVelocity, smoothTime, Mathf.Infinity, Time.unscaledDeltaTime);
            HexFallsCamera.Instance.SetYOffset(yOffset);
        }
        else
        {
            HexFallsCamera.Instance.SetYOffsetSmoothed(0f);
        }
    }

    /// <summary>
    /// Called by the menu's select-level button.
    /// </summary>
    public void Show()
    {
        HexFallsCamera camera = HexFallsCamera.Instance;
        // Start from where the camera is; its root holds the y offset, plus the wait height.
        yOffset = camera.IsTransitioning ? 0f : camera.rootTransform.localPosition.y - (camera.waitingAboveLevel ? HexFallsCamera.waitY : 0f);
        yVelocity = 0f;
        selectedIndex = Mathf.Min(LevelManager.Instance.currentLevelIndex, LevelManager.Instance.metadata.maxSelectableLevel);
        showing = true;
        MainMenu.Instance.optionsScreen.SetActive(false);
        screen.SetActive(true);
    }

    public void SelectPrevious()
    {
        selectedIndex = Mathf.Max(selectedIndex - 1, 0);
    }

    public void SelectNext()
    {
        selectedIndex = Mathf.Min(selectedIndex + 1, LevelManager.Instance.metadata.maxSelectableLevel);
    }

    /// <summary>
    /// Loads the selected level and closes the menu. The camera's offset is moved by the levels
    /// skipped, so the view stays where the preview put it.
    /// </summary>
    public void Play()
    {
        HexFallsCamera camera = HexFallsCamera.Instance;
        if (camera.IsTransitioning)
            camera.CancelTransition();

        int previousIndex = LevelManager.Instance.currentLevelIndex;
        LevelManager.Instance.LoadLevel(selectedIndex);
        yOffset -= (previousIndex - selectedIndex) * HexFallsCamera.transitionMoveDistance;
        camera.SetYOffset(yOffset);
        // SetYOffset takes the jump for motion; setting the same offset again clears that velocity.
        camera.SetYOffset(yOffset);

        // A shown next button belongs to the level left, unless the camera still waits above.
        if (!camera.waitingAboveLevel)
            NextLevelButton.Instance.Disable();

        MainMenu.Instance.Close();
    }

    /// <summary>
    /// Returns to the options without changing level.
    /// </summary>
    public void Back()
    {
        Hide();
        MainMenu.Instance.ShowOptions();
    }

    public void Hide()
    {
        showing = false;
        screen.SetActive(false);
    }
}
