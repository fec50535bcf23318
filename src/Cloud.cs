/*
 * A scrolling sprite that, after each camera update, tints itself with the environment's fog
 * colour at its position.
 */
using UnityEngine;

public class Cloud : ScrollingSprite
{
    public SpriteRenderer spriteRenderer;
    protected override void postCameraUpdate()
    {
        base.postCameraUpdate();

        spriteRenderer.color = Environment.Instance.GetFogColour(transform.position);
    }
}
