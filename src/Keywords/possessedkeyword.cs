/*
 * Possessed keyword asset with one inspector flag, exposed as bChangeAffiliation, which per its
 * tooltip makes possessed entities player allies. Each call returns a new
 * PossessedKeywordImplementation.
 */
using ELLEDEX.Entities.PossessionSystem;
using UnityEngine;

namespace ELLEDEX.Keywords
{
    [CreateAssetMenu(fileName = "PossessedKeyword", menuName = "Entities/Keywords/Possessed")]
    public class PossessedKeyword : KeywordBase
    {
        [SerializeField][Tooltip("If true, possessed entities are set to player ally.")] private bool m_bChangeAffiliation = false;

        public bool bChangeAffiliation => m_bChangeAffiliation;

        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new PossessedKeywordImplementation(this, _implementationData);
        }
    }
}
