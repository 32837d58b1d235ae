/*
 * A keyword asset that makes its target airborne. On apply, unless the target already has the
 * Winged keyword, the asset is added as an input blocker on the character controller. The keyword
 * is then registered as an airborne source. Removal drops the blocker and the source without the
 * Winged check.
 */
using UnityEngine;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;

namespace ELLEDEX.Keywords
{
    [CreateAssetMenu(fileName = "AirborneKeyword", menuName = "Entities/Keywords/Airborne")]
    public class AirborneKeyword : KeywordBase, IGravityBlocker
    {
        #region FIELDS
        [SerializeField] private EntityConstants m_entityConstants;
        #endregion

        #region PROPERTIES
        public EntityConstants EntityConstants => m_entityConstants;
        #endregion

        #region METHODS
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new AirborneKeywordImplementation(this, _implementationData);
        }
        #endregion
    }

    public class AirborneKeywordImplementation : KeywordImplementation<AirborneKeyword>
    {
        #region CONSTRUCTORS       
        /// <summary>
        /// Holds no state of its own; both overrides key everything on the shared Keyword asset.
        /// </summary>
        public AirborneKeywordImplementation(AirborneKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
        {
        }
        #endregion

        #region METHODS
        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            // Winged entities keep their input; only the airborne source is added for them.
            if (_entityTarget.bHasKeyword<WingedKeyword>() == false)
            {
                if (_entityTarget.bTryGetSubComponent(out EntityCharacterController characterController))
                {
                    // The block input needs to be applied before airborne so that the state machine enters float state
                    characterController.IAddInputBlocker(Keyword);
                }
            }

            // Keyed by the asset, so removal must pass that same Keyword.
            _entityTarget.AddAirborneSource(Keyword);
        }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            // Removal skips the Winged check and asks to drop the blocker whether or not apply
            // added one.
            if (_entityTarget.bTryGetSubComponent(out EntityCharacterController characterController))
            {
                characterController.IRemoveInputBlocker(Keyword);
            }

            _entityTarget.RemoveAirborneSource(Keyword);
        }
        #endregion
    }
}
