/*
 * While playing, copies alpha into the renderer material's _Fade property after each frame's
 * updates.
 */
using UnityEngine;

public class Puddle : MonoBehaviour
{
    public float alpha;
    public Renderer r;

    void LateUpdate()
    {
        if(Application.isPlaying)
            r.material.SetFloat("_Fade", alpha);
    }
}
