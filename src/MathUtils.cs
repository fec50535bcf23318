/*
 * Static helpers for random sampling, hexagon geometry on the XZ plane, decibel conversion, and
 * moving points between canvas, viewport, screen and world space. The hex samplers build corners
 * with angleToDirection at 30° plus multiples of 60° and scale them by hexRadius. The canvas
 * conversions treat canvas coordinates as centred on the canvas: dividing by
 * MainCanvas.rect.sizeDelta and adding 0.5 gives viewport space for HexFallsCamera's camera, and
 * the reverse undoes it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class MathUtils {

    /// <summary>
    /// 0.5 / cos(30°) ≈ 0.577, the centre-to-corner distance of a hexagon whose centre-to-edge
    /// distance is 0.5.
    /// </summary>
    public static readonly float hexRadius = 0.5f / Mathf.Cos(0.5f * (2 * Mathf.PI / 6));

    /// <summary>
    /// Box-Muller transform; the lower bound of float.Epsilon keeps Log away from zero, and the
    /// result is scaled by stdDev and shifted by mean.
    /// </summary>
    public static float RandomNormal(float mean, float stdDev) {
        float u1 = Random.Range(float.Epsilon, 1f); //uniform(0,1] random doubles
        float u2 = Random.value;
        float randStdNormal = Mathf.Sqrt(-2.0f * Mathf.Log(u1)) *
                     Mathf.Sin((2.0f * Mathf.PI) * u2); //random normal(0,1)
        return mean + stdDev * randStdNormal; //random normal(mean,stdDev^2)
    }

    /// <summary>
    /// Unit vector in the XZ plane from an angle in radians; z = -sin(angle), so a positive angle
    /// turns from +X toward -Z.
    /// </summary>
    public static Vector3 angleToDirection(float angle) {
        float x = Mathf.Cos(-angle);
        float z = Mathf.Sin(-angle);
        return new Vector3(x, 0, z);
    }

    /// <summary>
    /// Picks one of three equal rhombi (index 0, 2 or 4), each made of the centre and three
    /// consecutive corners. It interpolates bilinearly between edge centre→point1 and edge
    /// point3→point2. Because a rhombus is a parallelogram, the map is affine, so points are
    /// uniform over the whole hexagon.
    /// </summary>
    public static Vector3 randomPointInHex() {
        var index = Random.Range(0, 3) * 2;
        var angle1 = (0.5f * (2 * Mathf.PI / 6)) + index * (2 * Mathf.PI / 6);
        var angle2 = (0.5f * (2 * Mathf.PI / 6)) + (index + 1) * (2 * Mathf.PI / 6);
        var angle3 = (0.5f * (2 * Mathf.PI / 6)) + (index + 2) * (2 * Mathf.PI / 6);
        var point1 = MathUtils.angleToDirection(angle1);
        var point2 = MathUtils.angleToDirection(angle2);
        var point3 = MathUtils.angleToDirection(angle3);

        var t1 = Random.value;
        var t2 = Random.value;

        var i1 = point1 * t1;
        var i2 = Vector3.Lerp(point3, point2, t1);

        return Vector3.Lerp(i1, i2, t2) * hexRadius;
    }

    /// <summary>
    /// Chooses one of the six edges with equal odds, then a uniform point along it between two
    /// adjacent corners.
    /// </summary>
    public static Vector3 randomPointAtHexPerimeter() {
        var index = Random.Range(0, 6);
        var angle1 = (0.5f * (2 * Mathf.PI / 6)) + index * (2 * Mathf.PI / 6);
        var angle2 = (0.5f * (2 * Mathf.PI / 6)) + (index + 1) * (2 * Mathf.PI / 6);
        var point1 = MathUtils.angleToDirection(angle1);
        var point2 = MathUtils.angleToDirection(angle2);
        var t = Random.value;
        return Vector3.Lerp(point1, point2, t) * hexRadius;
    }

    /// <summary>
    /// Fisher-Yates shuffle in place; the integer Random.Range excludes its upper bound, so
    /// nextIndex lies in [i, Count-1].
    /// </summary>
    public static void Shuffle<T>(this IList<T> list) {
        for (int i = 0; i < list.Count - 1; i++) {
            int nextIndex = Random.Range(i, list.Count);
            T holder = list[i];
            list[i] = list[nextIndex];
            list[nextIndex] = holder;
        }
    }

    /// <summary>
    /// Like Shuffle, but slots below Count/3 draw only from indices below 2*Count/3. For Count 9
    /// the first three slots swap within indices 0..5, so elements starting in 6..8 never end in
    /// the first third.
    /// </summary>
    public static void SpecialShuffle<T>(this IList<T> list) {
        var threshA = list.Count / 3;
        var threshB = list.Count * 2 / 3;
        for (int i = 0; i < list.Count - 1; i++) {
            int nextIndex = Random.Range(i, i < threshA ? threshB : list.Count);
            T holder = list[i];
            list[i] = list[nextIndex];
            list[nextIndex] = holder;
        }
    }

    /// <summary>
    /// Uses 10*log10, so 10 maps to 10 dB and 1 maps to 0 dB; DbToAmplitude is its inverse.
    /// </summary>
    public static float AmplitudeToDb(float amplitude) {
        return Mathf.Log10(amplitude) * 10;
    }

    public static float DbToAmplitude(float db) {
        return Mathf.Pow(10, db / 10);
    }

    /// <summary>
    /// For a 1920×1080 canvas, (960, 0) becomes viewport (1, 0.5), the right edge at mid-height; z
    /// passes through as the distance from the camera.
    /// </summary>
    public static Vector3 canvasToWorldSpace(Vector3 point) {
        point.x /= MainCanvas.rect.sizeDelta.x;
        point.y /= MainCanvas.rect.sizeDelta.y;
        point += new Vector3(0.5f, 0.5f, 0.0f);

        return HexFallsCamera.Instance.camera.ViewportToWorldPoint(point);
    }

    /// <summary>
    /// Inverse of canvasToWorldSpace; the returned z is the camera depth from WorldToViewportPoint,
    /// not a canvas value.
    /// </summary>
    public static Vector3 worldToCanvasSpace(Vector3 point) {
        point = HexFallsCamera.Instance.camera.WorldToViewportPoint(point);
        point -= new Vector3(0.5f, 0.5f, 0.0f);

        point.x *= MainCanvas.rect.sizeDelta.x;
        point.y *= MainCanvas.rect.sizeDelta.y;

        return point;
    }

    public static Vector3 screenToCanvasSpace(Vector3 point) {
        point = HexFallsCamera.Instance.camera.ScreenToViewportPoint(point);
        point -= new Vector3(0.5f, 0.5f, 0.0f);

        point.x *= MainCanvas.rect.sizeDelta.x;
        point.y *= MainCanvas.rect.sizeDelta.y;

        return point;
    }

    /// <summary>
    /// Same canvas-to-viewport mapping as canvasToWorldSpace, but returns the camera ray through
    /// that point.
    /// </summary>
    public static Ray canvasToRay(Vector3 point) {
        point.x /= MainCanvas.rect.sizeDelta.x;
        point.y /= MainCanvas.rect.sizeDelta.y;
        point += new Vector3(0.5f, 0.5f, 0.0f);

        return HexFallsCamera.Instance.camera.ViewportPointToRay(point);
    }

}
