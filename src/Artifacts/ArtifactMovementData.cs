/*
 * Holds an artifact's overrides of an ability's movement speed for four phases: aiming, charge,
 * continuous and recovery. It derives from AbilityBase.AbilityMovementData, so each phase's
 * modifier and custom speed are inherited fields, and it adds one m_bModify flag per phase. Each
 * phase repeats the same pattern. An Actual getter picks the ability's modifier or the local one
 * by the flag, display hooks hide and colour the editable inputs until the flag is set, and
 * Unmodified getters read the ability's MovementData for read-only display. A custom-speed input
 * appears only when the resolved modifier is Custom.
 */
using UnityEngine;
using System;
using Sirenix.OdinInspector;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAbilities;

namespace ELLEDEX.Artifacts
{
    [Serializable]
    public class ArtifactMovementData : AbilityBase.AbilityMovementData
    {
        /// <summary>
        /// The ability whose MovementData supplies the unmodified values. It is not serialized.
        /// While it is null, the Unmodified getters report Unchanged and 0, and the Actual getters
        /// use the local values.
        /// </summary>
        private AbilityBase m_ability;

        //==============================
        [SerializeField] [ArtifactMovementData.MovementModificationCheckboxAttribute] private bool m_bModifyAimingMovementSpeed;

        //==========

        private EntityCharacterController.MovementModifier bActualAimingMoveSpeedModifier
        {
            // The ability's modifier is used only when the phase is unmodified and an ability is
            // set; otherwise the local modifier is used. The null test and AbilityBase's
            // conversion to bool are separate checks, and when only the bool check fails the
            // result is Unchanged. Example: unmodified with an ability set to Custom resolves to
            // Custom.
            get
            {
                if (m_bModifyAimingMovementSpeed == false && m_ability != null)
                {
                    if (m_ability)
                        return m_ability.MovementData.m_eAimingMoveSpeedModifier;
                    else
                        return EntityCharacterController.MovementModifier.Unchanged;
                }

                return m_eAimingMoveSpeedModifier;
            }
        }

        //==========

        protected override bool v_bHideAimingMoveSpeedModifier
        {
            get { return !m_bModifyAimingMovementSpeed; }
        }

        /// <summary>
        /// The custom-speed field follows the resolved modifier, so an unmodified phase can still
        /// show a custom speed when the ability's modifier is Custom.
        /// </summary>
        protected override bool v_bShowCustomAimingMoveSpeedModifier
        {
            get { return bActualAimingMoveSpeedModifier == EntityCharacterController.MovementModifier.Custom; }
        }

        /// <summary>
        /// This is tied to the modifier's hide rule, so a single checkbox unlocks both the modifier
        /// and its custom speed.
        /// </summary>
        protected override bool v_bHideCustomAimingMoveSpeedModifier
        {
            get { return v_bHideAimingMoveSpeedModifier; }
        }

        private bool bShowUnmodifiedAimingMoveSpeedModifier
        {
            get { return !m_bModifyAimingMovementSpeed; }
        }

        /// <summary>
        /// The read-only custom speed needs two conditions: the resolved modifier is Custom and the
        /// artifact has not taken over this phase.
        /// </summary>
        private bool bShowUnmodifiedCustomAimingMoveSpeedModifier
        {
            get { return v_bShowCustomAimingMoveSpeedModifier && !m_bModifyAimingMovementSpeed; }
        }

        [ArtifactMovementData.UnmodifiedMovementData]
        private EntityCharacterController.MovementModifier eUnmodifiedAimingMovementModifier
        {
            get
            {
                // This is the ability's aiming modifier, or Unchanged without a usable ability.
                if (m_ability)
                    return m_ability.MovementData.m_eAimingMoveSpeedModifier;
                else
                    return EntityCharacterController.MovementModifier.Unchanged;
            }
        }

        [ArtifactMovementData.UnmodifiedMovementData]
        private float eUnmodifiedCustomAimingMovementModifier
        {
            get
            {
                // This is the ability's custom aiming speed, or 0 without a usable ability.
                if (m_ability)
                    return m_ability.MovementData.m_fCustomAimingMoveSpeed;
                else
                    return 0;
            }
        }

        protected override Color GetAimingMoveSpeedColor
        {
            get
            {
                // The same two shared AbilityBase colours as the other phases, chosen by the
                // aiming flag.
                if (m_bModifyAimingMovementSpeed == false)
                {
                    return AbilityBase.UnmodifiedColor;
                }
                else
                {
                    return AbilityBase.ModifiedColor;
                }
            }
        }

        //==============================

        [SerializeField] [ArtifactMovementData.MovementModificationCheckboxAttribute] private bool m_bModifyChargeMovementSpeed;

        //==========

        private EntityCharacterController.MovementModifier bActualChargeMoveSpeedModifier
        {
            get
            {
                // Same resolution as the aiming phase, using the charge flag and the ability's
                // charge modifier.
                if (m_bModifyChargeMovementSpeed == false && m_ability != null)
                {
                    if (m_ability)
                        return m_ability.MovementData.m_eChargeMoveSpeedModifier;
                    else
                        return EntityCharacterController.MovementModifier.Unchanged;
                }

                return m_eChargeMoveSpeedModifier;
            }
        }

        //==========
        protected override bool v_bHideChargeMoveSpeedModifier
        {
            get { return !m_bModifyChargeMovementSpeed; }
        }

        protected override bool v_bShowCustomChargeMoveSpeedModifier
        {
            // The charge custom speed is shown only when the resolved charge modifier is Custom.
            get { return bActualChargeMoveSpeedModifier == EntityCharacterController.MovementModifier.Custom; }
        }

        protected override bool v_bHideCustomChargeMoveSpeedModifier
        {
            // Hidden along with the charge modifier input, so one checkbox governs both.
            get { return v_bHideChargeMoveSpeedModifier; }
        }

        private bool bShowUnmodifiedChargeMoveSpeedModifier
        {
            get { return !m_bModifyChargeMovementSpeed; }
        }

        private bool bShowUnmodifiedCustomChargeMoveSpeedModifier
        {
            get { return v_bShowCustomChargeMoveSpeedModifier && !m_bModifyChargeMovementSpeed; }
        }

        [ArtifactMovementData.UnmodifiedMovementData]
        private EntityCharacterController.MovementModifier eUnmodifiedChargeMovementModifier
        {
            get
            {
                // This is the ability's charge modifier, or Unchanged without a usable ability.
                if (m_ability)
                    return m_ability.MovementData.m_eChargeMoveSpeedModifier;
                else
                    return EntityCharacterController.MovementModifier.Unchanged;
            }
        }

        [ArtifactMovementData.UnmodifiedMovementData]
        private float eUnmodifiedCustomChargeMovementModifier
        {
            get
            {
                // This is the ability's custom charge speed, or 0 without a usable ability.
                if (m_ability)
                    return m_ability.MovementData.m_fCustomChargeMoveSpeed;
                else
                    return 0;
            }
        }

        protected override Color GetChargeMoveSpeedColor
        {
            get
            {
                if (m_bModifyChargeMovementSpeed == false)
                {
                    return AbilityBase.UnmodifiedColor;
                }
                else
                {
                    return AbilityBase.ModifiedColor;
                }
            }
        }

        //==============================

        [SerializeField] [ArtifactMovementData.MovementModificationCheckboxAttribute] private bool m_bModifyContinuousMovementSpeed;

        //==========

        private EntityCharacterController.MovementModifier bActualContinuousMoveSpeedModifier
        {
            get
            {
                // Same resolution as the aiming phase, using the continuous flag and the ability's
                // continuous modifier.
                if (m_bModifyContinuousMovementSpeed == false && m_ability != null)
                {
                    if (m_ability)
                        return m_ability.MovementData.m_eContinuousMoveSpeedModifier;
                    else
                        return EntityCharacterController.MovementModifier.Unchanged;
                }

                return m_eContinuousMoveSpeedModifier;
            }
        }

        //==========

        protected override bool v_bHideContinuousMoveSpeedModifier
        {
            get { return !m_bModifyContinuousMovementSpeed; }
        }

        protected override bool v_bShowCustomContinuousMoveSpeedModifier
        {
            // The continuous custom speed is shown only when the resolved continuous modifier is
            // Custom.
            get { return bActualContinuousMoveSpeedModifier == EntityCharacterController.MovementModifier.Custom; }
        }

        protected override bool bHideCustomContinuousMoveSpeedModifier
        {
            // This overrides bHideCustomContinuousMoveSpeedModifier, with no v_ prefix, rather
            // than a v_-named hook. It reads the flag directly, giving the same result as the
            // other phases' custom-speed hide rule.
            get { return !m_bModifyContinuousMovementSpeed; }
        }

        private bool bShowUnmodifiedContinuousMoveSpeedModifier
        {
            get { return !m_bModifyContinuousMovementSpeed; }
        }

        private bool bShowUnmodifiedCustomContinuousMoveSpeedModifier
        {
            get { return v_bShowCustomContinuousMoveSpeedModifier && !m_bModifyContinuousMovementSpeed; }
        }

        [ArtifactMovementData.UnmodifiedMovementData]
        private EntityCharacterController.MovementModifier eUnmodifiedContinuousMovementModifier
        {
            get
            {
                // This is the ability's continuous modifier, or Unchanged without a usable
                // ability.
                if (m_ability)
                    return m_ability.MovementData.m_eContinuousMoveSpeedModifier;
                else
                    return EntityCharacterController.MovementModifier.Unchanged;
            }
        }

        [ArtifactMovementData.UnmodifiedMovementData]
        private float eUnmodifiedCustomContinuousMovementModifier
        {
            get
            {
                // This is the ability's custom continuous speed, or 0 without a usable ability.
                if (m_ability)
                    return m_ability.MovementData.m_fCustomContinuousMoveSpeed;
                else
                    return 0;
            }
        }

        protected override Color GetContinuousMoveSpeedColor
        {
            get
            {
                if (m_bModifyContinuousMovementSpeed == false)
                {
                    return AbilityBase.UnmodifiedColor;
                }
                else
                {
                    return AbilityBase.ModifiedColor;
                }
            }
        }

        //==============================

        [SerializeField] [ArtifactMovementData.MovementModificationCheckboxAttribute] private bool m_bModifyRecoveryMovementSpeed;

        //==========

        private EntityCharacterController.MovementModifier bActualRecoveryMoveSpeedModifier
        {
            get
            {
                // Same resolution as the aiming phase, using the recovery flag and the ability's
                // recovery modifier.
                if (m_bModifyRecoveryMovementSpeed == false && m_ability != null)
                {
                    if (m_ability)
                        return m_ability.MovementData.m_eRecoveryMoveSpeedModifier;
                    else
                        return EntityCharacterController.MovementModifier.Unchanged;
                }

                return m_eRecoveryMoveSpeedModifier;
            }
        }

        //==========

        protected override bool v_bHideRecoveryMoveSpeedModifier
        {
            get { return !m_bModifyRecoveryMovementSpeed; }
        }

        protected override bool v_bShowCustomRecoveryMoveSpeedModifier
        {
            // The recovery custom speed is shown only when the resolved recovery modifier is
            // Custom.
            get { return bActualRecoveryMoveSpeedModifier == EntityCharacterController.MovementModifier.Custom; }
        }

        protected override bool v_bHideCustomRecoveryMoveSpeedModifier
        {
            // This reads the flag directly, which gives the same result as hiding with the
            // recovery modifier input.
            get { return !m_bModifyRecoveryMovementSpeed; }
        }

        private bool bShowUnmodifiedRecoveryMoveSpeedModifier
        {
            get { return !m_bModifyRecoveryMovementSpeed; }
        }

        private bool bShowUnmodifiedCustomRecoveryMoveSpeedModifier
        {
            get { return v_bShowCustomRecoveryMoveSpeedModifier && !m_bModifyRecoveryMovementSpeed; }
        }

        [ArtifactMovementData.UnmodifiedMovementData]
        private EntityCharacterController.MovementModifier eUnmodifiedRecoveryMovementModifier
        {
            get
            {
                // This is the ability's recovery modifier, or Unchanged without a usable ability.
                if (m_ability)
                    return m_ability.MovementData.m_eRecoveryMoveSpeedModifier;
                else
                    return EntityCharacterController.MovementModifier.Unchanged;
            }
        }

        [ArtifactMovementData.UnmodifiedMovementData]
        private float eUnmodifiedCustomRecoveryMovementModifier
        {
            get
            {
                // This is the ability's custom recovery speed, or 0 without a usable ability.
                if (m_ability)
                    return m_ability.MovementData.m_fCustomRecoveryMoveSpeed;
                else
                    return 0;
            }
        }

        protected override Color GetRecoveryMoveSpeedColor
        {
            get
            {
                if (m_bModifyRecoveryMovementSpeed == false)
                {
                    return AbilityBase.UnmodifiedColor;
                }
                else
                {
                    return AbilityBase.ModifiedColor;
                }
            }
        }

        //==============================
        public bool bModifyAimingMoveSpeed { get { return m_bModifyAimingMovementSpeed; } }
        /// <summary>
        /// Each custom-speed getter returns the local inherited value regardless of the matching
        /// bModify flag, so the flag getter beside it tells whether the phase is taken over.
        /// </summary>
        public float fCustomAimingMoveSpeed { get { return m_fCustomAimingMoveSpeed; } }

        public bool bModifyChargeMoveSpeed { get { return m_bModifyChargeMovementSpeed; } }
        public float fCustomChargeMoveSpeed { get { return m_fCustomChargeMoveSpeed; } }

        public bool bModifyContinuousMoveSpeed { get { return m_bModifyContinuousMovementSpeed; } }
        public float fCustomContinuousMoveSpeed { get { return m_fCustomContinuousMoveSpeed; } }

        public bool bModifyRecoveryMoveSpeed { get { return m_bModifyRecoveryMovementSpeed; } }
        public float fCustomRecoveryMoveSpeed { get { return m_fCustomRecoveryMoveSpeed; } }

        //==============================
        // Custom Attribute Classes
        // =============================

        [IncludeMyAttributes]
        private class MovementModificationCheckboxAttribute : Attribute { }

        /// <summary>
        /// Empty marker attribute for the read-only values read from the ability, paired with
        /// MovementModificationCheckboxAttribute above, which marks the per-phase modify flags.
        /// </summary>
        [IncludeMyAttributes]
        private class UnmodifiedMovementData : Attribute { }
    }
}
