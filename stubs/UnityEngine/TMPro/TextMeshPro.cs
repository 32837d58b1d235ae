// Stand-in for the TextMesh Pro package of the Unity engine: text components holding their text as plain state.
using UnityEngine;

namespace TMPro
{
	public abstract class TMP_Text : MonoBehaviour
	{
		public virtual string text { get; set; } = "";
		public virtual Color color { get; set; } = Color.white;
		public float fontSize { get; set; } = 36f;

		public float alpha
		{
			get { return color.a; }
			set { Color c = color; c.a = value; color = c; }
		}

		public void SetText(string sourceText) { text = sourceText; }
	}

	/// <summary>Text drawn in the world.</summary>
	public class TextMeshPro : TMP_Text
	{
	}
}
