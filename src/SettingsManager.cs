/*
 * Wraps PlayerPrefs for integer settings, with Save flushing them to disk and missing keys
 * returning defaultValue. Enum keys are stored under their member names, so renaming a member
 * changes the stored key.
 */
using UnityEngine;

public class SettingsManager : MonoBehaviour {

	public static SettingsManager Instance;

    public enum SaveKey {
        Resolution,
        FullScreen,
        Sound,
        Music,
        ShowLevelNumbers,
        Language,
        Haptics
    }

	void Awake () {
		Instance = this;
	}

    public void Save() {
        PlayerPrefs.Save();
    }

	public void SetInt (SaveKey key, int value) {
        SetInt(key.ToString(), value);
	}

    public int GetInt(SaveKey key, int defaultValue = 0) {
        return GetInt(key.ToString(), defaultValue);
    }

    public int GetInt(string key, int defaultValue = 0) {
        return PlayerPrefs.GetInt(key, defaultValue);
    }
	
	public void SetInt(string key, int value) {
        PlayerPrefs.SetInt(key, value);
	}
}
