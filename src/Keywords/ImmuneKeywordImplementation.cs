/*
 * While applied, this instance registers itself as an effect blocker on the target's effect
 * handler. It answers whether effect types and effect-group subtypes may land. When the handler
 * reports a prevention, it raises a blocked-effect event carrying a configured message. Removal
 * unregisters the same instance, so apply and remove must run on one object.
 */
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.AbilityEffects;
using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;

namespace ELLEDEX.Keywords
{
    public class ImmuneKeywordImplementation : KeywordImplementation<ImmuneKeyword>, IEffectBlocker
    {
        public ImmuneKeywordImplementation(ImmuneKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
        { }

        public bool bCanApplyEffect(EntityEffectDataEnums.EffectType _effectType)
        {
            // Only the None type is refused. This blocker reports every other effect type as
            // allowed.
            if (_effectType == EntityEffectDataEnums.EffectType.None)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public bool bCanApplyEffectGroupSubType(EntityEffectGroup.EffectGroupSubType _eSubType)
        {
            // Every effect-group subtype passes this check.
            return true;
        }

        public void OnPreventedEffect(IEntityEffectHandler _IEntityEffectHandler)
        {
            // The message text comes from the game constants singleton, so that singleton must
            // exist whenever an effect is prevented.
            EffectBlockMessageData playerMessageData = new EffectBlockMessageData { m_strText = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityConditionConstants.ImmuneKeywordBlockMessage };
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.TriggerEvent(new EntityEffectsBlockedEvent(_IEntityEffectHandler, _messageData: playerMessageData));
        }

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            _entityTarget.SubComponent<EntityEffectHandler>().AddEffectBlocker(this);
        }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            _entityTarget.SubComponent<EntityEffectHandler>().RemoveEffectBlocker(this);
        }
    }
}
