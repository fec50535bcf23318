public class SelectionMarker : UnityEngine.MonoBehaviour
{
    public static SelectionMarker Instance;
    public UnityEngine.Renderer top;
    public UnityEngine.Renderer sides;
    public UnityEngine.Renderer highlight;
    public ClickEffect clickEffect;
    public ClickEffect smashEffect;
    public ClickEffect undoEffect;
    public UnityEngine.Animator animator;
    public bool highlightOnly;
    public void Awake()
    {
        Instance = this;
    }
    public void Refresh(UnityEngine.Vector3 pos, int selectionHeight, bool highlightOnly = false)
    {
        this.highlightOnly = highlightOnly;
        this.transform.localPosition = pos;
        // sharedMaterial changes every renderer using this material, so the offset is reset to 0
        // here.
        this.top.sharedMaterial.SetFloat("_yDepthOffset", 0f);
        // Each height step is 0.375 units tall, e.g. a height of 4 gives a Y scale of 1.5.
        this.sides.transform.localScale = new UnityEngine.Vector3(1f, (float) selectionHeight * 0.375f, 1f);
        this.sides.enabled = true;
        this.highlight.gameObject.SetActive(highlightOnly);
        this.top.gameObject.SetActive(!highlightOnly);
        this.sides.gameObject.SetActive(!highlightOnly);
    }
    public void Refresh(UnityEngine.Vector3 pos, float selectionHeight, bool highlightOnly = false, float yDepthOffset = 0f, bool renderSides = true)
    {
        this.highlightOnly = highlightOnly;
        this.transform.localPosition = pos;
        this.top.sharedMaterial.SetFloat("_yDepthOffset", yDepthOffset);
        this.sides.transform.localScale = new UnityEngine.Vector3(1f, selectionHeight, 1f);
        // Unlike the int overload, callers can hide the sides while keeping the marker shown.
        this.sides.enabled = renderSides;
        this.highlight.gameObject.SetActive(highlightOnly);
        this.top.gameObject.SetActive(!highlightOnly);
        this.sides.gameObject.SetActive(!highlightOnly);
    }
    public void CreateClickEffect()
    {
        UnityEngine.Object.Instantiate<ClickEffect>(this.clickEffect, this.transform.position, this.transform.rotation);
        this.animator.SetTrigger("Click");
        // Haptics default to on when the setting has never been saved.
        if (SettingsManager.Instance.GetInt(SettingsManager.SaveKey.Haptics, 1) == 1)
            Taptic.Selection();
    }
    public void CreateSmashEffect()
    {
        UnityEngine.Object.Instantiate<ClickEffect>(this.smashEffect, this.transform.position, this.transform.rotation);
    }
    public void CreateUndoEffect(UnityEngine.Vector3 pos)
    {
        UnityEngine.Object.Instantiate<ClickEffect>(this.undoEffect, pos, this.transform.rotation);
    }
}
public class WetSpot : UnityEngine.MonoBehaviour
{
    public float wetSpotAlpha;
    public float maxAlpha = 0.175f;
    public UnityEngine.Renderer r;
    public static UnityEngine.Color wetSpotColor = new UnityEngine.Color(0.0f, 0.0f, 0.0f, 0.175f);
    private void LateUpdate()
    {
        // Skipped outside play mode, where reading .material would create material copies in the
        // editor.
        if (!UnityEngine.Application.isPlaying)
            return;
        UnityEngine.Color color = WetSpot.wetSpotColor;
        // The alpha scales the maximum, e.g. wetSpotAlpha 0.5 with maxAlpha 0.175 gives 0.0875.
        color.a = this.wetSpotAlpha * this.maxAlpha;
        // .material gives this renderer its own copy, so each spot shades independently.
        this.r.material.SetColor("_Color", color);
    }
}
public class InputManager : UnityEngine.MonoBehaviour
{
    public static InputManager instance;
    public UnityEngine.EventSystems.EventSystem eventSystem;
    public UnityEngine.Canvas canvas;
    [System.NonSerialized]
    public bool usingTouch;
    private int framesSinceTouch;
    private UnityEngine.Vector3 lastMousePos;
    public UnityEngine.Vector3 bufferedPressPos;
    public UnityEngine.Vector3 bufferedReleasePos;
    public bool bufferedPress;
    public bool bufferedRelease;
    private float bufferedReleaseTime;
    private bool isBuffering;
    private const float bufferTime = 0.15f;
    private void Awake()
    {
        InputManager.instance = this;
    }
    private void Start()
    {
        // Touches must not also drive the mouse API, or the mouse checks would fire alongside
        // touch ones.
        UnityEngine.Input.simulateMouseWithTouches = false;
    }
    public bool IsHovering()
    {
        // Hovering only applies to a mouse with the button neither held nor just released.
        return !this.usingTouch && !this.Held() && !this.Released();
    }
    public bool Pressed()
    {
        return this.usingTouch ? UnityEngine.Input.touchCount != 0 && UnityEngine.Input.touches[0].phase == UnityEngine.TouchPhase.Began : UnityEngine.Input.GetMouseButtonDown(0);
    }
    public void SetBuffering(bool buffering)
    {
        this.isBuffering = buffering;
        // Turning buffering off drops any pending press and release.
        if (this.isBuffering)
            return;
        this.bufferedPress = false;
        this.bufferedRelease = false;
    }
    public bool Held()
    {
        return this.usingTouch ? UnityEngine.Input.touchCount != 0 && (UnityEngine.Input.touches[0].phase == UnityEngine.TouchPhase.Began || UnityEngine.Input.touches[0].phase == UnityEngine.TouchPhase.Moved || UnityEngine.Input.touches[0].phase == UnityEngine.TouchPhase.Stationary) : UnityEngine.Input.GetMouseButton(0);
    }
    public bool Released()
    {
        return this.usingTouch ? UnityEngine.Input.touchCount != 0 && UnityEngine.Input.touches[0].phase == UnityEngine.TouchPhase.Ended : UnityEngine.Input.GetMouseButtonUp(0);
    }
    public UnityEngine.Vector3 GetPointerPosition()
    {
        return this.usingTouch && UnityEngine.Input.touchCount > 0 ? (UnityEngine.Vector3) UnityEngine.Input.touches[0].position : UnityEngine.Input.mousePosition;
    }
    public void UpdateInput()
    {
        // The drag threshold follows the canvas scale, e.g. scaleFactor 2 gives 30 pixels.
        this.eventSystem.pixelDragThreshold = (int) (15f * this.canvas.scaleFactor);
        ++this.framesSinceTouch;
        if (UnityEngine.Input.touchCount > 0)
        {
            this.usingTouch = true;
            this.framesSinceTouch = 0;
        }
        else if (UnityEngine.Input.GetMouseButton(0))
        {
            this.usingTouch = false;
        }
        else if (this.lastMousePos != UnityEngine.Input.mousePosition && this.framesSinceTouch > 1)
        {
            this.usingTouch = false;
        }
        this.lastMousePos = UnityEngine.Input.mousePosition;
        if (this.isBuffering)
        {
            if (this.Pressed())
            {
                this.bufferedPress = true;
                // A new press discards any earlier release so the pair always describes the latest
                // tap.
                this.bufferedRelease = false;
                this.bufferedPressPos = this.GetPointerPosition();
            }
            else if (!this.Held() && this.bufferedPress && !this.bufferedRelease)
            {
                this.bufferedRelease = true;
                this.bufferedReleaseTime = UnityEngine.Time.time;
                this.bufferedReleasePos = this.GetPointerPosition();
            }
            // A buffered release expires bufferTime (0.15 s) after it was recorded, clearing both
            // flags so a stale tap is not acted on later.
            if (this.bufferedRelease && this.bufferedReleaseTime + bufferTime < UnityEngine.Time.time)
            {
                this.bufferedPress = false;
                this.bufferedRelease = false;
            }
        }
        UnityEngine.Cursor.visible = !this.usingTouch;
    }
}
