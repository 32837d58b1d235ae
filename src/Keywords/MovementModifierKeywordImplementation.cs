/*
 * Shared base for keywords that change movement. Apply adds the asset's modifier kind and custom
 * value to the entity's character controller, and removal removes the same pair. Both read the
 * values from the asset at call time, so the asset must not change in between. Entities without a
 * character controller are skipped.
 */
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;

namespace ELLEDEX.Keywords
{
    public abstract class MovementModifierKeywordImplementation<TKeyword> : KeywordImplementation<TKeyword> where TKeyword : MovementModifierKeyword_SO
    {
        public MovementModifierKeywordImplementation(TKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
        { }

        // In Base, _entityTarget is the one with the keyword on it.
        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            if (_entityTarget.bTryGetSubComponent(out EntityCharacterController characterController))
            {
                characterController.AddMovementModifier(Keyword.eModifier, Keyword.fCustomModifier);
            }
        }

        // In Base, _entityTarget is the one with the keyword on it.
        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            if (_entityTarget.bTryGetSubComponent(out EntityCharacterController characterController))
            {
                characterController.RemoveMovementModifier(Keyword.eModifier, Keyword.fCustomModifier);
            }
        }
    }
}
