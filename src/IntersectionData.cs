/*
 * Groups a curve parameter, a 2D point and the BezierCurve they refer to into one value.
 */
using UnityEngine;

public struct IntersectionData {
    public float parameter;
    public Vector2 point;
    public BezierCurve curve;

    public IntersectionData(float parameter, Vector2 point, BezierCurve curve) {
        this.parameter = parameter;
        this.point = point;
        this.curve = curve;
    }
}
