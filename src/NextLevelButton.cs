using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The button that takes the camera down into a level from waiting above it, and on to the next
/// level once the current one is complete.
/// </summary>
public class NextLevelButton : MonoBehaviour
{
    public static NextLevelButton Instance;

    public Button button;
    public float showDelay = 1f;

    void Awake()
    {
        Instance = this;
        GameEvents.levelComplete.listener += Show;
        GameEvents.undo.listener += OnUndo;
    }

    void OnDestroy()
    {
        GameEvents.levelComplete.listener -= Show;
        GameEvents.undo.listener -= OnUndo;
    }

    /// <summary>
    /// An undo or a restart leaves the level not complete, so the button goes, unless it is the
    /// one waiting to take the camera down into the level.
    /// </summary>
    void OnUndo(Tile tile, Vector3 pos)
    {
        if (!HexFallsCamera.Instance.waitingAboveLevel)
            Disable();
    }

    public void Show()
    {
        StopAllCoroutines();
        button.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides the button now and shows it after showDelay seconds of game time.
    /// </summary>
    public void ShowDelayed()
    {
        Disable();
        StartCoroutine(showDelayed_cr());
    }

    IEnumerator showDelayed_cr()
    {
        yield return new WaitForSeconds(showDelay);
        Show();
    }

    /// <summary>
    /// Hides the button and cancels a delayed show.
    /// </summary>
    public void Disable()
    {
        StopAllCoroutines();
        button.gameObject.SetActive(false);
    }

    /// <summary>
    /// Called by the button. Past the last level the camera falls back to the start, which
    /// LevelManager.NextLevel does not do, so the transition is started directly there.
    /// </summary>
    public void Click()
    {
        HexFallsCamera camera = HexFallsCamera.Instance;
        if (camera.waitingAboveLevel)
        {
            Title.Instance.Hide();
            camera.DoTransition();
        }
        else if (LevelManager.Instance.currentLevel.complete)
        {
            if (LevelManager.Instance.onLastLevel)
                camera.DoTransition();
            else
                LevelManager.Instance.NextLevel();
        }
        else
        {
            return;
        }

        GameEvents.levelTransition.Trigger();
        Disable();
    }
}
