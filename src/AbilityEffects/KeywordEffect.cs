/*
 * Configures a keyword effect asset: the keywords it applies with parameters, the keywords it
 * blocks, and the keywords on a target that forbid it. bCanBeApplied rejects any target carrying a
 * forbidden keyword, and strGetBlockingKeyword names those keywords in upper case. bAppliesKeyword
 * and bAppliesAnyKeywordOfList let other code ask whether this effect grants a given keyword. Each
 * application creates a KeywordEffectImplementation.
 */
using ELLEDEX.EntityAbilities;
using ELLEDEX.Keywords;
using ELLEDEX.AbilityArea;
using ELLEDEX.Entities;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.AbilityEffects
{
    [CreateAssetMenu(fileName = "KeywordEffect_", menuName = "Effects/Old/Keyword/Generic")]
    public class KeywordEffect : GenericAbilityEffectBase<KeywordEffectImplementation>
    {
        /// <summary>
        /// Any one of these on the target is enough to block application.
        /// </summary>
        [SerializeField]
        private KeywordBase[] m_arForbiddenKeywords = default;

        [SerializeField]
        private List<KeywordParameterPair> m_liApplyKeywords = default;

        [SerializeField]
        private List<KeywordBase> m_liBlockKeywords = default;

        public List<KeywordParameterPair> liApplyKeywords => m_liApplyKeywords;
        public List<KeywordBase> liBlockKeywords => m_liBlockKeywords;


        public override AbilityEffectImplementationBase TryApplyToTarget(Entity _entityOwner, Entity _entityTarget, bool _bInnateEffect = false, AbilityAreaObject _abilityAreaOwner = null)
        {
            return null;
        }

        public override KeywordEffectImplementation CreateGenericInstance(AbilityEffectImplementationData _effectImplementationData)
        {
            return new KeywordEffectImplementation(this, _effectImplementationData);
        }

        public override bool bCanBeApplied(Entity _entityTarget)
        {
            return !bTargetHasForbiddenKeywords(_entityTarget);
        }

        bool bTargetHasForbiddenKeywords(Entity _entityTarget)
        {
            return _entityTarget.bHasAnyKeywordOfList(m_arForbiddenKeywords);
        }

        /// <summary>
        /// Returns an empty list rather than null when nothing blocks, unlike the base. Each array
        /// entry is checked on its own, so a keyword listed twice is named twice.
        /// </summary>
        public override List<string> strGetBlockingKeyword(Entity _entityTarget)
        {
            List<string> liBlockingKeywords = new List<string>();

            for (int i = 0; i < m_arForbiddenKeywords.Length; i++)
            {
                if (_entityTarget.bHasKeyword(m_arForbiddenKeywords[i]))
                {
                    // Names are upper-cased before being returned.
                    liBlockingKeywords.Add(m_arForbiddenKeywords[i].strName.ToUpper());
                }
            }

            return liBlockingKeywords;
        }

        public bool bAppliesKeyword<T>(T _keywordBase) where T : KeywordBase
        {
            // Compares with ==, so it matches the same keyword object, not one that merely shares
            // a name.
            if (m_liApplyKeywords.Any(pair => pair.m_keyword == _keywordBase))
                return true;

            return false;
        }

        public bool bAppliesAnyKeywordOfList<T>(IList<T> _liKeywords) where T : KeywordBase
        {
            // Returns true on the first match; an empty input list gives false.
            for (int i = 0; i < _liKeywords.Count; i++)
            {
                if (m_liApplyKeywords.Any(pair => pair.m_keyword == _liKeywords[i]))
                    return true;
            }

            return false;
        }
    }
}
