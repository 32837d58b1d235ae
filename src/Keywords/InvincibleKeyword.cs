/*
 * Asset for the Invincible keyword. Each application gets a new InvincibleKeywordImplementation
 * built from its implementation data.
 */
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;

using WelroRix.Singletons;

namespace ELLEDEX.Keywords
{
    using UnityEngine;

    [CreateAssetMenu(fileName = "InvincibleKeyword", menuName = "Entities/Keywords/Invincible")]
    public class InvincibleKeyword : KeywordBase
    {
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new InvincibleKeywordImplementation(this, _implementationData);
        }
    }
}
