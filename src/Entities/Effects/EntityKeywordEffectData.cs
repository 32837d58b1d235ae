using System;
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Keywords;
using UnityEngine;

namespace ELLEDEX.Entities.Effects
{
    /// <summary>
    /// Keyword effect that can be applied via an effect group. Provides a list of keywords to apply. Their state will be noted when activated or deactivated in
    /// the appropriate state.
    /// </summary>
    [Serializable]
    public class EntityKeywordEffectData : EntityEffectDataBase
    {
        /*********************************************************
       *	                  P U B L I C                         *
       ********************************************************/
       
        public List<KeywordParameterPair> liApplyKeywords => m_liApplyKeywords;

        /// <summary>
        /// Keywords that the target is blocked from receiving for as long as this effect is active.
        /// </summary>
        public List<KeywordBase> liBlockKeywords => m_liBlockKeywords;

        
        
        public override EntityEffectImplementationBase CreateInstance(EntityEffectImplementationData _effectImplementationData)
        {
            return new EntityKeywordEffectImplementation(this, _effectImplementationData);
        }
        
        /// <summary>
        /// Keyword effects are driven by activation and deactivation, so their timing is hidden in
        /// the inspector.
        /// </summary>
        protected override bool bHideEffectTiming()
        {
            return true;
        }

        /// <summary> Gets if the stat effect applies a keyword of the specified type. </summary>
        /// <typeparam name="T">The keyword type to evaluate.</typeparam>
        /// <returns>True if the stat effect applies a keyword of the specified type.</returns>
        public bool bAppliesKeyword<T>() where T : KeywordBase
        {
            // This compares the exact type, so keywords of types derived from T do not match.
            if (m_liApplyKeywords.Any(pair => pair.m_keyword.GetType() == typeof(T)))
                return true;

            return false;
        }

        /// <summary> Gets if the stat effect applies the specified keyword. </summary>
        /// <param name="_keywordBase">The keyword base object.</param>
        /// <returns>True if the stat effect applies the specified keyword.</returns>
        public bool bAppliesKeyword<T>(T _keywordBase) where T : KeywordBase
        {
            // This compares references, so a different instance of the same keyword type does not
            // match.
            if (m_liApplyKeywords.Any(pair => pair.m_keyword == _keywordBase))
                return true;

            return false;
        }
        
        
        
        /*********************************************************
       *	            P R I V A T E | P R O T E C T E D         *
       ********************************************************/

        [SerializeField] private List<KeywordParameterPair> m_liApplyKeywords = new List<KeywordParameterPair>();
        [SerializeField] private List<KeywordBase> m_liBlockKeywords = new List<KeywordBase>();
    }
}
