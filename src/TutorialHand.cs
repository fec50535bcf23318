/*
 * Tutorial pointer placed over the current level's interactable pillar, which also positions and
 * shows the SelectionMarker. UpdateAfterInput decides visibility and marker state from the
 * tutorial state, the camera and the player's input. Press, Smash and Release set isPressing and
 * showSelectionSides; Press and Smash also run UpdateAfterInput and trigger a marker effect.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialHand : MonoBehaviour {

    public static TutorialHand instance;

    public RectTransform rect;
    public Animator animator;

    public bool isPressing;
    public bool isShowing;
    public bool showSelectionSides;
    public float selectionHeight;
    public Sprite handTexture;
    public Sprite cursorTexture;
    public Image tutorialImage;

    void Awake() {
        instance = this;
    }

    /// <summary>
    /// Resets isShowing and tutorialSelectedPillar on every call, so they stay set only while the
    /// showing conditions still hold.
    /// </summary>
    public void UpdateAfterInput() {
        tutorialImage.sprite = InputManager.instance.usingTouch ? handTexture : cursorTexture;

        isShowing = false;
        var level = LevelManager.Instance.currentLevel;
        level.tutorialSelectedPillar = null;
        if (LevelManager.Instance.tutorialState == LevelManager.TutorialState.Showing && !HexFallsCamera.Instance.waitingAboveLevel && level.interactablePillar != null) {
            // The hand appears when nothing is selected or the player is neither pressing nor
            // holding; otherwise the scripted press is cancelled.
            if (level.selectedPillar == null || (!InputManager.instance.Pressed() && !InputManager.instance.Held())) {
                isShowing = true;
                var pillar = level.interactablePillar;
                rect.anchoredPosition3D = MathUtils.worldToCanvasSpace(pillar.transform.position);
                var selectionPos = pillar.transform.position;
                // selectionHeight is a fraction of pillar height, clamped at zero; e.g. 0.5 gives a
                // marker height of 0.1875 and lowers the position by 0.1875.
                var markerHeight = Mathf.Max(0, selectionHeight * HexPillar.pillarHeight);
                selectionPos.y -= (HexPillar.pillarHeight - markerHeight);
                // While pressing, the marker is rebuilt at the lowered position, shown, and the
                // pillar is recorded as the tutorial selection.
                if (isPressing) {
                    SelectionMarker.Instance.Refresh(selectionPos, markerHeight, false, HexPillar.pillarHeight - markerHeight, showSelectionSides);
                    SelectionMarker.Instance.gameObject.SetActive(true);
                    level.tutorialSelectedPillar = pillar;
                }
                else {
                    // Not pressing: the marker follows the pillar but is visible only if the
                    // player has a selection.
                    SelectionMarker.Instance.transform.position = pillar.transform.position;
                    SelectionMarker.Instance.gameObject.SetActive(level.selectedPillar != null);
                }
            }
            else {
                isPressing = false;
            }
        }
        else {
            isPressing = false;
        }

        // Skipped while the animator's object is inactive.
        if (this.animator.gameObject.activeInHierarchy) {
            animator.SetBool("Show", isShowing);
        }
    }

    /// <summary>
    /// isPressing is set before UpdateAfterInput so that call takes the pressing branch and
    /// refreshes the marker.
    /// </summary>
    void Press() {
        isPressing = true;
        showSelectionSides = true;
        UpdateAfterInput();
        SelectionMarker.Instance.CreateClickEffect();
    }

    /// <summary>
    /// showSelectionSides is cleared after the refresh, so this refresh still draws the sides.
    /// </summary>
    void Smash() {
        UpdateAfterInput();
        SelectionMarker.Instance.CreateSmashEffect();
        showSelectionSides = false;
    }

    void Release() {
        isPressing = false;
    }

    void hitBottom() {
        SelectionMarker.Instance.CreateClickEffect();
    }
}
