using System;
using System.Collections.Generic;
using UnityEngine;

#if UNITY_EDITOR
#endif
using ELLEDEX.GameConstants;
using WelroRix;
using WelroRix.Singletons;
using WelroRix.Unity;

using Random = UnityEngine.Random;

using ELLEDEX.AbilityArea;
using ELLEDEX.EntityAbilities.Projectiles;
using ELLEDEX.PlayerProgression;
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using ELLEDEX.Audio;
using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAbilities.Trajectory;
using ELLEDEX.Shop;
using ELLEDEX.StatTrackingSystem;
using Sirenix.OdinInspector;
using UnityEngine.Localization;
using UnityEngine.Serialization;


namespace ELLEDEX.EntityAbilities
{
    /// <summary>
    /// Base ScriptableObject for all abilities in the game.
    /// </summary>
    public class AbilityBase : SerializedScriptableObject, IAbilityGetter, IAssetGuidProvider, IShopItem, IProgressionUnlockable
    {
	    #region Enums

        public enum AbilityType
        {
	        OffensiveSpell,
	        UtilitySpell,
	        EntityAbility,
	        GlobalAbility
        }

        public enum AbilityArcheType
        {
	        Ordinary, 
	        Enchantment,
	        Channeled
        }

        public enum ActivationType
        {
            ChargedActivation,
            ChargedContinuous,
            InstantActivation,
            InstantContinuous,
            Powercharged
        }

        public enum TargetingType
        {
            Self,
            Target,
            Room,
            Aimed,
            Scripted
        }

        public enum TravelType
        {
            Instant,
            Missile,
            Trajectory
        }

        public enum GraphType
        {
            GroundWalkable,
            AirborneWalkable
        }

        #endregion
        
        #region Data Classes

        [Serializable]
        public class AbilityActivationData
        {
            #region Show Variables
            
            #region Show Activation Type

            private bool bShowActivationType => !v_bHideActivationType;
            protected virtual bool v_bHideActivationType => false;
            protected virtual bool v_bDisableActivationType => m_bTypeIsEnchantment;
            protected virtual Color GetActivationTypeColor => GUI.color;
            
            #endregion
            
            #region Show Custom Tick Rate
            
            private bool bShowCustomTickRate
            {
                get
                { 
                    return v_bShowCustomTickRate
                           && !v_bHideCustomTickRate;
                }
            }
            protected virtual bool v_bShowCustomTickRate => bIsContinuousAbility;
            protected virtual bool v_bHideCustomTickRate => false;
            protected virtual Color GetCustomTickRateColor => GUI.color;
            
            #endregion
            
            #region Show Tick Rate
            
            private bool bShowTickRatea
            {
                get
                {
                    return v_bShowTickRate;
                }
            }
            protected virtual bool v_bShowTickRate => bShowCustomTickRate;
            
            protected virtual bool bDisableTickRate => !m_bCustomTickRate;
            protected virtual Color GetTickRateColor => GUI.color;

            #endregion
            
            #region Show Charge Bar

            private bool bShowShowChargebar
            {
                get
                {
                    return v_bShowShowChargeBar
                           && !v_bDisableShowChargeBar;
                }
            }
            protected virtual bool v_bShowShowChargeBar => bIsChargedAbility;
            protected virtual bool v_bDisableShowChargeBar => false;
            protected virtual Color GetShowChargeBarColor => GUI.color;

            #endregion
            
            #region Show Charge Time

            private bool bShowChargeTime
            {
                get
                {
                    return v_bShowChargeTime
                           && !bDisableChargeTime;
                }
            }
            protected virtual bool v_bShowChargeTime => bIsChargedAbility;
            protected virtual bool bDisableChargeTime => false;
            
            private bool bShowPoweredChargeTime
            {
                get
                {
                    return v_bShowPoweredChargeTime
                           && !bDisableChargeTime;
                }
            }
            protected virtual bool v_bShowPoweredChargeTime => bIsPowerChargedAbility;
            protected virtual Color GetChargeTimeColor => GUI.color;

            #endregion
            
            #region Show Recovery Time
            
            private bool bShowRecoveryTime
            {
                get
                {
                    return !v_bHideRecoveryTime;
                }
            }
            protected virtual bool v_bHideRecoveryTime => false;
            protected virtual Color GetRecoveryTimeColor => GUI.color;
            
            #endregion
            
            #region Show Simulate Powerlevel

            private bool bShowSimulatePowerlevel
            {
                get
                {
                    return !v_bHideSimulatePowerlevel;
                }
            }

            protected virtual bool v_bHideSimulatePowerlevel => m_eActivationType == ActivationType.Powercharged;
            
            private bool bShowPowerlevelSimulation
            {
                get
                {
                    return v_bShowPowerlevelSimulation
                           && !v_bHideSimulatePowerlevel;
                }
            }

            protected virtual bool v_bShowPowerlevelSimulation => bShowSimulatePowerlevel
                                                                  && m_bSimulatePowerchargeLevel;
            protected virtual Color GetSimulatePowerlevelColor => GUI.color;
            
            #endregion
            
            #region Show Activation Cost

            private bool bShowActivationCost
            {
                get
                {
                    return !v_bHideActivationCost;
                }
            }
            protected virtual bool v_bHideActivationCost => false;
            
            private bool bShowPoweredActivationCost
            {
                get
                {
                    return v_bShowPoweredActivationCosts 
                           && !v_bHideActivationCost; 
                }
            }
            protected virtual bool v_bShowPoweredActivationCosts => bIsPowerChargedAbility;
            protected virtual Color GetActivationCostColor => GUI.color;
            
            #endregion
            
            #region Show Unlock Look Direction

            private bool bShowUnlockLookDirection
            {
                get
                {
                    return !v_bHideUnlockLookDirection;
                }
            }
            protected virtual bool v_bHideUnlockLookDirection => false;
            protected virtual Color GetUnlockLookDirectionColor => GUI.color;
            
            #endregion
            
            #region Show Disable Agent Body Look At Rotation

            private bool bShowDisableAgentBodyLookAtRotation
            {
                get
                {
                    return !v_bHideAgentBodyLookAtRotation;
                }
            }
            protected virtual bool v_bHideAgentBodyLookAtRotation => false;
            protected virtual Color GetDisableAgentBodyLookAtRotationColor => GUI.color;
            
            #endregion

            #region Show Agent Look At Area
            
            private bool bShowAgentLookAtArea
            {
                get
                {
                    return !v_bHideAgentLookAtArea;
                }
            }
            protected virtual bool v_bHideAgentLookAtArea => !bIsContinuousAbility;
            protected virtual Color GetAgentLookAtAreaColor
            {
                get
                {
                    return GUI.color;
                }
            }
            
            #endregion

            #region Is Channeled
            
            private bool bShowIsChanneled
            {
                get
                {
                    return v_bShowIsChanneled
                           && !v_bHideIsChanneled;
                } 
            }
            protected virtual bool v_bShowIsChanneled => bIsContinuousAbility;
            protected virtual bool v_bHideIsChanneled => false;
            protected virtual UnityEngine.Color GetIsChanneledColor => GUI.color;
                
            
            #endregion
            
            #region Show Channel Time

            private bool bShowChannelTime
            {
                get
                {
                    return v_bShowChannelTime
                           && !v_bHideChannelTime;
                }
            }
            protected virtual bool v_bShowChannelTime => bIsContinuousAndChanneled;
            protected virtual bool v_bHideChannelTime => false;
            protected virtual UnityEngine.Color GetChannelTimeColor => GUI.color;
            
            #endregion
            
            #region Show Channeling Cost

            private bool bShowChannelingCost
            {
                get
                {
                    return v_bShowChannelingCost
                           && !v_bHideChannelingCost;
                }
            }
            protected virtual bool v_bShowChannelingCost => bIsContinuousAbility;
            protected virtual bool v_bHideChannelingCost => false;
            protected virtual UnityEngine.Color GetChannelingCostColor => GUI.color;
            
            #endregion

            #endregion
            
            #region VFX
            
            #region Show Vfx Charge On Self

            private bool bShowVfxChargeOnSelf => v_bShowVfxChargeOnSelf && !v_bHideVfxChargeOnSelf;
            protected virtual bool v_bShowVfxChargeOnSelf => bIsChargedAbility;
            protected virtual bool v_bHideVfxChargeOnSelf => false;
            protected virtual Color GetVfxChargeOnSelfColor => GUI.color;

            #endregion

            #region Show Activate VFX On Self

            [Sirenix.OdinInspector.IncludeMyAttributes]
            private class VfxActivateOnSelfAttribute : Attribute
            {
            }

            private bool bShowVfxActivateOnSelf => !v_bHideVfxActivateOnSelf;
            protected virtual bool v_bHideVfxActivateOnSelf => false;
            private bool bShowVfxPoweredActivateOnSelf
            {
                get
                {
                    return bShowVfxActivateOnSelf
                           && v_bShowVfxPoweredActivateOnSelf;
                }
            }
            protected virtual bool v_bShowVfxPoweredActivateOnSelf => bIsPowerChargedAbility;
            
            protected virtual Color GetVfxActivateOnSelfColor => GUI.color;

            #endregion

            #region Show Vfx Enter PowerLevel

            private bool bShowVfxEnterPowerLevel => v_bShowVfxEnterPowerLevel && !v_bHideVfxEnterPowerLevel;
            protected virtual bool v_bShowVfxEnterPowerLevel => bIsPowerChargedAbility;
            protected virtual bool v_bHideVfxEnterPowerLevel => false;
            protected virtual Color GetVfxEnterPowerLevelColor => GUI.color;

            #endregion
            
            #region Show Continuous VFX On Self

            private bool bShowContinuousSelf => v_bShowVfxContinuousOnSelf && !v_bHideVfxContinuousOnSelf;
            protected virtual bool v_bShowVfxContinuousOnSelf => bIsContinuousAbility;
            protected virtual bool v_bHideVfxContinuousOnSelf => false;
            protected virtual Color GetVfxContinuousOnSelfColor => GUI.color;

            #endregion
            
            #region Show Target VFX On Self

            private bool bShowVfxOnTarget => !v_bHideVfxOnTarget;
            protected virtual bool v_bHideVfxOnTarget => false;
            protected virtual Color GetVfxOnTargetColor => GUI.color;

            #endregion
            
            #endregion
            
            #region Ability Lines
            
            #region Charge Ability Line

            /// <summary>
            /// Ability line which is shown during the charge ability state.
            /// </summary>
            public AbilityLine ChargeAbilityLine
            {
                get => p_chargeAbilityLine;
                set => p_chargeAbilityLine = value;
            }
            private bool bShowChargeAbilityLine
            { 
                get
                {
                    return !v_bHideChargeAbilityLine 
                           && v_bShowChargeAbilityLine; 
                }
            }
            protected virtual bool v_bShowChargeAbilityLine => bIsChargedAbility;
            protected virtual bool v_bHideChargeAbilityLine => false;
            protected virtual Color GetChargeAbilityLineColor => GUI.color;

            #endregion
            
            #region Continuous Ability Line

            /// <summary>
            /// Ability line which is shown during the continuous ability state.
            /// </summary>
            public AbilityLine ContinuousAbilityLine
            {
                get => p_continuousAbilityLine; 
                set
                {
                    p_continuousAbilityLine = value;
                }
            }
            private bool bShowContinuousAbilityLine
            {
                get
                {
                    return !v_bHideContinuousAbilityLine
                           && v_bShowContinuousAbilityLine;
                }
            }
            protected virtual bool v_bShowContinuousAbilityLine => bIsContinuousAbility;
            protected virtual bool v_bHideContinuousAbilityLine => false;
            protected virtual Color GetContinuousAbilityLineColor => GUI.color;

            #endregion
            
            #endregion

            #region SFX

            #region Audio 3D Settings

            private bool bShowAudio3dSettings
            {
                get
                {
                    return !v_bHideAudio3dSettings;
                }
            }

            protected virtual bool v_bHideAudio3dSettings => false;
            protected virtual Color GetAudio3dSettingsColor => GUI.color;
            
            #endregion
            
            #region SfxChargeOnEnter

            private bool bShowSfxChargeOnEnter
            {
                get
                {
                    return v_bShowSfxChargeOnEnter
                           && !v_bDisableSfxChargeOnEnter;
                }
            }
            protected virtual bool v_bShowSfxChargeOnEnter => bIsChargedAbility;
            protected virtual bool v_bDisableSfxChargeOnEnter => false;
            protected virtual Color GetSfxChargeOnEnterColor => GUI.color;
            
            #endregion
            
            #region SfxChargeLoop
            
            private bool bShowSfxChargeLoop
            {
                get
                {
                    return v_bShowSfxChargeLoop
                           && !v_bHideSfxChargeLoop;
                }
            }
            protected virtual bool v_bShowSfxChargeLoop => bIsChargedAbility;
            protected virtual bool v_bHideSfxChargeLoop => false;
            protected virtual Color GetSfxChargeLoopColor => GUI.color;
            
            #endregion
            
            #region Increase Charge Loop Pitch

            private bool bShowIncreaseChargeLoopPitch
            {
                get
                {
                    return v_bShowIncreaseChargeLoopPitch
                           && !v_bHideIncreaseChargeLoopPitch;
                }
            }
            protected virtual bool v_bShowIncreaseChargeLoopPitch => bIsChargedAbility;
            protected virtual bool v_bHideIncreaseChargeLoopPitch => false;
            protected virtual Color GetIncreaseChargeLoopPitchColor => GUI.color;

            private bool bShowMaxChargePitch
            {
                get
                {
                    return m_bIncreaseChargeLoopPitch
                           && !v_bHideMaxChargePitch;
                }
            }
            protected virtual bool v_bShowMaxChargePitch => m_bIncreaseChargeLoopPitch;
            protected virtual bool v_bHideMaxChargePitch => false;
            protected virtual Color GetIncreaseMaxChargePitchPitchColor => GUI.color;

            #endregion
            
            #region Sfx Activate OneShot

            private bool bShowSfxActivateOneShot
            {
                get
                {
                    return !v_bHideSfxActivateOneShot;
                }
            }

            public virtual bool v_bHideSfxActivateOneShot => false;
            protected virtual Color GetSfxActivateOneShotColor => GUI.color;

            private bool bShowSfxPowerChargedActivateOneShot
            {
                get
                {
                    return bShowSfxActivateOneShot
                           && v_bShowSfxPowerChargedActivateOneShot;
                }
            }
            public virtual bool v_bShowSfxPowerChargedActivateOneShot => bIsPowerChargedAbility;

            #endregion
            
            #region Sfx Enter PowerLevel

            private bool bShowSfxEnterPowerLevel
            {
                get
                {
                    return v_bShowSfxEnterPowerLevel
                           && !v_bHideSfxEnterPowerLevel;
                }
            }
            protected virtual bool v_bShowSfxEnterPowerLevel => bIsPowerChargedAbility;
            protected virtual bool v_bHideSfxEnterPowerLevel => false;
            protected virtual Color GetSfxEnterPowerLevelColor => GUI.color;
            
            #endregion
            
            #region Sfx Continuous Loop

            private bool bShowSfxContinuousLoop
            {
                get
                {
                    return v_bShowSfxContinuousLoop
                           && !v_bHideSfxContinuousLoop;
                }
            }
            protected virtual bool v_bShowSfxContinuousLoop => bIsContinuousAbility;
            protected virtual bool v_bHideSfxContinuousLoop => false;
            protected virtual Color GetSfxContinuousLoopColor => GUI.color;
            
            #endregion
            
            #region Sfx On End OneShot

            private bool bShowSfxOnEndOneShot => v_bShowSfxOnEndOneShot;
            protected virtual bool v_bShowSfxOnEndOneShot => true;
            protected virtual Color GetSfxOnEndOneShotColor => GUI.color;
            
            #endregion
            
            #endregion

            #region Activation Type Helper Checks
            
            /// <summary>
            /// Returns true, if this is a charged, continuous ability
            /// </summary>
            private bool bIsContinuousAndChanneled => 
                ( m_eActivationType == ActivationType.ChargedContinuous && m_bIsChanneled) 
                || (m_eActivationType == ActivationType.InstantContinuous && m_bIsChanneled);
            
            /// <summary>
            /// Returns true, if activation type is 'charged', 'charged continuous' or 'powercharged'
            /// </summary>
            public bool bIsChargedAbility => 
                m_eActivationType == ActivationType.ChargedActivation
                || m_eActivationType == ActivationType.ChargedContinuous
                || m_eActivationType == ActivationType.Powercharged;
            
            
            /// <summary>
            /// Returns true, if activation type is 'instant activation' or 'instant continuous'
            /// </summary>
            public bool bIsInstantAbility =>
                m_eActivationType == ActivationType.InstantActivation
                || m_eActivationType == ActivationType.InstantContinuous;
            
            
            /// <summary>
            /// Returns true, if activation type is 'charged continuous' or 'instant continuous'
            /// </summary>
            public bool bIsContinuousAbility => 
                m_eActivationType == ActivationType.ChargedContinuous
                || m_eActivationType == ActivationType.InstantContinuous;
            
            
            /// <summary>
            /// Returns true, if activation type is 'powercharged' and an ability can be charged up to three levels.
            /// </summary>
            public bool bIsPowerChargedAbility => 
                m_eActivationType == ActivationType.Powercharged;

            protected virtual bool bHasChargeTime => 
                (m_eActivationType == ActivationType.ChargedActivation || 
                 m_eActivationType == ActivationType.ChargedContinuous || 
                 m_eActivationType == ActivationType.Powercharged) && m_fChargeTime > 0;
            protected virtual bool bHasMediumChargeTime => m_eActivationType == ActivationType.Powercharged && m_fMediumChargeTime > 0;
            protected virtual bool bHasMaxChargeTime => m_eActivationType == ActivationType.Powercharged && m_fMaxChargeTime > 0;
            #endregion

            [SerializeField] public ActivationType m_eActivationType = ActivationType.ChargedActivation;
            
            public bool m_bCustomTickRate;

            /// <summary>
            /// Link to Wiki: From 'Twitch to Jump' to 'Nimble Fingers'
            /// </summary>
            public float m_fTickRate;

            /// <summary>
            /// Link to Wiki: From 'Instant-Effect' to 'Full Recovery'
            /// </summary>
            [Min(0)]
            public float m_fChargeTime;
            
            /// <summary>
            /// Link to Wiki: From 'Innate Power' to 'Nimble Fingers'
            /// See 'Powercharges' for more details.
            /// </summary>
            [Min(0)]
            public float m_fMediumChargeTime;
            
            /// <summary>
            /// Link to Wiki: None of the above!
            /// See 'Powercharges' for more details.
            /// </summary>
            [Min(0)]
            public float m_fMaxChargeTime;

            /// <summary>
            /// Time after activation/interruption during that no other abilities can be used.
            /// </summary>
            [Tooltip("Time after activation/interruption during that no other abilities can be used.")]
            [Min(0)]
            public float m_fRecoveryTime;

            [HideInInspector]
            [Tooltip("Does not work with aimed abilities!")]
            public bool m_bHoldToCast;

            [Tooltip("(Animator Only) Simulates a given Powercharge Level for Animation purposes.")]
            public bool m_bSimulatePowerchargeLevel;
            
            /// <summary>
            /// (Animator Only) Simulates a given Powercharge Level for Animation purposes.
            /// </summary>
            [Tooltip("The simulated Powercharge Level in Animator.")]
            [Min(0)]
            public int m_iSimulatedPowerchargeLevel;
            
            /// <summary>
            /// Link to Wiki: 'Twitch to Jump'
            /// See 'Powercharges' for more details.
            /// </summary>
            [Tooltip("Resource Cost upon first activation.")]
            [Min(0)]
            public int m_iActivationCost;
            
            /// <summary>
            /// Link to Wiki: 'Twitch to Jump'
            /// See 'Powercharges' for more details.
            /// </summary>
            [Tooltip("Resource Cost upon reaching the medium powerlevel.")]
            [Min(0)]
            public int m_iMediumActivationCost;
            
            /// <summary>
            /// Link to Wiki: 'Maximum Blast' 
            /// See 'Powercharges' for more details.
            /// </summary>
            [Tooltip("Resource Cost upon reaching the maximum powerlevel.")]
            [Min(0)]
            public int m_iMaxActivationCost;

            /// <summary>
            /// Link to Wiki: From 'Twitch to Jump' to 'Nimble Fingers'
            /// </summary>
            [Tooltip("If true, when there is no target the look direction can be changed via Movement Input in addition to Look Direction Input.")]
            public bool m_bUnlockLookDirection = true;

            /// <summary>
            /// Link to Wiki: None of the above!
            /// </summary>
            [Range(-3, 3)] public float m_fMaxChargePitch = 1f;

            /// <summary>
            /// Link to Wiki: From 'Twitch to Jump' to 'Nimble Fingers'
            /// </summary>
            public bool m_bShowChargeBar = true;
            
            /// <summary>
            /// Link to Wiki: From 'Twitch to Jump' to 'Nimble Fingers'
            /// </summary>
            [Tooltip("AI Agents only: If true, Agent's Body will not rotate towards its Look At Target while casting.")]
            public bool m_bDisableAgentBodyLookAtRotation;
            
            /// <summary>
            /// Link to Wiki: From 'Twitch to Jump' to 'Nimble Fingers'
            /// </summary>
            [Tooltip("AI Agents only: If true, Agent's Head Look At will target Ability Area instead of Cursor while casting.")]
            public bool m_bAgentLookAtArea;
            
            /// <summary>
            /// Link to Wiki: From 'Twitch to Jump' to 'Nimble Fingers'
            /// </summary>
            public bool m_bIsChanneled;
            
            /// <summary>
            /// Link to Wiki: From 'Twitch to Jump' to 'Nimble Fingers'
            /// </summary>
            public float m_fChannelTime;
            
            /// <summary>
            /// Resource Cost while upholding continuous ability.
            /// Left over Resource Cost is determined by 'Effects On Consume' In Effect Groups.
            /// Link to Wiki: From 'Twitch to Jump' to 'Nimble Fingers'
            /// </summary>
            [Tooltip("Resource Cost while upholding continuous ability.")]
            public int m_iChannelingCost;

            [FormerlySerializedAs("m_vfxCharge")]
            public AutoRecycleParticleSystem m_vfxChargeOnSelf;

            [VfxActivateOnSelf]
            [FormerlySerializedAs("m_vfxActivate")]
            public AutoRecycleParticleSystem m_vfxActivateOnSelf;
            
            [VfxActivateOnSelf]
            public AutoRecycleParticleSystem m_vfxMediumActivateOnSelf;
            
            [VfxActivateOnSelf]
            public AutoRecycleParticleSystem m_vfxMaxActivateOnSelf;

            public AutoRecycleParticleSystem m_vfxEnterMinPowerLevel;
            public AutoRecycleParticleSystem m_vfxEnterMediumPowerLevel;
            public AutoRecycleParticleSystem m_vfxEnterMaxPowerLevel;

            [FormerlySerializedAs("m_vfxContinuous")]
            public AutoRecycleParticleSystem m_vfxContinuousOnSelf;

            [FormerlySerializedAs("m_vfxOnCursor")]
            public AutoRecycleParticleSystem m_vfxOnTarget;
            
            /// <summary>
            /// Link to Wiki: From To 'Nimble Fingers'
            /// See 'Bugs' on how this does not work right now and always requires a custom Model Show Prefab.
            /// </summary>
            [SerializeField]
            [Tooltip("Ability line which is shown during the charge ability state.")]
            private AbilityLine p_chargeAbilityLine;
            
            /// <summary>
            /// Link to Wiki: From To 'Nimble Fingers'
            /// See 'Bugs' on how this does not work right now and always requires a custom Model Show Prefab.
            /// </summary>
            [SerializeField]
            [Tooltip("Ability line which is shown during the continuous ability state.")]
            private AbilityLine p_continuousAbilityLine;

            /// <summary>
            /// Link to Wiki: From To 'Sonic Booster'
            /// </summary>
            [SerializeField]
            [FormerlySerializedAs("m_audio3DSettings")]
            public Audio3DSettings m_audio3dSettings;

            /// <summary>
            /// Link to Wiki: From To 'Sonic Booster'
            /// </summary>
            [Tooltip("Played as OneShot when Charge State is entered.")]
            public AudioClipData m_sfxChargeOnEnter;
            
            /// <summary>
            /// Link to Wiki: From To 'Sonic Booster'
            /// </summary>
            [Tooltip("Played as Loop while Charge State is active.")]
            [FormerlySerializedAs("m_sfxCharge")]
            public AudioClipData m_sfxChargeLoop;
            
            /// <summary>
            /// Link to Wiki: From To 'Sonic Booster'
            /// </summary>
            [Tooltip("If true, increases Pitch of Charge Loop Sfx over Charge Duration until Max Charge Pitch is reached.")]
            public bool m_bIncreaseChargeLoopPitch;
            
            /// <summary>
            /// Link to Wiki: From To 'Sonic Booster'
            /// </summary>
            [Tooltip("Played as OneShot when Activation/Continuous State is entered.")]
            [FormerlySerializedAs("m_sfxActivate")]
            public AudioClipData m_sfxActivateOneShot;
            
            /// <summary>
            /// Link to Wiki: From To 'Sonic Booster'
            /// </summary>
            [Tooltip("Played as OneShot when Activation/Continuous State is entered with Medium Powerlevel.")]
            public AudioClipData m_sfxMediumActivateOneShot;
            
            /// <summary>
            /// Link to Wiki: From To 'Sonic Booster'
            /// </summary>
            [Tooltip("Played as OneShot when Activation/Continuous State is entered with Maximum Powerlevel.")]
            public AudioClipData m_sfxMaxActivateOneShot;
            
            [Tooltip("Played as OneShot when Minimum Powerlevel is reached.")] 
            public AudioClipData m_sfxEnterMinPowerLevel;
            [Tooltip("Played as OneShot when Medium Powerlevel is reached.")] 
            public AudioClipData m_sfxEnterMediumPowerLevel;
            [Tooltip("Played as OneShot when Maximum Powerlevel is reached.")] 
            public AudioClipData m_sfxEnterMaxPowerLevel;
            
            /// <summary>
            /// Link to Wiki: From To 'Sonic Booster'
            /// </summary>
            [Tooltip("Played as Loop while Continuous State is active.")]
            [FormerlySerializedAs("m_sfxContinuous")]
            public AudioClipData m_sfxContinuousLoop;
            
            /// <summary>
            /// Link to Wiki: From To 'Sonic Booster'
            /// </summary>
            [Tooltip("Played as OneShot when OnExit State of Continuous or SingleActivation state is entered.")]
            public AudioClipData m_sfxOnEndOneShot;
            
            private bool m_bTypeIsEnchantment;

            public AbilityActivationData ShallowCopy()
            {
	            return (AbilityActivationData)MemberwiseClone();
            }
        }
        
        #region TargetingData
        
        [Serializable]
        public class AbilityTargetingData
        {
            [Sirenix.OdinInspector.IncludeMyAttributes]
            private class TrajectoryDataAttribute : Attribute
            {
            }

            #region Show Variables
            
            #region Show Targeting Type

            public virtual bool bDisableTargetingType => false;
            protected virtual Color GetTargetingTypeColor => GUI.color;

            #endregion
            
            #region Show Aim Range

            public virtual bool bShowMaxAimRange => m_eTargetingType == TargetingType.Aimed;
            protected virtual Color GetMaxAimRangeColor => GUI.color;
            
            #endregion
            
            #region Show Room Parameter

            public virtual bool bShowRoomParameter => bRoomIsTarget;
            
            #endregion
            
            #region Show Override Origin

            private bool bShowUseAbilityTargetAsOrigin => bShowRoomParameter
                && !bDisableUseAbilityTargetAsOrigin;
            public virtual bool bDisableUseAbilityTargetAsOrigin => false;
            protected virtual Color GetUseAbilityTargetAsOriginColor => GUI.color;
            
            #endregion

            #region Show Graph Type

            private bool bShowGraphType => bShowRoomParameter
                && !bDisableGraphType;
            public virtual bool bDisableGraphType => false;
            protected virtual Color GetGraphTypeTypeColor => GUI.color;
            
            #endregion
            
            #region Show Room Range

            private bool bShowRoomRange => bShowRoomParameter
                && !bDisableRoomRange;
            public virtual bool bDisableRoomRange => false;
            protected virtual Color GetRoomRangeColor => GUI.color;
            
            #endregion
            
            #region Show Randomize Continously

            private bool bShowRandomize => bShowRoomParameter
                && !bDisableRandomizeContinuously;
            public virtual bool bDisableRandomizeContinuously => false;
            protected virtual Color GetRandomizeContinuouslyColor => GUI.color;
            
            #endregion
            
            #region Show Search Unwalkable Nodes

            private bool bShowConsiderUnwalkableNodes => bShowRoomParameter
                && !bHideConsiderUnwalkableNodes;
            public virtual bool bHideConsiderUnwalkableNodes => false;
            protected virtual Color GetConsiderUnwalkableNodesColor => GUI.color;
            
            #endregion

            #region Show Requires Path

            private bool bShowRequiresPath => bShowRoomParameter
                && !bHideRequiresPath;
            public virtual bool bHideRequiresPath => false;
            protected virtual Color GetRequiresPathColor => GUI.color;
            
            #endregion

            #region Show Travel Type

            public virtual bool bDisableTravelType => false;
            protected virtual Color GetTravelTypeColor => GUI.color;
           
            #endregion
            
            #region Show Area On Target Center

            private bool bShowAreaOnTargetCenter => v_bShowAreaOnTargetCenter && !bDisableAreaOnTargetCenter;
            public virtual bool v_bShowAreaOnTargetCenter => bIsTargetedOrSelf;
            public virtual bool bDisableAreaOnTargetCenter => false;
            protected virtual Color GetAreaOnTargetColor => GUI.color;
            
            #endregion
            
            #region Show Ignore Airborne Position Offset

            protected virtual bool bShowIgnoreAirbornePosOffset => m_eTargetingType == TargetingType.Self;

            protected virtual bool bDisableIgnoreAirbornePosOffset => false;

            protected virtual Color GetAirbornePosOffsetColor => GUI.color;

            #endregion
            
            #region Show Projectile Data

            private bool bShowProjectileData => v_bShowProjectileData
                                                && !bHideProjectileData;
            protected virtual bool v_bShowProjectileData => bIsProjectile;
            protected virtual bool bHideProjectileData => false;

            private bool bShowPoweredProjectileData => v_bShowPoweredProjectileData
                                                && !bHideProjectileData;
            protected virtual bool v_bShowPoweredProjectileData => bIsProjectileAndPowercharged;
            protected virtual Color GetProjectileColor => GUI.color;
            
            #endregion
            
            #region Show Trajectory Datgat

            private bool bShowTrajectoryData => v_bShowTrajectoryData
                                                && !v_bHideTrajectoryData;
            protected virtual bool v_bShowTrajectoryData => bIsTrajectory;
            protected virtual bool v_bHideTrajectoryData => false;
            private bool bShowPoweredTrajectoryData => v_bShowPoweredTrajectoryData
                                                && !v_bHideTrajectoryData;
            protected virtual bool v_bShowPoweredTrajectoryData => bIsTrajectoryAndPowercharged;

            protected virtual Color GetTrajectoryColor => GUI.color;
            
            #endregion

            #region Show Affected Dispositions

            protected virtual bool v_bHideAffectedDispositions => false;
            protected virtual Color GetAffectedDispositionsColor => GUI.color;

            #endregion
            
            #region  Show Dont Check Dispositions Continuously

            protected virtual bool bHideDontCheckDispositionsContinuously => false;
            protected virtual Color GetDontCheckDispositionsContinuouslyColor => GUI.color;
            
            #endregion
            
            #region Show Target Lock State While Casting

            protected virtual bool v_bHideTargetLockModeWhileCasting => false;
            protected virtual Color GetTargetLockModeColor => GUI.color;
            public bool bTargetLockModeIsHardLock => 
                m_eTargetLockModeWhileCasting == PlayerTargetingData.TargetingState.HardLock;

            #endregion
            
            #region Show Target Switch Block

            private bool bShowBlockTargetSwitch => v_bShowBlockTargetSwitch
                                                   && !v_bHideBlockTargetSwitch;

            protected virtual bool v_bShowBlockTargetSwitch => bTargetLockModeIsHardLock;
            protected virtual bool v_bHideBlockTargetSwitch => false;

            protected virtual Color GetBlockTargetSwitchColor => GUI.color;
            
            #endregion
            
            #region Show Dont Affect Owner

            protected virtual bool bHideDontAffectOwner => false;
            protected virtual Color GetDontAffectOwnerColor => GUI.color;
            
            #endregion
            
            #region Show Affect Closest Only

            protected virtual bool bHideAffectClosestOnly => false;
            protected virtual Color GetAffectClosestOnlyColor => GUI.color;
            private void OnAffectClosestOnlyChanged()
            {
	            if (!m_bAffectClosestOnly)
	            {
		            m_bKeepFirstTarget = false;
	            }
            }
            
            private bool bDisableKeepFirstTarget => v_bDisableKeepFirstTarget || bDisableByArcheType;
            protected virtual bool v_bShowKeepFirstTarget => true;
            protected virtual bool v_bDisableKeepFirstTarget => !m_bAffectClosestOnly;
            protected virtual Color GetKeepFirstTargetColor => GUI.color;
            
            #endregion
            
            #endregion
            
            #region Helper checks
            
            public bool bInstantTravelTime => m_eTravelType == TravelType.Instant;
            public bool bIsProjectile => m_eTravelType == TravelType.Missile;
            private bool bHasProjectileData => m_projectileData != null;
            public bool bIsTrajectory => m_eTravelType == TravelType.Trajectory;
            private bool bHasTrajectoryData => m_trajectoryData != null;
            private bool bIsTargetedOrSelf => m_eTargetingType is TargetingType.Self or TargetingType.Target;
            public bool bRoomIsTarget => m_eTargetingType == TargetingType.Room;
            public bool bIsAimed => m_eTargetingType == TargetingType.Aimed;
            private bool bIsPowercharged => m_eActivationType == ActivationType.Powercharged;
            private bool bIsProjectileAndPowercharged => bIsProjectile && bIsPowercharged;
            private bool bIsTrajectoryAndPowercharged => bIsTrajectory && bIsPowercharged;

            protected bool bDisableByArcheType => m_bTypeIsChanneled || m_bTypeIsEnchantment;
            #endregion

            #region Targeting
            
            public TargetingType m_eTargetingType = TargetingType.Target;
            
            /// <summary>
            /// Max targeting ranges for targeted or ground spells, when overriding the max range in code consider using the property
            /// instead of the reference as that will ensure the Ability Arguments are applied properly
            /// </summary>
            [SerializeField]
            public bool m_bHasMaxRange;
            
            /// <summary>
            /// Max targeting ranges for targeted or ground spells, when overriding the max range in code consider using the property<br/>
            /// instead of the reference as that will ensure the Ability Arguments are applied properly<br/>
            /// When overriding the max range in code make sure to have the reference as a non-public variable or use the 'modifyable' reference from the properties or the Ability Command itself
            /// </summary>
            [SerializeField]
            public float m_fMaxRange = 6f;
            public float m_fMaxAimRange = 15f;
            
            /// <summary>
            /// If true, the ability target will be used as origin for the range. If there is no ability target, it will choose a point around the owner.
            /// </summary>
            [Tooltip("If true, the ability target will be used as origin for the range. If there is no ability target, it will choose a point around the owner.")]
            public bool m_bUseAbilityTargetAsOrigin;
            
            /// <summary>
            /// Defines the graph on which a random point is searched
            /// </summary>
            [Tooltip("Defines the graph on which a random point is searched")]
            public GraphType m_validGraphType;
            
            /// <summary>
            /// Indicated the range in which the random point in the room will be found.<br/>
            /// X: Min Range, Y: Max Range
            /// </summary>
            [Tooltip("Indicated the range in which the random point in the room will be found.")]
            public Vector2 m_v2Range;
            
            /// <summary>
            /// If true, the random point will be updated continuously.
            /// Has no effect if the ability is not continuous.
            /// </summary>
            [Tooltip("If true, the random point will be updated continuously. Has no effect if the ability is not continuous.")]
            public bool m_bRandomizeContinuously;
            
            /// <summary>
            /// If true, also considers unwalkable nodes when searching for a node.
            /// </summary>
            [Tooltip("If true, also considers unwalkable nodes when searching for a node.")]
            public bool m_bConsiderUnwalkableNodes;
            
            /// <summary>
            /// Checks if a path is possible to the found node
            /// </summary>
            [Tooltip("Checks if a path is possible to the found node")]
            public bool m_bRequiresPath;
            
            public TravelType m_eTravelType;
            [Tooltip("If true, the Ability Area will disregard if the targeted entity is airborne and will spawn the area on the ground")]
            public bool m_bIgnoreAirbornePosOffset;
            
            [SerializeField]
            public ProjectileData m_projectileData;

            [SerializeField] 
            public ProjectileData m_mediumProjectileData;

            [SerializeField] 
            public ProjectileData m_maxProjectileData;
            
            [TrajectoryData]
            public TrajectoryData m_trajectoryData;

            [TrajectoryData]
            public TrajectoryData m_mediumTrajectoryData;

            [TrajectoryData]
            public TrajectoryData m_maxTrajectoryData;

            [FormerlySerializedAs("m_eTargetableDispositionPreset")]
            public EntityDataEnums.DispositionPreset m_eAffectedDispositions;
            
            /// <summary>
            /// If true, abilityAreaCollision will not check the disposition anymore.
            /// Therefore only the 'entrance' disposition is relevant. 
            /// </summary>
            [Tooltip("If true, abilityAreaCollision will not check the disposition anymore. Therefore only the 'entrance' disposition is relevant. ")]
            public bool m_bDontCheckDispositionsContinuously;
            
            [FormerlySerializedAs("m_bInterruptOnTargetLoss")]
            public bool m_bBlockTargetSwitchWhileCasting;
            public bool m_bDontAffectOwner;
            public bool m_bAffectClosestOnly;

            /// <summary>
            /// If true, the first target will be used until it leaves the area.
            /// </summary>
            [Tooltip("If true, the first target will be used until it leaves the area.")]
            public bool m_bKeepFirstTarget;
            protected bool m_bTypeIsEnchantment;
            protected bool m_bTypeIsChanneled;

            [SerializeField]
            [HideInInspector]
            private ActivationType m_eActivationType;
            
            /// <summary>
            /// If true, the Ability Area will be spawned on the target's center anchor instead of on the ground.
            /// </summary>
            [Tooltip("If true, the Ability Area will be spawned on the target's center anchor instead of on the ground.")]
            public bool m_bAreaOnTargetCenter = true;
            
            public PlayerTargetingData.TargetingState m_eTargetLockModeWhileCasting = PlayerTargetingData.TargetingState.HiddenSoftLock;
            #endregion
            
            public AbilityTargetingData ShallowCopy()
            {
	            return (AbilityTargetingData)MemberwiseClone();
            }
        }
        #endregion

        #region MovementData

        [Serializable]
        public class AbilityMovementData
        {
            #region Show Variables

            #region Show Aiming Move Speed Modifier

            private bool bShowAimingMoveSpeedModifier => !v_bHideAimingMoveSpeedModifier;
            protected virtual bool v_bHideAimingMoveSpeedModifier => false;

            private bool bShowCustomAimingMoveSpeedModifier =>
                v_bShowCustomAimingMoveSpeedModifier && !v_bHideCustomAimingMoveSpeedModifier;
            protected virtual bool v_bShowCustomAimingMoveSpeedModifier =>
                m_eAimingMoveSpeedModifier == EntityCharacterController.MovementModifier.Custom;
            protected virtual bool v_bHideCustomAimingMoveSpeedModifier => false;
            protected virtual Color GetAimingMoveSpeedColor => GUI.color;
            
            #endregion
            
            #region Show Charge Move Speed Modifier

            private bool bShowChargeMoveSpeedModifier => !v_bHideChargeMoveSpeedModifier;
            protected virtual bool v_bHideChargeMoveSpeedModifier => false;

            private bool bShowCustomChargeMoveSpeedModifier =>
                v_bShowCustomChargeMoveSpeedModifier && !v_bHideCustomChargeMoveSpeedModifier;
            protected virtual bool v_bShowCustomChargeMoveSpeedModifier =>
                m_eChargeMoveSpeedModifier == EntityCharacterController.MovementModifier.Custom;
            protected virtual bool v_bHideCustomChargeMoveSpeedModifier => false;
            protected virtual Color GetChargeMoveSpeedColor => GUI.color;
            
            #endregion
            
            #region Show Continuous Move Speed Modifier

            private bool bShowContinuousMoveSpeedModifier => !v_bHideContinuousMoveSpeedModifier;
            protected virtual bool v_bHideContinuousMoveSpeedModifier => false;

            private bool bShowCustomContinuousMoveSpeedModifier =>
                v_bShowCustomContinuousMoveSpeedModifier && !bHideCustomContinuousMoveSpeedModifier;
            protected virtual bool v_bShowCustomContinuousMoveSpeedModifier =>
                m_eContinuousMoveSpeedModifier == EntityCharacterController.MovementModifier.Custom;
            protected virtual bool bHideCustomContinuousMoveSpeedModifier => false;
            protected virtual Color GetContinuousMoveSpeedColor => GUI.color;
            
            #endregion
            
            #region Show Recovery Move Speed Modifier

            private bool bShowRecoveryMoveSpeedModifier => !v_bHideRecoveryMoveSpeedModifier;
            protected virtual bool v_bHideRecoveryMoveSpeedModifier => false;

            private bool bShowCustomRecoveryMoveSpeedModifier =>
                v_bShowCustomRecoveryMoveSpeedModifier && !v_bHideCustomRecoveryMoveSpeedModifier;
            protected virtual bool v_bShowCustomRecoveryMoveSpeedModifier =>
                m_eRecoveryMoveSpeedModifier == EntityCharacterController.MovementModifier.Custom;
            protected virtual bool v_bHideCustomRecoveryMoveSpeedModifier => false;
            protected virtual Color GetRecoveryMoveSpeedColor => GUI.color;
            
            #endregion
            
            #endregion

            #region Aiming Move Speed Modifier
            public EntityCharacterController.MovementModifier m_eAimingMoveSpeedModifier;
            [Min(0)]
            public float m_fCustomAimingMoveSpeed;
            #endregion
            
            #region Charge Move Speed Modifier
            public EntityCharacterController.MovementModifier m_eChargeMoveSpeedModifier;
            [Min(0)]
            public float m_fCustomChargeMoveSpeed;
            #endregion
            
            #region Continuous Move Speed Modifier
            public EntityCharacterController.MovementModifier m_eContinuousMoveSpeedModifier;
            [Min(0)]
            public float m_fCustomContinuousMoveSpeed;
            #endregion
            
            #region Recovery Move Speed Modifier
            public EntityCharacterController.MovementModifier m_eRecoveryMoveSpeedModifier;
            [Min(0)]
            public float m_fCustomRecoveryMoveSpeed;
            #endregion

            [SerializeField]
            [Tooltip("Ignores the 'Stationary Casting' setting in the Game Settings and always uses Ability Movement Modifiers instead.")]
            private bool m_bIgnoreStationaryCastingSetting;

            internal bool bIgnoreStationaryCastingSetting => m_bIgnoreStationaryCastingSetting;

            public AbilityMovementData()
            {
                    
            }

            public AbilityMovementData(AbilityMovementData _copy)
            {
                m_eChargeMoveSpeedModifier = _copy.m_eChargeMoveSpeedModifier;
                m_fCustomChargeMoveSpeed = _copy.m_fCustomChargeMoveSpeed;
                m_eAimingMoveSpeedModifier = _copy.m_eAimingMoveSpeedModifier;
                m_fCustomAimingMoveSpeed = _copy.m_fCustomAimingMoveSpeed;
                m_eContinuousMoveSpeedModifier = _copy.m_eContinuousMoveSpeedModifier;
                m_fCustomContinuousMoveSpeed = _copy.m_fCustomContinuousMoveSpeed;
                m_eRecoveryMoveSpeedModifier = _copy.m_eRecoveryMoveSpeedModifier;
                m_fCustomRecoveryMoveSpeed = _copy.m_fCustomRecoveryMoveSpeed;
                m_bIgnoreStationaryCastingSetting = _copy.m_bIgnoreStationaryCastingSetting;
            }
        }

        #endregion
        
        #endregion

        #region UIDisplayData
        
        public Sprite Icon => m_uiDisplayDataSO?.Icon;
        
        public UIDisplayDataContainer_SO UIDisplayDataSO => m_uiDisplayDataSO;
        
        public static Color ModifiedColor => Color.green;
        
        public static Color UnmodifiedColor => GUI.color;
        
        #endregion

        #region Private Variables
        
        #region Ordinary Ability

        /// <summary>
        /// Name of this ability as displayed e.g. in the player's ability list.
        /// Link to Wiki: From 'Twitch to Jump' to 'Nimble Fingers'
        /// </summary>
        [SerializeField]
        private string m_strName;
        
        /// <summary>
        /// Descriprion of this ability as displayed e.g. in the player's ability list.
        /// Link to Wiki: From 'Twitch to Jump' to 'Nimble Fingers'
        /// </summary>
        [SerializeField]
        [TextArea]
        private string m_strDescription;

     
        /// <summary>
        /// DisplayDataSO such as Icon, Display Name and Description which will be displayed in UI
        /// </summary>
        [SerializeField] 
        private UIDisplayDataContainer_SO m_uiDisplayDataSO;
        
        /// <summary>
        /// If true, this Ability is included in Stat Tracking e.g. when checking how many different Abilities were used to defeat an Enemy.
        /// </summary>
        [Tooltip("If true, this Ability is included in Stat Tracking e.g. when checking how many different Abilities were used to defeat an Enemy.")]
        [SerializeField] 
        [FormerlySerializedAs("m_bIsPlayerAbility")]
        private bool m_bIncludeInPlayerSpellStatTracking;
        
        [SerializeField]
        private AbilityType m_eAbilityType;
        
        /// <summary>
        /// Link to Wiki: From 'Innate Power' to 'Nimble Fingers'
        /// </summary>
        [SerializeField] 
        private AbilityArcheType m_eAbilityArcheType;
        
        /// <summary>
        /// If true, the ability will not be interrupted when the casting entity is incapacitated, out of resource, target loss occurs, receives damage or by any special effect. Manual interrupts and defeat/destroy interrupts will still work.
        /// </summary>
        [SerializeField] 
        [Tooltip("If true, the ability will not be interrupted when the casting entity is incapacitated, out of resource, target loss occurs, receives damage or by any special effect." +
                 "Manual interrupts and defeat/destroy interrupts will still work.")]
        private bool m_bNotInterruptable;
        
        /// <summary>
        /// Link to Wiki: From To 'Nimble Fingers'
        /// We'd probably require a custom arm animation. The same way Weapons are animated.
        /// </summary>
        [SerializeField]
        private EntityTag[] m_arAbilityTags;

        [SerializeField]
        private AnimatorOverrideController m_overrideAnimations;

        /// <summary>
        /// An Entity Visual can have an additional Animator referenced that will receive all Parameter Changes.
        /// This is used for overriding its Animations.
        /// </summary>
        [Tooltip("An Entity Visual can have an additional Animator referenced that will receive all Parameter Changes. This is used for overriding its Animations.")]
        [SerializeField]
        private AnimatorOverrideController m_copyParamsOverrideAnimations;

        /// <summary>
        /// If checked, Animation Rigging will be disabled while using this Ability.
        /// </summary>
        [Tooltip("If checked, Animation Rigging will be disabled while using this Ability.")]
        [SerializeField] 
        private bool m_bDisableAnimationRigging;
        
        [Tooltip("If checked, when entering Recovery, Animator will transition from" +
                 " non-masked to masked Recovery State. " +
                 "This is important for Spells such as Bombard: Stationary Casting" +
                 " that overrides Leg Animation but non-stationary Recovery that needs to animate Legs.")]
        [SerializeField]
        private bool m_bUseMaskedRecoveryTransition;

        /// <summary>
        /// Only supported for charged right now. If true, activates anim. parameters during the cast.
        /// ActivationType is always used as the timing, i.e. charged instant casts activate the param during charge, etc.
        /// </summary>
        [Tooltip("Only supported for charged right now. If true, activates anim. parameters during the cast. ActivationType is always used as the timing, i.e. charged instant casts activate the param during charge, etc.")]
        [SerializeField]
        private bool m_bActivateAnimatorBoolParameterDuringCast;

        [SerializeField]
        private string[] m_arAnimatorBoolParameterDuringCast;

        [FormerlySerializedAs("m_eAbilityTier")]
        [SerializeField] 
        private EntityDataEnums.Tier m_eAbilityDefaultTier;
        [SerializeField] 
        [Tooltip("If true, the ability will copy the ability user's tier.")]
        private bool m_bCopyUserTier;

        [SerializeField]
        private GameplayStat_SO m_defeatEnemyStatSO;

        [SerializeField]
        private GameplayStat_SO m_spellUsedInDungeonStatSO;

        [SerializeField]
        private AbilityTargetingData m_targetingData;

        [SerializeField]
        private AbilityActivationData m_activationData;

        [SerializeField] 
        private AbilityMovementData m_movementData;

        /// <summary>
        /// The Ability Area Reference is equal to Ability Area Data.
        /// Ability Area Data determines the spawned Ability Area component.
        /// Link to Wiki: From 'Innate Power' to 'Nimble Fingers'
        /// </summary>
        [SerializeField]
        private AbilityAreaReference m_areaData;
        
        /// <summary>
        /// The Ability Area Reference is equal to Ability Area Data.
        /// Ability Area Data determines the spawned Ability Area component.
        /// Link to Wiki: None of the above?
        /// See 'Powercharges' for more details.
        /// </summary>
        [SerializeField]
        private AbilityAreaReference m_mediumAreaData;
        
        /// <summary>
        /// The Ability Area Reference is equal to Ability Area Data.
        /// Ability Area Data determines the spawned Ability Area component.
        /// Link to Wiki: None of the above?
        /// See 'Powercharges' for more details.
        /// </summary>
        [SerializeField]
        private AbilityAreaReference m_maxAreaData;

        public AbilityAreaData AreaData => m_areaData;
        public AbilityAreaData MediumAreaData => m_mediumAreaData;
        public AbilityAreaData MaxAreaData => m_maxAreaData;
        
        /// <summary>
        /// Ability Effect Group assigns effects to particular entities in the area.
        /// Depending on the dispositions, for example only enemies can be affected.
        /// Or the caster only.
        /// Link to Wiki: From 'Twitch to Jump' or From 'Innate Power' to 'Nimble Fingers' for Utility Ability's effect groups.
        /// </summary>
        [SerializeField] 
        private List<AbilityEffectGroupData> m_liAbilityEffectGroups;
        
        /// <summary>
        /// Ability Effect Group assigns effects to particular entities in the area.
        /// Depending on the dispositions, for example only enemies can be affected.
        /// Or the caster only.
        /// Link to Wiki: None of the above?
        /// See 'Powercharges' for more details.
        /// </summary>
        [SerializeField] 
        private List<AbilityEffectGroupData> m_liMediumAbilityEffectGroups;
        
        /// <summary>
        /// Ability Effect Group assigns effects to particular entities in the area.
        /// Depending on the dispositions, for example only enemies can be affected.
        /// Or the caster only.
        /// Link to Wiki: None of the above?
        /// See 'Powercharges' for more details.
        /// </summary>
        [SerializeField] 
        private List<AbilityEffectGroupData> m_liMaximumAbilityEffectGroups;
        [SerializeField]
        [HideInInspector]
        private ActivationType m_eCurrentActivationType;
        bool bShowInfoTextEffectGroups;

        #endregion

        /// <summary>
        /// GUID used for the AddressableSpellArchive
        /// </summary>
        [SerializeField]
        private string m_strGUID;
        private string m_strContainerKey;
        #endregion

        #region Public Accessor

        public List<AbilityEffectGroupData> GetEffectGroupDataDeepCopy(
            List<AbilityEffectGroupData> _liOriginalList)
        {
            List<AbilityEffectGroupData> liEffectGroupDataCopies = 
                new List<AbilityEffectGroupData>();
            foreach (AbilityEffectGroupData effectGroup in _liOriginalList)
            {

                AbilityEffectGroupData effectGroupDataCopy =
                    new AbilityEffectGroupData(effectGroup);
                liEffectGroupDataCopies.Add(effectGroupDataCopy);
            }

            return liEffectGroupDataCopies;
        }
        
        private void OnAbilityEffectGroupsChanged()
        {
        }

        private void DismissWarning()
        {
            bShowInfoTextEffectGroups = false;
        }
        

        public AbilityType eAbilityType => m_eAbilityType;
        public AbilityArcheType eAbilityArcheType => m_eAbilityArcheType;
        public bool bNotInterruptable => m_bNotInterruptable;
        public EntityTag[] arAbilityTags => m_arAbilityTags;
        public AnimatorOverrideController OverrideAnimations => m_overrideAnimations;
        public AnimatorOverrideController CopyParamsOverrideAnimations => m_copyParamsOverrideAnimations;
        public bool bDisableAnimationRigging => m_bDisableAnimationRigging;
        
        public bool bUseMaskedRecoveryTransition => m_bUseMaskedRecoveryTransition;
        public bool bActivateAnimatorBoolParameterDuringCast => m_bActivateAnimatorBoolParameterDuringCast;
        public string[] arAnimatorBoolParameterDuringCast => m_arAnimatorBoolParameterDuringCast;
			public EntityDataEnums.Tier eAbilityDefaultTier => m_eAbilityDefaultTier;
        public bool bCopyUserTier => m_bCopyUserTier;
        [HideInInspector]
        public int iAbilityTier { get; set; }

        public GameplayStat_SO DefeatEnemyStatSO => m_defeatEnemyStatSO;
        public GameplayStat_SO SpellUsedStatSO => m_spellUsedInDungeonStatSO;
        public AbilityTargetingData TargetingData => m_targetingData;
        public AbilityActivationData ActivationData => m_activationData;
        public AbilityMovementData MovementData => m_movementData;
        
        public bool bTypeIsOrdinary => m_eAbilityArcheType == AbilityArcheType.Ordinary;
        public bool bTypeIsEnchantment => m_eAbilityArcheType == AbilityArcheType.Enchantment;
        public bool bTypeIsChanneled => m_eAbilityArcheType == AbilityArcheType.Channeled;
        public bool bIncludeInPlayerSpellStatTracking => m_bIncludeInPlayerSpellStatTracking;
        public bool bIsAbilityUsable => true;
        public List<AbilityEffectGroupData> liAbilityEffectGroups => m_liAbilityEffectGroups;
        public List<AbilityEffectGroupData> liMediumAbilityEffectGroups => m_liMediumAbilityEffectGroups;
        public List<AbilityEffectGroupData> liMaximumAbilityEffectGroups  => m_liMaximumAbilityEffectGroups;

        
        
        /// <summary>
        /// Returns true, if activation type is 'powercharged' and an ability can be charged up to three levels.
        /// </summary>
        private bool bIsPowercharged =>
            m_eCurrentActivationType == ActivationType.Powercharged;

        #endregion

       #region Accessors for Key
        public string strContainerKey => m_strContainerKey;
        public string strGuid 
        {
            get { return m_strGUID; } 
            set
            {
	            m_strGUID = value;
            }
        }
        public void SetContainerKey(string _strKey) { m_strContainerKey = _strKey; }
        #endregion
        
        public bool bIsConsumable => false;

        public AbilityBase GetAbilityBase(int _iIndex)
        {
	        return this;
        }

        public bool bIsLastAbility(int _iIndex)
        {
	        return true;
        }

        public int iGetLastIndex()
        {
	        return 0;
        }

        #region Localization
        public LocalizedString LocalizedName => m_uiDisplayDataSO?.Name.LocalizedString;

        public LocalizedString LocalizedDescription => m_uiDisplayDataSO?.Description.LocalizedString;
        
        public string strGetName()
        {
	        return m_uiDisplayDataSO?.Name.strGetLocalizedText();
        }

        public Sprite GetIcon()
        {
	        return m_uiDisplayDataSO?.Icon;
        }

        public string strGetDescription()
        {
	        return m_uiDisplayDataSO?.Description.strGetLocalizedText();
        }

        public string strGetSubDescription()
        {
	        return m_uiDisplayDataSO?.SubDescription.strGetLocalizedText();
        }
        #endregion
        
        #region IShopItem Interface

        public void InitializeShopItem(ShopItemData _shopItemBase, Entity _entity, GameConstants.RandomSeedData _seedData)
        {
	        
        }

        public void OnShopOpened(ShopItemData _shopItemBase, Entity _entity)
        {
        }

        public void OnPurchase(ShopItemData _shopItemBase, ShopCategory _shopCategory, Entity _entity,
	        Action _OnValidPurchaseCallback)
        {
	        if (!ShopManager.Instance.bCanEntityPurchaseItem(_entity, _shopItemBase))
	        {
		        return;
	        }

	        PlayerEntityController.UnlockAbility(this, false);

	        _OnValidPurchaseCallback?.Invoke();
        }

        public string strGetShopItemName()
        {
	        return strGetName();
        }

        public Sprite GetShopItemIcon()
        {
	        return Icon;
        }

        public string strGetShopItemDescription()
        {
	        return strGetDescription();
        }

        public string strGetShopItemType()
        {
	        if (GameConstants.GameConstants.Instance == null)
	        {
		        return "TYPE";
	        }
	        return GameConstants.GameConstants.Instance.AbilityConstants.strTypeName(eAbilityType);
        }

        public Color GetShopItemTooltipColor()
        {
	        return GameConstants.GameConstants.Instance.AbilityConstants.GetAbilityTypeTooltipColor(eAbilityType);
        }
        #endregion

        #region Progression Interface

        public string strUnlockableDisplayName => name;
        public string strUnlockableDescription => m_strDescription;


        public bool bAddUnlockable()
        {
	        if (bIsUnlocked())
	        {
		        return false;
	        }

	        PlayerEntityController.UnlockAbility(this, false);
	        return true;
        }

        public bool bRemoveUnlockable()
        {
	        Debug.LogWarning($"Spells can not be removed for now");
	        return false;
        }

        public bool bIsUnlocked()
        {
	        return PlayerEntityController.bIsAbilityUnlocked(this);
        }

        #endregion
    }
}
