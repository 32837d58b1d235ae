// Stand-in for the Highlight Plus plug-in: the highlight effect and its profiles as plain state (nothing renders).
using UnityEngine;

namespace HighlightPlus
{
	public enum SeeThroughMode
	{
		WhenHighlighted,
		AlwaysWhenOccluded,
		Never
	}

	public enum HitFxMode
	{
		FadeOut,
		InnerGlow
	}

	/// <summary>A saved set of highlight settings that an effect can load.</summary>
	public class HighlightProfile : ScriptableObject
	{
		public Color outlineColor = Color.black;
		public Color glowColor = Color.white;
		public SeeThroughMode seeThrough = SeeThroughMode.WhenHighlighted;
		public float seeThroughIntensity = 0.8f;
		public bool seeThroughOccluderMaskAccurate;
		public HitFxMode hitFxMode = HitFxMode.FadeOut;
	}

	public class HighlightEffect : MonoBehaviour
	{
		public bool highlighted;
		public Color outlineColor = Color.black;
		public Color glowColor = Color.white;
		public SeeThroughMode seeThrough = SeeThroughMode.WhenHighlighted;
		public float seeThroughIntensity = 0.8f;
		public bool seeThroughOccluderMaskAccurate;
		public HitFxMode hitFxMode = HitFxMode.FadeOut;

		/// <summary>The last hit flash: its colour, length, strength and the time it started (-1 before any).</summary>
		public Color hitFxColor = Color.white;
		public float hitFxDuration;
		public float hitFxIntensity;
		public float hitFxStartTime = -1f;

		/// <summary>The root and the renderers the effect draws.</summary>
		public Transform target { get; private set; }
		public Renderer[] targetRenderers { get; private set; } = new Renderer[0];

		/// <summary>The profile loaded last, or null.</summary>
		public HighlightProfile profile { get; private set; }

		public void SetTargets(Transform _tRoot, Renderer[] _arRenderers)
		{
			target = _tRoot;
			targetRenderers = _arRenderers ?? new Renderer[0];
		}

		public void SetHighlighted(bool _bHighlighted)
		{
			highlighted = _bHighlighted;
		}

		public void SetGlowColor(Color _color)
		{
			glowColor = _color;
		}

		/// <summary>Starts a flash of the colour for the duration at the intensity, in the current hit mode.</summary>
		public void HitFX(Color _color, float _fFadeOutDuration, float _fInitialIntensity = 1f)
		{
			hitFxColor = _color;
			hitFxDuration = _fFadeOutDuration;
			hitFxIntensity = _fInitialIntensity;
			hitFxStartTime = Time.time;
		}

		/// <summary>Copies the profile's settings into the effect (the highlighted state stays).</summary>
		public void ProfileLoad(HighlightProfile _profile)
		{
			profile = _profile;
			if (_profile == null)
			{
				return;
			}
			outlineColor = _profile.outlineColor;
			glowColor = _profile.glowColor;
			seeThrough = _profile.seeThrough;
			seeThroughIntensity = _profile.seeThroughIntensity;
			seeThroughOccluderMaskAccurate = _profile.seeThroughOccluderMaskAccurate;
			hitFxMode = _profile.hitFxMode;
		}

		/// <summary>Applies changed settings to the effect's materials (no materials here).</summary>
		public void UpdateMaterialProperties()
		{
		}

		/// <summary>Lets go of the targets, as the effect does when it is destroyed.</summary>
		public void InvokeOnDestroy()
		{
			highlighted = false;
			target = null;
			targetRenderers = new Renderer[0];
		}
	}
}
