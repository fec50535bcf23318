using UnityEngine;

/// <summary>
/// The title over the first view of a level, while the camera waits above it; the next-level
/// button hides it when it takes the camera down.
/// </summary>
public class Title : MonoBehaviour
{
    public static Title Instance;

    public GameObject screen;

    public bool show;

    void Awake()
    {
        Instance = this;
    }

    public void Show()
    {
        show = true;
        screen.SetActive(true);
    }

    public void Hide()
    {
        show = false;
        screen.SetActive(false);
    }
}
