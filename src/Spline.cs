/*
 * Extends the sampled Bezier spline with a second set of samples offset along each curve's concave
 * normal, and keeps a list of piece positions that it draws as gizmo ticks. RefreshPoints fills
 * both sample arrays together. CalculateDistanceAtRadius reads both arrays at the same index to
 * estimate arc length at another offset. Mirror reruns length, sampling and piece placement in
 * that order, since sampling spaces points by the cached Length.
 */
using System.Collections.Generic;
using UnityEngine;

public class Spline : SplineBase {
    [HideInInspector]
    public float drawedTime = 0;

    [Range(0, 1f)]
    public float gap = 0;
    [HideInInspector]
    public bool hasGap;
    public GameElement piece;
    [HideInInspector]
    public List<SplinePoint> piecePoints;

    /// <summary>
    /// Same count and layout as pointsArray, but each sample is shifted by distanceToSurface along
    /// the concave normal, and w holds the arc length along this offset path.
    /// </summary>
    [HideInInspector]
    public Vector4[] pointsInConcaveSurface;

    [HideInInspector]
    public float distanceToSurface;

    protected override void OnDrawGizmos() {
        base.OnDrawGizmos();
        if (piecePoints != null) {
            foreach (SplinePoint point in piecePoints) {
                Gizmos.color = Color.gray;
                // Draws a gray tick 0.2 units long, centred on the spline at the piece's distance
                // and turned by its angle about Z.
                Gizmos.DrawLine(PositionAtDistance(point.distance) - Quaternion.AngleAxis(point.angle, Vector3.forward) * Vector2.up / 10,
                                PositionAtDistance(point.distance) + Quaternion.AngleAxis(point.angle, Vector3.forward) * Vector2.up / 10);
            }
        }
        SplineUtils.DrawSlideInfo(this, 5f);
    }

    public override void RefreshPoints() {
        var points = new Vector4[bezierCurves.Count * 50];
        var nPoints = new Vector4[bezierCurves.Count * 50];

        Vector2 pointPos, nPointPos;
        float distance = 0, nDistance = 0, param;

        BezierCurve section = null;
        for (var i = 0; i < points.Length; i++) {
            // Samples are spaced Length/(n-1) apart so the last one lands on Length; two curves
            // give 100 samples spaced Length/99.
            pointPos = transform.InverseTransformPoint(SplineUtils.ToPlane(PositionAtDistancePrecise(Length / (points.Length - 1) * i, out param, out section), plane, true));
            distance += (i > 0) ? Vector2.Distance(transform.TransformPoint(pointPos), transform.TransformPoint(points[i - 1])) : 0;
            points[i] = new Vector4(pointPos.x, pointPos.y, param, distance);

            // The normal offset is converted to a local vector so the offset sample is in the same
            // space as pointPos.
            nPointPos = pointPos + (Vector2) transform.InverseTransformVector(section.GetConcaveNormalAt(param) * distanceToSurface);
            nDistance += (i > 0) ? Vector2.Distance(transform.TransformPoint(nPointPos), transform.TransformPoint(nPoints[i - 1])) : 0;
            nPoints[i] = new Vector4(nPointPos.x, nPointPos.y, param, nDistance);
        }

        pointsArray = points;
        pointsInConcaveSurface = nPoints;
    }

    public float CalculateDistanceAtRadius(float radius, int positionIndex) {
        if (pointsArray.Length != pointsInConcaveSurface.Length || positionIndex < 0 || positionIndex >= pointsArray.Length) {
            return 0;
        }
        // Linear in radius: with distanceToSurface 1, w 10 and offset w 8, radius -1 gives 10,
        // radius 0 gives 8 and radius 0.5 gives 10 - 1.5*2 = 7.
        return pointsArray[positionIndex].w -
               (distanceToSurface + radius) * (pointsArray[positionIndex].w - pointsInConcaveSurface[positionIndex].w) / distanceToSurface;
    }

    public void SetPiecePositions() {
        hasGap = gap != 0;
        piecePoints = SplineUtils.CalculatePiecePositions(this, piece, gap, false);
    }

    /// <summary>
    /// Flip The Slide
    /// </summary>
    public void Flip() {
        // Only direct children are turned, each by 180 degrees about its own Z axis because the
        // rotation is post-multiplied; curve control points stay as they are.
        foreach (Transform child in transform) {
            child.rotation *= Quaternion.AngleAxis(180F, Vector3.forward);
        }
    }

    public override void Mirror(Vector3 mirrorScale) {
        base.Mirror(mirrorScale);
        RefreshSplineLength();
        RefreshPoints();
        SetPiecePositions();
    }
}
