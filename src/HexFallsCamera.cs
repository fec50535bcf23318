/*
 * Drives the game camera each LateUpdate: it picks orthographic or perspective projection, derives
 * a zoom and horizontal offset from the screen aspect, and places rootTransform from the y offset,
 * x offset, waiting height and cutscene offset before notifying postCameraUpdate subscribers. A
 * level-change transition started by DoTransition slides the root down, calls LevelManager at the
 * halfway point, wraps the root back above and settles it at zero within one second. yVelocity is
 * shared by the transition, the smoothed y offset and the motion-blur estimate. OnPreRender
 * refreshes the depth-shadow texture on request, publishes camera values to shaders and sets
 * motion blur, and OnPostRender copies a downscaled render to the screen.
 */
using UnityEngine;

public class HexFallsCamera : MonoBehaviour {

    private const float minHeight = 5f;
    private const float minAspect = 0.5625f;
    private const float maxAspect = 1.7777778f;
    /// <summary>
    /// Equals minHeight times minAspect (5 × 0.5625), the half-width visible at the narrowest
    /// supported aspect; the two guide lines sit at plus and minus this value.
    /// </summary>
    private const float minWidth = 2.8125f;
    private const float goldenRatio = 1.618034f;
    private const float maxZoom = 1.5f;
    /// <summary>
    /// Downward shift of zoomRootTransform reached when zoom equals maxZoom, scaled linearly from
    /// zero at zoom 1.
    /// </summary>
    private const float yOffsetMaxZoom = 0.875f;

    private const float orthoDistance = 150f;
    private const float orthoNear = 100f;
    private const float perspectiveDistance = 50f;
    private const float perspectiveMaxDistance = 50f;
    private const float perspectiveNear = 10f;
    private const float minFov = 10f;

    public Transform lines;
    public Transform leftLine;
    public Transform rightLine;
    public Transform rootTransform;
    public Transform zoomRootTransform;

    public bool halfRez = false;
    public static HexFallsCamera Instance;

    public Camera camera;
    public Camera depthShadowsCamera;
    public Shader depthShadowsShader;
    public Shader depthShadowsMaskedShader;
    public Light directionalLight;

    public delegate void PostCameraUpdate();
    public static event PostCameraUpdate postCameraUpdate;

    /// <summary>
    /// Vertical distance the root travels in a transition; crossing half of it (13.125) triggers
    /// the level switch and wraps the root up by the full distance.
    /// </summary>
    public const float transitionMoveDistance = 26.25f;
    // Length of transition in seconds
    private const float transitionTime = 1f;
    /// <summary>
    /// Smoothing time at the start of a transition; it shrinks toward zero as the one-second
    /// transition runs out.
    /// </summary>
    private const float transitionMaxSmoothTime = 0.25f;
    // Relationship of transition speed to time elapsed. Always from previous position to 0.
    private const float transitionCurvePower = 0.5f;
    private float currentTransitionTime = 0;
    /// <summary>
    /// Limits how fast the SmoothDamp speed cap can grow per second, so the root cannot reach full
    /// speed in a single frame.
    /// </summary>
    private const float transitionMaxAcceleration = 1000f;
    public bool IsTransitioning { get; set; }
    public bool TransitionReachedHalfway { get; private set; }
    bool firstFrame = true;
    /// <summary>
    /// Height added above the level while waiting; WaitAboveLevel sets it to 11 on the first level
    /// and 5 otherwise.
    /// </summary>
    public static float waitY = 10f;

    private float cutsceneZoomOut = 0f;

    bool shouldRenderDepthShadows = false;
    bool shouldMaskDepthShadows = false;
    public RenderTexture depthShadowsTexture;
    public Material waterMaterial;
    public Material depthShadowMaskMaterial;
    System.IntPtr depthShadowsTextureID = System.IntPtr.Zero;

    // Use this for initialization
    void Awake () {
        Instance = this;
    }

    void Start () {
    }

    public Flower target;

    /// <summary>
    /// Vertical speed of the root, written by updateTransition, SetYOffsetSmoothed and SetYOffset
    /// and read as the y component of the motion-blur velocity.
    /// </summary>
    public float yVelocity = 0f;


    public PostProcessing postProcessing;

    public bool waitingAboveLevel = false;

    /// <summary>
    /// Zoom limited only by aspect, before the level's own cap; shaders get it as _uiZoom.
    /// </summary>
    public float uiZoom;
    /// <summary>
    /// Effective zoom after the level cap; the orthographic size is minHeight divided by it.
    /// </summary>
    public float zoom;

    // Update is called once per frame
    void LateUpdate () {
        Vector3 pos = transform.localPosition;
        
        // The last level is shown in perspective with its distance lerped by cutsceneZoomOut;
        // every other level is orthographic at a fixed distance.
        if(LevelManager.Instance.onLastLevel) {
            camera.orthographic = false;
            camera.nearClipPlane = perspectiveNear;
            pos.z = -Mathf.Lerp(perspectiveDistance, perspectiveMaxDistance, cutsceneZoomOut);
        } else {
            camera.orthographic = true;
            camera.nearClipPlane = orthoNear;
            pos.z = -orthoDistance;
        }
        
        if (IsTransitioning && !LevelManager.Instance.paused){
            updateTransition();
        }

        float aspect = camera.aspect;

        float orthoSize = minHeight;
        // Zoom grows linearly from 1 at aspect 0.5625 to 1.5 at 1.7778, and Mathf.Lerp clamps t so
        // wider screens stay at 1.5. Example at 16:9: t = 1, zoom = 1.5, orthoSize = 5 / 1.5 ≈
        // 3.33.
        zoom = Mathf.Lerp(1, maxZoom, (aspect - minAspect) / (maxAspect - minAspect));
        // Below minAspect zoom drops under 1 so the half-width stays at minWidth: aspect 0.45
        // gives 0.45 / 0.5625 = 0.8 and orthoSize 6.25, and 6.25 × 0.45 = 2.8125.
        zoom = Mathf.Min(zoom, aspect / minAspect);
        uiZoom = zoom;
        zoom = Mathf.Min(zoom, LevelManager.Instance.currentLevel.data.zoom);
        orthoSize /= zoom;

        // Writes only when the size changed; fieldOfView is set to twice the size, so the
        // perspective camera on the last level also scales with zoom.
        if (camera.orthographicSize != orthoSize) {
            camera.orthographicSize = orthoSize;
            camera.fieldOfView = orthoSize * 2f;
        }
        depthShadowsCamera.orthographicSize = orthoSize;
        
        float screenWidth = orthoSize * camera.aspect;
        // (1 − 1/φ)/φ/2 ≈ 0.118; the next line makes the offset about 0.236 of the half-width
        // screenWidth, e.g. 16:9 at zoom 1.5 gives 5.93 × 0.236 ≈ 1.40.
        float offset = (1f - 1f/goldenRatio)/goldenRatio/2f;
        offset = aspect * orthoSize * offset * 2;

        // Keeps screenWidth − offset at least minWidth: at aspect 0.5625 and zoom 1, screenWidth
        // 2.8125 minus offset 0.664 leaves 2.148, so the offset is cut by 0.664 to 0.
        if(screenWidth - offset < minWidth) {
            offset -= minWidth - (screenWidth - offset);
        }

        // The final level in the list is always centred horizontally.
        if (LevelManager.Instance.currentLevelIndex == LevelManager.Instance.levels.Count - 1) {
            offset = 0;
        }

        pos.x = offset;
        // The shadow camera takes the same horizontal offset as the main camera.
        Vector3 shadowPos = depthShadowsCamera.transform.localPosition;
        shadowPos.x = offset;
        depthShadowsCamera.transform.localPosition = shadowPos;

        // Reset cutscene offset
        if(!LevelManager.Instance.onLastLevel) {
            cutsceneOffset = 0f;
            cutsceneVelocity = 0f;
        }


        Vector3 root = Vector3.zero;

        // xOffset is rotated by the camera's rotation and only the x and z parts are kept, so the
        // root moves along the camera's right direction on the ground plane.
        if(xOffset != 0) {
            Vector3 xOffsetRotated = transform.rotation * new Vector3(xOffset, 0, 0);
            root.x = xOffsetRotated.x;
            root.z = xOffsetRotated.z;
        }
        
        root.y = yOffset;
        if (waitingAboveLevel) {
            root.y += waitY;
        }

        if(cutsceneOffset != 0) {
            // Offset by cutscene
            Vector3 offsetTo = rootTransform.rotation * Vector3.back;
            offsetTo.y = 0;
            offsetTo.Normalize();
            root += offsetTo * cutsceneOffset;
        }

        // While transitioning, keep the height updateTransition wrote this frame instead of
        // yOffset and waitY; this is skipped while level select is showing.
        if (IsTransitioning && !LevelSelect.Instance.showing) {
            root.y = rootTransform.localPosition.y;
        }

        rootTransform.localPosition = root;

        leftLine.transform.localPosition = new Vector3(-minWidth - offset,0,0);
        rightLine.transform.localPosition = new Vector3(minWidth - offset,0,0);

        transform.localPosition = pos;

        // Gives 0 at zoom 1 and 0.875 at zoom 1.5; a zoom below 1 gives a negative value and so an
        // upward shift, e.g. zoom 0.8 gives −0.35.
        var zoomYOffset = (zoom - 1) / (maxZoom - 1) * yOffsetMaxZoom;
        LevelManager.Instance.currentLevel.UpdatePosition(0);
        zoomRootTransform.localPosition = new Vector3 (0, -zoomYOffset, 0);


        // Runs after every transform above is final, so listeners see this frame's camera
        // placement.
        postCameraUpdate.Invoke();
    }

    private void updateTransition(){
        Vector3 pos = rootTransform.localPosition;

        // The target is −26.25 until halfway and 0 after; while waiting above the level it is 0
        // from the start, so the root descends from waitY without wrapping.
        float offsetPosition = (TransitionReachedHalfway || waitingAboveLevel ? 0f : -transitionMoveDistance);
        currentTransitionTime += Time.deltaTime;
        // smoothTime = √(1 − t) × 0.25: 0.25 at the start, 0.125 at t = 0.75, shrinking so the
        // root settles by the end.
        float smoothTime = Mathf.Pow(1 - (currentTransitionTime / transitionTime), transitionCurvePower) * transitionMaxSmoothTime;
        // The speed cap may rise only 1000 units per second per second above the current speed,
        // e.g. about 16.7 from rest at 60 fps.
        float maxSpeed = Mathf.Abs(yVelocity) + transitionMaxAcceleration * Time.deltaTime;
        pos.y = Mathf.SmoothDamp(pos.y, offsetPosition, ref yVelocity, smoothTime, maxSpeed);


        // Past −13.125 the root is wrapped up by 26.25 so it arrives from above, e.g. −14 becomes
        // 12.25; the LevelManager callback fires only on the first crossing.
        if (pos.y < -transitionMoveDistance / 2f)
        {
            if (!TransitionReachedHalfway)
            {
                LevelManager.Instance.OnCameraTransitionPoint();
                // If the callback cleared IsTransitioning, stop here without writing pos back.
                if (!IsTransitioning) {
                    return;
                }
                TransitionReachedHalfway = true;
            }

            pos.y += transitionMoveDistance;

        }

        // After transitionTime the root snaps to 0 and all transition, waiting and yOffset state
        // is cleared; a waiting tutorial then switches to showing.
        if (currentTransitionTime > transitionTime)
        {
            pos.y = 0;
            yVelocity = 0;
            IsTransitioning = false;
            waitingAboveLevel = false;

            yOffset = 0f;

            if (LevelManager.Instance.tutorialState == LevelManager.TutorialState.Waiting)
            {
                LevelManager.Instance.tutorialState = LevelManager.TutorialState.Showing;
            }
        }

        rootTransform.localPosition = pos;
    }

    float smootherstep(float from, float to, float t) {
        // The quintic 6t⁵ − 15t⁴ + 10t³ eases t with zero slope and curvature at 0 and 1 before
        // lerping.
        return Mathf.Lerp(from, to, t * t * t * (t * (6f * t - 15f) + 10f));
    }

    /// <summary>
    /// Eases yOffset toward the target with a 0.05 s smooth time. It does nothing on the last
    /// level, when no game time passed, or mid-transition, since updateTransition also drives
    /// yVelocity.
    /// </summary>
    public void SetYOffsetSmoothed(float yOffset){
        
        if(LevelManager.Instance.onLastLevel) {
            return;
        }

        if (Time.deltaTime == 0){
            return;
        }

        if (IsTransitioning){
            return;
        }

        this.yOffset = Mathf.SmoothDamp(this.yOffset, yOffset, ref yVelocity, 0.05f);

    }

    /// <summary>
    /// Sets yOffset at once and derives yVelocity from the jump per real frame, e.g. 0.5 over 0.02
    /// s gives 25, which motion blur then reads.
    /// </summary>
    public void SetYOffset(float yOffset) {
        float deltaY = yOffset - this.yOffset;
        this.yOffset = yOffset;
        yVelocity = deltaY / Time.unscaledDeltaTime;
    }

    private float cutsceneVelocity = 0;
    private float cutsceneOffset = 0;
    private const float cutsceneSmoothTime = 1f;
    /// <summary>
    /// Eases the cutscene offset with a 1 s smooth time; cutsceneZoomOut is its fraction of
    /// maxOffset. LateUpdate zeroes the offset and its velocity off the last level.
    /// </summary>
    public void SetCutsceneOffset(float offset, float maxOffset){
        cutsceneOffset = Mathf.SmoothDamp(cutsceneOffset, offset, ref cutsceneVelocity, cutsceneSmoothTime);

        cutsceneZoomOut = cutsceneOffset / maxOffset;
    }

    /// <summary>
    /// Requests one depth-shadow render in the next OnPreRender; mask chooses the masked shader and
    /// clip matrix.
    /// </summary>
    public void ShouldRenderDepthShadows(bool mask) {
        shouldRenderDepthShadows = true;
        shouldMaskDepthShadows = mask;
    }
    /// <summary>
    /// Starts a transition from the current root height; yVelocity is kept, so motion carries over.
    /// </summary>
    public void DoTransition() {
        IsTransitioning = true;
        TransitionReachedHalfway = false;
        currentTransitionTime = 0;
    }

    /// <summary>
    /// Parks the root at waitY and stops any transition; LateUpdate keeps adding waitY until a
    /// transition completes or CancelTransition runs.
    /// </summary>
    public void WaitAboveLevel(){
        Vector3 pos = rootTransform.localPosition;

        waitY = LevelManager.Instance.currentLevelIndex == 0 ? 11f : 5;

        pos.y = waitY;
        rootTransform.localPosition = pos;
        yVelocity = 0;
        IsTransitioning = false;
        waitingAboveLevel = true;
    }

    /// <summary>
    /// Stops at once without snapping the root; the next LateUpdate rebuilds root.y from yOffset.
    /// </summary>
    public void CancelTransition() {
        IsTransitioning = false;
        waitingAboveLevel = false;
    }

    public void SetXOffset(float xOffset) {
        this.xOffset = xOffset;
    }

    float xOffset;
    float yOffset;

    void OnPreRender () {
        // Recreates the downscale target when the camera pixel size changes, then renders into it;
        // OnPostRender clears the target and blits it to the screen.
        if (downscale) {
            if (renderTexture.width != (int)(camera.pixelWidth * downscaleValue) ||
                renderTexture.height != (int)(camera.pixelHeight * downscaleValue)) {
                Downscale(downscaleValue);
            }
            camera.targetTexture = renderTexture;
        }

        // Rebuilds the depth-shadow texture to match the camera's pixels, with 24-bit depth,
        // linear ARGB32, point filtering and no mips; a new texture needs a fresh render.
        if (depthShadowsTexture == null || depthShadowsTexture.width != camera.pixelWidth || depthShadowsTexture.height != camera.pixelHeight) {
            if(depthShadowsTexture != null) {
                depthShadowsTexture.Release();
            }
            depthShadowsTexture = new RenderTexture(camera.pixelWidth,camera.pixelHeight,24,RenderTextureFormat.ARGB32,RenderTextureReadWrite.Linear);
            depthShadowsTexture.autoGenerateMips = false;
            depthShadowsTexture.filterMode = FilterMode.Point;
            depthShadowsCamera.targetTexture = depthShadowsTexture;
            ShouldRenderDepthShadows(false);
        }

         // A changed native pointer means the GPU texture is not the one last rendered into, so it
         // is rendered again.
         if(depthShadowsTexture.GetNativeTexturePtr() != depthShadowsTextureID) {
            ShouldRenderDepthShadows(false);
         }

        if(shouldRenderDepthShadows) {
            shouldRenderDepthShadows = false;
            // Hard shadows are on only for this shadow-camera render and are switched off
            // afterwards, so the main camera draws without real-time shadows.
            directionalLight.shadows = LightShadows.Hard;
            Shader.SetGlobalVector("_CameraDirection", depthShadowsCamera.transform.rotation * Vector3.forward);
            Shader.SetGlobalVector("_CameraPosition", depthShadowsCamera.transform.position);

            if (shouldMaskDepthShadows) {
                Matrix4x4 maskWorldMatrix = DepthShadowsMask.Instance.GetWorldMatrix();
                // Maps the mask's world matrix into the main camera's clip space;
                // GetGPUProjectionMatrix with true adapts the projection for rendering into a
                // texture.
                Matrix4x4 mvpMatrix = GL.GetGPUProjectionMatrix(camera.projectionMatrix, true) * camera.worldToCameraMatrix * maskWorldMatrix;
                Shader.SetGlobalMatrix("_ShadowMaskTransform", mvpMatrix);
                Shader.SetGlobalFloat("_UseShadowMask", 1);
                // The masked pass clears depth only, while the unmasked pass clears to the solid
                // color; both replace shaders by the RenderType tag.
                depthShadowsCamera.clearFlags = CameraClearFlags.Depth;
                depthShadowsCamera.RenderWithShader(depthShadowsMaskedShader,"RenderType");
            } else {
                Shader.SetGlobalFloat("_UseShadowMask", 0);
                depthShadowsCamera.clearFlags = CameraClearFlags.SolidColor;
                depthShadowsCamera.RenderWithShader(depthShadowsShader,"RenderType");
            }


            Shader.SetGlobalTexture("_DepthShadowsTexture", depthShadowsTexture);
            directionalLight.shadows = LightShadows.None;
            // Marks the texture as updated and records its pointer for the check above.
            depthShadowsTexture.IncrementUpdateCount();
            depthShadowsTextureID = depthShadowsTexture.GetNativeTexturePtr();
        }

        Vector3 screenSpaceCenter = camera.WorldToViewportPoint(Vector3.zero);
        // Root offset in viewport units, relative to the viewport position of the world origin.
        Vector2 screenSpaceOffset = camera.WorldToViewportPoint(rootTransform.localPosition) - screenSpaceCenter;
        // Reciprocal of one world unit's viewport height: orthoSize 5 spans 10 units, so one unit
        // is 0.1 and the scale is 10.
        float screenSpaceScale = 1/(camera.WorldToViewportPoint(Vector3.up)-screenSpaceCenter).y;
        Vector3 offsetDirection = depthShadowsCamera.transform.rotation * Vector3.forward;
        float screenSpaceDepth = Vector3.Dot(new Vector3(0,screenSpaceScale,0), offsetDirection)/50;
        
        Shader.SetGlobalVector("_CameraOffset", rootTransform.localPosition);
        Shader.SetGlobalVector("_CameraOffsetScreenSpace", screenSpaceOffset);
        Shader.SetGlobalFloat("_OffscreenDepthAdjust", screenSpaceDepth);
        Shader.SetGlobalFloat("_CameraZoom", zoom);
        Shader.SetGlobalFloat("_uiZoom", uiZoom);
        // Refraction Calculations
        float refractionPixels = 4*zoom;
        // Four units scaled by zoom, with x divided by aspect, e.g. zoom 1.5 at 16:9 gives (3.375,
        // 6).
        Vector2 refractionOffset = new Vector2(refractionPixels / camera.aspect, refractionPixels);
        Shader.SetGlobalVector("_Refraction", refractionOffset);
        
        // Seeds lastPos on the first frame so the first velocity is not measured from the origin.
        if(firstFrame) {
            firstFrame = false;
            lastPos = transform.position;
        }


        Vector3 velocity = (transform.position - lastPos) / Time.unscaledDeltaTime;

        // y is taken from yVelocity rather than from the measured change in position.
        velocity.y = yVelocity;
        
        // Horizontal motion is ignored while the main menu animates.
        if(MainMenu.Instance.animating) {
            velocity.x = 0;
        }
        
        lastPos = transform.position;


        // Blur is off below speed 0.5 (squared 0.25) or while any cutscene offset applies;
        // otherwise the vector is −0.25 times the viewport shift of 1/30 s of motion.
        if (velocity.sqrMagnitude < 0.25f || cutsceneOffset != 0) {
            postProcessing.motionBlurEnabled = false;
        } else {
            postProcessing.motionBlurEnabled = true;
            postProcessing.motionBlur = -0.25f * (camera.WorldToViewportPoint(velocity/30) - camera.WorldToViewportPoint(Vector3.zero));
        }
 
    }

    void OnPostRender () {
        if (downscale) {
            camera.targetTexture = null;
            Graphics.Blit (renderTexture, null as RenderTexture);
        }

    }

    bool downscale;
    float downscaleValue;
    RenderTexture renderTexture;

    /// <summary>
    /// Creates a render target scaled from the camera's pixel size, e.g. 1920×1080 at 0.5 gives
    /// 960×540, releasing any earlier one and requesting a depth-shadow render; downscaling stays
    /// on and OnPreRender resizes the target when the window changes.
    /// </summary>
    public void Downscale(float value) {
        if(renderTexture != null) {
            renderTexture.Release();
        }
        downscaleValue = value;
        downscale = true;

        ShouldRenderDepthShadows(false);

        renderTexture = new RenderTexture(
            (int)(camera.pixelWidth * value),
            (int)(camera.pixelHeight * value),
            24,
            RenderTextureFormat.Default);
    }

    Vector3 lastPos;

}
