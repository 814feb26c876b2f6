// Stand-in for the TextMesh Pro package: text components keeping their strings; nothing is drawn.
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		protected string m_text = string.Empty;

		public virtual string text { get { return m_text; } set { m_text = value; } }
		public bool enableWordWrapping { get; set; } = true;
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}

	public class TextMeshPro : TMP_Text
	{
	}
}
