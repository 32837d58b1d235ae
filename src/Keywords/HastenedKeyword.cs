/*
 * Gives an entity the asset's hastened movement pattern while the keyword is active. Apply adds
 * the pattern as a movement pattern override with the value 2 and then resets movement. Remove
 * takes away the same pattern with the same value and does not reset movement.
 */
using ELLEDEX.Entities;
using ELLEDEX.Entities.EntityMovement;

namespace ELLEDEX.Keywords
{
    using UnityEngine;

    [CreateAssetMenu(fileName = "HastenedKeyword", menuName = "Entities/Keywords/Hastened")]
    public class HastenedKeyword : KeywordBase
    {
        [SerializeField]
        private EntityMovementPattern m_hastenedMovementPattern;
        /// <summary>
        /// The pattern used as the override. The same object is passed on remove so the entity can
        /// find and remove the override it added.
        /// </summary>
        public EntityMovementPattern HastenedMovementPattern { get { return m_hastenedMovementPattern; } }

        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new HastenedKeywordImplementation(this, _implementationData);
        }
    }

    public class HastenedKeywordImplementation : KeywordImplementation<HastenedKeyword>
    {
        //==================================================================================================================================//

        public HastenedKeywordImplementation(HastenedKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData) { }

        //==================================================================================================================================//

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            _entityTarget.AddMovementPatternOverride(Keyword.HastenedMovementPattern, 2);
            // Called after the override is added, so the movement reset happens with the hastened
            // pattern in place.
            _entityTarget.ResetMovement();
        }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            // The second argument must match the 2 used in apply.
            _entityTarget.RemoveMovementPatternOverride(Keyword.HastenedMovementPattern, 2);
        }
    }
}
