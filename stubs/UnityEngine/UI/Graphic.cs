// Stand-in for the Unity engine: UI graphics (Graphic, Image, RawImage, Text) keeping their values; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		static Material s_DefaultUI;
		protected Material m_Material;
		Color m_Color = Color.white;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public virtual Material defaultMaterial
		{
			get
			{
				if (s_DefaultUI == null)
					s_DefaultUI = new Material(Shader.Find("UI/Default"));
				return s_DefaultUI;
			}
		}

		public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { m_Material = value; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

		/// <summary>
		/// Empty here; Unity's SetAllDirty marks the graphic's layout, vertices and material to be
		/// rebuilt.
		/// </summary>
		public virtual void SetAllDirty()
		{
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		public enum Type
		{
			Simple,
			Tiled,
			Filled
		}

		public enum FillMethod
		{
			Horizontal
		}

		Sprite m_Sprite;
		Sprite m_OverrideSprite;
		float m_FillAmount = 1f;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; } set { m_OverrideSprite = value; } }
		public Type type { get; set; }
		public FillMethod fillMethod { get; set; }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
	}

	public class Text : MaskableGraphic
	{
		protected string m_Text = string.Empty;
		TextGenerator m_Generator;

		public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
		public int fontSize { get; set; } = 14;
		public bool resizeTextForBestFit { get; set; }
		public int resizeTextMinSize { get; set; } = 10;
		public int resizeTextMaxSize { get; set; } = 40;
		public bool supportRichText { get; set; } = true;

		public TextGenerator cachedTextGenerator
		{
			get
			{
				if (m_Generator == null)
					m_Generator = new TextGenerator();
				int size = fontSize;
				if (resizeTextForBestFit)
				{
					// Estimate: glyphs half as wide as the size, lines 1.15 times as tall, wrapped to the rect.
					Rect r = rectTransform != null ? rectTransform.rect : default(Rect);
					// This stub guesses the size on each read, where Unity reports the size its
					// last real layout used: 10 characters in a 100×30 rect step down from 40 to
					// 20, the first size that fits on one line.
					for (size = resizeTextMaxSize; size > resizeTextMinSize; size--)
					{
						float lines = r.width > 0f ? Mathf.Ceil(0.5f * size * m_Text.Length / r.width) : 1f;
						if (lines * size * 1.15f <= r.height)
							break;
					}
				}
				m_Generator.fontSizeUsedForBestFit = size;
				return m_Generator;
			}
		}
	}
}
