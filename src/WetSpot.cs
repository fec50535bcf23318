/// <summary>
/// While playing, each LateUpdate recolours renderer r black with alpha wetSpotAlpha × maxAlpha,
/// for example 0.5 × 0.175 = 0.0875. r.material gives that renderer its own copy of the material.
/// </summary>
public class WetSpot : UnityEngine.MonoBehaviour
{
    public float wetSpotAlpha;
    public float maxAlpha = 0.175f;
    public UnityEngine.Renderer r;
    public static UnityEngine.Color wetSpotColor = new UnityEngine.Color(0.0f, 0.0f, 0.0f, 0.175f);
    private void LateUpdate()
    {
        if (!UnityEngine.Application.isPlaying)
            return;
        UnityEngine.Color color = WetSpot.wetSpotColor;
        color.a = this.wetSpotAlpha * this.maxAlpha;
        this.r.material.SetColor("_Color", color);
    }
}
