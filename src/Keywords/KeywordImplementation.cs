/*
 * Adds a typed keyword reference to the base implementation, so subclasses reach their own asset's
 * members without casting. It also checks whether an effect implementation applies this keyword.
 */
using WelroRix.Unity.OdinInspector;
using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects;

namespace ELLEDEX.Keywords
{
    public abstract class KeywordImplementation<TKeywordBase> : KeywordImplementationBase where TKeywordBase : KeywordBase
    {
        public TKeywordBase Keyword { get; private set; }

        public KeywordImplementation(TKeywordBase _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
        {
            Keyword = _keywordBase;
        }

        /// <summary>
        /// Any effect implementation that is not an EntityKeywordEffectImplementation gives false.
        /// </summary>
        public bool bIsPartOfEffectImplementation<T>(T _effectImplementation) where T : EntityEffectImplementationBase
        {
            if (_effectImplementation is EntityKeywordEffectImplementation _keywordEffectImplementation)
            {
                return _keywordEffectImplementation.EffectData.bAppliesKeyword<TKeywordBase>(Keyword);
            }

            return false;
        }

        /// <summary>
        /// The base clears the parameter counts and the untyped keyword first, and this then clears
        /// the typed one.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            Keyword = null;
        }
    }
}
