/*
 * Shifts an object vertically by a fraction of the camera root's vertical offset after each camera
 * update, creating a parallax layer. The first update records the starting height. It subscribes
 * to the static camera event on Start and unsubscribes on destroy, so the event never calls a
 * destroyed object.
 */
using UnityEngine;

public class DoodadParallax : MonoBehaviour
{
    public float parallax = 0.25f;
    private float startingY;
    private bool firstUpdate = true;

    public void Start()
    {
        HexFallsCamera.postCameraUpdate += postCameraUpdate;
    }

    public void OnDestroy()
    {
        HexFallsCamera.postCameraUpdate -= postCameraUpdate;
    }

    protected virtual void postCameraUpdate()
    {
        if (LevelManager.Instance.editorMode)
            return;

        if (firstUpdate)
        {
            startingY = transform.localPosition.y;
            firstUpdate = false;
        }

        Vector3 newPos = transform.localPosition;
        // With parallax 0.25, a camera root at y = -8 moves the object 2 units below its start.
        newPos.y = startingY + HexFallsCamera.Instance.rootTransform.localPosition.y * parallax;
        transform.localPosition = newPos;
    }
}
