/*
 * Holds a mesh filter and a combined mesh; it has no behaviour.
 */
using UnityEngine;

public class MeshBaker : MonoBehaviour {
    public MeshFilter mesh;
    public Mesh combinedMesh;
}
