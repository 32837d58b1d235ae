/*
 * Two value records for timed effect group work. The first holds a group, its owner, the ability
 * it came from and a removal time. The second holds a group that waits for its application time,
 * together with a source object and a DelayFunctionCall.
 */
using ELLEDEX.Audio;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.EntityAbilities;

namespace ELLEDEX.Entities.SubComponents
{
    public struct EffectGroupRemovalTimelineEntry
    {
        public EntityEffectGroup EffectGroupSO;
        public Entity EffectGroupOwner;
        public IAbilityGetter OriginatedAbility;
        public float fRemovalTime;

        public EffectGroupRemovalTimelineEntry(EntityEffectGroup _effectGroupSO, Entity _effectGroupOwner, IAbilityGetter _originatedAbility, float _fRemovalTime)
        {
            EffectGroupSO = _effectGroupSO;
            EffectGroupOwner = _effectGroupOwner;
            OriginatedAbility = _originatedAbility;
            fRemovalTime = _fRemovalTime;
        }
    }

    public struct DelayedEffectGroupQueueData
    {
        public readonly object m_source;
        public readonly EffectGroupData m_effectGroupData;
        public readonly float m_fApplicationTime;
        public readonly EntityEffectHandler.DelayFunctionCall m_delayFunctionCall;

        /// <summary>
        /// This is the only field that is not readonly, so Dispose can mark the entry while every
        /// other value stays fixed after construction.
        /// </summary>
        public bool m_bDisposed;

        public DelayedEffectGroupQueueData(object source, EffectGroupData effectGroupData, float fApplicationTime, EntityEffectHandler.DelayFunctionCall delayFunctionCall)
        {
            m_source = source;
            m_effectGroupData = effectGroupData;
            m_fApplicationTime = fApplicationTime;
            m_delayFunctionCall = delayFunctionCall;

            m_bDisposed = false;
        }

        /// <summary>
        /// Because this is a struct, only the instance Dispose is called on is marked. A copy taken
        /// from a list or array must be stored back for the mark to stay.
        /// </summary>
        public void Dispose()
        {
            m_bDisposed = true;
        }
    }
}
