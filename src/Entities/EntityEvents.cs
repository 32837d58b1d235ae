/*
 * Defines the payloads sent through the entity event manager; each carries the entity that raised
 * it, or null for the mana tick and blocked-effect events. Lifecycle events hold an
 * EntityDestroyData, and their Dispose methods drop that reference; only EntityDestroyedEvent also
 * disposes the data itself. EntityTakeDamageEvent splits one hit into health and shield parts,
 * which can be read one at a time or summed. EntityEventManager adds a timer to the generic queue
 * and raises one shared mana tick event each time the configured tick interval has elapsed.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.AbilityEffects;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.SubComponents;
using static ELLEDEX.Entities.SubComponents.Damage;
using ELLEDEX.Keywords;
using System.Collections.Generic;
using UnityEngine;
using ELLEDEX.GameConstants;

namespace ELLEDEX.Entities
{
    public abstract class EntityEvent : GameEvent
    {
        /// <summary>
        /// Null for events that are not tied to one entity, such as EntityManaTickEvent and
        /// EntityEffectsBlockedEvent.
        /// </summary>
        public Entity m_entitySender;

        public EntityEvent(Entity _entitySender)
        {
            m_entitySender = _entitySender;
        }
    }

    public class EntitySpawnedEvent : EntityEvent
    {
        public int m_iRewiredPlayer;
        public EntityManager.EntitySpawnCause m_eSpawnCause;

        /// <summary>
        /// m_iRewiredPlayer is -1 unless the caller passes a player index.
        /// </summary>
        public EntitySpawnedEvent(Entity _entitySender, EntityManager.EntitySpawnCause _eSpawnCause, int _iRewiredPlayer = -1) : base(_entitySender)
        {
            m_eSpawnCause = _eSpawnCause;
            m_iRewiredPlayer = _iRewiredPlayer;
        }
    }

    public class EntityBecameCompanionEvent : EntityEvent
    {
        public EntityBecameCompanionEvent(Entity _entitySender) : base(_entitySender) { }
    }

    /// <summary>
    /// Derives from EntitySpawnedEvent, so it carries the same cause and player fields.
    /// </summary>
    public class BeforeEntitySpawnedEvent : EntitySpawnedEvent
    {
        public BeforeEntitySpawnedEvent(Entity _entitySender, EntityManager.EntitySpawnCause _eSpawnCause, int _iRewiredPlayer = -1)
            : base(_entitySender, _eSpawnCause, _iRewiredPlayer) { }
    }

    public class EntityInitializedEvent : EntityEvent
    {
        public EntityInitializedEvent(Entity _entitySender) : base(_entitySender) { }
    }

    public class BeforeEntityDefeatedEvent : EntityEvent
    {
        public EntityDestroyData m_destroyData;

        public BeforeEntityDefeatedEvent(Entity _entitySender, EntityDestroyData _destroyData) : base(_entitySender)
        {
            m_destroyData = _destroyData;
        }

        public override void Dispose()
        {
            // Drops only the reference; the destroy data is disposed by EntityDestroyedEvent, not
            // here.
            base.Dispose();

            m_destroyData = null;
        }
    }

    public class EntityDefeatedEvent : EntityEvent
    {
        public EntityDestroyData m_destroyData;

        public EntityDefeatedEvent(Entity _entitySender, EntityDestroyData _destroyData) : base(_entitySender)
        {
            m_destroyData = _destroyData;
        }

        public override void Dispose()
        {
            base.Dispose();

            m_destroyData = null;
        }
    }

    public class EntityRestoredEvent : EntityEvent
    {
        public bool m_bWasDefeated;

        public EntityRestoredEvent(Entity _entitySender, bool _bWasDefeated) : base(_entitySender)
        {
            m_bWasDefeated = _bWasDefeated;
        }
    }

    public class BeforeEntityDestroyedEvent : EntityEvent
    {
        public EntityDestroyData m_destroyData;

        public BeforeEntityDestroyedEvent(Entity _entitySender, EntityDestroyData _destroyData) : base(_entitySender) => m_destroyData = _destroyData;

        public override void Dispose() => m_destroyData = null;
    }

    public class EntityDestroyedEvent : EntityEvent
    {
        public EntityDestroyData m_destroyData;

        public EntityDestroyedEvent(Entity _entitySender, EntityDestroyData _destroyData) : base(_entitySender) => m_destroyData = _destroyData;

        public override void Dispose()
        {
            // Disposes the destroy data before dropping it, which clears its effect references.
            // m_destroyData must not be null here, or this throws.
            m_destroyData.Dispose();
            m_destroyData = null;
        }
    }

    public class EntityTargetableConditionStateChangedEvent : EntityEvent
    {
        public EntityTargetableConditionStateChangedEvent(Entity _entitySender) : base(_entitySender) { }
    }

    public class EntityManaTickEvent : EntityEvent
    {
        /// <summary>
        /// Has no sender; EntityEventManager reuses one instance for every tick.
        /// </summary>
        public EntityManaTickEvent() : base(null) { }
    }

    public class EntityManaChangedEvent : EntityEvent
    {
        /// <summary>
        /// The constructor leaves these three at 0; they hold only what is assigned after
        /// construction.
        /// </summary>
        public int m_iManaBeforeChange;
        public int m_iManaValue;
        public int m_iMaxMana;

        public EntityManaChangedEvent(Entity _entitySender) : base(_entitySender) { }
    }

    public class EntityAbilityPoweredEvent : EntityEvent
    {
        public bool m_bPowered;

        public EntityAbilityPoweredEvent(Entity _entitySender) : base(_entitySender) { }
    }

    public class EntityCastEvent : EntityEvent
    {
        public bool m_bRecovery;
        public bool m_bShowChargeBar;

        public EntityCastEvent(Entity _entitySender, bool _bRecovery, bool _bShowCastBar) : base(_entitySender)
        {
            m_bRecovery = _bRecovery;
            // The constructor parameter is named for a cast bar but is stored as m_bShowChargeBar.
            m_bShowChargeBar = _bShowCastBar;
        }
    }

    public class EntityStartCastingEvent : EntityCastEvent
    {
        public Sprite m_abilityIcon;

        public EntityStartCastingEvent(Entity _entitySender, bool _bRecovery, bool _bShowCastBar = true) : base(_entitySender, _bRecovery, _bShowCastBar) { }
    }

    public class EntityUpdateCastEvent : EntityCastEvent
    {
        public float m_fProgress;

        public EntityUpdateCastEvent(Entity _entitySender, bool _bRecovery, bool _bShowCastBar = true) : base(_entitySender, _bRecovery, _bShowCastBar) { }
    }

    public class EntityStopCastingEvent : EntityCastEvent
    {
        public EntityAbilityHandler.FinishUsingAbilityMode m_eFinishMode;

        /// <summary>
        /// Always reports recovery as false and the bar as shown; m_eFinishMode is set separately.
        /// </summary>
        public EntityStopCastingEvent(Entity _entitySender) : base(_entitySender, false, true) { }
    }

    public class EntityKeywordsChangedEvent : EntityEvent
    {
        /// <summary>
        /// True when built from application data and false when built from removal data; only the
        /// matching data field is set.
        /// </summary>
        public bool m_bApplied;
        public KeywordApplicationData m_applicationData;
        public KeywordRemovalData m_removalData;

        public EntityKeywordsChangedEvent(Entity _entitySender, KeywordApplicationData _applicationData) : base(_entitySender)
        {
            m_applicationData = _applicationData;
            m_bApplied = true;
        }

        public EntityKeywordsChangedEvent(Entity _entitySender, KeywordRemovalData _removalData) : base(_entitySender)
        {
            m_removalData = _removalData;
            m_bApplied = false;
        }

        public override void Dispose()
        {
            base.Dispose();

            // Disposes whichever data object this event was built with; the other one is null and
            // is skipped.
            if (m_applicationData != null)
            {
                m_applicationData.Dispose();
                m_applicationData = null;
            }
            if (m_removalData != null)
            {
                m_removalData.Dispose();
                m_removalData = null;
            }
        }
    }

    public class EntityWeightChangedEvent : EntityEvent
    {
        public EntityWeight m_newWeight;

        public EntityWeightChangedEvent(Entity _entitySender, EntityWeight _newWeight) : base(_entitySender)
        {
            m_newWeight = _newWeight;
        }
    }

    public class EntityAffiliationChangedEvent : EntityEvent
    {
        public EntityDataEnums.Affiliation m_eNewAffiliation;

        public EntityAffiliationChangedEvent(Entity _entitySender, EntityDataEnums.Affiliation _eNewAffiliation) : base(_entitySender)
        {
            m_eNewAffiliation = _eNewAffiliation;
        }
    }

    public class EntityEffectsBlockedEvent : EntityEvent
    {
        public List<EffectBlockMessageData> m_liMessageDatas;
        public EffectBlockMessageData messageData;
        public IEntityEffectHandler m_IEffectHandler;

        /// <summary>
        /// Not tied to one sender. It carries a list of block messages, a single message, both or
        /// neither, since all of them are optional.
        /// </summary>
        public EntityEffectsBlockedEvent(IEntityEffectHandler _IEffectHandler, List<EffectBlockMessageData> _liMessageDatas = null,
            EffectBlockMessageData _messageData = null) : base(null)
        {
            m_IEffectHandler = _IEffectHandler;
            m_liMessageDatas = _liMessageDatas;
            messageData = _messageData;
        }
    }

    public class EntityTakeDamageEvent : EntityEvent
    {
        public bool m_bHideHitpointChanges;
        public bool m_bEntityIsVulnerable;
        public float m_fTotalBaseDamage;
        public float m_fDamageMultiplier;
        public float m_fTotalActualDamage;
        public DamageType m_eDamageType;
        public EntityDamageEffectImplementation m_effectImplementation;

        /// <summary>
        /// Slot 0 holds health damage and slot 1 holds shield damage. HealthDamageData is a struct,
        /// so the slots are written in place; the readonly field fixes only the array, not its
        /// contents.
        /// </summary>
        public readonly HealthDamageData[] m_arDamageTakenOfType;

        public EntityTakeDamageEvent(Entity _entitySender) : base(_entitySender)
        {
            // Struct elements start zeroed, so both damage amounts are 0 until SetDamageData fills
            // them.
            m_arDamageTakenOfType = new HealthDamageData[2];
            m_arDamageTakenOfType[0].m_eHealthType = EntityHealth.HealthType.Health;
            m_arDamageTakenOfType[1].m_eHealthType = EntityHealth.HealthType.Shield;
        }

        public void SetDamageData(EntityHealth.HealthType _eHealthType, float m_fDamageToHealthType, float _fTotalBaseDamage,
            float _fDamageMultiplier, float _fTotalActualDamage, DamageType _eDamageType)
        {
            // Only the slot for the given health type takes the damage amount; any other type
            // writes no slot but still replaces the totals below. Calling once for Health and once
            // for Shield fills both slots, and the second call's totals are the ones kept.
            if (_eHealthType == EntityHealth.HealthType.Health)
            {
                m_arDamageTakenOfType[0].m_eHealthType = _eHealthType;
                m_arDamageTakenOfType[0].m_fDamageToHealthType = m_fDamageToHealthType;
            }
            else if (_eHealthType == EntityHealth.HealthType.Shield)
            {
                m_arDamageTakenOfType[1].m_eHealthType = _eHealthType;
                m_arDamageTakenOfType[1].m_fDamageToHealthType = m_fDamageToHealthType;
            }

            // Totals are overwritten on every call rather than added up.
            m_fTotalBaseDamage = _fTotalBaseDamage;
            m_fDamageMultiplier = _fDamageMultiplier;
            m_fTotalActualDamage = _fTotalActualDamage;
            m_eDamageType = _eDamageType;
        }

        /// <summary>
        /// Returns a copy of the struct, so changing the result does not change the event.
        /// </summary>
        public HealthDamageData GetDamageData(EntityHealth.HealthType _eHealthType)
        {
            switch (_eHealthType)
            {
                case EntityHealth.HealthType.Health:
                    return m_arDamageTakenOfType[0];
                case EntityHealth.HealthType.Shield:
                    return m_arDamageTakenOfType[1];

                // Types other than Health and Shield fall back to the health slot.
                default: return m_arDamageTakenOfType[0]; ;
            }
        }

        /// <summary>
        /// Option to specify totals.
        /// </summary>
        public float fGetDamageToHealthType(EntityHealth.HealthType _eHealthType)
        {
            // Example: with 30 health damage and 20 shield damage, All returns 50 while Health
            // returns 30.
            if (_eHealthType == EntityHealth.HealthType.All)
                return fGetTotalDamageToAllHealthTypes();
            return GetDamageData(_eHealthType).m_fDamageToHealthType;
        }

        public float fGetTotalDamageToAllHealthTypes()
        {
            float fTotalHealthDamage = 0f;
            // Sums every slot, so with two slots this is health damage plus shield damage.
            for (int i = 0; i < m_arDamageTakenOfType.Length; i++)
            {
                HealthDamageData damageData = m_arDamageTakenOfType[i];
                fTotalHealthDamage += damageData.m_fDamageToHealthType;
            }
            return fTotalHealthDamage;
        }

        /// <summary>
        /// Pairs a health type with the damage dealt to it; there is one per slot of
        /// m_arDamageTakenOfType.
        /// </summary>
        public struct HealthDamageData

        {
            public EntityHealth.HealthType m_eHealthType;
            public float m_fDamageToHealthType;
        }
    }

    public class EntityHitpointModifiedEvent : EntityEvent
    {
        public bool m_bHideHitpointChange;
        public float m_fTryModifyAmount;
        public float m_fActualModifyAmount;
        public bool m_bCausedByDamageEffect;

        public EntityHitpointModifiedEvent(Entity _entitySender) : base(_entitySender) { }
    }

    public class EntityGainedShieldEvent : EntityEvent
    {
        public float m_fShieldAmountGained;

        public EntityGainedShieldEvent(Entity _entitySender) : base(_entitySender) { }
    }

    public class EntityRuntimeDataSheetChangedEvent : EntityEvent
    {
        public EntityDataSheet m_newDataSheet;
        public EntityDataSheetInstance m_newDataSheetInstance;

        public EntityRuntimeDataSheetChangedEvent(Entity _entitySender, EntityDataSheet newDataSheet, EntityDataSheetInstance newDataSheetInstance) : base(_entitySender)
        {
            m_newDataSheet = newDataSheet;
            m_newDataSheetInstance = newDataSheetInstance;
        }

        public override void Dispose()
        {
            m_newDataSheet = null;
            m_newDataSheetInstance = null;
        }
    }

    public class EntityAggroStateChangedEvent : EntityEvent
    {
        public ELLEDEX.AI.StateMachine.AIAgentStateBase m_eAIAggroState;

        public EntityAggroStateChangedEvent(Entity _entitySender, ELLEDEX.AI.StateMachine.AIAgentStateBase eAIAggroState) : base(_entitySender)
        {
            m_eAIAggroState = eAIAggroState;
        }
    }

    public class CoreEntityOnScreenChangedEvent : EntityEvent
    {
        public bool m_bOnScreen;

        public CoreEntityOnScreenChangedEvent(Entity _entitySender, bool _bOnScreen) : base(_entitySender)
        {
            m_bOnScreen = _bOnScreen;
        }
    }

    public class AnyEntityRendererEnabledStateChangedEvent : EntityEvent
    {
        public AnyEntityRendererEnabledStateChangedEvent(Entity _entitySender) : base(_entitySender) { }
    }

    public class EntityEventManager : UnityEventManager<EntityEvent>
    {
        /// <summary>
        /// A serialized reference that is read on every update for fManaGainTickRate. It starts
        /// null, so it has to be assigned for the tick to work.
        /// </summary>
        [SerializeField] private EntityConstants m_entityConstants = null;

        private float m_fTimeSinceLastManaTick = 0f;

        /// <summary>
        /// Created once and raised on every tick, so handlers receive the same instance each time.
        /// </summary>
        EntityManaTickEvent m_manaTickEvent = new EntityManaTickEvent();

        protected override void OnAfterEventQueueUpdate()
        {
            base.OnAfterEventQueueUpdate();

            // Runs after each queue update, so the mana timer advances once per update of the
            // manager.
            HandleResourceTick();
        }

        private void HandleResourceTick()
        {
            m_fTimeSinceLastManaTick += Time.deltaTime;

            // At most one tick is raised per call. With a rate of 1 and 0.98 already accumulated,
            // a 0.05 frame reaches 1.03, raises one tick and leaves 0.03. Subtracting rather than
            // resetting keeps that leftover so ticks do not drift. A surplus of more than one
            // interval is worked off one tick per frame, and a rate of 0 or below ticks every
            // frame.
            if (m_fTimeSinceLastManaTick >= m_entityConstants.fManaGainTickRate)
            {
                m_fTimeSinceLastManaTick -= m_entityConstants.fManaGainTickRate;

                TriggerEvent(m_manaTickEvent);
            }
        }
    }
}
