/*
 * Starts and stops the shared time warp for each effect instance that has a target entity. A
 * static count of active instances makes the first activation enable the warp and the last
 * deactivation disable it, so overlapping warps share one slowdown.
 */
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.World;
using UnityEngine;

namespace ELLEDEX.Entities.Effects.SpecialEffects
{
    public class TimeWarpEntityEffectImplementation : EntitySpecialEffectImplementation
    {
        private TimeWarpEntityEffectData m_timeWarpEntityEffectData;
        /// <summary>
        /// Shared by all instances. Activate increments it and Deactivate decrements it, and both
        /// skip the change when EntityTarget is null.
        /// </summary>
        static private int s_iActiveTimpWarpEffectImplementations;

        public TimeWarpEntityEffectImplementation(EntitySpecialEffectData _effectData, EntityEffectImplementationData _effectImplementationData) : base(_effectData,_effectImplementationData)
        {
            // The as cast leaves this null when the effect data is of another type.
            m_timeWarpEntityEffectData = EffectData as TimeWarpEntityEffectData;
            m_bHandleTicks = false;
        }

        protected override void DisposeInternal()
        {
            m_timeWarpEntityEffectData = null;
        }

        protected override void Activate(float _fTickRate = 0)
        {
            if (m_implementationData.m_applicationData.EntityTarget == null)
            {
                return;
            }

            s_iActiveTimpWarpEffectImplementations++;
            if (s_iActiveTimpWarpEffectImplementations == 1)
            {
                m_timeWarpEntityEffectData.EnableTimeWarp();
            }
        }

        protected override void Deactivate(ELLEDEX.Entities.Effects.EffectGroup.EntityEffectRemovalData _effectGroupRemovalData)
        {
            if (m_implementationData.m_applicationData.EntityTarget == null)
            {
                return;
            }

            s_iActiveTimpWarpEffectImplementations--;
            if (s_iActiveTimpWarpEffectImplementations == 0)
            {
                m_timeWarpEntityEffectData.DisableTimeWarp();
            }

        }
    }
}
