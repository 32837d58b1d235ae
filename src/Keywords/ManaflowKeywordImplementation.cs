/*
 * Makes abilities free while the keyword is active. The ability already casting, and every ability
 * started afterward, has its four cost fields zeroed. A shallow copy taken once per activation
 * data remembers the original costs. Removal writes those costs back, unsubscribes from the start
 * event and empties the cache. The activation data objects are changed in place, so every user of
 * the same object sees zero costs until removal.
 */
using System.Collections.Generic;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAbilities;

namespace ELLEDEX.Keywords
{
    public class ManaflowKeywordImplementation : KeywordImplementation<ManaflowKeyword>
    {
        // Cache: a copy of each activation data's costs from before it was first zeroed
        private Dictionary<AbilityBase.AbilityActivationData, AbilityBase.AbilityActivationData> m_dictActivationDataCache = new Dictionary<AbilityBase.AbilityActivationData, AbilityBase.AbilityActivationData>();

        public ManaflowKeywordImplementation(ManaflowKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
        {

        }

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            EntityAbilityHandler entityAbilityHandler = _entityTarget.SubComponent<EntityAbilityHandler>();

            // This handles a cast already in progress when the keyword lands, because subscribing
            // to OnStartedAbility afterward would not catch it.
            if (entityAbilityHandler.bInCastSequence)
            {
                CacheAndModifyUsageData(entityAbilityHandler.AbilityDataInUse);
            }

            entityAbilityHandler.OnStartedAbility += CacheAndModifyUsageData;
        }

        /// <summary>
        /// Each activation data's costs are cached only the first time it starts, so all of them
        /// are restored with their original costs on removal.
        /// </summary>
        private void CacheAndModifyUsageData(AbilityUsageData _usageData)
        {
            // Cache
            if (!m_dictActivationDataCache.ContainsKey(_usageData.ActivationData))
            {
                // Caching only once keeps the pre-keyword values. For a cost of 5, the first start
                // caches 5 and writes 0. A second start finds the key and leaves 5 in the cache,
                // and removal writes 5 back.
                m_dictActivationDataCache.Add(_usageData.ActivationData, _usageData.ActivationData.ShallowCopy());
            }

            // Set Costs to 0
            _usageData.ActivationData.m_iActivationCost = 0;
            _usageData.ActivationData.m_iMediumActivationCost = 0;
            _usageData.ActivationData.m_iMaxActivationCost = 0;
            _usageData.ActivationData.m_iChannelingCost = 0;
        }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            // Reset
            foreach (var cachedActivationData in m_dictActivationDataCache)
            {
                cachedActivationData.Key.m_iActivationCost = cachedActivationData.Value.m_iActivationCost;
                cachedActivationData.Key.m_iChannelingCost = cachedActivationData.Value.m_iChannelingCost;
                cachedActivationData.Key.m_iMediumActivationCost = cachedActivationData.Value.m_iMediumActivationCost;
                cachedActivationData.Key.m_iMaxActivationCost = cachedActivationData.Value.m_iMaxActivationCost;
            }

            // Unsubscribing stops later ability starts from being zeroed after the costs are
            // restored. Clearing the cache lets a later apply start fresh.
            _entityTarget.SubComponent<EntityAbilityHandler>().OnStartedAbility -= CacheAndModifyUsageData;
            m_dictActivationDataCache.Clear();
        }
    }
}
