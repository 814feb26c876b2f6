// Stand-in for the Unity engine: Texture, Texture2D, RenderTexture and Sprite (sizes, rects and the sprite's quad; no pixels drawn).
namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D() : this(100, 100) { }

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture() { }

		/// <summary>
		/// The depth argument is ignored here; Unity keeps it as the texture's depth buffer bits.
		/// </summary>
		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// Does nothing in this stub; in Unity it frees the texture's GPU memory.
		/// </summary>
		public void Release() { }
	}

	public class Sprite : Object
	{
		Texture2D tex;

		public Texture2D texture { get { return tex ?? (tex = new Texture2D()); } }
		public Rect rect { get; private set; } = new Rect(0f, 0f, 100f, 100f);
		public Rect textureRect { get; private set; } = new Rect(0f, 0f, 100f, 100f);
		public Vector2 pivot { get; private set; } = new Vector2(50f, 50f);
		public float pixelsPerUnit { get; private set; } = 100f;
		public Bounds bounds { get { return new Bounds((rect.size * 0.5f - pivot) / pixelsPerUnit, rect.size / pixelsPerUnit); } }
		public ushort[] triangles { get { return new ushort[] { 0, 1, 2, 2, 3, 0 }; } }

		public Vector2[] vertices
		{
			get
			{
				Vector2 a = -pivot / pixelsPerUnit, b = (rect.size - pivot) / pixelsPerUnit;
				return new[] { a, new Vector2(a.x, b.y), b, new Vector2(b.x, a.y) };
			}
		}

		public Vector2[] uv
		{
			get
			{
				Vector2 s = new Vector2(1f / texture.width, 1f / texture.height), a = Vector2.Scale(textureRect.min, s), b = Vector2.Scale(textureRect.max, s);
				return new[] { a, new Vector2(a.x, b.y), b, new Vector2(b.x, a.y) };
			}
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			return new Sprite { tex = texture, rect = rect, textureRect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit };
		}
	}
}
