/*
 * Keeps a single UiScreen active from the list and fits baseRect to the device safe area. Start
 * picks the editor level-select screen or the HUD from LevelManager's editor mode. Each Update
 * switches between the HUD and the editor screens if the mode no longer matches, then recomputes
 * the safe-area anchors only when Screen.safeArea changes.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class ScreenManager : MonoBehaviour {

    /// <summary>
    /// Set in Awake; if several instances exist, the last one to wake is kept.
    /// </summary>
    public static ScreenManager instance;

    public List<UiScreen> screens;
    public RectTransform baseRect;

    public UiScreen currentScreen { get; private set; }

    void Awake() {
        instance = this;
    }

    private void Start() {
        if (LevelManager.Instance.editorMode)
            SetScreen(UiScreen.Id.EditorLevelSelect);
        else
            SetScreen(UiScreen.Id.HUD);
    }

    /// <summary>
    /// Editor mode on with the HUD showing moves to EditorTools; editor mode off with either editor
    /// screen showing moves to the HUD. EditorLevelSelect is left alone while editor mode stays on.
    /// </summary>
    private void Update() {
        // if level is editor, display editor
        if (LevelManager.Instance.editorMode && currentScreen.id == UiScreen.Id.HUD)
            SetScreen(UiScreen.Id.EditorTools);

        // if level is not editor, display game
        if (!LevelManager.Instance.editorMode && (currentScreen.id == UiScreen.Id.EditorTools || currentScreen.id == UiScreen.Id.EditorLevelSelect))
            SetScreen(UiScreen.Id.HUD);

        Rect safeArea = Screen.safeArea;

        // only update if it has changed
        if (LastSafeArea != safeArea) {
            LastSafeArea = safeArea;
            Vector2 anchorMin = safeArea.position;
            Vector2 anchorMax = safeArea.position + safeArea.size;
            anchorMin.x /= Screen.width;
            anchorMin.y /= Screen.height;
            anchorMax.x /= Screen.width;
            anchorMax.y /= Screen.height;
            baseRect.anchorMin = anchorMin;
            baseRect.anchorMax = anchorMax;
        }
    }
    /// <summary>
    /// Starts as an empty rect, so the first Update with a non-empty safe area applies the anchors.
    /// </summary>
    private Rect LastSafeArea = new Rect(0, 0, 0, 0);

    /// <summary>
    /// Activates every screen whose id matches and deactivates the rest; with duplicate ids,
    /// currentScreen ends as the last match in the list.
    /// </summary>
    public void SetScreen(UiScreen.Id id) {
        foreach (UiScreen screen in screens) {
            if (screen.id == id) {
                currentScreen = screen;
                screen.gameObject.SetActive(true);
            }
            else {
                screen.gameObject.SetActive(false);
            }
        }
    }

}
