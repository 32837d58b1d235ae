/*
 * Holds the runtime state of one effect applied to one target, driven from outside in a fixed
 * order: OnBeforeApply, then ApplyToTarget, then Update each frame, with bShouldExpire and
 * bCanRemoveEffect deciding when RemoveFromTarget is called. Update advances the elapsed time,
 * fires ticks at the tick rate from the shared effect constants, runs the subclass hook and raises
 * an updated event. Continuous effects keep a list of source entities, so several sources can
 * sustain one instance; reapplying a non-continuous effect resets its timer instead. Once a
 * subclass confirms removal, the instance is disposed and later removals are ignored.
 */
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.Entities;
using ELLEDEX.EntityAbilities;
using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.AbilityEffects
{
    public abstract class AbilityEffectImplementationBase
    {
        public AbilityEffectBase AbilityEffectBase { get; private set; }

        public Entity EntityTarget => m_implementationData.m_entityTarget;
        protected Entity EntityOwner => m_implementationData.m_entityOwner;

        public bool bIsInnate => m_implementationData.m_bInnateEffect;

        protected AbilityEffectImplementationData m_implementationData;

        /// <summary>
        /// Seconds since application or the last refresh; Temporary effects compare it with
        /// fDuration.
        /// </summary>
        protected float m_fTimeSinceApplied;
        public float fTimeSinceApplied => m_fTimeSinceApplied;
        /// <summary>
        /// Leftover time carried between ticks, so time past the tick rate in one frame is not
        /// lost.
        /// </summary>
        protected float m_fTimeSinceLastTick;

        //Continuous Stuff
        private bool m_bIsContinuous;
        /// <summary>
        /// Created on the first source. Null and empty both count as having no sources.
        /// </summary>
        private List<Entity> m_liContinuousSources;

        //VFX
        private AutoRecycleParticleSystem m_effectContinuousVfxInstance;

        //Events
        private AbilityEffectUpdatedEvent m_updatedEvent;
        protected AbilityUsageData m_abilityUsageData;

        /// <summary>
        /// Subclasses set this to false to skip periodic ticks entirely, as
        /// KeywordEffectImplementation does.
        /// </summary>
        protected bool m_bHandleTicks = true;
        private bool m_bDisposed = false;

        public AbilityEffectImplementationBase(AbilityEffectBase _abilityEffectBase, AbilityEffectImplementationData _effectImplementationData)
        {
            this.AbilityEffectBase = _abilityEffectBase;

            m_implementationData = _effectImplementationData;

            // One event object is made here and reused on every Update instead of being allocated
            // each frame.
            m_updatedEvent = new AbilityEffectUpdatedEvent(this);

            m_bIsContinuous = _abilityEffectBase.eDurationType == AbilityEffectBase.DurationType.Continuous;
        }

        public void Update(float _fDeltaTime)
        {
            m_fTimeSinceApplied += _fDeltaTime;

            // Elapsed time is advanced before the tick and OnUpdate, so both see the current
            // value; DamageEffectImplementation's OnUpdate may then roll it back.
            HandleTick(_fDeltaTime);

            OnUpdate(_fDeltaTime);

            UnityEventManager<AbilityEffectEvent>.Instance.TriggerEvent(m_updatedEvent);
        }

        protected virtual void HandleTick(float _fDeltaTime)
        {
            if (!m_bHandleTicks || AbilityEffectBase.eDurationType == AbilityEffectBase.DurationType.Instant)
                return;

            m_fTimeSinceLastTick += _fDeltaTime;

            // At most one tick fires per Update. With a 0.5 s rate and a 1.2 s frame, one tick
            // fires and 0.7 s carries over, so the next frame ticks again even with a 0.01 s
            // delta, leaving 0.21.
            if (m_fTimeSinceLastTick >= m_implementationData.m_effectConstants.fContinuousEffectTickRate)
            {
                m_fTimeSinceLastTick -= m_implementationData.m_effectConstants.fContinuousEffectTickRate;
                // Passes the tick rate, not the frame delta, so subclasses scale per-second values
                // by the tick interval.
                OnApplyToTarget(m_implementationData.m_effectConstants.fContinuousEffectTickRate);
            }
        }

        protected abstract void OnApplyToTarget(float _fTickRate = 0f);

        public virtual bool bCanRemoveEffect()
        {
            // Non-continuous effects can always be removed; continuous ones only once every source
            // has been removed.
            return !m_bIsContinuous || m_liContinuousSources == null || m_liContinuousSources.Count == 0;
        }

        public bool bShouldExpire()
        {
            switch (AbilityEffectBase.eDurationType)
            {
                case AbilityEffectBase.DurationType.Temporary:
                    return m_fTimeSinceApplied >= AbilityEffectBase.fDuration;
                case AbilityEffectBase.DurationType.Persistent:
                case AbilityEffectBase.DurationType.Continuous:
                    return false;
            }

            // Instant, and any value not listed above, falls through to true, so an Instant effect
            // is due to expire at once.
            return true;
        }

        /// <summary>
        /// Called when the same effect reaches a target that already has it: a continuous effect
        /// adds the new source, and any other effect restarts its duration.
        /// </summary>
        public void OnAppliedWhileActive(Entity _entitySource)
        {
            if (m_bIsContinuous)
            {
                TryAddContinuousSource(_entitySource);
                return;
            }

            Refresh();
        }

        private void TryAddContinuousSource(Entity _source)
        {
            if (m_liContinuousSources == null)
                m_liContinuousSources = new List<Entity>();

            // A source is counted once, so one removal of it clears it.
            if (m_liContinuousSources.Contains(_source))
                return;

            m_liContinuousSources.Add(_source);
        }

        private void TryRemoveContinuousSource(Entity _source)
        {
            if (m_liContinuousSources == null || !m_liContinuousSources.Contains(_source))
                return;

            m_liContinuousSources.Remove(_source);

            // If the current owner stops, ownership passes to the earliest remaining source; when
            // none remain, the owner is left unchanged.
            if (EntityOwner == _source)
            {
                if (m_liContinuousSources.Count > 0)
                    m_implementationData.m_entityOwner = m_liContinuousSources[0];
            }
        }

        void Refresh()
        {
            m_fTimeSinceApplied = 0f;
        }

        public void OnBeforeApply()
        {
            OnBeforeApplyImplementation();
        }

        public void ApplyToTarget()
        {
            // The ability area is optional. Without one there is no usage data and no dependency
            // is registered.
            m_abilityUsageData = m_implementationData.m_abilityAreaOwner?.AbilityUsageData;

            // Paired with RemoveDependency in Dispose.
            m_abilityUsageData?.AddDependency(this);

            // The applying owner counts as the first continuous source.
            if (m_bIsContinuous)
                TryAddContinuousSource(EntityOwner);

            // The handle is kept so RemoveFromTarget can stop this looping VFX later.
            if (AbilityEffectBase.OnEffectContinuousParticleSystem != null)
                m_effectContinuousVfxInstance = EntityTarget.SpawnCenterParentedVFX(AbilityEffectBase.OnEffectContinuousParticleSystem);

            if (AbilityEffectBase.OnEffectActivationParticleSystem != null)
                EntityTarget.SpawnCenterParentedVFX(AbilityEffectBase.OnEffectActivationParticleSystem);

            if (bDoInstantApplication())
                OnApplyToTarget();
        }

        private bool bDoInstantApplication()
        {
            // Instant effects always apply at once. Others apply at once unless the subclass opts
            // out; DamageEffectImplementation and HitpointEffectImplementation opt out, so they
            // wait for the first tick.
            return AbilityEffectBase.eDurationType == AbilityEffectBase.DurationType.Instant || !bSkipInstantApplicationWhenNotInstant();
        }

        protected virtual bool bSkipInstantApplicationWhenNotInstant()
        {
            return false;
        }

        public void RemoveFromTarget(EffectRemovalData _effectRemovalData)
        {
            if (m_bDisposed)
            {
                Debug.Log("Tried to remove effect that was already disposed");
                return;
            }

            if (m_bIsContinuous)
            {
                // Only a stopped continuous ability removes just its own source. Any other reason
                // clears every source at once, after which bCanRemoveEffect allows removal.
                if (_effectRemovalData.m_eRemovalReason == EffectRemovalData.RemovalReason.ContinuousAbilityStopped)
                {
                    TryRemoveContinuousSource(_effectRemovalData.m_continuousAbilitySourceStopped);
                }
                else
                    m_liContinuousSources = null;
            }

            // The subclass decides whether teardown goes ahead; while it returns false, the
            // instance stays live and undisposed.
            if (bRemoveImplementation())
            {
                if (m_effectContinuousVfxInstance != null)
                {
                    // bForceStop is true only when the target entity was destroyed.
                    bool bForceStop = _effectRemovalData.m_eRemovalReason == EffectRemovalData.RemovalReason.EntityDestroyed;

                    m_effectContinuousVfxInstance.Stop(true, ParticleSystemStopBehavior.StopEmitting, bForceStop);
                    m_effectContinuousVfxInstance = null;
                }

                // The subclass hook runs before the removed event and before Dispose clears
                // m_implementationData, so it can still read the target and owner.
                OnEffectRemoved(_effectRemovalData);

                UnityEventManager<AbilityEffectEvent>.Instance.TriggerEvent(new AbilityEffectRemovedEvent(this));

                Dispose();
            }
        }

        protected abstract bool bRemoveImplementation();

        protected virtual void OnBeforeApplyImplementation()
        {
        }

        protected virtual void OnUpdate(float _fDeltaTime)
        {
        }

        protected virtual void OnEffectRemoved(EffectRemovalData _effectRemovalData)
        {
        }

        /// <summary>
        /// Releases references and the usage-data dependency; m_bDisposed turns later
        /// RemoveFromTarget calls into a logged no-op.
        /// </summary>
        void Dispose()
        {
            Debug.Log("Dispose Effect " + AbilityEffectBase.strName);

            m_implementationData = null;

            m_effectContinuousVfxInstance = null;

            m_updatedEvent = null;

            if (m_abilityUsageData != null)
            {
                m_abilityUsageData.RemoveDependency(this);
                m_abilityUsageData = null;
            }

            m_liContinuousSources = null;

            m_bDisposed = true;
        }
    }

    /// <summary>
    /// Typed layer over the base, so subclasses read their own asset's fields through AbilityEffect
    /// without casting; it holds the same asset as AbilityEffectBase.
    /// </summary>
    public abstract class AbilityEffectImplementation<TAbilityEffectBase> : AbilityEffectImplementationBase
           where TAbilityEffectBase : AbilityEffectBase
    {
        public TAbilityEffectBase AbilityEffect { get; private set; }

        public AbilityEffectImplementation(TAbilityEffectBase _abilityEffect, AbilityEffectImplementationData _effectImplementationData) : base(_abilityEffect, _effectImplementationData)
        {
            AbilityEffect = _abilityEffect;
        }
    }
}
