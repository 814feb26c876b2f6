/// <summary>
/// Slot of one piece along a Spline: its distance from the start, its rotation in degrees (the
/// tangent's angle), the Bezier segment it lies on and its neighbouring slots.
/// </summary>
[System.Serializable]
public class SplinePoint
{
	public CollisionableObject piece;
	public SplinePoint Previous;
	public SplinePoint Next;
	public BezierCurve bezier;
	public float distance;
	public float angle;
}
