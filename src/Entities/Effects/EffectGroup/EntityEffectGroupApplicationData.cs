/*
 * Carries the context for one application of an effect group: who first owned and who now owns it,
 * the target, the ability area and its usage data, the flags, any child groups, and a potency
 * value computed once at construction. Both constructors funnel into SetData. The entity
 * constructor derives the effect handler and physics receiver from the target entity. The
 * interface constructor takes them directly and leaves EntityTarget unset. Dispose nulls the
 * entity, area and handler references.
 */
using WelroRix.Singletons;
using ELLEDEX.AbilityArea;
using ELLEDEX.EntityAbilities;
using System;
using System.Collections.Generic;
using ELLEDEX.GameConstants;
using ELLEDEX.Entities.SubComponents;

namespace ELLEDEX.Entities.Effects.EffectGroup
{
    public class EntityEffectGroupApplicationData : IDisposable
    {
        public Entity EntityOriginalOwner { get; private set; }
        public Entity EntityOwner { get; private set; }
        public Entity EntityTarget { get; private set; }
        public AbilityAreaObject AbilityArea { get; private set; }
        public AbilityUsageData AbilityUsageData { get; private set; }
        public List<EntityEffectGroup> liChildEffectGroups { get; private set; }
        public AbilityConstants.AbilityPotency AbilityPotency { get; private set; }
        public bool bIsInnate { get; private set; }
        public bool bIsContact { get; private set; }
        public IEntityEffectHandler IEntityEffectHandler { get; private set; }
        public IPhysicsEffectReceiver IPhysicsEffectReceiver { get; private set; }

        /// <summary>
        /// Sets EntityTarget before SetData so that CalculatePotency can read the target's tier. A
        /// null target yields a null effect handler, and potency falls back to tier 0 against tier
        /// 0.
        /// </summary>
        public EntityEffectGroupApplicationData(
            Entity _entityOriginalOwner,
            Entity _entityOwner,
            Entity _entityTarget,
            AbilityAreaObject _abilityArea,
            bool _bIsInnate,
            bool _bIsContact,
            List<EntityEffectGroup> _liChildEffectGroups = null)
        {
            EntityTarget = _entityTarget;
            // The target entity itself is passed on as the physics receiver, so here both handler
            // and receiver come from the same entity.
            EntityEffectHandler entityEffectHandler = EntityTarget != null ? EntityTarget.SubComponent<EntityEffectHandler>() : null;
            SetData(_entityOriginalOwner, _entityOwner, entityEffectHandler, EntityTarget, _abilityArea, _bIsInnate, _bIsContact, _liChildEffectGroups);
        }

        /// <summary>
        /// Never assigns EntityTarget, so it stays null and CalculatePotency always takes the 0, 0
        /// branch for data built this way.
        /// </summary>
        public EntityEffectGroupApplicationData(
            Entity _entityOriginalOwner,
            Entity _entityOwner,
            IEntityEffectHandler _IEffectHandler,
            IPhysicsEffectReceiver _IPhysicsEffectReceiver,
            AbilityAreaObject _abilityArea,
            bool _bIsInnate,
            bool _bIsContact,
            List<EntityEffectGroup> _liChildEffectGroups)
        {
            SetData(_entityOriginalOwner, _entityOwner, _IEffectHandler, _IPhysicsEffectReceiver, _abilityArea, _bIsInnate, _bIsContact, _liChildEffectGroups);
        }

        private void SetData(
            Entity _entityOriginalOwner,
            Entity _entityOwner,
            IEntityEffectHandler _IEffectHandler,
            IPhysicsEffectReceiver _IPhysicsEffectReceiver,
            AbilityAreaObject _abilityArea,
            bool _bIsInnate,
            bool _bIsContact,
            List<EntityEffectGroup> _liChildEffectGroups)
        {
            EntityOriginalOwner = _entityOriginalOwner;
            EntityOwner = _entityOwner;
            IEntityEffectHandler = _IEffectHandler;
            IPhysicsEffectReceiver = _IPhysicsEffectReceiver;
            AbilityArea = _abilityArea;
            // Null-conditional, so an application without an ability area leaves AbilityUsageData
            // null.
            AbilityUsageData = _abilityArea?.AbilityUsageData;
            // Must run after AbilityArea is assigned on the line above, because the potency check
            // reads that property rather than the parameter.
            CalculatePotency(_abilityArea);
            bIsInnate = _bIsInnate;
            bIsContact = _bIsContact;
            liChildEffectGroups = _liChildEffectGroups;
        }

        private void CalculatePotency(AbilityAreaObject _abilityArea)
        {
            // The tiered lookup is used only when there is an area, its ability is ordinary and a
            // target is known. For example, a tier 2 ordinary ability hitting a tier 1 entity
            // calls GetAbilityPotency(2, 1), while an innate area-less effect calls
            // GetAbilityPotency(0, 0).
            if (AbilityArea != null && _abilityArea.AbilityUsageData.Ability.bTypeIsOrdinary && EntityTarget != null)
            {
                AbilityPotency = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.AbilityConstants.GetAbilityPotency(_abilityArea.AbilityUsageData.Ability.iAbilityTier, EntityTarget.DataSheetInstance.iEntityTier);
            }
            else
            {
                AbilityPotency = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.AbilityConstants.GetAbilityPotency(0, 0);
            }
        }

        /// <summary>
        /// Clears references to the owner, target, area, usage data, physics receiver and effect
        /// handler. EntityOriginalOwner, potency, the flags and the child group list keep their
        /// values.
        /// </summary>
        public void Dispose()
        {
            EntityOwner = null;
            EntityTarget = null;
            AbilityArea = null;
            AbilityUsageData = null;
            IPhysicsEffectReceiver = null;
            IEntityEffectHandler = null;
        }
    }
}
