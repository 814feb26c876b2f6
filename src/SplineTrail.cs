using UnityEngine;

/// <summary>
/// InitializeTrail builds the strip mesh once. After that, Position only rewrites the vertex alpha.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(SplineBase))]
public class SplineTrail : MonoBehaviour
{
	/// <summary>
	/// Position in trail.
	/// </summary>
	[Range(0f, 1f)]
	private float position;
	public float width = 1;

	/// <summary>
	/// Fade length as fraction of total spline Length.
	/// </summary>
	[Range(0.01f, 1f)]
	public float fadeOut;
	public float yOffset = 0;
	public AnimationCurve yOffsetAtDistance;

	private MeshFilter _meshFilter;


	private SplineBase _spline;
	private float positionLastValue = float.MinValue;

	/// <summary>
	/// Density of mesh; triangles per unit.
	/// </summary>
	public float meshDensity = 1.5f;

	[HideInInspector]
	[SerializeField]
	private float[] distances;

	[SerializeField]
	[HideInInspector]
	private Color[] colors;
	private float from;
	private float to;

	private System.Collections.Generic.List<Vector3> centralPoints = new System.Collections.Generic.List<Vector3>();
	private System.Collections.Generic.List<Vector3> centralPointsNormals = new System.Collections.Generic.List<Vector3>();

	/// <summary>
	/// Changes under 0.001, or made while inactive, skip the update. positionLastValue starts at
	/// float.MinValue, so the first active set always updates.
	/// </summary>
	public float Position
	{
		get { return position; }
		set
		{
			position = value;
			if (gameObject.activeInHierarchy)
			{
				if (Mathf.Abs(value - positionLastValue) >= 0.001f)
				{
					UpdateTrail();
					positionLastValue = value;
				}
			}
		}
	}

	public SplineBase Spline
	{
		get
		{
			return _spline ?? GetComponent<SplineBase>();
		}
	}

	void Start()
	{
		_spline = GetComponent<SplineBase>();
		_meshFilter = GetComponent<MeshFilter>();
		if (GetComponent<SplineTrailCameraFollow>())
			GetComponent<SplineTrailCameraFollow>().UpdateTrailPosition();
		else if (GetComponent<SplineTrailBranch>())
			GetComponent<SplineTrailBranch>().UpdateTrailPosition();
		UpdateMeshColors();
	}

	public void InitializeTrail()
	{
		System.Collections.Generic.List<float> distances = new System.Collections.Generic.List<float>();

		centralPoints.Clear();
		centralPointsNormals.Clear();

		_spline = GetComponent<SplineBase>();
		_meshFilter = GetComponent<MeshFilter>();

		// delta starts at the threshold so that distance 0 gets a row.
		float delta = 1f / meshDensity;
		float distance = 0;

		while (distance < _spline.Length)
		{
			BezierCurve curve;
			float p;
			_spline.GetParamAtDistancePrecise(distance, out curve, out p);

			// Only curvature feeds delta, so a straight stretch adds no rows until the end point.
			// With meshDensity 1.5, about 0.67 of accumulated curvature triggers a row.
			delta += curve.GetCurvatureAt(p);
			if (delta >= 1f / meshDensity)
			{
				delta = 0f;

				distances.Add(distance);
				centralPoints.Add(transform.InverseTransformPoint(((Vector3)curve.GetPoint(p)).ToPlane(_spline.plane) + (yOffset + yOffsetAtDistance.Evaluate(distance)) * Vector3.up));
				centralPointsNormals.Add(transform.InverseTransformVector(((Vector3)(curve.GetNormalVectorAt(p) * width)).ToPlane(_spline.plane)));

			}

			distance++;
		}

		// The end of the last curve is always appended, so the strip reaches the full Length.
		distances.Add(_spline.Length);
		centralPoints.Add(transform.InverseTransformPoint(((Vector3)_spline.bezierCurves[_spline.bezierCurves.Count - 1].GetPoint(1f)).ToPlane(_spline.plane) + (yOffset + yOffsetAtDistance.Evaluate(distance)) * Vector3.up));
		centralPointsNormals.Add(transform.InverseTransformVector(((Vector3)(_spline.bezierCurves[_spline.bezierCurves.Count - 1].GetNormalVectorAt(1f) * width)).ToPlane(_spline.plane)));

		this.distances = distances.ToArray();

		if (_meshFilter.sharedMesh != null)
		{
			// Destroying the previous generated mesh keeps each rebuild from leaving the old one
			// behind.
			DestroyImmediate(_meshFilter.sharedMesh, true);
		}
		_meshFilter.sharedMesh = GenerateCurvedMesh(distances.ToArray(), centralPoints.ToArray(), centralPointsNormals.ToArray(), fadeOut);

		// There are two vertices per row, and all start fully transparent.
		colors = new Color[_meshFilter.sharedMesh.vertexCount];
		for (int i = 0; i < this.colors.Length; i++)
		{
			this.colors[i] = Color.clear;
		}
	}

	private void UpdateTrail()
	{
		if (_spline == null) return;

		UpdateMeshColors();
	}

	private void UpdateMeshColors()
	{
		// Alpha is 0 at the head and rises to 1 at fadeOut·Length behind it. For example, with
		// Length 20, position 0.5 and fadeOut 0.25, from is 10 and to is 5, so a row at 7.5 gets
		// alpha 0.5.
		from = position * _spline.Length;
		to = (position * _spline.Length - _spline.Length * fadeOut);
		for (int i = 0; i < this.colors.Length; i++)
		{
			// Rows are indexed by i / 2 because each row has two vertices. InverseLerp clamps, so
			// rows ahead of the head stay at 0.
			this.colors[i] = new Color(1, 1, 1, Mathf.InverseLerp(from, to, distances[i / 2]));
		}

		// MeshFilter.mesh gives this renderer its own copy on first access, so the shared mesh
		// keeps its colours. When counts differ, a long enough colour array is trimmed; otherwise
		// nothing is applied.
		if (_meshFilter.mesh.vertexCount == colors.Length)
		{
			_meshFilter.mesh.colors = colors;
		}
		else if (_meshFilter.mesh.vertexCount > 0)
		{
			Color[] tempColors = new Color[_meshFilter.mesh.vertexCount];
			if (colors.Length >= tempColors.Length)
			{
				System.Array.Copy(colors, tempColors, tempColors.Length);
			}
			else
			{
				return;
			}
			_meshFilter.mesh.colors = tempColors;
		}
	}

	/// <summary>
	/// Row i has vertex 2i at centre minus normal and 2i+1 at centre plus normal. uv.x holds the
	/// distance along the spline and uv.y runs from 0 to 1 across the strip. An empty distances
	/// array returns null.
	/// </summary>
	private static Mesh GenerateCurvedMesh(float[] distances, Vector3[] centralPoints, Vector3[] centralPointsNormals, float fadeOut)
	{
		if (distances.Length < 1)
		{
			return null;
		}

		Mesh mesh = new Mesh();
		System.Collections.Generic.List<Vector3> vertices = new System.Collections.Generic.List<Vector3>();
		System.Collections.Generic.List<Vector2> uv = new System.Collections.Generic.List<Vector2>();
		System.Collections.Generic.List<int> triangles = new System.Collections.Generic.List<int>();

		vertices.AddRange(new Vector3[] { centralPoints[0] - centralPointsNormals[0], centralPoints[0] + centralPointsNormals[0] });
		uv.AddRange(new Vector2[] { new Vector2(distances[0], 0), new Vector2(distances[0], 1) });

		for (int i = 1; i < distances.Length; i++)
		{
			vertices.AddRange(new Vector3[] { centralPoints[i] - centralPointsNormals[i], centralPoints[i] + centralPointsNormals[i] });
			uv.AddRange(new Vector2[] { new Vector2(distances[i], 0), new Vector2(distances[i], 1) });

			// Each pair of consecutive rows adds two triangles covering the quad between them.
			triangles.AddRange(new int[] { (i - 1) * 2, (i - 1) * 2 + 1, (i - 1) * 2 + 2, i * 2 - 1, i * 2 + 1, i * 2 });
		}

		mesh.vertices = vertices.ToArray();
		mesh.uv = uv.ToArray();
		mesh.triangles = triangles.ToArray();

		return mesh;
	}
}
