/*
 * On/off setting stored as an integer through SettingsManager under key, with a localized label
 * showing its state; Toggle flips it, saves at once and refreshes the text.
 */
using UnityEngine;
using TMPro;

public class SettingToggle : MonoBehaviour {
    public SettingsManager.SaveKey key;
    public string localizationKey;
    public TextMeshProUGUI label;
    public int defaultValue;
    public bool showOnPC = true;
    public bool showOnMobile;
    int value;

    /// <summary>
    /// Hides itself when showOnPC is false; otherwise it rereads the stored value each time it is
    /// enabled, falling back to defaultValue.
    /// </summary>
    private void OnEnable() {
        if (!showOnPC) {
            gameObject.SetActive(false);
            return;
        }

        value = SettingsManager.Instance.GetInt(key, defaultValue);
        UpdateText();
    }

    void UpdateText() {
        label.text = Localization.GetString(localizationKey) + " : " + (value > 0 ? Localization.GetString("SETTINGS_ON") : Localization.GetString("SETTINGS_OFF")) + " /";
    }

    public void Toggle() {
        // Any positive stored value counts as on, so a stored 5 toggles to 0, and 0 or a negative
        // value toggles to 1.
        value = value > 0 ? 0 : 1;
        SettingsManager.Instance.SetInt(key, value);
        SettingsManager.Instance.Save();
        UpdateText();
    }
}
