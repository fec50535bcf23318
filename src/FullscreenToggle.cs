/*
 * Shows and flips the fullscreen setting. On enable it reads Screen.fullScreen and labels itself
 * with the localized setting name plus the localized on or off word; Toggle inverts the flag,
 * applies it to Screen and refreshes the label.
 */
using UnityEngine;
using TMPro;

public class FullscreenToggle : MonoBehaviour {
    
    public string localizationKey;
    public TextMeshProUGUI label;
    public bool showOnMobile = false;

    bool fullScreen;

    void OnEnable() {
        Init();
    }

    // Use this for initialization
    public void Init () {
        fullScreen = Screen.fullScreen;
        UpdateText();
    }
    
    void UpdateText() {
        label.text = Localization.GetString(localizationKey, true) + " : " + (fullScreen ? Localization.GetString("SETTINGS_ON", true) : Localization.GetString("SETTINGS_OFF", true)) + " /";
    }

    public void Toggle(){
        fullScreen = !fullScreen;
        Screen.fullScreen = fullScreen;
        UpdateText();
    }
}
