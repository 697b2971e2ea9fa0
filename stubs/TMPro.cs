// Stand-in for TextMeshPro: texts that hold their string and colour, nothing is drawn.
using UnityEngine.UI;

namespace TMPro {
	public class TMP_Text : Graphic {
		public string text;

		public void SetText(string aText) {
			text = aText;
		}
	}

	public class TextMeshProUGUI : TMP_Text {
	}

	public class TextMeshPro : TMP_Text {
	}
}
