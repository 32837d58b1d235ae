/*
 * Incapacitates an entity while the keyword is active. Apply adds a global input blocker keyed by
 * the keyword asset and sets the entity's incapacitated flag. Destroyed, defeated and static
 * entities are skipped entirely. Remove always tries to take the blocker away and clear the flag,
 * even if apply skipped the entity.
 */
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;

namespace ELLEDEX.Keywords
{
    using UnityEngine;

    [CreateAssetMenu(fileName = "IncapacitatedKeyword", menuName = "Entities/Keywords/Incapacitated")]
    public class IncapacitatedKeyword : KeywordBase
    {
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new IncapacitatedKeywordImplementation(this, _implementationData);
        }
    }
    
    public class IncapacitatedKeywordImplementation : KeywordImplementation<IncapacitatedKeyword>
    {
        //==================================================================================================================================//

        public IncapacitatedKeywordImplementation(IncapacitatedKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData) { }

        //==================================================================================================================================//

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            // Any of these three conditions makes apply do nothing, so neither the blocker nor the
            // flag is set.
            if (_entityTarget.bDestroyed || _entityTarget.bDefeated || _entityTarget.DataSheetInstance.bIsStaticEntity) { return; }

            if(_entityTarget.bTryGetSubComponent(out EntityInputHandler inputHandler))
            {
                // The keyword asset is the blocker key, so remove can take away exactly this
                // blocker.
                inputHandler.AddGlobalInputBlocker(Keyword);
            }
            _entityTarget.SetIncapacitated(true);
        }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            // There is no destroyed, defeated or static check here, so cleanup runs whatever state
            // the entity is in.
            if (_entityTarget.bTryGetSubComponent(out EntityInputHandler inputHandler))
            {
                inputHandler.RemoveGlobalInputBlocker(Keyword);
            }
            _entityTarget.SetIncapacitated(false);
        }
    }
}
