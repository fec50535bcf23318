/*
 * On start, instantiates one LanguageMenuItem per language in LocalizationManager under this
 * transform.
 */
using UnityEngine;

public class LanguageMenu : MonoBehaviour {

    public LanguageMenuItem menuItemPrefab;

	// Use this for initialization
	void Start () {
        foreach (var language in LocalizationManager.instance.languages) {
            menuItemPrefab.Create(language, transform);
        }
	}
}
