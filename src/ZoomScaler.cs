/*
 * Scales the canvas reference height inversely with the camera's uiZoom after each camera update,
 * and keeps the base height in editor mode.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ZoomScaler : MonoBehaviour {

    public static ZoomScaler instance;

    float baseHeight = 1080;

    public CanvasScaler scaler;

    void Awake() {
        instance = this;
    }
    void Start() {
        // Replaces the 1080 default with the scaler's configured height; the handler is subscribed
        // here and removed in OnDestroy.
        baseHeight = scaler.referenceResolution.y;
        HexFallsCamera.postCameraUpdate += UpdateCanvasScaling;
    }
    void OnDestroy() {
        HexFallsCamera.postCameraUpdate -= UpdateCanvasScaling;
    }

    public void UpdateCanvasScaling() {
        Vector2 res = scaler.referenceResolution;
        // Base 1080 at uiZoom 1.5 gives 720; the int cast truncates any fraction.
        var newHeight = (int) (baseHeight / HexFallsCamera.Instance.uiZoom);
        if (LevelManager.Instance.editorMode)
            newHeight = (int) baseHeight;

        // Writes the reference resolution only when the height actually changes.
        if (res.y != newHeight) {
            res.y = newHeight;
            scaler.referenceResolution = res;
        }
    }
}
