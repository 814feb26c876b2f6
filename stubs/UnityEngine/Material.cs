// Stand-in for the Unity engine: Material, MaterialPropertyBlock and Shader, keeping every property value that is set.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		/// <summary>
		/// Any name gives a new Shader in this stub, unlike Unity, which returns null when no
		/// shader of that name is found.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
		/// <summary>
		/// The body is empty, so the global matrix is never stored, unlike Unity, which sets it for
		/// all shaders.
		/// </summary>
		public static void SetGlobalMatrix(string name, Matrix4x4 value) { }
	}

	public class MaterialPropertyBlock
	{
		internal Dictionary<string, object> values = new Dictionary<string, object>();

		internal static T Get<T>(Dictionary<string, object> d, string name)
		{
			object o;
			return d.TryGetValue(name, out o) && o is T ? (T)o : default(T);
		}

		public void Clear() { values.Clear(); }
		public void SetFloat(string name, float value) { values[name] = value; }
		public void SetColor(string name, Color value) { values[name] = value; }
		public void SetTexture(string name, Texture value) { values[name] = value; }
	}

	public class Material : Object
	{
		Dictionary<string, object> values = new Dictionary<string, object>();
		Material valuesOwner;
		internal Renderer owner;

		Dictionary<string, object> Values
		{
			get
			{
				if (!ReferenceEquals(valuesOwner, this))
				{
					values = new Dictionary<string, object>(values);
					valuesOwner = this;
				}
				return values;
			}
		}

		public Material() { shader = Shader.Find("Standard"); }
		public Material(Shader shader) { this.shader = shader; }

		public Material(Material source)
		{
			values = source.values;
			shader = source.shader;
			name = source.name;
		}

		public Shader shader { get; set; }
		public Color color { get { return HasProperty("_Color") ? GetColor("_Color") : Color.white; } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureScale { get { Vector4 st = ST("_MainTex"); return new Vector2(st.x, st.y); } set { SetTextureScale("_MainTex", value); } }

		/// <summary>
		/// This is true only once a value has been set under the name, unlike Unity, which asks the
		/// material's shader whether it declares the property.
		/// </summary>
		public bool HasProperty(string name) { return values.ContainsKey(name); }
		public void SetFloat(string name, float value) { Values[name] = value; }
		public void SetColor(string name, Color value) { Values[name] = value; }
		public void SetVector(string name, Vector4 value) { Values[name] = value; }
		public void SetTexture(string name, Texture value) { Values[name] = value; }
		public float GetFloat(string name) { return MaterialPropertyBlock.Get<float>(values, name); }
		public int GetInt(string name) { return (int)GetFloat(name); }
		public Color GetColor(string name) { return MaterialPropertyBlock.Get<Color>(values, name); }
		public Vector4 GetVector(string name) { return MaterialPropertyBlock.Get<Vector4>(values, name); }
		public Texture GetTexture(string name) { return MaterialPropertyBlock.Get<Texture>(values, name); }

		Vector4 ST(string name) { return HasProperty(name + "_ST") ? GetVector(name + "_ST") : new Vector4(1f, 1f, 0f, 0f); }

		public void SetTextureOffset(string name, Vector2 value)
		{
			Vector4 st = ST(name);
			SetVector(name + "_ST", new Vector4(st.x, st.y, value.x, value.y));
		}

		public void SetTextureScale(string name, Vector2 value)
		{
			Vector4 st = ST(name);
			SetVector(name + "_ST", new Vector4(value.x, value.y, st.z, st.w));
		}
	}
}
