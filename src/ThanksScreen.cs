/*
 * Shows the thanks panel via the animator while the last level is current, and shifts the panel
 * vertically as the camera rig rises or falls.
 */
using UnityEngine;

public class ThanksScreen : MonoBehaviour {
    public Animator animator;
    public RectTransform rect;

    float startingY;

    /// <summary>
    /// Baseline height that the camera-based offset is applied against every frame.
    /// </summary>
    private void Awake() {
        startingY = rect.anchoredPosition3D.y;
    }

    void Update() {
        animator.SetBool("show", (LevelManager.Instance.currentLevelIndex == LevelManager.Instance.levels.Count - 1)); 
    }

    private void LateUpdate() {

        Vector3 originInCanvasSpace = MathUtils.worldToCanvasSpace(new Vector3(0, 0, 0));
        Vector3 cameraPosInCanvasSpace = MathUtils.worldToCanvasSpace(new Vector3(0, HexFallsCamera.Instance.rootTransform.position.y, 0));
        Vector3 position = rect.anchoredPosition3D;
        // The difference between the projected origin and the projected point at camera height is
        // the camera root's height in canvas units; the panel moves 1.5 times that amount,
        // opposite in sign.
        position.y = startingY - (cameraPosInCanvasSpace - originInCanvasSpace).y * 1.5f;
        rect.anchoredPosition3D = position;

    }

}
