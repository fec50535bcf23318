/*
 * A cutscene entity that, once grown, builds a flower from a randomized copy of its template and
 * makes it the toggled child.
 */
using UnityEngine;

public class CutsceneFlower : CutsceneEntity
{
    public FlowerTemplate template;
    public Flower flowerPrefab;

    public override void Grow()
    {
        // Seeding from position makes each flower's randomization repeatable; x 1.2 and z 0.5 give
        // seed 12 + 500 = 512. This also resets Unity's global random state.
        UnityEngine.Random.InitState((int)(transform.position.x * 10 + transform.position.z * 1000));
        // Randomizing a copy leaves the shared template asset unchanged.
        FlowerTemplate flowerTemplate = Instantiate(template);
        flowerTemplate.data.Randomize();
        Flower flower = flowerPrefab.Create(flowerTemplate.data, transform, false, false, false);
        child = flower.gameObject;
        flower.animator.keepAnimatorControllerStateOnDisable = true;
        flower.Alive = true;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawCube(transform.position, new Vector3(0.05f, 1f, 0.05f));
        Color col = template.data.petalColor.linear;
        col.a = 1;
        Gizmos.color = col;
        Gizmos.DrawSphere(transform.position + new Vector3(0, 0.5f, 0), 0.125f);
        Gizmos.DrawWireSphere(transform.position + new Vector3(0, 0.5f, 0), 0.125f);
    }
}
