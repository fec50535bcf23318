/*
 * Image effect that builds a blurred bloom chain from the camera image and composites it back,
 * with optional directional motion blur first. Each call blurs into a small target whose height
 * follows rtH divided by camera zoom, downsamples to quarter and sixteenth size, combines and
 * curves those levels, then blends the result over the source. The sixteenth-size texture stays
 * bound as the global _RainBloomTex until the next call releases it. HexFallsCamera sets
 * motionBlurEnabled and motionBlur.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("Image Effects/PostProcessing")]
public class PostProcessing : MonoBehaviour
{
    public Material material;

    /// <summary>
    /// Height of the first blur target; in play mode it is divided by the camera zoom.
    /// </summary>
    public int rtH = 64 ;

    public bool motionBlurEnabled;
    public Vector2 motionBlur;
    public float motionBlurStipple;

    RenderTexture rainBloomTex;

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {

        RenderTexture srcRT = source;

        // Releases last frame's bloom texture, which stayed alive for shaders through the global
        // _RainBloomTex.
        if(rainBloomTex != null) {
            RenderTexture.ReleaseTemporary(rainBloomTex);
            rainBloomTex = null;
        }


        if (motionBlurEnabled){
            // Motion blur writes pass 7 into a temporary that replaces the source for every later
            // pass.
            srcRT = RenderTexture.GetTemporary(source.width,source.height,0,source.format);
            material.SetVector("_MotionBlur", motionBlur);
            // The stipple direction uses the blur direction's components swapped and made
            // absolute, then scaled by the texture size.
            Vector2 motionBlurStippleVector = motionBlurStipple*new Vector2(UnityEngine.Mathf.Abs(motionBlur.normalized.y),UnityEngine.Mathf.Abs(motionBlur.normalized.x));
            material.SetVector("_MotionBlurStipple",new Vector2(source.width*motionBlurStippleVector.x,source.height*motionBlurStippleVector.y));
            Graphics.Blit(source,srcRT,material,7);
        }

        int rtH_Blur = this.rtH;
        if(Application.isPlaying) {
            // Example: rtH 64 at zoom 1.5 gives 43; at 1920×1080 the width is 76, the quarter
            // target 19×10 and the sixteenth 4×2.
            rtH_Blur = Mathf.RoundToInt(this.rtH/HexFallsCamera.Instance.zoom);
        }   

        int rtW2=(int)(rtH_Blur*(float)source.width/source.height);
        RenderTextureFormat format = source.format;
        bool needsViewportPatch = false;
        // These formats use passes 5 and 6 instead of 3 and 4.
        if( format == RenderTextureFormat.ARGB32 || format == RenderTextureFormat.BGRA32 || format == RenderTextureFormat.ARGB4444)
            needsViewportPatch = true;


        RenderTexture rtBlur = RenderTexture.GetTemporary(rtW2,rtH_Blur, 0, source.format);
        

        material.SetFloat("_Spread", 0.33f);
        material.SetVector("_DestTexelSize",new Vector2(1.0f/(rtW2),1.0f/(rtH_Blur)));
        material.SetVector("_TexelOffset",new Vector2(0.5f,0.5f));

        // get the blurred image
        Graphics.Blit(srcRT, rtBlur, material, 0);

        RenderTexture rt = RenderTexture.GetTemporary(rtW2/4, rtH_Blur/4, 0, source.format);

        material.SetVector("_DestTexelSize",new Vector2(1.0f/(rtW2/4),1.0f/(rtH_Blur/4)));
        Graphics.Blit(rtBlur, rt, material, 1);

        // Get the small blurred image
        RenderTexture bloomTex = RenderTexture.GetTemporary(rtW2/16,rtH_Blur/16, 0, source.format);

        material.SetVector("_DestTexelSize",new Vector2(1.0f/(rtW2/16),1.0f/(rtH_Blur/16)));
        material.SetVector("_TexelOffset",Vector2.zero);

        Graphics.Blit(rt,bloomTex,material,1);

        // Combine two textures, blur again
        RenderTexture rt4 = RenderTexture.GetTemporary(rtW2/4, rtH_Blur/4, 0, source.format);
        material.SetTexture("_BloomTex", bloomTex);
        Graphics.Blit(rt,rt4,material,2);

        RenderTexture rt5 = RenderTexture.GetTemporary(rtW2,rtH_Blur, 0, source.format);
        material.SetTexture("_BloomTex",rt4);

        // Curve stuff
        Graphics.Blit(rtBlur,rt5,material,
            needsViewportPatch ? 5 : 3);            

        RenderTexture.ReleaseTemporary(rtBlur);
        RenderTexture.ReleaseTemporary(rt);
        RenderTexture.ReleaseTemporary(rt4);

        Shader.SetGlobalTexture("_RainBloomTex",bloomTex);
        rainBloomTex = bloomTex;
        // −0.625 of a texel of the quarter-size texture, e.g. −0.625 / 19 ≈ −0.033 horizontally.
        Shader.SetGlobalVector("_RainBloomOffset", new Vector2(-0.625f/(rtW2/4), -0.625f/(rtH_Blur/4)));


        // Put the result together

        material.SetTexture("_BloomTex",rt5);
        Graphics.Blit(srcRT,destination,material,needsViewportPatch ? 6 : 4);
        RenderTexture.ReleaseTemporary(rt5);
        // srcRT is a temporary only when motion blur created it; otherwise it is the caller's
        // source and is not released here.
        if(motionBlurEnabled) {
            RenderTexture.ReleaseTemporary(srcRT);
        }
    }
}
