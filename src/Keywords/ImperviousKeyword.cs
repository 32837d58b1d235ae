/*
 * Protects an entity from damage while the keyword is active. The implementation acts as an effect
 * blocker that rejects Damage effects. It also marks the entity as impervious to all damage types,
 * so damage is stopped both at the effect level and at the entity level. When an effect is
 * blocked, an EntityEffectsBlockedEvent is raised with a message from the game constants. Remove
 * unregisters the blocker and clears the flag.
 */
using ELLEDEX.AbilityEffects;

using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.Entities.Effects.EffectGroup;

using ELLEDEX.GameConstants;

using WelroRix.Singletons;
using WelroRix.Unity.EventManager;

namespace ELLEDEX.Keywords
{
    using UnityEngine;

    [CreateAssetMenu(fileName = "ImperviousKeyword", menuName = "Entities/Keywords/Parameters/Impervious")]
    public class ImperviousKeyword : KeywordBase
    {
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new ImperviousKeywordImplementation(this, _implementationData);
        }
    }

    public class ImperviousKeywordImplementation : KeywordImplementation<ImperviousKeyword>, IEffectBlocker
    {
        //==================================================================================================================================//

        public ImperviousKeywordImplementation(ImperviousKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData) { }

        //==================================================================================================================================//

        public bool bCanApplyEffect(EntityEffectDataEnums.EffectType _effectType) 
        { 
            // Only Damage is rejected. Movement and Physics effects, for example, still apply.
            if(_effectType == EntityEffectDataEnums.EffectType.Damage) { return false; }
            return true; 
        }
        /// <summary>
        /// Sub-types are not filtered.
        /// </summary>
        public bool bCanApplyEffectGroupSubType(EntityEffectGroup.EffectGroupSubType _eSubType) { return true; }

        public void OnPreventedEffect(IEntityEffectHandler _IEntityEffectHandler)
        {
            // Same event shape as ImmobilizedKeyword, but using the Impervious message from the
            // entity condition constants.
            EffectBlockMessageData effectBlockMessageData = new EffectBlockMessageData();
            effectBlockMessageData.m_strText = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityConditionConstants.ImperviousKeywordBlockMessage;
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.TriggerEvent(new EntityEffectsBlockedEvent(_IEntityEffectHandler, null, effectBlockMessageData));
        }

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            // Uses SubComponent directly, so the entity is expected to have an
            // EntityEffectHandler.
            _entityTarget.SubComponent<EntityEffectHandler>().AddEffectBlocker(this);
            _entityTarget.SetImperviousToAllDamageTypes(true);
        }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            _entityTarget.SubComponent<EntityEffectHandler>().RemoveEffectBlocker(this);
            // Clears the flag unconditionally. It does not check whether something else also set
            // the entity impervious.
            _entityTarget.SetImperviousToAllDamageTypes(false);
        }
    }
}
