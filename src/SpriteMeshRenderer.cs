/*
 * Draws a sprite through a MeshFilter and MeshRenderer pair, so the sprite can take the shape of
 * any mesh. Setting the sprite scales the shared mesh's vertices by the size ratio between the new
 * and the previous sprite, and maps the mesh's base UVs into the sprite's rectangle within its
 * texture. The texture and tint reach the material through a MaterialPropertyBlock. Static helpers
 * build a mesh from a sprite and rescale UVs into a 0..1 range.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer)), ExecuteInEditMode]
public class SpriteMeshRenderer : MonoBehaviour {
	private MeshFilter _filter;
	private MeshRenderer _renderer;

	/// <summary>
	/// Base UVs taken from the mesh once, or again when the vertex count changes; each remap starts
	/// from these rather than from UVs already remapped.
	/// </summary>
	private Vector2[] _uvs;

	[SerializeField]
	private Sprite _sprite;
	public Sprite sprite{
		get { return _sprite; }
		set { SetSprite(value); }
	}
	
	[SerializeField]
	private Color _tint = Color.white;
	public Color tint{
		get { return _tint; }
		set { SetColor(value); }
	}
	
	public int layerId {
		get {
			// The renderer is looked up on first use, so the sorting properties work before Start
			// has run.
			if (_renderer == null)
				_renderer = GetComponent<MeshRenderer>();
			return _renderer.sortingLayerID;
		}
		set {
			if (_renderer == null)
				_renderer = GetComponent<MeshRenderer>();
			_renderer.sortingLayerID = value;
		}
	}
	public int orderInLayer{
		get {
			if (_renderer == null)
				_renderer = GetComponent<MeshRenderer>();
			return _renderer.sortingOrder;
		}
		set {
			if (_renderer == null)
				_renderer = GetComponent<MeshRenderer>();
			_renderer.sortingOrder = value;
		}
	}
	
	// Use this for initialization
	void Start () {
		// Here the sprite is compared with itself, so the scale ratio is 1 and only the UVs and
		// the property block change.
		SetSprite(_sprite);
		SetColor(_tint);
	}
	
	void SetSprite (Sprite sprite) {

		// A null sprite is ignored and the previous sprite stays.
		if (sprite == null)
			return;

		if (_filter == null)
			_filter = GetComponent<MeshFilter>();

		if (_filter.sharedMesh == null)
			Debug.LogError("This tile is INVISIBLE! Click here and DESTROY IT!", gameObject);

		if (_renderer == null)
			_renderer = GetComponent<MeshRenderer>();

		// modify vertex positions to match sprite size
		Vector3[] vertices = _filter.sharedMesh.vertices;

		if (_uvs == null || _uvs.Length != vertices.Length)
			_uvs = _filter.sharedMesh.uv;

		// The scale is relative to the previous sprite: going from a sprite 1 unit wide to one 2
		// units wide doubles every vertex x.
		Vector3 meshScale = _sprite == null ? Vector3.one : new Vector3(sprite.bounds.size.x / _sprite.bounds.size.x, sprite.bounds.size.y / _sprite.bounds.size.y);

		_sprite = sprite;
		_renderer.SetPropertyBlock(GetMaterialPropertyBlock());

		for (int i = 0; i < vertices.Length; i++)
			vertices [i].Scale(meshScale);

		// Writes into sharedMesh, so every object using this mesh asset sees the change.
		_filter.sharedMesh.vertices = vertices;

		// modify uvs to match sprite UVs

		Rect spriteUVRect = NormalizedRectInAtlas(_sprite);
		Vector2[] uvs = new Vector2[_uvs.Length];

		// With an atlas rect of (0.25, 0.25, 0.125, 0.125), base UV (1, 1) becomes (0.375, 0.375).
		for (int i = 0; i < vertices.Length; i++)
			uvs[i] = Vector2.Scale(_uvs[i], spriteUVRect.size) + spriteUVRect.position;

		_filter.sharedMesh.uv = uvs;
	}

	void SetColor (Color color) {
		if (_renderer == null)
			_renderer = GetComponent<MeshRenderer>();

		_tint = color;
		_renderer.SetPropertyBlock(GetMaterialPropertyBlock());
	}

	MaterialPropertyBlock GetMaterialPropertyBlock () {
		MaterialPropertyBlock properties = new MaterialPropertyBlock();
		// Reads the current block first, so properties set elsewhere are kept.
		_renderer.GetPropertyBlock(properties);
		if (_sprite != null)
			properties.SetTexture("_MainTex", _sprite.texture);
		properties.SetColor("_Color", _tint);

		return properties;
	}

	public static Rect NormalizedRectInAtlas (Sprite sprite) {
		// For a 512x256 texture and a textureRect of (128, 64, 64, 32), the result is (0.25, 0.25,
		// 0.125, 0.125).
		Vector2 stride = new Vector2(1f / sprite.texture.width, 1f / sprite.texture.height);
		return new Rect(
			Vector2.Scale(sprite.textureRect.position, stride),
			Vector2.Scale(sprite.textureRect.size, stride)
			);
	}

	public static Mesh NormalizeMeshUVs (Mesh original, Rect? rect) {

		Vector2[] originalUVs = original.uv;

		Rect uvRect;
		
		if (!rect.HasValue){
			// Without a rect, the bounds are inferred from UV 0, the x of the second-to-last UV
			// and the y of UV 1.
			uvRect = new Rect(originalUVs[0].x, originalUVs[0].y,
			                  originalUVs[originalUVs.Length-2].x - originalUVs[0].x,
			                  originalUVs[1].y - originalUVs[0].y);
			// A negative size is flipped: a y of 0.5 with a height of -0.25 becomes a y of 0.25
			// with a height of 0.25.
			uvRect.position +=
				Vector2.Scale(uvRect.size, new Vector2(uvRect.size.x < 0 ? 1 : 0, uvRect.size.y < 0 ? 1 : 0));
			uvRect.size =
				Vector2.Scale(uvRect.size, new Vector2(uvRect.size.x < 0 ? -1 : 1, uvRect.size.y < 0 ? -1 : 1));
		}
		else {
			uvRect = rect.Value;
		}

		for (int i = 0; i < originalUVs.Length; i++)
			originalUVs[i] = Vector2.Scale(originalUVs[i] - uvRect.position, new Vector2(1f / uvRect.size.x, 1f / uvRect.size.y));
		// The mesh is changed in place, and the same instance is returned.
		original.uv = originalUVs;
		
		return original;
	}

	public static Mesh GetSpriteMesh (Sprite sprite, bool normalizedUVs = false) { 
		
		// Create sprite mesh
		Mesh mesh = new Mesh();
		// Sprite vertices get a z of 0, and the ushort triangle indices are widened to int.
		mesh.vertices = Array.ConvertAll(sprite.vertices, vector => (Vector3) vector);
		mesh.triangles = Array.ConvertAll(sprite.triangles, triangle => (int) triangle);
		mesh.uv = sprite.uv;
		return normalizedUVs ? NormalizeMeshUVs(mesh, NormalizedRectInAtlas(sprite)) : mesh;
	}

} // Class end.
