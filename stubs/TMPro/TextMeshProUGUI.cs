// Stand-in for TextMesh Pro: TMP_Text and TextMeshProUGUI (a UI text graphic, nothing drawn).
using System;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}
}
