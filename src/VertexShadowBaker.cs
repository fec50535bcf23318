/*
 * Holds a mesh filter and a light reference set in the inspector; it defines no behaviour.
 */
using UnityEngine;

public class VertexShadowBaker : MonoBehaviour
{
    public MeshFilter meshFilter;
    public Light light;

}
