/*
 * Lets an entity fly. The keyword asset is registered as an airborne source on the entity. When
 * the entity also has AirborneKeyword but not WingedKeyword, the input blocker keyed by the linked
 * AirborneKeyword asset is lifted from the character controller. Remove unregisters the source
 * and, under the same condition, adds that blocker back.
 */
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;

namespace ELLEDEX.Keywords
{
    using UnityEngine;

    [CreateAssetMenu(fileName = "FlyingKeyword", menuName = "Entities/Keywords/Flying")]
    public class FlyingKeyword : KeywordBase, IGravityBlocker
    {
        /// <summary>
        /// The AirborneKeyword asset used as the key when lifting or restoring the character
        /// controller's input blocker. It must point to the same asset that AirborneKeyword's own
        /// blocker uses, or the blocker is not matched.
        /// </summary>
        [SerializeField]
        private AirborneKeyword m_airborneKeyword;
        public AirborneKeyword AirborneKeyword { get { return m_airborneKeyword; } }

        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new FlyingKeywordImplementation(this, _implementationData);
        }
    }

    public class FlyingKeywordImplementation : KeywordImplementation<FlyingKeyword>
    {
        //==================================================================================================================================//

        public FlyingKeywordImplementation(FlyingKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData) { }

        //==================================================================================================================================//

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            _entityTarget.AddAirborneSource(Keyword);
            // Winged entities are skipped. Only entities with Airborne and without Winged have
            // Airborne's input blocker lifted while flying.
            if (_entityTarget.bHasKeyword<AirborneKeyword>() && !_entityTarget.bHasKeyword<WingedKeyword>())
            {
                _entityTarget.SubComponent<EntityCharacterController>().IRemoveInputBlocker(Keyword.AirborneKeyword);
            }
        }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            _entityTarget.RemoveAirborneSource(Keyword);
            // Checked again at remove time, so the blocker goes back only if the entity still has
            // Airborne and still lacks Winged.
            if (_entityTarget.bHasKeyword<AirborneKeyword>() && !_entityTarget.bHasKeyword<WingedKeyword>())
            {
                _entityTarget.SubComponent<EntityCharacterController>().IAddInputBlocker(Keyword.AirborneKeyword);
            }
        }
    }
}
