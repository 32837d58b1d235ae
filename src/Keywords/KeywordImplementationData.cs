/*
 * Carries what an implementation needs: the target entity, the parameter list, the innate flag and
 * the optional keyword effect implementation that applied it. Its fields are public, and
 * KeywordImplementationBase changes them after construction.
 */
using System.Collections.Generic;
using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects;

namespace ELLEDEX.Keywords
{
    public class KeywordImplementationData
    {
        public Entity m_entityTarget;
        public List<KeywordParameter> m_liKeywordParameters;
        public bool m_bInnateKeyword;

        public EntityKeywordEffectImplementation m_keywordEffectImplementation;

        public KeywordImplementationData(Entity _entityTarget, List<KeywordParameter> _liKeywordParameters, bool _bInnateKeyword, EntityKeywordEffectImplementation _keywordEffectImplementation = null)
        {
            m_entityTarget = _entityTarget;
            m_keywordEffectImplementation = _keywordEffectImplementation;

            // Each parameter is deep-copied. A null or empty list leaves m_liKeywordParameters
            // null, which KeywordImplementationBase treats as no parameters.
            if (_liKeywordParameters != null && _liKeywordParameters.Count > 0)
            {
                m_liKeywordParameters = new List<KeywordParameter>();

                for(int i = 0; i < _liKeywordParameters.Count; i++)
                {
                    m_liKeywordParameters.Add(_liKeywordParameters[i].GetDeepCopy());
                }
            }

            m_bInnateKeyword = _bInnateKeyword;
        }
    }
}
