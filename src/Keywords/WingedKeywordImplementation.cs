/*
 * Applying this keyword to an entity that already carries AirborneKeyword lifts the character
 * controller's input blocker registered under the asset's AirborneKeyword. Removing this keyword
 * puts that blocker back.
 */
using ELLEDEX.Entities;

namespace ELLEDEX.Keywords
{
    public class WingedKeywordImplementation : KeywordImplementation<WingedKeyword>
    {
        public WingedKeywordImplementation(WingedKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
        {}

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            // Without AirborneKeyword on the target, neither method does anything.
            if (_entityTarget.bHasKeyword<AirborneKeyword>())
            {
                _entityTarget.SubComponent<Entities.SubComponents.EntityCharacterController>().IRemoveInputBlocker(Keyword.AirborneKeyword);
            }
        }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            if (_entityTarget.bHasKeyword<AirborneKeyword>())
            {
                _entityTarget.SubComponent<Entities.SubComponents.EntityCharacterController>().IAddInputBlocker(Keyword.AirborneKeyword);
            }
        }
    }
}
