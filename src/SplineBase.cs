/*
 * Holds a chain of Bezier curves, their cached total length and a table of samples, and maps a
 * distance along the spline to positions and curve parameters. RefreshSplineLength must run before
 * RefreshPoints, because sampling spaces points by the cached Length. RefreshPoints must run
 * before PositionAtDistance or GetParamAtDistance, which read pointsArray. The precise variants
 * walk the curves directly instead of using the table. Mirror reflects every control point and
 * refreshes the length, but not the samples.
 */
using System.Collections.Generic;
using UnityEngine;

public class SplineBase : MonoBehaviour {
    public enum Plane { XY, XZ, YZ }

    public enum EndPoint { RED, GREEN }

    /// <summary>
    /// Number of samples taken per Bezier curve when RefreshPoints builds pointsArray.
    /// </summary>
    public const int SPLINE_POINTS = 50;

    [HideInInspector]
    public Plane plane;

    [HideInInspector]
    public bool closed;
    /// <summary>
    /// Each entry is (local x, local y, curve parameter, cumulative distance from the first
    /// sample), with distances measured between world-space positions.
    /// </summary>
    [HideInInspector]
    public Vector4[] pointsArray;

    [HideInInspector]
    [SerializeField]
    protected float length;

    [HideInInspector]
    public List<BezierCurve> bezierCurves = new List<BezierCurve>();

    public float Length {
        get { return length; }
    }

    protected virtual void OnDrawGizmos() {
        foreach (BezierCurve curve in bezierCurves) {
            // Shorter splines draw with a coarser step: Length 1 gives 0.1, while any Length of 10
            // or more gives 0.01.
            float step = 0.0001f * Mathf.Max(100, 1000/Length);
            SplineUtils.DrawBezierCurve(curve, step, plane);
        }
    }


    public virtual void Mirror(Vector3 mirrorScale) {
        // With mirrorScale (-1,1,1) and Z rotation θ, scaling about transform.position and then
        // rotating by 2θ reflects across the line through that position at θ+90 degrees; at θ=90
        // the offset (1,0) stays (1,0) and (0,1) becomes (0,-1).
        var flipRot = mirrorScale.x == -1
                          ? Quaternion.AngleAxis(2 * transform.rotation.eulerAngles.z, Vector3.forward)
                          : Quaternion.AngleAxis(-2 * (90 - transform.rotation.eulerAngles.z), Vector3.forward);
        foreach (var curve in bezierCurves) {
            // Each control point is taken to world space, reflected about transform.position and
            // brought back to local space.
            curve.p0 = transform.InverseTransformPoint(flipRot * Vector3.Scale(transform.TransformPoint(curve.p0) - transform.position, mirrorScale) + transform.position);
            curve.p1 = transform.InverseTransformPoint(flipRot * Vector3.Scale(transform.TransformPoint(curve.p1) - transform.position, mirrorScale) + transform.position);
            curve.p2 = transform.InverseTransformPoint(flipRot * Vector3.Scale(transform.TransformPoint(curve.p2) - transform.position, mirrorScale) + transform.position);
            curve.p3 = transform.InverseTransformPoint(flipRot * Vector3.Scale(transform.TransformPoint(curve.p3) - transform.position, mirrorScale) + transform.position);
        }
        RefreshSplineLength();
    }

    /// <summary>
    /// Recalculates Spline Length
    /// </summary>
    public virtual void RefreshSplineLength() {
        length = 0f;
        foreach (BezierCurve curve in bezierCurves) {
          length += (float)curve.CalculateLength();
        }
    }

    public virtual void RefreshPoints() {
        var points = new Vector4[bezierCurves.Count * SPLINE_POINTS];

        Vector2 pointPos;
        float distance = 0, param;

        for (var i = 0; i < points.Length; i++) {
            pointPos = transform.InverseTransformPoint(SplineUtils.ToPlane(PositionAtDistancePrecise(Length / (points.Length - 1) * i, out param), plane, true));
            distance += (i > 0) ? Vector2.Distance(transform.TransformPoint(pointPos), transform.TransformPoint(points[i - 1])) : 0;
            points[i] = new Vector4(pointPos.x, pointPos.y, param, distance);
        }

        pointsArray = points;
    }
    public Vector3 PositionAtDistance(float distance) {
        // Interpolation needs at least two samples; with fewer, the origin is returned.
        if (pointsArray.Length < 2) {
          return Vector3.zero;
        }
        if (distance <= 0) {
            return SplineUtils.ToPlane(transform.TransformPoint(pointsArray[0]), plane);
        }
        if (distance >= Length) {
            return SplineUtils.ToPlane(transform.TransformPoint(pointsArray[pointsArray.Length - 1]), plane);
        }
        // Guesses the index on the assumption that samples are roughly even in distance, then
        // moves one step forward if that sample falls short: Length 10, 100 samples and distance
        // 2.5 give index 25, with w about 2.53, so the result lies between samples 24 and 25.
        var steps = Mathf.FloorToInt(distance / Length * pointsArray.Length);
        if (pointsArray[steps].w < distance) {
            steps++;
        }
        if (steps <= 0) {
            return SplineUtils.ToPlane(transform.TransformPoint(pointsArray[0]), plane);
        }
        if (steps >= pointsArray.Length) {
            return SplineUtils.ToPlane(transform.TransformPoint(pointsArray[pointsArray.Length - 1]), plane);
        }
        var lerp = Mathf.InverseLerp(pointsArray[steps - 1].w, pointsArray[steps].w, distance);
        // The double cast drops z, which holds the curve parameter, and w before the point is
        // transformed to world space.
        var p0 = (Vector3) (Vector2) pointsArray[steps - 1];
        var p1 = (Vector3) (Vector2) pointsArray[steps];
        return Vector3.Lerp(SplineUtils.ToPlane(transform.TransformPoint(p0), plane), SplineUtils.ToPlane(transform.TransformPoint(p1), plane), lerp);
    }

    public Vector3 PositionAtDistancePrecise(float distance) {
        float unused;
        return PositionAtDistancePrecise(distance, out unused);
    }

    public Vector3 PositionAtDistancePrecise(float distance, out float parameter) {
        BezierCurve unused;
        return PositionAtDistancePrecise(distance, out parameter, out unused);
    }
    /// <summary>
    /// Calculates a 3d position at certain distance
    /// </summary>
    /// <param name="parameter"> Parameter of the bezier curve </param>
    public Vector3 PositionAtDistancePrecise(float distance, out float parameter, out BezierCurve section) {
        GetParamAtDistancePrecise(distance, out section, out parameter);
        return SplineUtils.ToPlane(section.GetPoint(parameter), plane);
    }

    public void GetParamAtDistance(float distance, out BezierCurve section, out float parameter) {
        // Indexes the first curve, so an empty curve list throws here.
        section = bezierCurves[0];
        parameter = 0;
        if (distance <= 0) {
            section = bezierCurves[0];
            parameter = 0;
            return;
        }
        if (distance >= Length) {
            section = bezierCurves[bezierCurves.Count - 1];
            parameter = 1;
            return;
        }

        double sum = 0;
        // Picks the first curve at which the running total of curve lengths reaches the distance.
        foreach (BezierCurve curve in bezierCurves) {
            if (sum + curve.length < distance) {
                sum += curve.length;
            } else {
                section = curve;
                break;
            }
        }
        var steps = Mathf.FloorToInt(distance / Length * pointsArray.Length);
        if (pointsArray[steps].w < distance) {
            steps++;
        }
        if (steps >= pointsArray.Length) {
            parameter = 1;
            return;
        }
        var lerp = Mathf.InverseLerp(pointsArray[steps - 1].w, pointsArray[steps].w, distance);

        var point1 = pointsArray[steps - 1];
        var point2 = pointsArray[steps];

        // A parameter that falls between samples means the bracket spans a curve boundary, so it
        // is interpolated toward 1+z2 and wrapped; z values 0.98 and 0.02 at lerp 0.75 give 1.01,
        // which becomes 0.01.
        if (point1.z > point2.z) {
            parameter = Mathf.Lerp(point1.z, 1 + point2.z, lerp);
            if (parameter > 1) {
                parameter -= 1;
            }
            return;
        }
        parameter = Mathf.Lerp(point1.z, point2.z, lerp);
    }

    /// <summary>
    /// Get Bezier curve and parameter at certain distance
    /// </summary>
    public void GetParamAtDistancePrecise(float distance, out BezierCurve section, out float parameter) {
        double sum = 0;
        foreach (BezierCurve curve in bezierCurves) {
            if (sum + curve.length < distance) {
                sum += curve.length;
            } else {
                section = curve;

                var p = transform.TransformPoint(curve.p0);
                var pl = new Vector2(p.x, p.y);

                // Step size shrinks as the spline gets longer in world terms: at unit scale
                // (magnitude about 1.73), Length 10 gives about 0.0058 and Length 50 about 0.0012.
                float iter = 0.0001f * Mathf.Max(1, 1000 / transform.lossyScale.magnitude / Length);

                // Large scale or a Length over 100 switches to a fixed 0.001 step, unless scale
                // times Length is smaller than that.
                if (transform.lossyScale.magnitude > 10f || Length > 100) {
                    iter = Mathf.Min(0.001f, transform.lossyScale.magnitude * Length);
                }
                // Marches along the curve from p0, summing XY chord lengths until the running
                // total passes the target distance.
                for (var t = iter; t < 1f; t += iter) {
                    p = curve.GetPoint(t);
                    var p1 = new Vector2(p.x, p.y);
                    sum += Vector2.Distance(pl, p1);
                    pl = p1;
                    if (sum > distance) {
                        // Backs up in steps of iter/100, subtracting chords, until the total is at
                        // or under the target; that t is the result, or 0 if t goes negative.
                        while (t >= 0) {
                            p = curve.GetPoint(t);
                            p1 = new Vector2(p.x, p.y);
                            sum -= Vector2.Distance(pl, p1);
                            pl = p1;
                            if (sum <= distance) {
                                parameter = t;
                                return;
                            }
                            t -= iter / 100;
                        }
                        parameter = 0;
                        return;
                    }
                }
            }
        }
        // Reached when no curve's walk passed the distance, for example a distance beyond the
        // summed lengths.
        section = bezierCurves[bezierCurves.Count - 1];
        parameter = 1;
    }
}
