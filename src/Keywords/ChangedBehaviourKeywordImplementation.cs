/*
 * Overwrites an AI-driven entity's state behaviour with the preset carried by the keyword
 * parameter. On removal it restores the earlier state, then clears movement, inputs and the AI's
 * current target.
 */
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;

namespace ELLEDEX.Keywords
{
    public class ChangedBehaviourKeywordImplementation : KeywordImplementation<ChangedBehaviourKeyword>
    {
        public ChangedBehaviourKeywordImplementation(ChangedBehaviourKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
        { }

        // In Base, _entityTarget is the one with the keyword on it.
        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            // Entities without an AI agent or an AI data instance are skipped. Defeated entities
            // are skipped only here, on apply, so removal still reverts them.
            if (!_entityTarget.bTryGetSubComponent(out EntityAIAgent aiAgent) || _entityTarget.bDefeated || _entityTarget.DataSheetInstance.EntityAIDataInstance == null)
            {
                return;
            }

            aiAgent.OverwriteStateBehaviour(_parameter.m_aiDestinationPriorityPreset);
        }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            if (!_entityTarget.bTryGetSubComponent(out EntityAIAgent aiAgent) || _entityTarget.DataSheetInstance.EntityAIDataInstance == null)
            {
                return;
            }

            // The resets after the revert drop the movement, held inputs and target that were
            // picked up while the overwritten behaviour was running.
            aiAgent.RevertToPreviousState();
            _entityTarget.ResetMovement();
            _entityTarget.ResetAllInputs();
            aiAgent.SetEntityTarget(null);
        }
    }
}
