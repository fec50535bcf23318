/*
 * Base for cutscene props that check each frame whether they lie inside the camera viewport. On
 * first sight they call OnVisible once, and they call Grow once when local wetness passes
 * wetnessThreshold. An optional child is shown only while visible. waitForThankyou keeps an entity
 * invisible until the credits reach the last screen.
 */
using UnityEngine;

public class CutsceneEntity : MonoBehaviour
{
    private bool grown;
    private bool hasBeenVisible;

    public virtual void Grow()
    {

    }

    public virtual void OnVisible()
    {

    }

    public GameObject child;

    public bool visible;

    public float wetnessThreshold;

    public Vector3 cameraPosition;
    public Transform cameraTransform;

    protected bool slowGrow;

    public bool waitForThankyou;

    protected virtual void Update()
    {
        visible = isVisible();

        if (visible)
        {
            if (!hasBeenVisible)
            {
                OnVisible();
                hasBeenVisible = true;
            }

            // Growth is tested only while visible, so an entity that became wet off screen grows
            // the next time it is seen.
            if (!grown && CutsceneController.Instance.GetWetness(transform.position) > wetnessThreshold)
            {
                Grow();
                grown = true;
            }

            if (child != null)
            {
                child.SetActive(true);
            }
        }
        else
        {
            if (child != null)
            {
                child.SetActive(false);
            }
        }
    }

    private bool isVisible()
    {
        if (waitForThankyou && !CreditsSequence.Instance.reachedThankyou)
            return false;

        Vector3 screenPoint = HexFallsCamera.Instance.camera.WorldToViewportPoint(transform.position);

        cameraPosition = HexFallsCamera.Instance.transform.position;
        cameraTransform = HexFallsCamera.Instance.transform;

        // Only the viewport x and y are tested; depth (z) is not checked.
        return screenPoint.x >= 0 && screenPoint.x <= 1 && screenPoint.y >= 0 && screenPoint.y <= 1;
    }
}
