/*
 * Puts the target's collision handler into lightweight mode on apply and takes it out on removal,
 * passing this instance along with the flag each time. Entities without a collision handler are
 * left unchanged on both calls.
 */
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;

namespace ELLEDEX.Keywords
{
    public class LightweightKeywordImplementation : KeywordImplementation<LightweightKeyword>
    {
        public LightweightKeywordImplementation(LightweightKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
        { }

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        { 
            if (_entityTarget.bTryGetSubComponent(out EntityCollisionHandler entityCollisionHandler))
            {
                entityCollisionHandler.ModifyLightweightState(true, this);
            }
        }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            if (_entityTarget.bTryGetSubComponent(out EntityCollisionHandler entityCollisionHandler))
            {
                entityCollisionHandler.ModifyLightweightState(false, this);
            }
        }
    }
}
