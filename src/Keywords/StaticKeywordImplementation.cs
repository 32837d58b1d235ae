using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.AbilityEffects;
using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;
using UnityEngine;

namespace ELLEDEX.Keywords
{
    /// <summary>
    /// An immutable enemy who can be possessed, but can not move or attack.
    /// </summary>
    [CreateAssetMenu(fileName = "StaticKeyword", menuName = "Entities/Keywords/Static")]
    public class StaticKeyword : KeywordBase
    {
        //Keyword Implementation Methods
        #region

        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData) 
        {
            // Each application registers its own blocker instance.
            return new StaticKeywordImplementation(this, _implementationData);
        }
        #endregion
    }

    /// <summary>
    /// Applies and removes the static keyword implementation.
    /// </summary>
    public class StaticKeywordImplementation : KeywordImplementation<StaticKeyword>, AbilityEffects.IEffectBlocker
    {
        //Constructors
        #region
        
        /// <summary>
        /// Inheritance constructor. Sets the keyword and implementation data containers.
        /// </summary>
        /// <param name="_keywordBase">The keyword data container.</param>
        /// <param name="_implementationData">The implementation data.</param>
        public StaticKeywordImplementation(StaticKeyword _keywordBase, KeywordImplementationData _implementationData) 
            : base(_keywordBase, _implementationData) { }
        #endregion

        //Can Apply Effect Overrides
        #region
        
        /// <summary>
        /// Determines if this SO can apply an Effect to the target entity.
        /// </summary>
        public bool bCanApplyEffect(EntityEffectDataEnums.EffectType _effectType)
        {
            //Blocks any effects that are not direct damage or player abilities.
            if (_effectType == EntityEffectDataEnums.EffectType.Damage || _effectType == EntityEffectDataEnums.EffectType.Special)
                return true;
            
            // Every other effect type is blocked while the entity is static.
            return false;
        }
        
        /// <summary>
        /// Determines if this SO can apply an Effect to the target entity.
        /// </summary>
        /// <param name="_eSubType">The sub type of Effect that is being applied.</param>
        /// <returns>True if the Effect can be applied. Returns false if otherwise.</returns>
        public bool bCanApplyEffectGroupSubType(EntityEffectGroup.EffectGroupSubType _eSubType)
        {
            // Only the effect type filter applies; no effect group subtype is blocked.
            return true;
        }

        /// <summary>
        /// Event fired when an EntityEffect has been blocked by this blocker.
        /// </summary>
        public void OnPreventedEffect(IEntityEffectHandler _IEntityEffectHandler) 
        {
            // Shows the shared Static block text for each prevented effect.
            EffectBlockMessageData data = new EffectBlockMessageData
            {
                m_strText = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityConditionConstants.StaticKeywordBlockMessage
            };
            
            // Null is passed for the second argument.
            UnityEventManager<EntityEvent>.Instance.TriggerEvent(new EntityEffectsBlockedEvent(_IEntityEffectHandler, null, data));
        }
        #endregion
        
        //Keyword Application and Removal
        #region
        
        /// <summary>
        /// Handles Keyword application logic.
        /// </summary>
        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter) 
        {
            // This instance is the blocker, so removal must pass the same instance.
            _entityTarget.SubComponent<EntityEffectHandler>().AddEffectBlocker(this);
            // Position and rotation are both frozen so the entity cannot move or turn.
            _entityTarget.AddRigidbodyConstraints(RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotation);
        }
        
        /// <summary>
        /// Handles Keyword removal logic.
        /// </summary>
        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData) 
        {
            _entityTarget.SubComponent<EntityEffectHandler>().RemoveEffectBlocker(this);
            // Removes the same constraint flags added on application.
            _entityTarget.RemoveRigidbodyConstraints(RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotation);
        }
        #endregion
    }
}
