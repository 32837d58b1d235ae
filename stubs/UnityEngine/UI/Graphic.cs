// Stand-in for the Unity engine's UI package: Graphic and Image as state; nothing is drawn.
namespace UnityEngine.UI
{
	public abstract class Graphic : MonoBehaviour
	{
		private float m_fCrossFadeAlpha = 1f;

		public virtual Color color { get; set; } = Color.white;

		/// <summary>The alpha the last CrossFadeAlpha fades to, reached at once headless.</summary>
		public float crossFadeTargetAlpha { get { return m_fCrossFadeAlpha; } }

		/// <summary>Fades the drawn alpha to the target, leaving color as it is (as the engine does, through the canvas renderer).</summary>
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			m_fCrossFadeAlpha = alpha;
		}
	}

	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
		public float fillAmount { get; set; } = 1f;
	}
}
