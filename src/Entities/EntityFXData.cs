/*
 * Holds the audio and particle assets an entity uses for spawn, damage, movement, footsteps, AI
 * state changes, possession, defeat and destruction, edited as a ScriptableObject asset and read
 * through read-only properties. Footstep clips come in a default list plus one list per ground
 * surface. The surface lists have no properties of their own and are reached only through
 * GetFootStepListByGroundTag, which maps a FootStepGroundTag value to its list. The two private
 * attribute classes mark the default footstep list and the ground-tag footstep fields.
 */
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using ELLEDEX.Audio;
using Sirenix.OdinInspector;
using System;
using UnityEngine;

namespace ELLEDEX.Entities
{
    /// <summary>
    /// Assets are created from the Entities/FXData menu entry, with file names starting
    /// "EntityFXData_".
    /// </summary>
    [CreateAssetMenu(fileName = "EntityFXData_", menuName = "Entities/FXData")]
    public class EntityFXData : ScriptableObject
    {
        /// <summary>
        /// General 3D audio settings, kept separate from m_audio3DSettings further down; each has
        /// its own property.
        /// </summary>
        [SerializeField]
        private Audio3DSettings m_generalAudio3DSettings;
        public Audio3DSettings GeneralAudio3DSettings => m_generalAudio3DSettings;

        [SerializeField]
        private AudioClipData m_spawnSfx;
        public AudioClipData SpawnSfx => m_spawnSfx;

        [SerializeField]
        private AutoRecycleParticleSystem m_spawnVfx;
        public AutoRecycleParticleSystem SpawnVfx => m_spawnVfx;

        [SerializeField]
        private AudioClipData m_takeDamageSfx;
        public AudioClipData TakeDamageSfx => m_takeDamageSfx;

        [SerializeField]
        private AutoRecycleParticleSystem p_abilityOutOfResourceVfx;
        public AutoRecycleParticleSystem AbilityOutOfResourceVfx => p_abilityOutOfResourceVfx;

        /// <summary>
        /// Footstep sounds are on by default for a new asset.
        /// </summary>
        [SerializeField]
        private bool m_bUseFootstepSfx = true;
        public bool bUseFootStepSfx => m_bUseFootstepSfx;

        /// <summary>
        /// Fallback footstep list, returned for Untagged and for any tag value without a case in
        /// GetFootStepListByGroundTag.
        /// </summary>
        [SerializeField, DefaultFootsteps]
        private AudioClipDataList m_footstepsDefault;
        public AudioClipDataList FootstepsDefault => m_footstepsDefault;

        /// <summary>
        /// This flag is only exposed; GetFootStepListByGroundTag does not check it and resolves a
        /// list whatever its value.
        /// </summary>
        [SerializeField, GroundTagFootsteps]
        private bool m_bFootstepSfxPerGroundTag;
        public bool bFootstepSfxPerGroundTag => m_bFootstepSfxPerGroundTag;

        /// <summary>
        /// One list per FootStepGroundTag member other than Untagged, in enum order; none has a
        /// property, so lookups go through GetFootStepListByGroundTag.
        /// </summary>
        [SerializeField, GroundTagFootsteps]
        private AudioClipDataList m_footstepsDirt;
        [SerializeField, GroundTagFootsteps]
        private AudioClipDataList m_footstepsGrass;
        [SerializeField, GroundTagFootsteps]
        private AudioClipDataList m_footstepsFoliage;
        [SerializeField, GroundTagFootsteps]
        private AudioClipDataList m_footstepsStoneSolid;
        [SerializeField, GroundTagFootsteps]
        private AudioClipDataList m_footstepsGravel;
        [SerializeField, GroundTagFootsteps]
        private AudioClipDataList m_footstepsSand;
        [SerializeField, GroundTagFootsteps]
        private AudioClipDataList m_footstepsSnow;
        [SerializeField, GroundTagFootsteps]
        private AudioClipDataList m_footstepsPuddle;
        [SerializeField, GroundTagFootsteps]
        private AudioClipDataList m_footstepsDeepWater;
        [SerializeField, GroundTagFootsteps]
        private AudioClipDataList m_footstepsWoodFloorSolid;
        [SerializeField, GroundTagFootsteps]
        private AudioClipDataList m_footstepsWoodFloorOld;
        [SerializeField, GroundTagFootsteps]
        private AudioClipDataList m_footstepsCarpet;
        [SerializeField, GroundTagFootsteps]
        private AudioClipDataList m_footstepsGlassIce;
        [SerializeField, GroundTagFootsteps]
        private AudioClipDataList m_footstepsMetalSolid;
        [SerializeField, GroundTagFootsteps]
        private AudioClipDataList m_footstepsMetalGrate;

        /// <summary>
        /// The continuous and burst movement sounds are single clips, not lists.
        /// </summary>
        [SerializeField]
        private AudioClipData m_continuousMovementSfx;
        public AudioClipData ContinuousMovementSfx => m_continuousMovementSfx;

        [SerializeField]
        private AudioClipData m_burstMovementSfx;
        public AudioClipData BurstMovementSfx => m_burstMovementSfx;

        /// <summary>
        /// Initialized to a new instance, so the field holds settings even before any serialized
        /// value is applied.
        /// </summary>
        [SerializeField]
        private Audio3DSettings m_audio3DSettings = new Audio3DSettings();
        public Audio3DSettings Audio3DSettings => m_audio3DSettings;

        /// <summary>
        /// Each AI state (idle, alert, aggro) has the same three entries: a clip for entering the
        /// state, a clip while it is active, and an interval list of one-shot clips while it is
        /// active.
        /// </summary>
        [SerializeField]
        private AudioClipData m_aiIdleStateEnterSfx;
        public AudioClipData AIIdleStateEnterSfx => m_aiIdleStateEnterSfx;

        [SerializeField]
        private AudioClipData m_aiIdleStateWhileActiveSfx;
        public AudioClipData AIIdleStateWhileActiveSfx => m_aiIdleStateWhileActiveSfx;

        [SerializeField]
        private IntervalAudioClipDataList m_aiIdleStateWhileActiveOneShotSfxList;
        public IntervalAudioClipDataList AIIdleStateWhileActiveOneShotSfxList => m_aiIdleStateWhileActiveOneShotSfxList;

        [SerializeField]
        private AudioClipData m_aiAlertStateEnterSfx;
        public AudioClipData AIAlertStateEnterSfx => m_aiAlertStateEnterSfx;

        [SerializeField]
        private AudioClipData m_aiAlertStateWhileActiveSfx;
        public AudioClipData AIAlertStateWhileActiveSfx => m_aiAlertStateWhileActiveSfx;

        [SerializeField]
        private IntervalAudioClipDataList m_aiAlertStateWhileActiveOneShotSfxList;
        public IntervalAudioClipDataList AIAlertStateWhileActiveOneShotSfxList => m_aiAlertStateWhileActiveOneShotSfxList;

        [SerializeField]
        private AudioClipData m_aiAggroStateEnterSfx;
        public AudioClipData AIAggroStateEnterSfx => m_aiAggroStateEnterSfx;

        [SerializeField]
        private AudioClipData m_aiAggroStateWhileActiveSfx;
        public AudioClipData AIAggroStateWhileActiveSfx => m_aiAggroStateWhileActiveSfx;

        [SerializeField]
        private IntervalAudioClipDataList m_aiAggroStateWhileActiveOneShotSfxList;
        public IntervalAudioClipDataList AIAggroStateWhileActiveOneShotSfxList => m_aiAggroStateWhileActiveOneShotSfxList;

        /// <summary>
        /// Possession has only the while-active clip and one-shot list, with no entry clip as the
        /// AI states have.
        /// </summary>
        [SerializeField]
        private AudioClipData m_possessedWhileActiveSfx;
        public AudioClipData PossessedWhileActiveSfx => m_possessedWhileActiveSfx;

        [SerializeField]
        private IntervalAudioClipDataList m_possessedWhileActiveOneShotSfxList;
        public IntervalAudioClipDataList PossessedWhileActiveOneShotSfxList => m_possessedWhileActiveOneShotSfxList;

        /// <summary>
        /// Defeat and destruction each pair a sound with a particle system, like the spawn pair
        /// above.
        /// </summary>
        [SerializeField]
        private AudioClipData m_defeatSfx;
        public AudioClipData DefeatSfx => m_defeatSfx;

        [SerializeField]
        private AutoRecycleParticleSystem m_defeatVfx;
        public AutoRecycleParticleSystem DefeatVfx => m_defeatVfx;

        [SerializeField]
        private AudioClipData m_destroySfx;
        public AudioClipData DestroySfx => m_destroySfx;

        [SerializeField]
        private AutoRecycleParticleSystem m_destroyVfx;
        public AutoRecycleParticleSystem DestroyVfx => m_destroyVfx;

        #region Enums
        /// <summary>
        /// Unity stores enum fields as integers, so inserting or reordering members shifts saved
        /// values; GetFootStepListByGroundTag matches by member, so its cases stay correct either
        /// way.
        /// </summary>
        public enum FootStepGroundTag
        {
            Untagged,
            GROUND_Dirt,
            GROUND_Grass,
            GROUND_Foliage,
            GROUND_StoneSolid,
            GROUND_Gravel,
            GROUND_Sand,
            GROUND_Snow,
            GROUND_Puddle,
            GROUND_DeepWater,
            GROUND_WoodFloorSolid,
            GROUND_WoodFloorOld,
            GROUND_Carpet,
            GROUND_GlassIce,
            GROUND_MetalSolid,
            GROUND_MetalGrate,
        }

        /// <summary>
        /// Empty marker attribute on the default footstep list.
        /// </summary>
        [IncludeMyAttributes]
        private class DefaultFootstepsAttribute : Attribute
        {
        }


        /// <summary>
        /// Empty marker attribute shared by the per-ground-tag flag and every surface list.
        /// </summary>
        [IncludeMyAttributes]
        private class GroundTagFootstepsAttribute : Attribute
        {

        }
        #endregion

        /// <summary>
        /// Resolves a ground tag with one case per member; a new member without a case falls
        /// through to the default list. Example: GROUND_Sand returns m_footstepsSand, while
        /// (FootStepGroundTag)99 returns m_footstepsDefault.
        /// </summary>
        internal AudioClipDataList GetFootStepListByGroundTag(FootStepGroundTag _eGroundType)
        {
            switch (_eGroundType)
            {
                case FootStepGroundTag.Untagged:
                    return m_footstepsDefault;                 
                case FootStepGroundTag.GROUND_Dirt:
                    return m_footstepsDirt;
                case FootStepGroundTag.GROUND_Grass:
                    return m_footstepsGrass;
                case FootStepGroundTag.GROUND_Foliage:
                    return m_footstepsFoliage;
                case FootStepGroundTag.GROUND_StoneSolid:
                    return m_footstepsStoneSolid;
                case FootStepGroundTag.GROUND_Gravel:
                    return m_footstepsGravel;
                case FootStepGroundTag.GROUND_Sand:
                    return m_footstepsSand;
                case FootStepGroundTag.GROUND_Snow:
                    return m_footstepsSnow;
                case FootStepGroundTag.GROUND_Puddle:
                    return m_footstepsPuddle;
                case FootStepGroundTag.GROUND_DeepWater:
                    return m_footstepsDeepWater;
                case FootStepGroundTag.GROUND_WoodFloorSolid:
                    return m_footstepsWoodFloorSolid;
                case FootStepGroundTag.GROUND_WoodFloorOld:
                    return m_footstepsWoodFloorOld;
                case FootStepGroundTag.GROUND_Carpet:
                    return m_footstepsCarpet;
                case FootStepGroundTag.GROUND_GlassIce:
                    return m_footstepsGlassIce;
                case FootStepGroundTag.GROUND_MetalSolid:
                    return m_footstepsMetalSolid;
                case FootStepGroundTag.GROUND_MetalGrate:
                    return m_footstepsMetalGrate;
                // Catches values outside the declared members, such as an integer cast to the
                // enum, so every input still yields the default list.
                default:
                    return m_footstepsDefault;
            }
        }
    }
}
