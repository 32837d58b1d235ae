/*
 * Serializable data for an AI agent: AIAction pairs an ability with the agent states it may be
 * used in, its conditions and cooldown ranges, and AITargeting holds the settings for choosing a
 * target. Both classes only store values set in the inspector and expose them through read-only
 * properties; nothing here checks them or acts on them.
 */
using System;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.EntityAbilities;
using UnityEngine;

namespace ELLEDEX.AI.Behaviors
{
    [Serializable]
    public class AIAction
    {
        /// <summary>
        /// The values are powers of two so states can be combined. Example: Idle | Aggro is 5,
        /// which marks an action as usable in both states.
        /// </summary>
        [Flags]
        public enum AIAgentStates
        {
            None = 0,
            Idle = 1,
            Alert = 2,
            Aggro = 4,
            Custom = 8

        }

        [SerializeField]
        private AIAgentStates m_stateUsability = AIAgentStates.Aggro;

        /// <summary>
        /// The field has an interface type, which Unity's serializer cannot store, so it is
        /// serialized through Odin.
        /// </summary>
        [Sirenix.Serialization.OdinSerializeAttribute]
        private IAbilityGetter p_ability = default;
        public IAbilityGetter Ability => p_ability;
        public AIAgentStates StateUsability => m_stateUsability;

        [TooltipAttribute("If true, conditions are checked before each ability in a chain is started. Chain is not continued if condition is not true. If false, conditions are only checked at the start of a chain. ")]
        [SerializeField]
        private bool m_bCheckPerChainAbility = false;
        public bool bCheckPerChainAbility => m_bCheckPerChainAbility;
        [SerializeField]
        [EntityOwnerConditionList]
        private EntityDataConditionList m_conditionList = new EntityDataConditionList();
        public EntityDataConditionList ConditionList => m_conditionList;

        /// <summary>
        /// FormerlySerializedAs lets Unity load values stored under m_fAbilityCooldown into this
        /// field.
        /// </summary>
        [SerializeField, UnityEngine.Serialization.FormerlySerializedAs("m_fAbilityCooldown")]
        private float m_fMinAbilityCooldown;
        public float fMinAbilityCooldown => m_fMinAbilityCooldown;
        /// <summary>
        /// Cooldowns come in min/max pairs, one pair for the regular cooldown and one for the
        /// initial cooldown; nothing here requires min to be at most max.
        /// </summary>
        [SerializeField]
        private float m_fMaxAbilityCooldown;
        public float fMaxAbilityCooldown => m_fMaxAbilityCooldown;

        [SerializeField]
        private float m_fMinInitialAbilityCooldown;
        public float fMinInitialAbilityCooldown => m_fMinInitialAbilityCooldown;
        [SerializeField]
        private float m_fMaxInitialAbilityCooldown;
        public float fMaxInitialAbilityCooldown => m_fMaxInitialAbilityCooldown;


    }

    
    [System.Serializable]
    public class AITargeting
    {
        /// <summary>
        /// Unity serializes enums by their integer value, so inserting or reordering members would
        /// change which behavior existing assets load.
        /// </summary>
        public enum TargetingBehavior
        {
            SelfForward,
            Closest,
            RandomInRange,
            MostDamagedAbsolute,
            MostDamagedRelative,
            ClosestInLoS,
            NoTarget,
            DEPRECATEDConditional,
            ClosestToAffiliationInRange,
            Scripted
        }

        [SerializeField]
        [TooltipAttribute("Conditional should not be used!")]
        private TargetingBehavior m_eTargetingBehavior = TargetingBehavior.SelfForward;

        [SerializeField]
        private Entities.EntityDataEnums.DispositionPreset m_eClosestAffiliationInRangeDispositionPreset;

        [EntityOwnerConditionList]
        [SerializeField]
        private EntityDataConditionList m_targetingConditions = new EntityDataConditionList(false);
        public ELLEDEX.Entities.DataConditions.EntityDataConditionList TargetingConditions => m_targetingConditions;

        [SerializeField]
        private bool m_bUseTargetExclusionConditions = false;

        [EntityOwnerConditionList]
        [SerializeField]
        private EntityDataConditionList m_targetExclusionConditions = new EntityDataConditionList(false);

        [SerializeField]
        private Entities.EntityDataEnums.DispositionPreset m_eDispositionPreset;
        [SerializeField]
        private bool m_bTargetThroughWalls = false;
        [SerializeField]
        private bool m_bUseTrickAffiliation = false;

        /// <summary>
        /// Defaults to 3.
        /// </summary>
        [SerializeField]
        private float m_fTargetingCooldown = 3;
        [TooltipAttribute("If true, targeting prevention conditions are used. Targeting Prevention Conditions are used to determine whether or not the agent is allowed to target.")]
        [SerializeField]
        private bool m_bUseTargetingPreventionConditions = false;
        [TooltipAttribute("Targeting Prevention Conditions are used to determine whether or not the agent is allowed to target.")]
        [SerializeField]
        private EntityDataConditionList m_targetingPreventionConditions = new EntityDataConditionList(false);

        public TargetingBehavior eTargetingBehavior => m_eTargetingBehavior;
        public Entities.EntityDataEnums.DispositionPreset eClosestAffiliationInRangeDispositionPreset => m_eClosestAffiliationInRangeDispositionPreset;
        public EntityDataConditionList TargetExclusionConditions => m_targetExclusionConditions;

        public Entities.EntityDataEnums.DispositionPreset eDispositionPreset => m_eDispositionPreset;
        public bool bTargetThroughWalls => m_bTargetThroughWalls;
        public bool bUseTrickAffiliation => m_bUseTrickAffiliation;

        public float fTargetingCooldown => m_fTargetingCooldown;
        public bool bUseTargetExclusionConditions => m_bUseTargetExclusionConditions;
        public bool bUseTargetingPreventionConditions => m_bUseTargetingPreventionConditions;
        public EntityDataConditionList TargetingPreventionConditions => m_targetingPreventionConditions;
        /// <summary>
        /// True for NoTarget and SelfForward, the two behaviors that have no target to match
        /// against a disposition.
        /// </summary>
        private bool bHideDispositionPreset => eTargetingBehavior == TargetingBehavior.NoTarget || eTargetingBehavior == TargetingBehavior.SelfForward;

    }
}
