/*
 * A cutscene entity that spawns grass when grown and, while visible, sets the grass wetness from
 * the controller each frame.
 */
using UnityEngine;

public class CutsceneGrass : CutsceneEntity
{
    public Grass grassPrefab;
    private Grass grass;

    /// <summary>
    /// Empty override, so grass does nothing on first sight.
    /// </summary>
    public override void OnVisible()
    {
    }

    public override void Grow()
    {
        grass = grassPrefab.Create(transform, false);
        child = grass.gameObject;
        grass.Alive = true;

    }

    protected override void Update()
    {
        base.Update();

        if (grass != null && visible)
        {
            grass.Wetness = CutsceneController.Instance.GetWetness(transform.position);
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawCube(transform.position, new Vector3(0.2f, 0.2f, 0.2f));
    }

}
