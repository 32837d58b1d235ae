using System;
using System.Collections.Generic;
using ELLEDEX.Audio;
using ELLEDEX.GameConstants;
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using UnityEngine;
using WelroRix.Singletons;

namespace ELLEDEX.Entities.SubComponents
{
    /// <summary>
    /// The entity's own sounds and effects: footsteps by ground type, the teleport effects of a
    /// player, and the effects spawned as children of the entity, which are let go when it is
    /// destroyed so they finish in place.
    /// </summary>
    public class EntityFXComponent : EntitySubComponent
    {
        [SerializeField]
        private AudioClipData m_sfxTeleportArrival;

        [SerializeField]
        private AudioClipData m_sfxTeleportLeave;

        private readonly List<AutoRecycleParticleSystem> m_liParentedVFX = new List<AutoRecycleParticleSystem>();

        /// <summary>
        /// Null when the entity's data sheet has no FX data.
        /// </summary>
        public EntityFXData FxData => m_entity != null && m_entity.DataSheet != null ? m_entity.DataSheet.FXData : null;

        public bool bHasFXData => FxData != null;

        /// <summary>
        /// Plays a random clip of the footstep list for the ground the entity stands on. The
        /// ground is named by the tag of the floor collider; an unknown tag, a missing list or
        /// per-ground lists being off all use the default list.
        /// </summary>
        public void PlayGroundTypeFootstepSFX()
        {
            EntityFXData fxData = FxData;
            if (fxData == null || !fxData.bUseFootStepSfx)
            {
                return;
            }

            AudioClipDataList footsteps = null;
            if (fxData.bFootstepSfxPerGroundTag)
            {
                footsteps = fxData.GetFootStepListByGroundTag(eGetGroundTag());
            }
            if (footsteps == null || footsteps.m_arAudioClips == null || footsteps.m_arAudioClips.Length == 0)
            {
                footsteps = fxData.FootstepsDefault;
            }
            if (footsteps == null)
            {
                return;
            }

            AudioClip clip = footsteps.GetRandomClip(true);
            if (clip == null)
            {
                return;
            }

            GameplaySFXHelper.Instance.PlayOneShot(clip, footsteps.m_settings, m_entity.transform.position, m_entity.transform.rotation,
                fxData.GeneralAudio3DSettings, fxData);
        }

        private EntityFXData.FootStepGroundTag eGetGroundTag()
        {
            if (!m_entity.bTryGetSubComponent(out EntityCollisionHandler collisionHandler))
            {
                return EntityFXData.FootStepGroundTag.Untagged;
            }

            Collider floorCollider = collisionHandler.FloorHitData.m_floorCollider;
            if (floorCollider == null || !Enum.TryParse(floorCollider.gameObject.tag, out EntityFXData.FootStepGroundTag eGroundTag))
            {
                return EntityFXData.FootStepGroundTag.Untagged;
            }
            return eGroundTag;
        }

        /// <summary>
        /// After a player respawn the hub rescue effect and sound are used instead of the teleport
        /// ones.
        /// </summary>
        public void PlayTeleportArrivalFx(bool _bPlaySfx, bool _bPlayerRespawn)
        {
            FXConstants fxConstants = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.FXConstants;

            AutoRecycleParticleSystem vfx = _bPlayerRespawn ? fxConstants.PlayerHubArrivalRescueVfx : fxConstants.PlayerTeleportArriveVfx;
            GameplayVFXHelper.SpawnParticleSystem(vfx, m_entity.tVisualCenterAnchor, false);

            if (_bPlaySfx)
            {
                PlaySfx(_bPlayerRespawn ? fxConstants.PlayerHubArrivalRescueSfx : m_sfxTeleportArrival);
            }
        }

        public void PlayTeleportLeaveFx(bool _bPlaySfx)
        {
            FXConstants fxConstants = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.FXConstants;

            // Not parented: the entity moves away while the effect plays.
            GameplayVFXHelper.SpawnParticleSystem(fxConstants.PlayerTeleportLeaveVfx, m_entity.tVisualCenterAnchor, false);

            if (_bPlaySfx)
            {
                PlaySfx(m_sfxTeleportLeave);
            }
        }

        private void PlaySfx(AudioClipData _audioClipData)
        {
            if (_audioClipData == null || _audioClipData.m_audioClip == null)
            {
                return;
            }

            GameplaySFXHelper.Instance.PlayOneShot(_audioClipData, m_entity.transform.position, m_entity.transform.rotation, FxData?.GeneralAudio3DSettings, this);
        }

        /// <summary>
        /// Keeps the effect until it recycles itself, so it can be let go when the entity is
        /// destroyed.
        /// </summary>
        internal void OnSpawnParentedVFX(AutoRecycleParticleSystem _vfx)
        {
            if (_vfx == null)
            {
                return;
            }

            m_liParentedVFX.Add(_vfx);
            _vfx.OnBeforeRecycleEvent += OnBeforeRecycleParentedVFX;
        }

        private void OnBeforeRecycleParentedVFX(AutoRecycleParticleSystem _vfx)
        {
            _vfx.OnBeforeRecycleEvent -= OnBeforeRecycleParentedVFX;
            m_liParentedVFX.Remove(_vfx);
        }

        public override void OnBeforeDestroyEntity(EntityDestroyData _entityDestroyData)
        {
            // A copy: an effect that recycles at once leaves the list while it is walked.
            foreach (AutoRecycleParticleSystem vfx in m_liParentedVFX.ToArray())
            {
                if (vfx != null)
                {
                    vfx.Stop(true, ParticleSystemStopBehavior.StopEmitting, true);
                }
            }
        }
    }
}
