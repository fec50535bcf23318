/*
 * Each time the object is enabled, sets its label to the localized setting name, a colon and the
 * localized SETTINGS_LANGUAGE_NATIVE string.
 */
using UnityEngine;
using TMPro;

public class LanguageSelector : MonoBehaviour {

    public TextMeshProUGUI label;
    public bool showOnMobile = false;
    public string localizationKey;

    void OnEnable() {
        UpdateText();
    }
    
    void UpdateText() {
        label.text = Localization.GetString(localizationKey, true) + " : " + Localization.GetString("SETTINGS_LANGUAGE_NATIVE", true) + " /";
    }
}
