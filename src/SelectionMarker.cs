/// <summary>
/// Places and shows one marker over a chosen spot, either as a column (a top plus sides scaled to a
/// height) or as a highlight alone. It also spawns click, smash and undo effect prefabs. Awake
/// stores the instance in a static field, so callers reach whichever marker woke last. Refresh sets
/// the position, the height and which renderers show, and the Create methods spawn their effects
/// wherever the last Refresh left the marker.
/// </summary>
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
        // sharedMaterial is the material every renderer using it shares, so the offset changes all
        // of them. This overload sets it back to 0 so an offset left by the float overload does
        // not stay.
        this.top.sharedMaterial.SetFloat("_yDepthOffset", 0f);
        // Each height step is pillarHeight tall, e.g. a height of 4 gives a Y scale of 1.5.
        this.sides.transform.localScale = new UnityEngine.Vector3(1f, selectionHeight * HexPillar.pillarHeight, 1f);
        this.sides.enabled = true;
        this.highlight.gameObject.SetActive(highlightOnly);
        this.top.gameObject.SetActive(!highlightOnly);
        this.sides.gameObject.SetActive(!highlightOnly);
    }
    /// <summary>
    /// Takes the height in world units, with no pillarHeight step. It can also hide the sides by
    /// disabling their renderer while their GameObject stays active.
    /// </summary>
    public void Refresh(UnityEngine.Vector3 pos, float selectionHeight, bool highlightOnly = false, float yDepthOffset = 0f, bool renderSides = true)
    {
        this.highlightOnly = highlightOnly;
        this.transform.localPosition = pos;
        this.top.sharedMaterial.SetFloat("_yDepthOffset", yDepthOffset);
        this.sides.transform.localScale = new UnityEngine.Vector3(1f, selectionHeight, 1f);
        this.sides.enabled = renderSides;
        this.highlight.gameObject.SetActive(highlightOnly);
        this.top.gameObject.SetActive(!highlightOnly);
        // The sides' GameObject is turned off in highlight mode whatever renderSides says.
        this.sides.gameObject.SetActive(!highlightOnly);
    }
    public void CreateClickEffect()
    {
        // Spawns at the marker's current pose, so call it after Refresh has moved the marker.
        UnityEngine.Object.Instantiate<ClickEffect>(this.clickEffect, this.transform.position, this.transform.rotation);
        this.animator.SetTrigger("Click");
        // Haptics play only when the stored setting is 1. A setting that was never saved counts as
        // 1.
        if (SettingsManager.Instance.GetInt(SettingsManager.SaveKey.Haptics, 1) == 1)
            Taptic.Selection();
    }
    public void CreateSmashEffect()
    {
        UnityEngine.Object.Instantiate<ClickEffect>(this.smashEffect, this.transform.position, this.transform.rotation);
    }
    public void CreateUndoEffect(UnityEngine.Vector3 pos)
    {
        // The undo effect takes the given position but keeps the marker's rotation.
        UnityEngine.Object.Instantiate<ClickEffect>(this.undoEffect, pos, this.transform.rotation);
    }
}
