// The camera rig: the rotated camera root that falls from level to level, the zoom root, the main
// camera with HexFallsCamera and PostProcessing, the depth-shadows camera, the editor's width lines,
// the directional light, the depth-shadows mask and the canvas zoom scaler.
using UnityEngine;
using UnityEngine.UI;

public partial class SceneBuilder
{
    public Light directionalLight;
    public DepthShadowsMask depthShadowsMask;
    public ZoomScaler zoomScaler;

    /// <summary>The camera root's fixed tilt: looking down on the levels at 45 degrees.</summary>
    public static readonly Quaternion CameraRotation = Quaternion.Euler(45f, 0f, 0f);

    /// <summary>HexFallsCamera's distance from the level; it sets the camera there every frame.</summary>
    const float CameraDistance = 150f;

    partial void BuildCameraRig()
    {
        // The engine's default directional light.
        var lightObject = Root("Directional Light");
        lightObject.transform.rotation = Quaternion.Euler(50f, -30f, 0f);
        directionalLight = Add<Light>(lightObject);

        // HexFallsCamera moves rootTransform (y for the fall, x and z for the menu slide) and
        // zoomRootTransform (down as the zoom grows); the cameras sit under the zoom root.
        var rig = Root("Camera Rig");
        rig.transform.rotation = CameraRotation;
        var zoomRoot = Child(rig, "Zoom Root");

        var cameraObject = Child(zoomRoot, "Main Camera");
        cameraObject.tag = "MainCamera";
        cameraObject.transform.localPosition = new Vector3(0f, 0f, -CameraDistance);
        mainCamera = Add<Camera>(cameraObject);
        mainCamera.orthographic = true;
        hexCamera = Add<HexFallsCamera>(cameraObject);
        var postProcessing = Add<PostProcessing>(cameraObject);
        postProcessing.material = Mat("PostProcessing");

        // Rendered by hand with a replacement shader, so the camera itself is off.
        var depthObject = Child(zoomRoot, "Depth Shadows Camera");
        depthObject.transform.localPosition = new Vector3(0f, 0f, -CameraDistance);
        var depthShadowsCamera = Add<Camera>(depthObject);
        depthShadowsCamera.orthographic = true;
        depthShadowsCamera.enabled = false;

        // The editor's minimum-width lines, at the level's depth in front of the camera.
        var lines = Child(cameraObject, "Lines");
        lines.transform.localPosition = new Vector3(0f, 0f, CameraDistance);
        var leftLine = Child(lines, "Left Line");
        var rightLine = Child(lines, "Right Line");

        hexCamera.camera = mainCamera;
        hexCamera.depthShadowsCamera = depthShadowsCamera;
        hexCamera.depthShadowsShader = Shader.Find("Placeholder/DepthShadows");
        hexCamera.depthShadowsMaskedShader = Shader.Find("Placeholder/DepthShadowsMasked");
        hexCamera.directionalLight = directionalLight;
        hexCamera.lines = lines.transform;
        hexCamera.leftLine = leftLine.transform;
        hexCamera.rightLine = rightLine.transform;
        hexCamera.rootTransform = rig.transform;
        hexCamera.zoomRootTransform = zoomRoot.transform;
        hexCamera.waterMaterial = Mat("Water");
        hexCamera.depthShadowMaskMaterial = Mat("DepthShadowMask");
        hexCamera.postProcessing = postProcessing;

        // The mask volume that Level moves to the pushed pillar; its child is the masking mesh.
        var maskObject = Root("Depth Shadows Mask");
        depthShadowsMask = Add<DepthShadowsMask>(maskObject);
        var maskMesh = Child(maskObject, "Mask Mesh");
        Add<MeshFilter>(maskMesh).sharedMesh = new Mesh { name = "Mask Mesh" };
        var maskRenderer = Add<MeshRenderer>(maskMesh);
        maskRenderer.sharedMaterial = Mat("DepthShadowMask");
        depthShadowsMask.childTransform = maskMesh.transform;
        depthShadowsMask.directionalLight = lightObject.transform;
        depthShadowsMask.mesh = maskRenderer;

        zoomScaler = Add<ZoomScaler>(Root("Zoom Scaler"));
    }

    partial void WireCamera()
    {
        zoomScaler.scaler = canvas.GetComponent<CanvasScaler>();
    }
}
