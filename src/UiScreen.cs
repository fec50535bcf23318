/*
 * Tags a screen object with the Id that ScreenManager.SetScreen matches against.
 */
using UnityEngine;

public class UiScreen : MonoBehaviour {

    public Id id;

    public enum Id {
        HUD, EditorTools, EditorLevelSelect
    };

}
