/*
 * Turns off an entity's AI local avoidance while the keyword is active and turns it back on when
 * the keyword is removed. The asset class only builds the implementation. The implementation looks
 * up the target's EntityAIAgent on apply and keeps it in a field, so remove works on that same
 * agent instead of looking it up again.
 */
namespace ELLEDEX.Keywords
{
    using ELLEDEX.Entities;
    using ELLEDEX.Entities.SubComponents;

    using UnityEngine;

    public class DisableLocalAvoidanceKeyword_SO : KeywordBase
    {
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new DisableLocalAvoidanceKeywordImplementation(this, _implementationData);
        }
    }

    public class DisableLocalAvoidanceKeywordImplementation : KeywordImplementation<DisableLocalAvoidanceKeyword_SO>
    {
        /// <summary>
        /// Set only by apply. Remove checks it for null and does nothing when it is null.
        /// </summary>
        private EntityAIAgent m_aiAgent;

        public DisableLocalAvoidanceKeywordImplementation(DisableLocalAvoidanceKeyword_SO _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData) { }

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            // Entities without an EntityAIAgent are left untouched. The lookup's out value is
            // still written to the field that remove checks.
            if (!_entityTarget.bTryGetSubComponent(out m_aiAgent)) { return; }
            m_aiAgent.SetLocalAvoidanceEnabled(false);
        }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            // Remove does not look up the target's sub-component again; it switches avoidance back
            // on through the agent found during apply.
            if (m_aiAgent == null) { return; }
            m_aiAgent.SetLocalAvoidanceEnabled(true);
        }
    }
}
