/*
 * Exposes a scene-wide instance whose getTemplateName returns the text of the option currently
 * selected in the dropdown.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlowerTemplateList : MonoBehaviour {

    public static FlowerTemplateList instance;

    public Dropdown dropdown;

	void Awake() {
        instance = this;
    }

    void Start() {
        PopulateList();
    }

    public void PopulateList() {
    }

    public string getTemplateName() {
        return dropdown.options[dropdown.value].text;
    }
}
