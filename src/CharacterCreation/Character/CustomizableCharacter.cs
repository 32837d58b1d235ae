using System;
using UnityEngine;

namespace ELLEDEX.CharacterCreation.Character
{
	/// <summary>
	/// The customizable look of a character, kept as data: the loaded configuration, the animator
	/// override controller and whether the wand is shown. Listeners hear when a configuration is
	/// loaded and when a customization session starts and ends.
	/// </summary>
	public class CustomizableCharacter : MonoBehaviour
	{
		private CharacterCustomizationSaveData m_configuration;
		private AnimatorOverrideController m_animatorOverrideController;
		private bool m_bWandEnabled;
		private bool m_bCustomizing;

		public event Action<CharacterCustomizationSaveData> OnConfigurationLoaded;
		public event Action<Vector3> OnBodyScaleChanged;
		public event Action OnCustomizationStarted;
		public event Action<FinishCustomizationMode> OnCustomizationFinished;

		public CharacterCustomizationSaveData Configuration => m_configuration;
		public AnimatorOverrideController AnimatorOverrideController => m_animatorOverrideController;
		public bool bWandEnabled => m_bWandEnabled;
		public bool bCustomizing => m_bCustomizing;

		public void SetAnimatorOverrideControllerInstance(AnimatorOverrideController _animatorOverrideController)
		{
			m_animatorOverrideController = _animatorOverrideController;
		}

		/// <summary>
		/// Takes over the configuration, or the fallback when it is null. A quiet load keeps the
		/// attachments of the previous look until they are rebuilt; as nothing is built here, both
		/// loads take the configuration the same way.
		/// </summary>
		public void LoadConfiguration(CharacterCustomizationSaveData _configuration, bool _bQuiet, CharacterCustomizationSaveData _fallbackConfiguration = null)
		{
			CharacterCustomizationSaveData configuration = _configuration ?? _fallbackConfiguration;
			if (configuration == null)
			{
				return;
			}

			m_configuration = configuration;
			OnBodyScaleChanged?.Invoke(configuration.v3BodyScale);
			OnConfigurationLoaded?.Invoke(configuration);
		}

		public void EnableWand(bool _bEnable)
		{
			m_bWandEnabled = _bEnable;
		}

		public void StartCustomization()
		{
			m_bCustomizing = true;
			OnCustomizationStarted?.Invoke();
		}

		public void FinishCustomization(FinishCustomizationMode _eFinishMode)
		{
			m_bCustomizing = false;
			OnCustomizationFinished?.Invoke(_eFinishMode);
		}
	}
}
