/*
 * Enables the button only while the first level's metadata is marked complete, checking on Awake
 * and again every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectLevelMenuItem : MonoBehaviour {
    public Button button;
    private void Awake() {
        button.interactable = LevelManager.Instance.metadata[0].complete;
    }
    private void Update() {
        button.interactable = LevelManager.Instance.metadata[0].complete;
    }
}
