/*
 * Data-only component that ties this object to a HexPillar and carries a top flag.
 */
using UnityEngine;

public class HexPillarRaycastTarget : MonoBehaviour
{
    public bool top;
    public HexPillar hexpillar;
}
