// Stand-in for the Unity engine: renderers, meshes and text/flare components; they keep what is set and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		static readonly List<string> layerNames = new List<string> { "Default" };
		Material[] mats = new Material[0];
		MaterialPropertyBlock block;

		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public int sortingLayerID { get; set; }

		public string sortingLayerName
		{
			get { return sortingLayerID >= 0 && sortingLayerID < layerNames.Count ? layerNames[sortingLayerID] : ""; }
			set
			{
				// An unknown name is added to a shared list here, and its index becomes the ID; in
				// Unity, sorting layers are defined only in the project settings.
				if (!layerNames.Contains(value))
				{
					layerNames.Add(value);
				}
				sortingLayerID = layerNames.IndexOf(value);
			}
		}

		public Material[] sharedMaterials { get { return (Material[])mats.Clone(); } set { mats = (Material[])value.Clone(); } }

		public Material sharedMaterial
		{
			get { return mats.Length > 0 ? mats[0] : null; }
			set
			{
				Material[] m = mats.Length > 0 ? (Material[])mats.Clone() : new Material[1];
				m[0] = value;
				mats = m;
			}
		}

		public Material[] materials
		{
			get
			{
				Material[] m = (Material[])mats.Clone();
				for (int i = 0; i < m.Length; i++)
				{
					if (m[i] != null && m[i].owner != this)
					{
						m[i] = new Material(m[i]) { name = m[i].name + " (Instance)", owner = this };
					}
				}
				mats = m;
				return (Material[])m.Clone();
			}
			set { sharedMaterials = value; }
		}

		public Material material
		{
			get
			{
				if (sharedMaterial == null)
				{
					sharedMaterial = new Material { owner = this };
				}
				return materials[0];
			}
			set { sharedMaterial = value; }
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			block = properties == null ? null : new MaterialPropertyBlock { values = new Dictionary<string, object>(properties.values) };
		}

		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			dest.values = block == null ? new Dictionary<string, object>() : new Dictionary<string, object>(block.values);
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		/// <summary>
		/// Ignores the weight, unlike Unity, which stores it and deforms the mesh.
		/// </summary>
		public void SetBlendShapeWeight(int index, float value) { }
	}

	public class LineRenderer : Renderer
	{
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;

		Vector3[] positions = new Vector3[0];

		public void SetColors(Color start, Color end)
		{
			startColor = start;
			endColor = end;
		}

		public int positionCount
		{
			get { return positions.Length; }
			set { System.Array.Resize(ref positions, value); }
		}

		public void SetPositions(Vector3[] p)
		{
			System.Array.Copy(p, positions, System.Math.Min(p.Length, positions.Length));
		}
	}

	public class TrailRenderer : Renderer
	{
		/// <summary>
		/// Does nothing here; Unity removes the trail's current points.
		/// </summary>
		public void Clear() { }
	}

	public class TextMesh : Component
	{
		public string text { get; set; }
	}

	public class LensFlare : Behaviour
	{
		public float brightness { get; set; } = 1f;
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }

		public Mesh mesh
		{
			get
			{
				if (sharedMesh == null || sharedMesh.owner != this)
				{
					sharedMesh = sharedMesh == null ? new Mesh() : sharedMesh.Copy();
					sharedMesh.owner = this;
				}
				return sharedMesh;
			}
			set { sharedMesh = value; }
		}
	}

	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	public class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];
		Vector2[] uvs = new Vector2[0], uvs2 = new Vector2[0];
		int[] tris = new int[0];
		Color[] cols = new Color[0];
		Vector4[] tans = new Vector4[0];
		internal MeshFilter owner;

		public Bounds bounds { get; set; }
		public int vertexCount { get { return verts.Length; } }
		public Vector3[] vertices { get { return C(verts); } set { verts = C(value); RecalculateBounds(); } }
		public Vector2[] uv { get { return C(uvs); } set { uvs = C(value); } }
		public Vector2[] uv2 { get { return C(uvs2); } set { uvs2 = C(value); } }
		public int[] triangles { get { return C(tris); } set { tris = C(value); RecalculateBounds(); } }
		public Color[] colors { get { return C(cols); } set { cols = C(value); } }
		public Vector4[] tangents { get { return C(tans); } set { tans = C(value); } }

		static T[] C<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

		internal Mesh Copy()
		{
			return new Mesh { name = name, verts = verts, uvs = uvs, uvs2 = uvs2, tris = tris, cols = cols, tans = tans, bounds = bounds };
		}

		public void RecalculateBounds()
		{
			Bounds b = new Bounds(verts.Length > 0 ? verts[0] : Vector3.zero, Vector3.zero);
			foreach (Vector3 v in verts)
			{
				b.Encapsulate(v);
			}
			bounds = b;
		}

		/// <summary>
		/// Only positions, first UVs and triangles are combined here, and mergeSubMeshes is
		/// ignored, so the result is a single index list; Unity also merges the other vertex
		/// channels and keeps one submesh per input when mergeSubMeshes is false.
		/// </summary>
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
		{
			List<Vector3> v = new List<Vector3>();
			List<Vector2> u = new List<Vector2>();
			List<int> t = new List<int>();
			foreach (CombineInstance c in combine)
			{
				if (c.mesh == null)
				{
					continue;
				}
				foreach (int i in c.mesh.tris)
				{
					t.Add(i + v.Count);
				}
				foreach (Vector3 p in c.mesh.verts)
				{
					v.Add(useMatrices ? c.transform.MultiplyPoint3x4(p) : p);
				}
				u.AddRange(c.mesh.uvs.Length == c.mesh.verts.Length ? c.mesh.uvs : new Vector2[c.mesh.verts.Length]);
			}
			verts = v.ToArray();
			uvs = u.ToArray();
			tris = t.ToArray();
			RecalculateBounds();
		}
	}
}
