using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.Keywords
{
    /// <summary>
    /// A scriptable object defining a Timeless keyword.
    /// </summary>
    [CreateAssetMenu(fileName = "TimelessKeyword", menuName = "Entities/Keywords/Timeless")]
    public class TimelessKeyword : KeywordBase
    {
        /// <summary>
        /// Keeps the entity running at normal speed regardless of game speed.
        /// </summary>
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData) 
        {
            // Each application gets its own implementation instance.
            return new TimelessKeywordImplementation(this, _implementationData);
        }
    }

    /// <summary>
    /// Applies and removes the timeless keyword implementation.
    /// </summary>
    public class TimelessKeywordImplementation : KeywordImplementation<TimelessKeyword>, AbilityEffects.IEffectBlocker
    {
        //Constructors
        #region
        
        /// <summary>
        /// Inheritance constructor. Sets the keyword and implementation data containers.
        /// </summary>
        /// <param name="_keywordBase">The keyword data container.</param>
        /// <param name="_implementationData">The implementation data.</param>
        public TimelessKeywordImplementation(TimelessKeyword _keywordBase, KeywordImplementationData _implementationData) 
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
            
            // Every other effect type is blocked while the entity is timeless.
            return false;
        }
        
        /// <summary>
        /// Determines if this SO can apply an Effect to the target entity.
        /// </summary>
        /// <param name="_eSubType">The sub type of Effect that is being applied.</param>
        /// <returns>True if the Effect can be applied. Returns false if otherwise.</returns>
        public bool bCanApplyEffectGroupSubType(EntityEffectGroup.EffectGroupSubType _eSubType)
        {
            // No effect group subtype is filtered.
            return true;
        }

        /// <summary>
        /// Event fired when an EntityEffect has been blocked by this blocker.
        /// </summary>
        public void OnPreventedEffect(IEntityEffectHandler _IEntityEffectHandler) { }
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
            // Inverse of the game scale cancels it: at 0.5 the entity gets 2, so it moves at
            // normal speed; a paused game (scale 0) leaves the entity at 1.
            _entityTarget.SetTimeScale(Time.timeScale > 0f ? 1f / Time.timeScale : 1f);
            // Follows later game speed changes until removal.
            World.GameTime.OnTimeScaleChanged += OnGameTimeScaleChanged;
        }

        /// <summary>
        /// Same inverse as at application, for the new scale.
        /// </summary>
        private void OnGameTimeScaleChanged(float _fTimeScale)
        {
            // Uses the stored target, since the event carries only the scale.
            m_implementationData.m_entityTarget.SetTimeScale(_fTimeScale > 0f ? 1f / _fTimeScale : 1f);
        }

        /// <summary>
        /// Handles Keyword removal logic.
        /// </summary>
        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData) 
        {
            // Unsubscribed before reverting so a scale change cannot reapply the inverse
            // afterwards.
            World.GameTime.OnTimeScaleChanged -= OnGameTimeScaleChanged;
            _entityTarget.SubComponent<EntityEffectHandler>().RemoveEffectBlocker(this);
            // Returns to default rather than a saved value.
            _entityTarget.RevertTimeScaleToDefault();
        }
        #endregion
    }
}
