using System.Collections.Generic;
using UnityEngine;

public class LevelNode : MonoBehaviour
{
	public GameObject buttonPrefab;

	public int branch;
	public int number;

	public SplineBase path;
    protected SplineTrail trail;

    public float cameraExtraOffset;

    public float distance;
    [HideInInspector]
	public Transform instantiatedButton;

	public List<FacebookUser> users;

	public bool indicatorOnSide;
	public bool indicatorLeft;

	public Vector3 indicatorOffset;

	public void UpdateNodePosition()
	{
        GetTrail();
		SetPositionAtDistance(distance);
	}

	public void SetPositionAtDistance(float distance)
	{
        if (path != null)
        {
            // Computed before moving: with no trail the current height is kept, and the next line
            // overwrites it.
            float offset = trail != null ? trail.yOffset + trail.yOffsetAtDistance.Evaluate(distance) :  transform.position.y;
			// Kept 0.1 inside both path ends.
			transform.position = path.PositionAtDistancePrecise(Mathf.Clamp(distance, 0.1f, path.Length - 0.1f));
			transform.position  = new Vector3(transform.position.x, offset, transform.position.z);
		}		
	}
    
	void OnDrawGizmos()
	{
		// Lerp clamps, so values above 200 add no new colour.
		Gizmos.color = Color.Lerp(Color.Lerp(Color.yellow, Color.magenta, branch / 200f), Color.Lerp(Color.cyan, Color.green, branch / 200f), this.number / 200f);
		Gizmos.DrawCube(this.transform.position, Vector3.one);
	}

    void GetTrail()
    {
        SplineTrail[] allTrails = FindObjectsOfType<SplineTrail>();
		for(int i = 0; i < allTrails.Length; i++)
        {
			// The last matching trail wins; with no match, any earlier trail stays.
			if (allTrails[i].Spline == path)
            {
                trail = allTrails[i];
            }
        }
    }
}
