/*
 * Each frame, shows only the background whose index matches the environment's background index and
 * hides the rest.
 */
using UnityEngine;

public class BackgroundManager : MonoBehaviour
{
    public Transform[] backgrounds;

    private void Update()
    {
        int backgroundIndex = Environment.Instance.BackgroundIndex;
        for (int i = 0; i < backgrounds.Length; i++)
        {
            backgrounds[i].gameObject.SetActive(backgroundIndex == i);
        }
    }
}
