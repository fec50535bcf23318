/*
 * Each frame feeds the leaves material two wind vectors from Environment's shared fields at low
 * strength. The detail layers skip gust scaling, and one gust sample is added to both instead. The
 * other fields are configuration only.
 */
using UnityEngine;

public class Leaves : MonoBehaviour {
    public FloatRange heightRange;
    public float minDistance;
    public FloatRange generationDistance;
    public IntRange clusterSize;
    public FloatRange clusterDistance;
    public Color color1, color2;
    public FloatRange size;
    public FloatRange squish;
    public FloatRange postSquish;

    public MeshFilter leavesMesh;
    public MeshRenderer meshRenderer;
    public Mesh leafMesh;

    public int numLeaves = 100;

    void Update() {
        Vector2 gust = Environment.Instance.gustWind.sample(transform.position, 0.1f);
        meshRenderer.material.SetVector("_Wind1", gust + Environment.Instance.detailWind.sample(transform.position, 0.1f, true));
        meshRenderer.material.SetVector("_Wind2", gust + Environment.Instance.detailWind2.sample(transform.position, 0.1f, true));
    }
}
