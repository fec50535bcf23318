using UnityEngine;

/// <summary>
/// Marks the main canvas, whose size MathUtils uses to convert between viewport and canvas points.
/// </summary>
public class MainCanvas : MonoBehaviour
{
    public static RectTransform rect;

    void Awake()
    {
        rect = GetComponent<RectTransform>();
    }
}
