/*
 * Geometry helpers for hexagonal pillar meshes: corner positions at radius hexRadius, bevel and
 * outline insets, and triangle index builders. The inset direction for a corner is computed in the
 * space of the HexFallsCamera found in the scene, so inset vertices depend on that camera's
 * orientation at the moment they are built.
 */
using System.Collections.Generic;
using UnityEngine;

public static class MeshGeneration {

    /// <summary>
    /// Copied from MathUtils.hexRadius when the class is initialised.
    /// </summary>
    static float radius = MathUtils.hexRadius;

    const float innerBevelWidth = 0.0175f;
    const float selectionOutlineWidth = 0.05f;
    const float leftSideOutlineWidth = 0.02f;
    const float bevelHeight = 0.000175f;
    public const float bevelNormalAngle = 30;
    public const float bevelSpecialAngle = 35; // for highlighting special fall direction with some extra sloping
    public const int bevelSpecialAngleIndex = 2; // index of pillar line which has the special bevel angle. 6th line is index 2.

    const float sunBeamBloomSizeMultiplier = 1.5f;
    const float sunBeamBloomAlphaMultiplier = 0.5f;

    const int oneSideSegments = 10;
    const int waterPlaneSegments = 10;
    const float waterPlaneMaxHeight = 0.2475f;
    const float WaterPlaneWidth = 100.0f;
    const float waterPlaneDepth = 60.0f;
    const float waterPlaneExtendedDepth = 400.0f;
    const float waterPlaneExponent = 3.0f;

    /// <summary>
    /// Point one unit straight below the given one, e.g. a pillar's bottom corner from its top
    /// corner.
    /// </summary>
    static Vector3 getLow(Vector3 high) {
        high.y -= 1;
        return high;
    }

    /// <summary>
    /// Same mapping as MathUtils.angleToDirection.
    /// </summary>
    public static Vector3 getDirection(float angle) {
        float x = Mathf.Cos(-angle);
        float z = Mathf.Sin(-angle);
        return new Vector3(x, 0, z);
    }

    static Vector3 getVertex(float angle) {
        return getDirection(angle) * radius;
    }

    /// <summary>
    /// Returns the outward direction along which a corner is inset. The directions at angle ±30°
    /// are the outward normals of the two edges meeting at the corner. They are flattened onto the
    /// camera's XY plane so the bevel has an even width on screen. Their bisector is then given a
    /// camera-space depth that puts the vector in the world's horizontal plane.
    /// </summary>
    static Vector3 getLineOffset(float angle) {
        var camera = Object.FindObjectOfType<HexFallsCamera>();

        float angleOffset = (0.5f * (2 * Mathf.PI / 6));
        var offset1 = getDirection(angle - angleOffset);
        var offset2 = getDirection(angle + angleOffset);

        var offset1BillboardSpace = camera.transform.InverseTransformDirection(offset1);
        var offset2BillboardSpace = camera.transform.InverseTransformDirection(offset2);

        var normalBillboardSpace = camera.transform.InverseTransformDirection(Vector3.up);
        var plane = new Plane(normalBillboardSpace, 0);

        offset1BillboardSpace.z = 0;
        offset2BillboardSpace.z = 0;

        offset1BillboardSpace.Normalize();
        offset2BillboardSpace.Normalize();

        var halfSum = (offset1BillboardSpace + offset2BillboardSpace).normalized;
        // Lengthens the bisector so its projection onto each edge direction is one, keeping the
        // inset parallel to the edges.
        float t = Vector2.Dot(halfSum, offset1BillboardSpace);
        // With flattened normals 60° apart, t = cos 30° ≈ 0.866, so the result has length ≈ 1.155.
        var projected = halfSum / t;

        // Slides the flattened vector along the camera's forward axis until it meets the plane
        // through the origin with world-up as its normal; that distance becomes its z.
        var ray = new Ray(projected, Vector3.forward);
        float dist = 0;
        plane.Raycast(ray, out dist);

        projected.z = dist;

        // Converts back to world space; callers subtract a multiple of it from a corner to move
        // the corner inward.
        return camera.transform.TransformDirection(projected);
    }

    /// <summary>
    /// Bevel corner, inset by innerBevelWidth and lifted by bevelHeight above the top face.
    /// </summary>
    static Vector3 getInnerVertex(float angle) {
        var v = getVertex(angle) - getLineOffset(angle) * innerBevelWidth;
        v.y += bevelHeight;
        return v;
    }

    /// <summary>
    /// Inset past the bevel by a further selectionOutlineWidth, with no lift.
    /// </summary>
    static Vector3 getSelectionInnerVertex(float angle) {
        return getVertex(angle) - getLineOffset(angle) * (innerBevelWidth + selectionOutlineWidth);
    }

    /// <summary>
    /// Moves from the corner at angle toward the corner at nextAngle by width world units along
    /// that edge.
    /// </summary>
    static Vector3 getSideOutlineVertex(float angle, float nextAngle, float width) {
        var point = getVertex(angle);
        var edgeDirection = (getVertex(nextAngle) - point).normalized;

        return point + edgeDirection * width;
    }

    /// <summary>
    /// Expects the quad's vertices as two pairs (s, s+1) and (s+2, s+3). The triangles (s, s+2,
    /// s+1) and (s+2, s+3, s+1) share the edge s+1–s+2.
    /// </summary>
    static void quad(List<int> indices, int startingVertexIndex) {
        indices.Add(startingVertexIndex);
        indices.Add(startingVertexIndex + 2);
        indices.Add(startingVertexIndex + 1);

        indices.Add(startingVertexIndex + 2);
        indices.Add(startingVertexIndex + 3);
        indices.Add(startingVertexIndex + 1);
    }
    /// <summary>
    /// Triangles (a, b, c) and (c, b, d) share edge b–c, so a and d are opposite corners.
    /// </summary>
    static void quad(List<int> indices, int a, int b, int c, int d) {
        indices.Add(a);
        indices.Add(b);
        indices.Add(c);

        indices.Add(c);
        indices.Add(b);
        indices.Add(d);
    }
}
