/*
 * Predicts where a ball will be after one fixed step with closed-form motion and circle casts,
 * without running the physics engine's own step. CalculatePosition and AccummulatedVelocity give
 * motion under gravity for a fraction of a step. CalculateFinalPositionRecursively circle-casts
 * along that motion and, on a hit, calls SimulateBounce. SimulateBounce reflects the velocity with
 * CalculateBounceVelocity and, for curved objects, records where along the spline the ball lands.
 * SimulateCurvedBounce takes that spline distance, index and slide direction and carries the slide
 * along the curve's concave surface in later steps, handing the same three values back for the
 * next call.
 */
using UnityEngine;

public static class PhysicsSimulation
{
    /// <summary>
    /// Multiplied with the material's friction before the square root that sets how much tangential
    /// speed a bounce keeps.
    /// </summary>
    public const float DEFAULT_FRICTION = 0.1f;
    /// <summary>
    /// Lower bound on the bounce factor, and the factor used when a collider has no material.
    /// </summary>
    public const float DEFAULT_BOUNCINESS = 0.2f;

    /// <summary>
    /// Step length used when no timeStep is passed; CalculatePosition and AccummulatedVelocity also
    /// compare Time.fixedDeltaTime with it to decide whether to rescale the step.
    /// </summary>
    public const float DEFAULT_FIXED_DELTA_TIME = 0.023f;
    public const float LOWEST_FIXED_DELTA_TIME = 0.033f;  

    /// <summary>
    /// Simulates the bounce of ball in a specific time-step against a surface. This step is the fraction of the time-step left after the contact
    /// </summary>
    public static void SimulateBounce(float gravityScale, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, Vector2 centroid, float stepFraction, float ballRadius, PhysicsMaterial2D physicsMaterial, out Vector2 velocityResult, out Vector2 positionResult, float timeStep = -1)
    {
        velocityResult = CalculateBounceVelocity(collisionNormal, incomingVelocity, physicsMaterial);
        // Puts the ball's centre at the contact, one radius from the contact point towards the
        // cast centroid; e.g. contact (0,0), centroid (0,3) and radius 0.5 give (0,0.5).
        Vector2 initialPosition = contactPoint + (centroid - contactPoint).normalized * ballRadius;
        // Only the part of the step left after the contact is simulated, so a hit at fraction 0.3
        // moves the ball for 0.7 of a step.
        positionResult = CalculatePosition(initialPosition, velocityResult, 1 - stepFraction, timeStep, gravityScale);
    }

    /// <summary>
    /// This elevated version of simulate bounce is specific for the Ball mainly to simulate where is a ball going to fall inside a curved object it hits
    /// </summary>
    public static bool SimulateBounce(float gravityScale, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, Vector2 centroid, float stepFraction, float ballRadius, PhysicsMaterial2D physicsMaterial, Spline curve, int pieceIndex, out Vector2 velocityResult, out Vector2 positionResult, out float distanceInSpline, out int indexInSpline, out bool incrementalSlide, Vector2? fixedVelocity = null, float timeStep = -1)
    {
        // A velocity supplied by an object's BounceVelocityModifier replaces the material-based
        // bounce.
        velocityResult = fixedVelocity.HasValue? fixedVelocity.Value : CalculateBounceVelocity(collisionNormal, incomingVelocity, physicsMaterial);
        Vector2 initialPosition = contactPoint + (centroid - contactPoint).normalized * ballRadius;
        positionResult = CalculatePosition(initialPosition, velocityResult, 1 - stepFraction, timeStep, gravityScale);
        // The values -1, -1 and true mean no spline position, and every exit that does not track
        // the curve leaves them so.
        distanceInSpline = -1;
        indexInSpline = -1;
        incrementalSlide = true;

        // A bounce with magnitude below 2 returns true before any spline work; this is the only
        // place this overload returns true.
        if (velocityResult.magnitude < 2)
            return true;

        // Spline tracking runs only with a fixed velocity and a curve without gaps; any other
        // bounce returns false with no spline position.
        if (curve != null && !curve.hasGap && fixedVelocity.HasValue)
        {
            // Intersects the line through the contact along the normal with this piece's bezier to
            // find where the ball meets the curve.
            Vector2 ballContactPointWithCurve = SplineUtils.IntersectionPointWithLine(curve.piecePoints[pieceIndex].bezier, contactPoint, collisionNormal);
            // An intersection equal to Vector2.up * float.MaxValue is taken as no intersection and
            // ends tracking.
            if(ballContactPointWithCurve == Vector2.up * float.MaxValue)
            {
                distanceInSpline = -1;
                indexInSpline = -1;
                incrementalSlide = true;
                return false;
            }
            Vector2 pointOfEncounter = Vector2.zero;
            Vector2 nextPoint = Vector2.zero;
            float _radius = float.MaxValue;
            int indexOfEncounter = 0;
            // Linear search for the curve point nearest the meeting point, compared in world space
            // through the curve's transform.
            for (int i = 0; i < curve.pointsArray.Length; i++)
            {
                if (Vector2.Distance(curve.transform.TransformPoint(curve.pointsArray[i]), ballContactPointWithCurve) < _radius)
                {
                    pointOfEncounter = curve.transform.TransformPoint(curve.pointsArray[i]);
                    indexOfEncounter = i;
                    _radius = Vector2.Distance(pointOfEncounter, ballContactPointWithCurve);
                }
            }

            // Picks the segment holding the meeting point: previous to nearest when the nearest is
            // the last point or the previous point is closer than the next, otherwise nearest to
            // next. At index 0 only the next point exists. pointOfEncounter and indexOfEncounter
            // end as the segment's start.
            if (indexOfEncounter > 0)
            {
                if (indexOfEncounter + 1 >= curve.pointsArray.Length || Vector2.Distance(curve.transform.TransformPoint(curve.pointsArray[indexOfEncounter - 1]), ballContactPointWithCurve) < Vector2.Distance(curve.transform.TransformPoint(curve.pointsArray[indexOfEncounter + 1]), ballContactPointWithCurve))
                {
                    nextPoint = pointOfEncounter;
                    pointOfEncounter = curve.transform.TransformPoint(curve.pointsArray[indexOfEncounter - 1]);
                    indexOfEncounter--;
                }
                else
                {
                    nextPoint = curve.transform.TransformPoint(curve.pointsArray[indexOfEncounter + 1]);
                }
            }
            else
            {
                nextPoint = curve.transform.TransformPoint(curve.pointsArray[indexOfEncounter + 1]);
            }

            Vector2 currentLine = nextPoint - pointOfEncounter;
            // Share of the segment covered up to the meeting point; e.g. a segment of length 4
            // with the point 1 along it gives 0.25.
            float proj = (Vector3.Project(ballContactPointWithCurve - pointOfEncounter, currentLine).magnitude / currentLine.magnitude);
            // The slide counts as incremental, towards higher indices, when the velocity is within
            // 90 degrees of the segment direction.
            incrementalSlide = Vector2.Angle(currentLine, velocityResult) <= 90 || Vector2.Angle(currentLine, velocityResult) >= 270;

            // Interpolates the radius-adjusted spline distance between the segment's two points by
            // proj, then adds the distance flown this step, or subtracts it when sliding
            // backwards; e.g. distances 2 and 4, proj 0.25 and a 0.3 flight forwards give 2.8.
            distanceInSpline = (curve.CalculateDistanceAtRadius(ballRadius, indexOfEncounter) + (curve.CalculateDistanceAtRadius(ballRadius, indexOfEncounter + 1) - curve.CalculateDistanceAtRadius(ballRadius, indexOfEncounter)) * proj) + Vector2.Distance(initialPosition, positionResult)*((incrementalSlide) ? 1 : -1);
            // SimulateCurvedBounce starts its index search from here: the segment start when
            // sliding forwards, the segment end when sliding backwards.
            indexInSpline = incrementalSlide ? indexOfEncounter : indexOfEncounter + 1;
            return false;
        }   
        else
        {
            distanceInSpline = -1;
            indexInSpline = -1;
            incrementalSlide = true;
            return false;
        }

    }

    /// <summary>
    /// Returns true only when the given velocity's magnitude is below 2, and sets outsideSpline
    /// when the ball leaves the part of the curve that can be tracked.
    /// </summary>
    public static bool SimulateCurvedBounce(float gravityScale, Vector2 outcomingVelocity, Vector2 ballPosition, float radius, float lastDistanceInSpline, int lastIndexInSpline, bool incrementalSlide, Spline curve, out Vector2 velocityResult, out Vector2 positionResult, out float distanceInSpline, out int indexInSpline, out bool outsideSpline, float timeStep = -1)
    {
        // Keeps the incoming direction but takes the speed gravity would give after one step, so
        // gravity changes only the speed along the slide.
        velocityResult = outcomingVelocity.normalized * AccummulatedVelocity(outcomingVelocity, 1, timeStep, gravityScale).magnitude;
        // Ballistic position after a full step; it stays the result when the curve can't be
        // tracked, and its distance from ballPosition sets how far the ball slides.
        positionResult = CalculatePosition(ballPosition, outcomingVelocity, 1, timeStep, gravityScale);
        distanceInSpline = -1;
        indexInSpline = -1;
        outsideSpline = false;

        if (outcomingVelocity.magnitude < 2)
            return true;

        // Tracks only curves without gaps whose concave-surface points pair one to one with
        // pointsArray.
        if (curve != null && !curve.hasGap && curve.pointsArray.Length == curve.pointsInConcaveSurface.Length)
        {
            // Moves the spline distance by the straight-line distance just travelled, forwards or
            // backwards; a result below 0 means the ball slid off the start.
            distanceInSpline = incrementalSlide ? lastDistanceInSpline + Vector2.Distance(ballPosition, positionResult) : lastDistanceInSpline - Vector2.Distance(ballPosition, positionResult);
            if (distanceInSpline < 0)
            {
                distanceInSpline = -1;
                indexInSpline = -1;
                outsideSpline = true;
                return false;
            }

            // An out-of-range index restarts the search from the end the ball moves away from: 0
            // going forwards, the last index going backwards.
            if(lastIndexInSpline < 0 || lastIndexInSpline >= curve.pointsInConcaveSurface.Length)
            {
                lastIndexInSpline = incrementalSlide ? 0 : curve.pointsInConcaveSurface.Length - 1;
            }

            bool isThereMishap = false;
            Vector2 vector1, vector2;
            if (incrementalSlide)
            {
                // Walks forwards to the first index whose radius-adjusted distance exceeds the new
                // distance, so the ball lies in the segment from index-1 to index.
                for (; lastIndexInSpline < curve.pointsInConcaveSurface.Length; lastIndexInSpline++)
                {
                    if (lastIndexInSpline > 0)
                    {
                        vector1 = curve.pointsArray[lastIndexInSpline - 1] - curve.pointsInConcaveSurface[lastIndexInSpline - 1];
                        vector2 = curve.pointsArray[lastIndexInSpline] - curve.pointsInConcaveSurface[lastIndexInSpline];

                        // Projecting onto vector2 gives a vector along or against it, so the angle
                        // is 0 or 180; 180 means consecutive offsets between the two point arrays
                        // flip direction, which stops tracking.
                        if (Mathf.FloorToInt(Vector2.Angle(vector2, Vector3.Project(vector1, vector2))) != 0)
                        {
                            isThereMishap = true;
                            break;
                        }
                    }
                    if (curve.CalculateDistanceAtRadius(radius, lastIndexInSpline) > distanceInSpline)
                        break;
                }
            }
            else 
            {
                // Walks backwards to the last index whose distance is below the new distance; the
                // +1 afterwards turns it into the segment's end, as in the forward case.
                for (; lastIndexInSpline >= 0; lastIndexInSpline--)
                {
                    if (lastIndexInSpline > 0)
                    {
                        vector1 = curve.pointsArray[lastIndexInSpline - 1] - curve.pointsInConcaveSurface[lastIndexInSpline - 1];
                        vector2 = curve.pointsArray[lastIndexInSpline] - curve.pointsInConcaveSurface[lastIndexInSpline];
                        if (Mathf.FloorToInt(Vector2.Angle(vector2, Vector3.Project(vector1, vector2))) != 0)
                        {
                            isThereMishap = true;
                            break;
                        }
                    }
                    if (curve.CalculateDistanceAtRadius(radius, lastIndexInSpline) < distanceInSpline)
                        break;
                }
                lastIndexInSpline += 1;
            }

            // Index 0 has no previous point and an index past the end has no segment, so both,
            // like a flipped offset, put the ball outside the spline.
            if (lastIndexInSpline == 0 || lastIndexInSpline >= curve.pointsArray.Length || isThereMishap)
            {
                distanceInSpline = -1;
                indexInSpline = -1;
                outsideSpline = true;
                return false;
            }

            indexInSpline = lastIndexInSpline;
            // Equals (d - D[i-1]) / (D[i] - D[i-1]); e.g. D[i-1]=2, D[i]=4 and distance 3 give
            // 0.5, the segment's midpoint.
            float proportionDistance = 1 - ((curve.CalculateDistanceAtRadius(radius, indexInSpline) - distanceInSpline) / (curve.CalculateDistanceAtRadius(radius, indexInSpline) - curve.CalculateDistanceAtRadius(radius, indexInSpline-1)));
            Vector2 pointInCenterLine = curve.transform.TransformPoint(Vector2.Lerp(curve.pointsInConcaveSurface[indexInSpline - 1], curve.pointsInConcaveSurface[indexInSpline], proportionDistance));
            Vector2 directionOfFlow = (curve.transform.TransformPoint(curve.pointsInConcaveSurface[indexInSpline]) - curve.transform.TransformPoint(curve.pointsInConcaveSurface[indexInSpline - 1]));
            // The sign of the cross product tells which side of the flow direction the ball is on,
            // and picks the +90 or -90 degree turn towards that side.
            float angleNormal = Vector3.Cross(ballPosition - (Vector2)curve.transform.TransformPoint(curve.pointsInConcaveSurface[indexInSpline - 1]), directionOfFlow).z < 0 ? 90 : -90;
            // Turning the along-segment vector gives a perpendicular; when proportionDistance is 0
            // that vector is zero and the ball lands on the centre line.
            Vector2 newPosition = Quaternion.Euler(0, 0, angleNormal) * (pointInCenterLine - (Vector2)curve.transform.TransformPoint(curve.pointsInConcaveSurface[indexInSpline -1]));

            // Places the ball's centre one radius off the concave-surface line, on the ball's
            // side.
            positionResult = pointInCenterLine + newPosition.normalized * radius;

        }

        return false;
    }

    /// <summary>
    /// Calculate the bounce velocity of a projectile colliding with another given the normal vector of the collision and given the incoming velocity, and the physic material
    /// </summary>
    public static Vector2 CalculateBounceVelocity(Vector2 collisionNormal, Vector2 incomingVelocity, PhysicsMaterial2D physicsMaterial)
    {
        // Splits the velocity into parts across and along the surface; the projection is only
        // correct for a unit-length normal.
        Vector2 normalComponent = Vector2.Dot(incomingVelocity, collisionNormal) * collisionNormal;
        Vector2 parallelComponent = incomingVelocity - normalComponent;
        float f1, b1;
        if (physicsMaterial != null)
        {
            // Share of tangential speed kept; e.g. friction 0.4 gives 1 - sqrt(0.04) = 0.8.
            f1 = 1 - Mathf.Sqrt(physicsMaterial.friction * DEFAULT_FRICTION);
            // Bounciness below DEFAULT_BOUNCINESS is raised to it.
            b1 = Mathf.Max(physicsMaterial.bounciness, PhysicsSimulation.DEFAULT_BOUNCINESS);
        }
        else
        {
            f1 = 0.9f;
            b1 = PhysicsSimulation.DEFAULT_BOUNCINESS;
        }
        // Scales the tangential part and reverses and scales the normal part; e.g. (3,-4) against
        // normal (0,1) with no material gives (2.7, 0.8).
        Vector2 Vnp = f1*parallelComponent - b1 * normalComponent;
        return Vnp;
    }

    /// <summary>
    /// Advances the ball over the rest of the step; on a hit it bounces and recurses from the
    /// contact with the remaining fraction. Outputs start as the unobstructed result and each
    /// bounce overwrites them.
    /// </summary>
    public static void CalculateFinalPositionRecursively(float gravityScale, Vector2 ballPosition, Vector2 velocity, float fractionConsumed, float ballRadius, LayerMask layerMask, CollisionableObject previousCurvedObject, float distanceInSpline, int indexInSpline, bool incremental, int recursionLevel, out Vector2 velocityResult, out Vector2 positionResult, out float lastDistanceInSpline, out int lastIndexInSpline, out bool incrementalSlide, float timeStep = -1)
    {
        // Counted before the checks, so a call starting at level 0 reaches at most three levels
        // and three casts.
        recursionLevel++;
        Vector2 currentPosition = CalculatePosition(ballPosition, velocity, 1 - fractionConsumed, timeStep, gravityScale);
        velocityResult = AccummulatedVelocity(velocity, 1 - fractionConsumed, timeStep, gravityScale);
        positionResult = currentPosition;
        lastDistanceInSpline = distanceInSpline;
        lastIndexInSpline = indexInSpline;
        incrementalSlide = incremental;

        if (fractionConsumed >= 1 || recursionLevel > 3)
            return;

        // Casts the circle straight along the initial velocity for the straight-line distance to
        // the predicted end point, treating the curved path as a line.
        var result = Physics2D.CircleCast(ballPosition, ballRadius, velocity, Vector2.Distance(ballPosition, currentPosition), layerMask);

        if (result.collider != null)
        {
            // Solid colliders count, and triggers only when tagged Hole or CollisionableObject;
            // anything on the Ball layer is skipped.
            if (!result.collider.isTrigger || result.collider.CompareTag("Hole") || result.collider.CompareTag("CollisionableObject"))
            {
                if (result.collider.gameObject.layer != LayerMask.NameToLayer("Ball"))
                {
                    var collisionableObject = result.collider.gameObject.GetComponent<CollisionableObject>();
                    
                    // Turns the cast fraction, which covers only the remaining part, into a share
                    // of the whole step; e.g. 0.4 consumed and a hit at 0.5 give 0.5*0.6+0.4 =
                    // 0.7.
                    fractionConsumed = result.fraction * (1 - fractionConsumed) + fractionConsumed;
                    if (fractionConsumed >= 1 || recursionLevel > 3)
                        return;

                    bool isFixedVelocity = false;
                    Vector2 fixedBounceVelocity = new Vector2();
                    if (collisionableObject != null)
                    {
                        bool isNullCurve;
                        // A cover hit within its range gets the first chance to set the bounce
                        // velocity; if it declines or does not apply, the object's own modifier is
                        // asked.
                        if ((collisionableObject.IsCovered && collisionableObject.cover.HitInRange(result.point)
                            && collisionableObject.cover.BounceVelocityModifier(null, result.normal, velocityResult, result.point, previousCurvedObject, out fixedBounceVelocity, out isNullCurve))
                            || (collisionableObject.BounceVelocityModifier(null, result.normal, velocityResult, result.point, previousCurvedObject, out fixedBounceVelocity, out isNullCurve)))
                                isFixedVelocity = true;
                    }

                    // Passes the object's curve and piece index so a fixed-velocity bounce can
                    // record where on the spline it lands.
                    SimulateBounce(
                        gravityScale,
                        result.normal,
                        velocityResult,
                        result.point,
                        result.centroid,
                        result.fraction,
                        ballRadius,
                        result.collider.sharedMaterial,
                        (collisionableObject != null) ? collisionableObject.Curve : null,
                        (collisionableObject != null && collisionableObject.Index.HasValue) ? collisionableObject.Index.Value : 0,
                        out velocityResult,
                        out positionResult,
                        out lastDistanceInSpline,
                        out lastIndexInSpline,
                        out incrementalSlide,
                        isFixedVelocity ? fixedBounceVelocity : (Vector2?)null,
                        timeStep);

                    // Only an object with a curve is remembered as the previous curved object for
                    // the next bounce; any other hit clears it.
                    previousCurvedObject = collisionableObject != null && collisionableObject.Curve != null ? collisionableObject : null;

                    Vector2 newPosition;
                    // BouncePositionModifier receives the velocity after the bounce, so it sees
                    // the outgoing direction.
                    if (collisionableObject != null && collisionableObject.BouncePositionModifier(null, result.normal, velocityResult, result.point, out newPosition))
                    {
                        positionResult = newPosition;
                        return;
                    }

                    // Restarts from the ball's centre at the contact; a position modifier's result
                    // ends the prediction above.
                    CalculateFinalPositionRecursively(gravityScale, result.point + (result.centroid - result.point).normalized * ballRadius, velocityResult, fractionConsumed, ballRadius, layerMask, previousCurvedObject, lastDistanceInSpline, lastIndexInSpline, incrementalSlide, recursionLevel, out velocityResult, out positionResult, out lastDistanceInSpline, out lastIndexInSpline, out incrementalSlide, timeStep);
                }
            }
        }
    }


    public static Vector2 CalculatePosition(Vector2 initialPosition, Vector2 initialVelocity, float step, float timeStep = -1, float gravityScale = 1)
    {
        //Formula: p(n) = p(0) + n * Deltat * v0 + Sigma(0, n-1, i) [ Deltat^2 * g* (i +1) ]
        float t = (timeStep > 0) ? timeStep : DEFAULT_FIXED_DELTA_TIME;
        Vector2 velocity = t * initialVelocity;
        // Gravity displacement per step, t²·g, scaled by the global and per-call gravity scales.
        Vector2 gravity = t * t * Physics2D.gravity * Ball.globalGravityScale * gravityScale;

        // When the engine runs at another fixed step, step is rescaled into counts of
        // DEFAULT_FIXED_DELTA_TIME steps and the result is interpolated between the whole-step
        // positions on either side; e.g. fixedDeltaTime 0.0115 and step 1 give realStep 0.5,
        // halfway between steps 0 and 1.
        if (Time.fixedDeltaTime != DEFAULT_FIXED_DELTA_TIME)
        {
            float realStep = step * Time.fixedDeltaTime / (DEFAULT_FIXED_DELTA_TIME);
            int lastIndex = Mathf.FloorToInt(realStep);
            return Vector2.Lerp(initialPosition + lastIndex * velocity + 0.5f * (lastIndex * lastIndex + lastIndex) * gravity,
                initialPosition + (lastIndex + 1) * velocity + 0.5f * ((lastIndex + 1) * (lastIndex + 1) + (lastIndex + 1)) * gravity, realStep - lastIndex);
        }
        else
        {
            // Closed form of the sum above; step 1 gives p0 + t·v + t²·g, the same as adding
            // gravity to the velocity before moving.
            return initialPosition + step * velocity + 0.5f * (step * step + step) * gravity;
        }
    }

    /// <summary>
    /// Velocity after step steps of gravity, with the same rescaling and interpolation as
    /// CalculatePosition; e.g. zero start, step 1, default t, gravity (0,-9.81) and scales of 1
    /// give (0,-0.22563).
    /// </summary>
    public static Vector2 AccummulatedVelocity(Vector2 initialVelocity, float step, float timeStep = -1, float gravityScale = 1)
    {
        float t = (timeStep > 0) ? timeStep : DEFAULT_FIXED_DELTA_TIME;
        if (Time.fixedDeltaTime != DEFAULT_FIXED_DELTA_TIME)
        {
            float realStep = step * Time.fixedDeltaTime / (DEFAULT_FIXED_DELTA_TIME);
            int lastIndex = Mathf.FloorToInt(realStep);
            return Vector2.Lerp(initialVelocity + lastIndex * t * Physics2D.gravity * Ball.globalGravityScale * gravityScale,
                initialVelocity + (lastIndex + 1) * t * Physics2D.gravity * Ball.globalGravityScale * gravityScale, realStep - lastIndex);
        }
        else
        {
            return initialVelocity + step * t * Physics2D.gravity * Ball.globalGravityScale * gravityScale;
        }
    }
}
