/*
 * Keeps integer progress values in a dictionary persisted as key:value lines in a text file under
 * persistentDataPath. Awake loads the file, then subscribes to cloud changes and initializes the
 * cloud library; Save rewrites the whole file. When the cloud reports changed keys, each differing
 * value is merged into the dictionary and matching level metadata is updated, without writing to
 * disk.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EPPZ.Cloud;
using UnityEngine;

public class StorageManager : MonoBehaviour {

    public static StorageManager Instance;
    private Dictionary<string, int> saveData;

    public enum SaveKey {
        CurrentLevel,
        HasResetProgress
    }

    private const string fileName = "savedata.txt";

    void Awake () {
        Instance = this;
        Load();
    }

    public void Load() {
        var path = Path.Combine(Application.persistentDataPath, fileName);

        saveData = new Dictionary<string, int>();

        if (!File.Exists(path)) {
            // no saved data
        } else {
            foreach (string line in File.ReadLines(path))
            {
                // Each line splits on ':'; a line without a colon or with a non-integer value
                // throws and stops the load, and a repeated key overwrites the earlier value.
                string[] items = line.Split(':');
                string key = items[0];
                int value = int.Parse(items[1]);
                saveData[key] = value;
            }
        }

        EPPZ.Cloud.Cloud.onCloudChange += OnCloudChange;
        EPPZ.Cloud.Cloud.Initialize();
    }

    public void Save() {
        var path = Path.Combine(Application.persistentDataPath, fileName);
        
        // Overwrites the file with every entry currently held.
        var writer = new StreamWriter(path);
        foreach(var kvp in saveData) {
            writer.WriteLine(kvp.Key + ":" + kvp.Value);
        }
        writer.Close();
    }

	public void SetInt (SaveKey key, int value) {
        SetInt(key.ToString(), value);
	}

    public int GetInt(SaveKey key) {
        return GetInt(key.ToString());
    }
	
    /// <summary>
    /// Missing keys read as 0.
    /// </summary>
    public int GetInt(string key) {
        if(saveData.ContainsKey(key)) {
            return saveData[key];
        }
        return 0;
	}

    private int resolveValue(string key, int localValue, int remoteValue) {

        return localValue;
    }

	public void SetInt (string key, int value) {
        saveData[key] = value;
	}

    private EPPZ.Cloud.Cloud.Should OnCloudChange(string[] changedKeys, ChangeReason changeReason) {
        
        foreach (var key in changedKeys) {
 
            int localValue = GetInt(key);
            int remoteValue = EPPZ.Cloud.Cloud.IntForKey(key);

            // A remote value of -1 is treated as 0.
            if(remoteValue == -1) {
                remoteValue = 0;
            }

            if(localValue != remoteValue) {
                
                // For CurrentLevel the local value is kept.
                if(key == SaveKey.CurrentLevel.ToString()) {
                    SetInt(SaveKey.CurrentLevel, localValue);
                } else {
                    int value = 0;
                    // Other keys hold move counts where 0 means not completed: if both sides are
                    // completed the lower count wins (12 vs 9 gives 9), otherwise the completed
                    // one wins (0 vs 9 gives 9).
                    if(localValue > 0 && remoteValue > 0) {
                        value = Mathf.Min(localValue, remoteValue);
                        SetInt(key, value);
                    } else {
                        value = Mathf.Max(localValue, remoteValue);
                        SetInt(key, value);
                    }

                    // Level metadata named after the key takes completion and move count from the
                    // merged value, then unlocked levels are recomputed.
                    foreach(var metadata in LevelManager.Instance.metadata.levels) {
                        if(metadata.name == key) {
                            metadata.complete = value > 0;
                            metadata.numMoves = value;
                        }
                    }

                    LevelManager.Instance.metadata.UpdateLevelsUnlocked();
                }
            }

		}
        return EPPZ.Cloud.Cloud.Should.Load;
    }
}
