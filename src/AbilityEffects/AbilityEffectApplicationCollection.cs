namespace ELLEDEX.AbilityEffects
{
    using System.Collections.Generic;

    using Entities.DataConditions;

    /// <summary>
    /// One effect with its type tag, as it is set up in the inspector.
    /// </summary>
    [System.Serializable]
    public class AbilityEffectTypePair
    {
        public AbilityEffectBase.EffectType m_eType;
        public AbilityEffectBase m_abilityEffect;
    }

    [System.Serializable]
    public class AbilityEffectApplicationCollection
    {
        /// <summary>
        /// These are the effects applied together under one condition and timing.
        /// </summary>
        public List<AbilityEffectTypePair> m_liEffects;

        /// <summary>
        /// Should we just always apply the effects, or should we check conditions?
        /// </summary>
        public EffectApplicationCondition m_eApplicationCondition;

        /// <summary>
        /// If _eApplicationCondition is not EffectApplicationCondition.None, these conditions are used to check.
        /// </summary>
        public EntityDataConditionList m_conditionList;

        /// <summary>
        /// When the condition is None, the condition list is not consulted.
        /// </summary>
        private bool bApplicationConditionNone { get { return m_eApplicationCondition == EffectApplicationCondition.None; } }

        /// <summary>
        /// This needs to be separate from the EntityDataConditionList's effects, as it's solely for whether or not to apply these effects or not.
        /// </summary>
        public AbilityEffectBase.EffectTiming m_eTiming = AbilityEffectBase.EffectTiming.OnStart;
    }
}
