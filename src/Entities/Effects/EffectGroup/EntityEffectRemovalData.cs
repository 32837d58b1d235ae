using ELLEDEX.AbilityArea;
using ELLEDEX.AbilityEffects;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.Keywords;

namespace ELLEDEX.Entities.Effects.EffectGroup
{
    /// <summary>
    /// Why an effect was removed, plus the context for that reason; each constructor sets the
    /// reason and only its matching field, so the other fields keep their defaults.
    /// </summary>
    public class EntityEffectRemovalData
    {
        public RemovalReason m_eRemovalReason;
        public float m_fExpiredTime;
        public EntityEffectDataBase m_removedByEffect;
        public EntityKeywordEffectData m_removedByKeywordEffect;
        public EntityDestroyData m_entityDestroyData;
        public EntityAbilityHandler.FinishUsingAbilityMode m_eFinishedContinuousAbilityMode;
        public Entity m_continuousAbilitySourceStopped;
        public KeywordBase m_removedByUniqueKeyword;
        public EntityDataSheet m_newDataSheet;
        public IEffectBlocker m_blockedByEffect;
        /// <summary>
        /// Set by a handler through SetIgnoreRemoval to mark that this removal should be ignored.
        /// </summary>
        public bool m_bIgnoreRemoval;

        public void SetIgnoreRemoval(bool _bIgnoreRemoval) => m_bIgnoreRemoval = _bIgnoreRemoval;

        public enum RemovalReason
        {
            EntityDestroyed, // Used for when the target or owner is being destroyed
            Expired, // Used for when the duration of the effect has ended.
            RemovedByEffect, // Used for when triggered by another effect
            ContinuousAbilityStopped, // Used for when the ability source for this effect has stopped causing the effect to stop and be removed.
            UniqueKeyword, // Used for effects that only allow one copy and we are overriding with another source
            DataSheetChanged, // Used for when the owner's DataSheet has changed
            BlockedByEffect // Used for when an effect blocker removes the effect
        }

        public EntityEffectRemovalData(RemovalReason _eRemovalReason) => m_eRemovalReason = _eRemovalReason;

        public EntityEffectRemovalData(IEffectBlocker _blockedByEffect)
        {
            m_eRemovalReason = RemovalReason.BlockedByEffect;
            m_blockedByEffect = _blockedByEffect;
        }

        /// <summary>
        /// Records how the continuous ability finished, copied from the stop data, along with the
        /// entity whose ability stopped.
        /// </summary>
        public EntityEffectRemovalData(Entity _continuousAbilitySourceStopped, AbilityAreaStopData _stopData)
        {
            m_eRemovalReason = RemovalReason.ContinuousAbilityStopped;
            m_continuousAbilitySourceStopped = _continuousAbilitySourceStopped;
            m_eFinishedContinuousAbilityMode = _stopData.m_finishUsingAbilityMode;
        }

        /// <summary>
        /// Keyword removals share the RemovedByEffect reason with general effects but fill
        /// m_removedByKeywordEffect instead of m_removedByEffect.
        /// </summary>
        public EntityEffectRemovalData(EntityKeywordEffectData _removedByKeywordEffect)
        {
            m_eRemovalReason = RemovalReason.RemovedByEffect;
            m_removedByKeywordEffect = _removedByKeywordEffect;
        }

        public EntityEffectRemovalData(EntityEffectDataBase _removedByEffect)
        {
            m_eRemovalReason = RemovalReason.RemovedByEffect;
            m_removedByEffect = _removedByEffect;
        }

        /// <summary>
        /// The expired time is stored as given; no unit or range is checked here.
        /// </summary>
        public EntityEffectRemovalData(float _fExpiredTime)
        {
            m_eRemovalReason = RemovalReason.Expired;
            m_fExpiredTime = _fExpiredTime;
        }

        public EntityEffectRemovalData(EntityDestroyData _entityDestroyData)
        {
            m_eRemovalReason = RemovalReason.EntityDestroyed;
            m_entityDestroyData = _entityDestroyData;
        }

        public EntityEffectRemovalData(KeywordBase _keywordBase)
        {
            m_eRemovalReason = RemovalReason.UniqueKeyword;
            m_removedByUniqueKeyword = _keywordBase;
        }

        public EntityEffectRemovalData(EntityDataSheet _newDataSheet)
        {
            m_eRemovalReason = RemovalReason.DataSheetChanged;
            m_newDataSheet = _newDataSheet;
        }
    }
}
