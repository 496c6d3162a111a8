// Stands in for TextMesh Pro's text components (TMPro): TMP_Text and TextMeshProUGUI hold their text and
// how many characters are visible.
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_Text : MaskableGraphic
	{
		private string m_text = string.Empty;

		public string text
		{
			get { return m_text; }
			set { m_text = value; }
		}

		public int maxVisibleCharacters { get; set; } = 99999;
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}
}
