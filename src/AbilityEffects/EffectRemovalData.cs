/*
 * Records why an effect is being removed and the object behind that reason. Each constructor sets
 * one reason and its matching field, leaving the rest at their defaults. RemoveFromTarget reads
 * the reason to decide whether a continuous effect loses one source or all of them, and whether
 * the continuous VFX stop is forced.
 */
using ELLEDEX.Entities;
using ELLEDEX.Keywords;

namespace ELLEDEX.AbilityEffects
{
    public class EffectRemovalData
    {
        public enum RemovalReason
        {
            EntityDestroyed,
            Expired,
            RemovedByEffect,
            ContinuousAbilityStopped,
            UniqueKeyword
        }

        /// <summary>
        /// Only the field matching the reason is set, so check the reason before reading the
        /// others.
        /// </summary>
        public RemovalReason m_eRemovalReason = RemovalReason.EntityDestroyed;

        public float m_fExpiredTime;
        public AbilityEffectBase m_removedByEffect = null;
        public KeywordEffect m_removedByKeywordEffect;
        public EntityDestroyData m_entityDestroyData = default;
        /// <summary>
        /// Read only for ContinuousAbilityStopped; just this source is removed from a continuous
        /// effect.
        /// </summary>
        public Entity m_continuousAbilitySourceStopped = null;
        public KeywordBase m_removedByKeyword = null;

        public EffectRemovalData(Entity _continuousAbilitySourceStopped)
        {
            m_eRemovalReason = RemovalReason.ContinuousAbilityStopped;
            m_continuousAbilitySourceStopped = _continuousAbilitySourceStopped;
        }

        /// <summary>
        /// This constructor and the next share RemovedByEffect. Which of m_removedByKeywordEffect
        /// or m_removedByEffect is set tells them apart.
        /// </summary>
        public EffectRemovalData(KeywordEffect _removedByKeywordEffect)
        {
            m_eRemovalReason = RemovalReason.RemovedByEffect;
            m_removedByKeywordEffect = _removedByKeywordEffect;
        }

        public EffectRemovalData(AbilityEffectBase _removedByEffect)
        {
            m_eRemovalReason = RemovalReason.RemovedByEffect;
            m_removedByEffect = _removedByEffect;
        }

        public EffectRemovalData(float _fExpiredTime)
        {
            m_eRemovalReason = RemovalReason.Expired;
            m_fExpiredTime = _fExpiredTime;
        }

        /// <summary>
        /// This reason also makes RemoveFromTarget force-stop the continuous VFX.
        /// </summary>
        public EffectRemovalData(EntityDestroyData _entityDestroyData)
        {
            m_eRemovalReason = RemovalReason.EntityDestroyed;
            m_entityDestroyData = _entityDestroyData;
        }

        public EffectRemovalData(KeywordBase _keywordBase)
        {
            m_eRemovalReason = RemovalReason.UniqueKeyword;
            m_removedByKeyword = _keywordBase;
        }
    }
}
