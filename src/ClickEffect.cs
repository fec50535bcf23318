/*
 * Animates the material's "_t" value from 0 to 1 over animationTime, or from 1 to 0 when reverse
 * is set, then destroys its GameObject. In reverse it holds one extra frame at 0 before it is
 * destroyed.
 */
using UnityEngine;

public class ClickEffect : MonoBehaviour {
    float t;

    public float animationTime = 0.25f;

    public Renderer r;
    public bool reverse;
    bool firstUpdate = true;

    bool finalUpdate = false;

    void LateUpdate() {
        // The first frame does not advance time unless reverse is set, so a forward effect first
        // renders at exactly 0.
        if (!firstUpdate || reverse)
            t += Time.deltaTime;
        firstUpdate = false;

        if (t >= animationTime) {
            if (reverse && !finalUpdate) {
                t = animationTime;
                finalUpdate = true;
            } else {
                Destroy(gameObject);
                return;
            }
        }
            

        float val = t / animationTime;
        if (reverse)
            val = 1 - val;

        r.material.SetFloat("_t", val);
    }
}
