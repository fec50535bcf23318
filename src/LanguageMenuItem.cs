/*
 * Language entry built from a prefab: Create clones this component under a parent, binds a
 * language and sets the label from the localization key with that language passed through;
 * selecting applies the language and returns to the options screen.
 */
using UnityEngine;
using TMPro;

public class LanguageMenuItem : MonoBehaviour {

    public TextMeshProUGUI label;
    public string localizationKey;
    LanguageData language;

    public void Create(LanguageData language, Transform parent) {
        var instance = Instantiate(this, parent);
        instance.language = language;
        instance.UpdateText();
    }
    
    void UpdateText() {
        label.text = Localization.GetString(localizationKey, true, language) + " /";
    }

	public void SelectLanguage () {
        LocalizationManager.instance.SetLanguage(language);
        MainMenu.Instance.ShowOptions();
	}
}
