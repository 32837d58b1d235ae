// Stand-in for the Unity engine: Gizmos and the immediate-mode GUI, drawing nothing headless; their settings are kept.
namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawWireMesh(Mesh mesh) { }
		public static void DrawWireMesh(Mesh mesh, Vector3 position) { }
		public static void DrawWireMesh(Mesh mesh, Vector3 position, Quaternion rotation) { }
	}

	public enum FontStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldAndItalic = 3,
	}

	public class GUIStyle
	{
		public GUIStyle() { }

		public GUIStyle(GUIStyle other)
		{
			fontStyle = other.fontStyle;
			fontSize = other.fontSize;
		}

		public FontStyle fontStyle { get; set; }
		public int fontSize { get; set; }
	}

	public class GUISkin
	{
		public GUIStyle label { get; } = new GUIStyle();
	}

	public static class GUI
	{
		public static Color color { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;
		public static GUISkin skin { get; } = new GUISkin();

		/// <summary>
		/// This stub accepts calls at any time; Unity throws when a GUI function is called outside
		/// OnGUI.
		/// </summary>
		public static void Label(Rect position, string text, GUIStyle style) { }
	}
}
