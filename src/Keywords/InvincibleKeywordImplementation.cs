/*
 * Toggles the target entity's invincible state: apply passes true to SetInvincible and removal
 * passes false. Neither method reads the keyword parameter.
 */
using ELLEDEX.Entities;
using UnityEngine;

namespace ELLEDEX.Keywords
{
    public class InvincibleKeywordImplementation : KeywordImplementation<InvincibleKeyword>
    {
        public InvincibleKeywordImplementation(InvincibleKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
        { }

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            _entityTarget.SetInvincible(true);
        }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            _entityTarget.SetInvincible(false);
        }
    }
}
