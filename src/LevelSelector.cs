/*
 * Publishes this component through a public static field that other code can read.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LevelSelector : MonoBehaviour
{
    public static LevelSelector instance;

    private LevelSelectorList unassignedList;
    private LevelSelectorList assignedList;

    void Awake() {
        // Each Awake overwrites it, so the last instance to wake wins.
        instance = this;
    }
}
