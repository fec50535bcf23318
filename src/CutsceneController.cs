/*
 * Drives the final cutscene from a clock started on the first non-editor Update, which also starts
 * the credits. Each frame it derives a camera offset, a receding water plane and an advancing
 * wetness front from elapsed time, and pushes the wetness parameters to shaders as globals.
 * GetWetness repeats the same front calculation on the CPU so entities can decide when to grow.
 */
using UnityEngine;

public class CutsceneController : MonoBehaviour
{
    public static CutsceneController Instance;
    public Transform waterPlane;

    public float waterPlaneSpeed = 2f;
    public float waterPlaneMaxOffset = 150f;

    public float wetnessSpeed = 1.5f;

    public float wetnessSlowSpeed = 1.25f;
    public float wetnessSlowOffset = 5f;

    public float cameraSpeed = 2f;
    public float cameraMoveDelay = 2f;
    public float cameraMaxOffset = 100f;

    public float wetnessOffset = -25f;

    public float wetnessHeightFactor = 5f;

    public float waterBaseHeight = -3.333f;
    public float wetnessBlend = 2f;

    private float startT = 0;

    private Vector3 waterPlaneBasePos;
    private bool started = false;

    /// <summary>
    /// Seconds since the cutscene clock started; before the first Update startT is 0, so this
    /// equals Time.time.
    /// </summary>
    public float GetTime()
    {
        return Time.time - startT;
    }

    void Awake()
    {
        Instance = this;
    }


    void Update()
    {
        if (LevelManager.Instance.editorMode)
            return;

        if (!started)
        {
            started = true;
            waterPlaneBasePos = waterPlane.localPosition;

            startT = Time.time;

            CreditsSequence.Instance.Play();
        }

        float t = Time.time - startT;
        // The camera holds for cameraMoveDelay seconds and then moves at cameraSpeed; with
        // defaults, t = 12 gives (12 - 2) * 2 = 20, capped at 100.
        float camOffset = Mathf.Clamp((t - cameraMoveDelay) * cameraSpeed, 0, cameraMaxOffset);
        float planeOffset = Mathf.Min(t * waterPlaneSpeed, waterPlaneMaxOffset);
        // The front follows whichever line is lower: with defaults, -25 + 1.5t and 5 + 1.25t cross
        // at t = 120, after which the slower rate applies.
        float offset = wetnessOffset + t * wetnessSpeed;
        offset = Mathf.Min(offset, wetnessSlowOffset + t * wetnessSlowSpeed);
        HexFallsCamera.Instance.SetCutsceneOffset(camOffset, cameraMaxOffset);
        waterPlane.localPosition = waterPlaneBasePos - new Vector3(0, 0, planeOffset);
        Shader.SetGlobalFloat("_WetnessOffset", offset);
        Shader.SetGlobalFloat("_WetnessHeightFactor", wetnessHeightFactor);
        Shader.SetGlobalFloat("_WaterBaseHeight", waterBaseHeight);
        Shader.SetGlobalFloat("_WetnessBlend", wetnessBlend);
    }

    public float GetWetness(Vector3 pos)
    {
        float t = Time.time - startT;
        float offset = wetnessOffset + t * wetnessSpeed;
        offset = Mathf.Min(offset, wetnessSlowOffset + t * wetnessSlowSpeed);
        // Wetness is positive where z plus the front offset exceeds height times
        // wetnessHeightFactor, and it ramps to 1 over wetnessBlend units; offset 0, z 3, y 0.2
        // gives (3 - 1) / 2 = 1.
        return Mathf.Clamp01((pos.z + offset - pos.y * wetnessHeightFactor) / wetnessBlend);
    }

    public bool ShouldGrow(Vector3 pos)
    {
        return GetWetness(pos) > 0;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = new Color(0, 1, 0.5f, 0.25f);
        Gizmos.DrawCube(waterPlane.position + new Vector3(0, 0.1f, 0), new Vector3(1000, 0.01f, 1000));
    }
}
