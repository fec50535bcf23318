/// <summary>
/// Tracks whether the player is on touch or mouse and answers press, hold, release and
/// pointer-position queries from either the first touch or the left mouse button. UpdateInput is
/// meant to run once per frame from outside: it picks the input mode, scales the drag threshold,
/// records a buffered press and release, and hides the cursor while touch is in use. The static
/// instance is set in Awake, so the last one to wake wins.
/// </summary>
public class InputManager : UnityEngine.MonoBehaviour
{
    public static InputManager instance;
    public UnityEngine.EventSystems.EventSystem eventSystem;
    public UnityEngine.Canvas canvas;
    [System.NonSerialized]
    public bool usingTouch;
    /// <summary>
    /// Reset to 0 on every frame with a touch, so mouse movement can be told apart from the frames
    /// just after a touch.
    /// </summary>
    private int framesSinceTouch;
    private UnityEngine.Vector3 lastMousePos;
    public UnityEngine.Vector3 bufferedPressPos;
    public UnityEngine.Vector3 bufferedReleasePos;
    public bool bufferedPress;
    public bool bufferedRelease;
    private float bufferedReleaseTime;
    private bool isBuffering;
    /// <summary>
    /// Seconds a recorded release is kept before both buffered flags are cleared.
    /// </summary>
    private const float bufferTime = 0.15f;
    private void Awake()
    {
        InputManager.instance = this;
    }
    private void Start()
    {
        // Keeps touches from also raising mouse button input, which the mouse branches read.
        UnityEngine.Input.simulateMouseWithTouches = false;
    }
    public bool IsHovering()
    {
        // Only a mouse with no button down and no release this frame counts as hovering.
        return !this.usingTouch && !this.Held() && !this.Released();
    }
    public bool Pressed()
    {
        return this.usingTouch ? UnityEngine.Input.touchCount != 0 && UnityEngine.Input.touches[0].phase == UnityEngine.TouchPhase.Began : UnityEngine.Input.GetMouseButtonDown(0);
    }
    public void SetBuffering(bool buffering)
    {
        this.isBuffering = buffering;
        // Turning buffering on keeps pending flags; turning it off clears them.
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
        // With scaleFactor 2 this is 30 pixels; the cast truncates, so 1.5 gives 22.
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
                this.bufferedRelease = false;
                this.bufferedPressPos = this.GetPointerPosition();
            }
            else if (!this.Held() && this.bufferedPress && !this.bufferedRelease)
            {
                this.bufferedRelease = true;
                this.bufferedReleaseTime = UnityEngine.Time.time;
                this.bufferedReleasePos = this.GetPointerPosition();
            }
            // A release recorded at 10.00s is cleared on the first frame after 10.15s.
            if (this.bufferedRelease && this.bufferedReleaseTime + bufferTime < UnityEngine.Time.time)
            {
                this.bufferedPress = false;
                this.bufferedRelease = false;
            }
        }
        UnityEngine.Cursor.visible = !this.usingTouch;
    }
}
