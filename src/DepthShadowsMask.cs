/*
 * Keeps a mask object turned to match a directional light and moved on demand by Refresh. Awake
 * sizes its child from the expansion and length fields, and GetWorldMatrix exposes the renderer's
 * world transform.
 */
using UnityEngine;

public class DepthShadowsMask : MonoBehaviour
{
    public static DepthShadowsMask Instance;

    public float length = 20;
    public float verticalExpansion = 1.5f;
    public float horizontalExpansion = 1.0f;

    public Transform childTransform;
    public Transform directionalLight;

    public Renderer mesh;

    public void Awake()
    {
        Instance = this;

        transform.rotation = directionalLight.rotation * Quaternion.Euler(0, 90, 90);

        // With the default fields the child sits at (-1, -1.5, 0) and is scaled to (2, 20, 1), so
        // its width is twice horizontalExpansion.
        childTransform.localPosition = new Vector3(-horizontalExpansion, -verticalExpansion, 0);
        childTransform.localScale = new Vector3(horizontalExpansion * 2, length, 1);
    }

    public void Update()
    {


    }

    public void Refresh(Vector3 pos)
    {
        transform.localPosition = pos;
    }

    public Matrix4x4 GetWorldMatrix()
    {
        return mesh.localToWorldMatrix;
    }
}
