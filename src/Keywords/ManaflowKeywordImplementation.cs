using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAbilities;

namespace ELLEDEX.Keywords
{
    /// <summary>
    /// Zeroes the activation and channeling costs of the ability in use and restores them on
    /// removal.
    /// </summary>
    public class ManaflowKeywordImplementation : KeywordImplementation<ManaflowKeyword>
    {
        private AbilityUsageData m_usageData;

        // Cache
        private int m_iActivationCostCache;
        private int m_iChannelingCostCache;
        private int m_iMediumActivationCostCache;
        private int m_iMaxActivationCostCache;

        public ManaflowKeywordImplementation(ManaflowKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
        {

        }

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            EntityAbilityHandler entityAbilityHandler = _entityTarget.SubComponent<EntityAbilityHandler>();

            // An ability already being cast when the keyword arrives is made free at once; later
            // ones are caught by the event below.
            if (entityAbilityHandler.bInCastSequence)
            {
                CacheAndModifyUsageData(entityAbilityHandler.AbilityDataInUse);
            }

            entityAbilityHandler.OnStartedAbility += CacheAndModifyUsageData;
        }

        /// <summary>
        /// Each new ability overwrites the cache, so only the most recent ability's costs are
        /// restored on removal; earlier ones stay at zero.
        /// </summary>
        private void CacheAndModifyUsageData(AbilityUsageData _usageData)
        {
            m_usageData = _usageData;

            // Cache
            m_iActivationCostCache = m_usageData.ActivationData.m_iActivationCost;
            m_iMediumActivationCostCache = m_usageData.ActivationData.m_iMediumActivationCost;
            m_iMaxActivationCostCache = m_usageData.ActivationData.m_iMaxActivationCost;
            m_iChannelingCostCache = m_usageData.ActivationData.m_iChannelingCost;

            // Set Costs to 0
            _usageData.ActivationData.m_iActivationCost = 0;
            _usageData.ActivationData.m_iMediumActivationCost = 0;
            _usageData.ActivationData.m_iMaxActivationCost = 0;
            _usageData.ActivationData.m_iChannelingCost = 0;
        }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            // Nothing to restore if no ability started while the keyword was active.
            if (m_usageData != null && m_usageData.ActivationData != null)
            {
                // Reset
                m_usageData.ActivationData.m_iActivationCost = m_iActivationCostCache;
                m_usageData.ActivationData.m_iChannelingCost = m_iChannelingCostCache;
                m_usageData.ActivationData.m_iMediumActivationCost = m_iMediumActivationCostCache;
                m_usageData.ActivationData.m_iMaxActivationCost = m_iMaxActivationCostCache;
            }

            _entityTarget.SubComponent<EntityAbilityHandler>().OnStartedAbility -= CacheAndModifyUsageData;
            // Cleared so a later removal does not restore stale values.
            m_usageData = null;
        }
    }
}
