namespace ELLEDEX.AbilityEffects
{
    using Entities;

    using AbilityArea;
    using GameConstants;

/// <summary>
/// This is a class for defining Ability Effect Recipes.  Working Implementation data should reside in the implmentation classes which derive from these
/// </summary>
public class AbilityEffectImplementationData
    {
        public Entity m_entityOwner;
        public Entity m_entityTarget;

        /// <summary>
        /// Only generated affects are innate
        /// </summary>
        public bool m_bInnateEffect;
        public AbilityAreaObject m_abilityAreaOwner;
        public EffectConstants m_effectConstants;

        /// <summary>
        /// The area owner is optional; effects that do not come from an area leave it null.
        /// </summary>
        public AbilityEffectImplementationData(Entity _entityOwner, Entity _entityTarget, EffectConstants _effectConstants, bool _bInnateEffect, AbilityAreaObject _abilityAreaOwner = null)
        {
            m_entityOwner = _entityOwner;
            m_effectConstants = _effectConstants;
            m_entityTarget = _entityTarget;
            m_bInnateEffect = _bInnateEffect;

            m_abilityAreaOwner = _abilityAreaOwner;
        }
    }

    /// <summary>
    /// A Generic Ability Effect that runs the effect on the Entity.  This will need a working reference to the EffectImplementationData
    /// </summary>
    public abstract class GenericAbilityEffectBase<TEffectImplementation> : AbilityEffectBase where TEffectImplementation : AbilityEffectImplementationBase
    {
        /// <summary>
        /// Each recipe creates its own implementation instance, so runtime state is held per use
        /// and not on the shared asset.
        /// </summary>
        public abstract TEffectImplementation CreateGenericInstance(AbilityEffectImplementationData _effectImplementationData);
    }
}
