/*
 * Tracks an entity's health and shield, turns incoming damage into health and shield changes, and
 * defers defeat to the next update. Damage enters through TryTakeDamage, which drops it for
 * defeated, impervious or undamageable entities and scales it by the per-type multiplier product.
 * TakeDamage then applies the resilience and clamp rules, splits the amount between shield and
 * health on a shared, reused EntityTakeDamageEvent, and resolves its Health and Shield entries
 * through DoModifyHealth or DoModifyShield. Local delegate events and the global entity event
 * manager are raised at each stage, so listeners see the event both before and after hitpoints
 * change. When health reaches zero and neither invincibility nor god mode is on, a destroy-data
 * record is cached, and OnUpdate hands it to the entity's defeat routine. Healing, restoring and
 * shield changes reuse the same cached event objects, which SetMainComponent must create before
 * any of these calls.
 */
using System.Collections.Generic;
using WelroRix.Extensions;
using WelroRix.Singletons;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.Entities.Effects;
using ELLEDEX.GameConstants;
using ELLEDEX.InputUtils;
using UnityEngine;

namespace ELLEDEX.Entities.SubComponents
{
    public class EntityHealth : EntitySubComponent
    {
        #region Type Definitions

        /// <summary>
        /// Flags naming which pools a damage effect or reset targets. All is -1, so every bit is
        /// set and it contains both Health and Shield.
        /// </summary>
        [System.Flags]
        public enum HealthType
        {
            None = 0,
            Health = 1,
            Shield = 2,

            All = -1,
        }

        /// <summary>
        /// Receives the new absolute health and the health relative to maximum, as the entity's
        /// relative-health getter reports it.
        /// </summary>
        public delegate void HealthChangedEvent(float _fNewHealthValue, float _fRelativeHealth);
        public delegate void MaxHealthChangedEvent(float _fNewMaxHealthValue, float _fRelativeHealth);
        public delegate void ShieldChangedEvent(float _fNewShieldValue);
        public delegate void OnBeforeTakeDamageEvent(EntityTakeDamageEvent _takeDamageEvent);
        public delegate void HitpointModificationEvent(EntityHitpointModifiedEvent _hitpointModificationEvent);

        #endregion

        [SerializeField] private Transform m_tHealthDisplayAnchor;
        /// <summary>
        /// Supplies the resilience threshold below which a resilient entity ignores a hit.
        /// </summary>
        [SerializeField] private DamageConstants m_damageConstants;

        /// <summary>
        /// Damage types in this set are dropped by TryTakeDamage before any multiplier or event
        /// work.
        /// </summary>
        private HashSet<Damage.DamageType> m_hashImperviousDamageTypes = new HashSet<Damage.DamageType>();

        /// <summary>
        /// Every multiplier currently applied per damage type. A value can appear more than once
        /// when several sources add it, and each removal takes out one instance.
        /// </summary>
        private Dictionary<Damage.DamageType, List<float>> m_dictDamageMultiplierLists
            = new Dictionary<Damage.DamageType, List<float>>();
        /// <summary>
        /// Cached product of each type's list, read on every hit. It starts at 1 for every type.
        /// </summary>
        private Dictionary<Damage.DamageType, float> m_dictUsedDamageMultipliers
            = new Dictionary<Damage.DamageType, float>();

        /// <summary>
        /// Like god mode, this blocks the zero-health defeat check. Turning it off through
        /// SetInvincible defeats an entity that is already at zero health.
        /// </summary>
        private bool m_bInvincible;
        /// <summary>
        /// When set, hits whose multiplied total falls below the resilience threshold deal nothing.
        /// </summary>
        private bool m_bIsResilient;

        /* Event Data Caches */
        private EntityTakeDamageEvent m_takeDamageEvent;
        /// <summary>
        /// These event objects are created once in SetMainComponent and rewritten before each
        /// trigger, so their fields keep the last values between calls. Read them inside the
        /// handler.
        /// </summary>
        private EntityHitpointModifiedEvent m_entityHitpointModifiedEvent;
        private EntityGainedShieldEvent m_entityGainedShieldEvent;

        /// <summary>
        /// Pending defeat: set when health drops to zero or below, consumed by OnUpdate and cleared
        /// in OnEntityDefeated.
        /// </summary>
        private EntityDestroyData m_destroyDataCache;

        private bool m_bGodModeEnabled;
        /// <summary>
        /// Checked in TryTakeDamage alongside imperviousness, but it covers every damage type at
        /// once.
        /// </summary>
        private bool m_bUndamageable;
        /// <summary>
        /// Baseline shield that ResetEntityHealth restores to. ModifyInitialShieldHealth keeps it
        /// at zero or above.
        /// </summary>
        [DebugWatch] public float fInitialShieldHealth { get; private set; }
        /// <summary>
        /// ModifyCurrentShield and DoModifyShield clamp this between zero and the global maximum
        /// shield value, while SetShieldHealth writes it as given.
        /// </summary>
        [DebugWatch] public float fCurrentShieldHealth { get; private set; }
        public Transform tHealthDisplayAnchor => m_tHealthDisplayAnchor;

        public event HealthChangedEvent OnHealthChanged;
        public event MaxHealthChangedEvent OnMaxHealthChanged;
        public event ShieldChangedEvent OnShieldChanged;
        /// <summary>
        /// Raised with the filled damage event after the shield/health split is computed but before
        /// any hitpoints change.
        /// </summary>
        public event OnBeforeTakeDamageEvent OnBeforeTakeDamage;
        /// <summary>
        /// Raised with the same event object after the split has been applied to shield and health.
        /// </summary>
        public event OnBeforeTakeDamageEvent OnAfterTakeDamage;
        public event HitpointModificationEvent OnHitpointsModified;

        /// <summary>
        /// Set when health-targeting damage comes from an offensive spell owned by a player entity.
        /// It is cleared only in OnBeforeDestroyEntity.
        /// </summary>
        public bool bHasTakenDamageByOffensiveAbilityOfPlayer { get; private set; }

        public override void InitializeSubComponent()
        {
            base.InitializeSubComponent();

            // Damage type setup runs before the per-type tables are filled, since those loop up to
            // Damage.iDamageTypes.
            Damage.InitDamageTypes();
            InitializeDamageModifiers();
        }

        public override void SetMainComponent(Entity _mainComponent)
        {
            base.SetMainComponent(_mainComponent);

            // The three event objects need the entity reference, so they are built only once the
            // main component is known. Damage, healing and shield calls rely on them existing.
            m_takeDamageEvent = new EntityTakeDamageEvent(m_entity);
            m_entityHitpointModifiedEvent = new EntityHitpointModifiedEvent(m_entity);
            m_entityGainedShieldEvent = new EntityGainedShieldEvent(m_entity);
        }

        public override void OnBeforeDestroyEntity(EntityDestroyData _entityDestroyData)
        {
            // Clears per-life combat state before the entity goes away, including the impervious
            // set and the player-offensive flag.
            m_bInvincible = false;
            m_bIsResilient = false;

            bHasTakenDamageByOffensiveAbilityOfPlayer = false;

            m_bGodModeEnabled = false;
            m_hashImperviousDamageTypes.Clear();
        }

        public override void OnEntityDefeated(EntityDestroyData _entityDestroyData)
        {
            // Defeat has happened, so the pending record is dropped to stop OnUpdate from
            // defeating again.
            m_destroyDataCache = null;
        }

        private void OnDestroy()
        {
            // Drops subscriber lists when Unity destroys the component so these handlers are no
            // longer referenced by it.
            OnBeforeTakeDamage = null;
            OnAfterTakeDamage = null;
            OnHealthChanged = null;
            OnHitpointsModified = null;
        }

        internal override void OnUpdate(float _fDeltaTime)
        {
            /* Destroy Cache */
            if(m_destroyDataCache != null)
            {
                // Defeat is deferred to the update tick. The record stays set, and this call
                // repeats each tick, until OnEntityDefeated clears it.
                DefeatEntity(m_destroyDataCache);
            }
        }

        #region Damage Calculation

        private void InitializeDamageModifiers()
        {
            // Gives every damage type a neutral multiplier of 1 and an empty list. Dictionary.Add
            // throws on a duplicate key, so this must run only once per instance.
            for(int iType = 0; iType < Damage.iDamageTypes; iType++)
            {
                Damage.DamageType eType = (Damage.DamageType) iType;

                m_dictUsedDamageMultipliers.Add(eType, 1f);
                m_dictDamageMultiplierLists.Add(eType, new List<float>());
            }
        }

        public void ResetEntityHealth(HealthType _eHealthType)
        {
            // Health reset sets relative health to 1, which is full health.
            if(_eHealthType.bHasFlag(HealthType.Health))
            {
                SetRelativeHealth(1);
            }

            // Shield reset only raises the shield. Current 5 with initial 20 becomes 20, while
            // current 30 stays 30.
            if(_eHealthType.bHasFlag(HealthType.Shield))
            {
                SetShieldHealth(Mathf.Max(fCurrentShieldHealth, fInitialShieldHealth));
            }
        }

        public void EnableGodMode(bool _bEnabled)
        {
            m_bGodModeEnabled = _bEnabled;
        }

        public void ModifyMaxHealth(float _fValue)
        {
            // Changes the data sheet's maximum first, so the event reports the new maximum with
            // the relative health computed afterwards.
            m_entity.DataSheetInstance.ModifyMaxHealth(_fValue);

            OnMaxHealthChanged?.Invoke(m_entity.DataSheetInstance.fMaxHealth,
                m_entity.DataSheetInstance.GetRelativeHealth());
        }

        public void ModifyInitialShieldHealth(float _fValue)
        {
            fInitialShieldHealth += _fValue;
            // Mathf.Clamp with the value as its own upper bound only lifts negatives to zero. For
            // example, initial 10 with -15 becomes 0.
            fInitialShieldHealth = Mathf.Clamp(fInitialShieldHealth, 0, fInitialShieldHealth);

            // The same delta goes to the current shield, so in that example the current shield
            // also drops by 15, floored at 0.
            ModifyCurrentShield(_fValue);
        }

        public void ModifyCurrentShield(float _fValue)
        {
            float fPreviousShield = fCurrentShieldHealth;
            // With a maximum of 50, current 45 and +10, the shield becomes 50.
            fCurrentShieldHealth = Mathf.Clamp(fCurrentShieldHealth + _fValue, 0,
                MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityConstants.iMaxShieldHealth);

            // The gain amount is the change after clamping (5 in that example). This path raises
            // the gain event for losses too, in which case the amount is negative.
            m_entityGainedShieldEvent.m_fShieldAmountGained = fCurrentShieldHealth - fPreviousShield;
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.TriggerEvent(m_entityGainedShieldEvent);

            OnShieldChanged?.Invoke(fCurrentShieldHealth);
        }

        public void ModifyHealth(float _fModifyValue)
        {
            DoModifyHealth(_fModifyValue);
        }

        public void ModifyHealthByEffect(float _fModifyValue, EntityHitpointEffectImplementation _hitpointEffectImplementation)
        {
            // For effects that respect clamp values, the clamp limit caps the amount's magnitude
            // for healing as well as damage.
            if (_hitpointEffectImplementation.bRespectClampValues)
            {
                _fModifyValue = fTryClampHealthDamage(_fModifyValue);
            }

            // Passing the effect lets a resulting defeat record it as the cause.
            DoModifyHealth(_fModifyValue, _hitpointEffectImplementation);
        }


        private void ResolveHealthModifications()
        {
            // Walks the damage entries from last to first and sends each one down its
            // pool-specific path.
            for(int iIndex = m_takeDamageEvent.m_arDamageTakenOfType.Length - 1; iIndex >= 0; iIndex--)
            {
                EntityTakeDamageEvent.HealthDamageData healthDamageData =
                    m_takeDamageEvent.m_arDamageTakenOfType[iIndex];

                ResolveHealthModificationOfType(healthDamageData);
            }
        }

        private void ResolveHealthModificationOfType(EntityTakeDamageEvent.HealthDamageData _healthDamageData)
        {
            // Entry amounts are stored as positive damage, so they are negated into hitpoint
            // changes. Entries with any other health type are ignored.
            switch(_healthDamageData.m_eHealthType)
            {
                case HealthType.Health:
                    DoModifyHealth(-_healthDamageData.m_fDamageToHealthType);
                    break;

                case HealthType.Shield:
                    DoModifyShield(-_healthDamageData.m_fDamageToHealthType);
                    break;
            }
        }

        private void DoModifyHealth(float _fModifyValue, EntityHitpointEffectImplementation _hitpointEffectImplementation = null)
        {
            // Defeated entities ignore further hitpoint changes, which also prevents a second
            // defeat record from being cached.
            if(m_entity.bDefeated)
            {
                return;
            }

            // Records the attempted amount; the actual change set below can be smaller.
            m_entityHitpointModifiedEvent.m_fTryModifyAmount = _fModifyValue;
            // Healing is limited by missing health. With maximum 100, health 90 and +25, the
            // actual amount is 10.
            if(_fModifyValue > 0)
            {
                /* Healing */
                m_entityHitpointModifiedEvent.m_fActualModifyAmount = Mathf.Min(
                    m_entity.DataSheetInstance.fMaxHealth - m_entity.DataSheetInstance.fHealth, _fModifyValue);
            }
            else
            {
                /* Damaging */
                m_entityHitpointModifiedEvent.m_fActualModifyAmount = Mathf.Min(
                    m_entity.DataSheetInstance.fHealth, _fModifyValue);
            }

            // When a cached data sheet is present, it receives the same change before the live
            // data sheet does.
            if(m_entity.CachedEntityDataSheetInstance != null)
            {
                m_entity.CachedEntityDataSheetInstance.ModifyHealth(_fModifyValue);
            }

            m_entity.DataSheetInstance.ModifyHealth(_fModifyValue);
            // Visibility of the change follows the data sheet flag here, whereas RestoreEntity can
            // force it hidden.
            m_entityHitpointModifiedEvent.m_bHideHitpointChange = m_entity.DataSheetInstance.bHideHitpointChanges;

            // Local subscribers are notified first, then the global event manager, then the
            // health-changed listeners.
            OnHitpointsModified?.Invoke(m_entityHitpointModifiedEvent);
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.TriggerEvent(m_entityHitpointModifiedEvent);

            InvokeOnHealthChanged();

            // Zero or less defeats the entity unless invincible or in god mode. The record is only
            // cached here and acted on in OnUpdate.
            if(m_entity.DataSheetInstance.fHealth <= 0 && !m_bInvincible && !m_bGodModeEnabled)
            {
                // Effect-driven changes record the effect, while other calls record the Cheat
                // reason. After resolution, TakeDamage overwrites the record with one naming its
                // own effect.
                if(_hitpointEffectImplementation != null)
                {
                    m_destroyDataCache = new EntityDestroyData(_hitpointEffectImplementation);
                }
                else
                {
                    m_destroyDataCache = new EntityDestroyData(EntityDestroyData.DestroyReason.Cheat);
                }
            }

            // Reset after each change so a later direct heal or damage does not report itself as
            // caused by a damage effect. TakeDamage sets it to true just before resolution.
            m_entityHitpointModifiedEvent.m_bCausedByDamageEffect = false;
        }

        public void SetRelativeHealth(float _fRelativeHealth)
        {
            // Raises only the health-changed event; no hitpoint-modified event or defeat check
            // happens here.
            m_entity.DataSheetInstance.SetRelativeHealth(_fRelativeHealth);

            InvokeOnHealthChanged();
        }

        private void DoModifyShield(float _fModifyValue)
        {
            // The clamped result is computed before assignment so the gain can be measured against
            // the old value. With shield 10, maximum 50 and +60, the result is 50 and the gain is
            // 40.
            float fNewShield = Mathf.Clamp(fCurrentShieldHealth + _fModifyValue, 0,
                MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityConstants.iMaxShieldHealth);

            // Unlike ModifyCurrentShield, losses raise no gain event here.
            if (_fModifyValue > 0)
            {
                /* Gain Event */
                m_entityGainedShieldEvent.m_fShieldAmountGained = fNewShield - fCurrentShieldHealth;
                MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.TriggerEvent(m_entityGainedShieldEvent);
            }

            fCurrentShieldHealth = fNewShield;

            InvokeOnShieldChanged();
        }

        private void SetShieldHealth(float _fValue)
        {
            // Writes the shield without clamping and without a gain event.
            fCurrentShieldHealth = _fValue;
            InvokeOnShieldChanged();
        }

        public void TryTakeDamage(float _fDamage, float _fDamageMultiplier, EntityDamageEffectImplementation _damageEffectImplementation, float _fTickRate = 0)
        {
            // Defeated entities, entities impervious to this type and undamageable entities take
            // nothing, and no events fire.
            if(m_entity.bDefeated || bIsImperviousToDamage(_damageEffectImplementation.eGetCurrentDamageType()) || m_bUndamageable)
            {
                return;
            }
            
            // The caller's multiplier is multiplied by the type's stacked product. For 10 damage,
            // caller 2 and type product 0.75, this passes 10 as the base and 1.5 as the
            // multiplier.
            TakeDamage(_fDamage, _damageEffectImplementation.eGetCurrentDamageType(),
                _fDamageMultiplier * fGetDamageMultiplier(_damageEffectImplementation.eGetCurrentDamageType()),
                _damageEffectImplementation);
        }

        public void DebugTakeUnmodifiedDamage(float _fDamage, Damage.DamageType _eDamageType, HealthType _eHealthType)
        {
            // Bypasses imperviousness, type multipliers, resilience and clamping. Health or Shield
            // writes the whole amount to that pool and zero to the other; any other flag value
            // uses the normal shield-first split.
            if(_eHealthType == HealthType.Health)
            {
                m_takeDamageEvent.SetDamageData(HealthType.Shield, 0, 0, 1, 0, _eDamageType);
                m_takeDamageEvent.SetDamageData(HealthType.Health, _fDamage, _fDamage, 1, _fDamage, _eDamageType);
            }
            else if(_eHealthType == HealthType.Shield)
            {
                m_takeDamageEvent.SetDamageData(HealthType.Shield, _fDamage, _fDamage, 1, _fDamage, _eDamageType);
                m_takeDamageEvent.SetDamageData(HealthType.Health, 0, 0, 1, 0, _eDamageType);
            }
            else
            {
                CalculateHealthModificationByDamage(_eHealthType, _fDamage, 1, _fDamage, _eDamageType);
            }

            m_takeDamageEvent.m_bEntityIsVulnerable = m_entity.bIsVulnerable;
            OnBeforeTakeDamage?.Invoke(m_takeDamageEvent);
            ResolveHealthModifications();
            OnAfterTakeDamage?.Invoke(m_takeDamageEvent);

            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.TriggerEvent(m_takeDamageEvent);

            if(m_entity.DataSheetInstance.fHealth <= 0 && !m_bInvincible && !m_bGodModeEnabled)
            {
                // With no effect involved, the defeat record uses the default destroy data.
                m_destroyDataCache = new EntityDestroyData();
            }
        }

        private void TakeDamage(float _fBaseDamage, Damage.DamageType _eDamageType, float _fDamageMultiplier, EntityDamageEffectImplementation _damageEffectImplementation)
        {
            // The effect chooses which pools the hit targets.
            HealthType eHealthType = _damageEffectImplementation.eGetCurrentHealthType();

            float fTotalDamage = _fBaseDamage * _fDamageMultiplier;
            // With threshold 5, a total of 3 drops to 0 and the multiplier is recorded as 0. A
            // total of 5 or more passes unchanged.
            if(m_bIsResilient && fTotalDamage < m_damageConstants.fResilientDamageThreshhold)
            {
                /* Damage was to small -> Resilient Entities cannot take damage */
                fTotalDamage = 0;
                _fDamageMultiplier = 0;
            }

            // Clamping runs after resilience, on the multiplied total, so the base damage passed
            // on stays unclamped.
            fTotalDamage = fTryClampDamage(fTotalDamage);

            CalculateHealthModificationByDamage(eHealthType, _fBaseDamage, _fDamageMultiplier, fTotalDamage, _eDamageType);

            /* For Debugging */
            try
            {
                // An exception anywhere in this chain is logged, and damage processing continues.
                if(eHealthType.HasFlag(HealthType.Health) && _damageEffectImplementation != null &&
                   _damageEffectImplementation.AbilityUsageData != null &&
                   _damageEffectImplementation.AbilityUsageData.Ability.eAbilityType == EntityAbilities.AbilityBase.AbilityType.OffensiveSpell &&
                   _damageEffectImplementation.EntityOwner != null &&
                   _damageEffectImplementation.EntityOwner.bIsPlayerEntity)
                {
                    bHasTakenDamageByOffensiveAbilityOfPlayer = true;
                }
            }
            catch(System.Exception e)
            {
                Debug.LogError(e);
            }

            // These fields are written before OnBeforeTakeDamage so handlers see the current hit
            // rather than the previous one.
            m_takeDamageEvent.m_bHideHitpointChanges = m_entity.DataSheetInstance.bHideHitpointChanges;
            m_takeDamageEvent.m_bEntityIsVulnerable = m_entity.bIsVulnerable;

            m_takeDamageEvent.m_effectImplementation = _damageEffectImplementation;

            // Handlers run before any hitpoints change, and resolution reads the event's damage
            // entries afterwards.
            OnBeforeTakeDamage?.Invoke(m_takeDamageEvent);

            /* Script Events */
            MonoBehaviourSingleton<ControllerRumble>.Instance.StartControllerRumble(m_entity.iPlayerId,
            MonoBehaviourSingleton<RewiredControllerManager>.Instance.RumbleConstants.OnPlayerTakeDamageRumble, -1f);

            // Marks hitpoint events raised during resolution as damage-caused. DoModifyHealth
            // resets the flag after each change.
            m_entityHitpointModifiedEvent.m_bCausedByDamageEffect = true;
            ResolveHealthModifications();
            OnAfterTakeDamage?.Invoke(m_takeDamageEvent);

            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.TriggerEvent(m_takeDamageEvent);

            if(m_entity.DataSheetInstance.fHealth <= 0 && !m_bInvincible && !m_bGodModeEnabled)
            {
                // Replaces any Cheat-reason record that DoModifyHealth cached during resolution
                // with one naming this effect.
                m_destroyDataCache = new EntityDestroyData(_damageEffectImplementation);
            }
        }

        private float fTryClampDamage(float _fTotalDamage)
        {
            /* Clamp Damage Dealt */
            if(m_entity.DataSheet.bTakesClampedDamage)
            {
                // The limit defaults to 1 when clamping is on without a custom limit, and a custom
                // limit doubles while the Vulnerable keyword is present. For example, custom 5
                // while vulnerable gives 10, so 30 damage becomes 10.
                int iClampLimit = 1;
                if(m_entity.DataSheet.bEnableCustomClampLimit)
                {
                    iClampLimit = m_entity.DataSheet.iClampLimit;

                    /* Clamped again during Vulnerability */
                    if(m_entity.DataSheet.bDoubleClampLimitDuringVulnerable &&
                       m_entity.bHasKeyword<Keywords.VulnerableKeyword>())
                    {
                        iClampLimit *= 2;
                    }
                }

                // Caps only from above; damage already under the limit is untouched.
                _fTotalDamage = Mathf.Min(_fTotalDamage, iClampLimit);
            }

            return _fTotalDamage;
        }

        private float fTryClampHealthDamage(float _fModifyValue)
        {
            /* Clamp Damage Dealt */
            if(m_entity.DataSheet.bTakesClampedDamage)
            {
                int iClampLimit = 1;
                if(m_entity.DataSheet.bEnableCustomClampLimit)
                {
                    iClampLimit = m_entity.DataSheet.iClampLimit;

                    /* Clamped again during Vulnerability */
                    if(m_entity.DataSheet.bDoubleClampLimitDuringVulnerable &&
                       m_entity.bHasKeyword<Keywords.VulnerableKeyword>())
                    {
                        iClampLimit *= 2;
                    }
                }

                // Keeps the sign and caps the magnitude. With limit 10, -30 becomes -10 and 30
                // becomes 10.
                _fModifyValue = Mathf.Sign(_fModifyValue) 
                                * Mathf.Min(Mathf.Abs(_fModifyValue), iClampLimit);
            }

            return _fModifyValue;
        }

        private void CalculateHealthModificationByDamage(HealthType _eDamageHealthType, float _fBaseDamage, float _fDamageMultiplier, float _fTotalDamage, Damage.DamageType _eDamageType)
        {
            /* Both Shield and Health */
            if(_eDamageHealthType.bHasFlag(HealthType.All) || _eDamageHealthType.bHasFlag(HealthType.Health))
            {
                // fShieldDamage is the whole shield when the hit exceeds it, otherwise the hit
                // itself, and fLeftoverDamage is what exceeds the shield. With shield 20 and total
                // 50, these are 20 and 30. With shield 20 and total 8, they are 8 and 0, because a
                // negative leftover is floored.
                if(fCurrentShieldHealth > 0)
                {
                    /* Damage Leftover Health with Leftover Damage */
                    float fLeftoverDamage = _fTotalDamage - fCurrentShieldHealth;
                    float fShieldDamage = fCurrentShieldHealth - _fTotalDamage < 0 ? fCurrentShieldHealth : _fTotalDamage;

                    m_takeDamageEvent.SetDamageData(HealthType.Shield, _fTotalDamage, _fBaseDamage, _fDamageMultiplier, fShieldDamage, _eDamageType);
                    m_takeDamageEvent.SetDamageData(HealthType.Health, fLeftoverDamage > 0 ? fLeftoverDamage : 0, 0, _fDamageMultiplier, 0, _eDamageType);
                }
                else
                {
                    /* Damage straight health */
                    m_takeDamageEvent.SetDamageData(HealthType.Shield, 0, 0, _fDamageMultiplier, 0, _eDamageType);
                    // With no shield left, health takes the whole total and the shield entry is
                    // zeroed.
                    m_takeDamageEvent.SetDamageData(HealthType.Health, _fTotalDamage, _fBaseDamage, _fDamageMultiplier, _fTotalDamage, _eDamageType);
                }
            }
            /* Only Shield */
            else if(_eDamageHealthType.bHasFlag(HealthType.Shield))
            {
                // Shield-only hits write a zero health entry, so health is not touched on this
                // path.
                if(fCurrentShieldHealth > 0)
                {
                    float fShieldDamage = fCurrentShieldHealth - _fTotalDamage < 0 ? fCurrentShieldHealth : _fTotalDamage;

                    m_takeDamageEvent.SetDamageData(HealthType.Shield, _fTotalDamage, _fBaseDamage, _fDamageMultiplier, fShieldDamage, _eDamageType);
                    m_takeDamageEvent.SetDamageData(HealthType.Health, 0, 0, _fDamageMultiplier, 0, _eDamageType);
                }
            }
        }

        #endregion

        #region Impervious

        private float fGetDamageMultiplier(Damage.DamageType _eDamageType)
        {
            // The indexer throws for a type that was never initialized. It returns 1 when no
            // multipliers are active.
            return m_dictUsedDamageMultipliers[_eDamageType];
        }

        public void SetIsImperviousToDamage(bool _bImpervious, Damage.DamageType _eDamageType)
        {
            // Adding a type already present or removing an absent one leaves the set unchanged.
            if(_bImpervious)
            {
                if(!m_hashImperviousDamageTypes.Contains(_eDamageType))
                {
                    m_hashImperviousDamageTypes.Add(_eDamageType);
                }
            }
            else
            {
                if(m_hashImperviousDamageTypes.Contains(_eDamageType))
                {
                    m_hashImperviousDamageTypes.Remove(_eDamageType);
                }
            }
        }

        public void SetImperviousToAllDamageTypes(bool _bImpervious)
        {
            // Names nine types one by one, rather than looping up to Damage.iDamageTypes as the
            // multiplier methods do.
            SetIsImperviousToDamage(_bImpervious, Damage.DamageType.Physical);
            SetIsImperviousToDamage(_bImpervious, Damage.DamageType.Material);
            SetIsImperviousToDamage(_bImpervious, Damage.DamageType.Mental);
            SetIsImperviousToDamage(_bImpervious, Damage.DamageType.Heat);
            SetIsImperviousToDamage(_bImpervious, Damage.DamageType.Cold);
            SetIsImperviousToDamage(_bImpervious, Damage.DamageType.Flux);
            SetIsImperviousToDamage(_bImpervious, Damage.DamageType.Arcane);
            SetIsImperviousToDamage(_bImpervious, Damage.DamageType.Radiant);
            SetIsImperviousToDamage(_bImpervious, Damage.DamageType.Occult);
        }

        public void SetUndamageable(bool _bUndamageable)
        {
            m_bUndamageable = _bUndamageable;
        }

        public void SetIsResilient(bool _bResilient)
        {
            m_bIsResilient = _bResilient;
        }

        private bool bIsImperviousToDamage(Damage.DamageType _eDamageType)
        {
            return m_hashImperviousDamageTypes.Contains(_eDamageType);
        }

        #endregion

        #region Damage Multiplier

        public void AddDamageMultiplierAllDamageTypes(float _fMultiplier)
        {
            // Applies the same factor to each type index from 0 up to Damage.iDamageTypes.
            for(int iType = 0; iType < Damage.iDamageTypes; iType++)
            {
                AddDamageMultiplier(_fMultiplier, (Damage.DamageType) iType);
            }
        }

        public void RemoveDamageMultiplierAllDamageTypes(float _fMultiplier)
        {
            // Removal matches by equality, so this must be given the same value that was added.
            for(int iType = 0; iType < Damage.iDamageTypes; iType++)
            {
                RemoveDamageMultiplier(_fMultiplier, (Damage.DamageType) iType);
            }
        }

        public void AddDamageMultipliers(float _fMultiplier, params Damage.DamageType[] _arDamageTypes)
        {
            for(int iIndex = 0; iIndex < _arDamageTypes.Length; iIndex++)
            {
                AddDamageMultiplier(_fMultiplier, _arDamageTypes[iIndex]);
            }
        }

        public void RemoveDamageMultipliers(float _fMultiplier, params Damage.DamageType[] _arDamageTypes)
        {
            for(int iIndex = 0; iIndex < _arDamageTypes.Length; iIndex++)
            {
                RemoveDamageMultiplier(_fMultiplier, _arDamageTypes[iIndex]);
            }
        }

        public void AddDamageMultiplier(float _fMultiplier, Damage.DamageType _eDamageType)
        {
            // Multipliers stack multiplicatively, and the cached product is recomputed right away.
            m_dictDamageMultiplierLists[_eDamageType].Add(_fMultiplier);
            UpdateUsedDamageMultiplier(_eDamageType);
        }

        public void RemoveDamageMultiplier(float _fMultiplier, Damage.DamageType _eDamageType)
        {
            // List.Remove takes out one matching value. An absent value changes nothing, but the
            // product is still recomputed.
            m_dictDamageMultiplierLists[_eDamageType].Remove(_fMultiplier);
            UpdateUsedDamageMultiplier(_eDamageType);
        }

        private void UpdateUsedDamageMultiplier(Damage.DamageType _eDamageType)
        {
            List<float> damageMultipliers = m_dictDamageMultiplierLists[_eDamageType];
            // The product starts at 1, so an empty list yields 1. A list of 1.5 and 0.5 yields
            // 0.75.
            float fMultiplierSum = 1;
            for(int iIndex = 0; iIndex < damageMultipliers.Count; iIndex++)
            {
                fMultiplierSum *= damageMultipliers[iIndex];
            }

            /* Update Current Damage Multiplier */
            m_dictUsedDamageMultipliers[_eDamageType] = fMultiplierSum;
        }
        #endregion

        private void InvokeOnHealthChanged()
        {
            // A non-negative player id marks a player, whose changes are also logged.
            if(m_entity.iPlayerId >= 0)
            {
                /* Player */
                DebugHelper.Log($"Player {m_entity.iPlayerId} Health Changed to {m_entity.DataSheetInstance.fHealth}.");
            }

            OnHealthChanged?.Invoke(m_entity.DataSheetInstance.fHealth, m_entity.fGetRelativeHealth());
        }

        private void InvokeOnShieldChanged()
        {
            if(m_entity.iPlayerId >= 0)
            {
                /* Player */
                DebugHelper.Log($"Player {m_entity.iPlayerId} Shield Health Changed to {fCurrentShieldHealth}.");
            }

            OnShieldChanged?.Invoke(fCurrentShieldHealth);
        }

        #region Restore

        internal void RestoreWithRelativeHealth(float _fRestoreRelativeHealth, bool _bForceHideHitpointChange = false)
        {
            // Restores a fraction of maximum health. For example, 0.5 with maximum 200 restores
            // 100 hitpoints.
            float fHealth = _fRestoreRelativeHealth * m_entity.DataSheetInstance.fMaxHealth;
            RestoreEntity(fHealth, _bForceHideHitpointChange);
        }

        internal void RestoreWithAbsoluteHealth(float _fRestoreHealth, bool _bForceHideHitpointChange = false)
        {
            // Floors the restore at one hitpoint, so an input of 0 or below still adds 1.
            _fRestoreHealth = Mathf.Max(1, _fRestoreHealth);
            RestoreEntity(_fRestoreHealth, _bForceHideHitpointChange);
        }

        private void RestoreEntity(float _fRestoreHealth, bool _bForceHideHitpointChange = false)
        {
            // Unlike DoModifyHealth, this skips the defeated check and raises only the global
            // hitpoint event, not OnHitpointsModified. The actual amount is limited by missing
            // health, as in healing.
            m_entityHitpointModifiedEvent.m_fActualModifyAmount = Mathf.Min(
                m_entity.DataSheetInstance.fMaxHealth - m_entity.DataSheetInstance.fHealth, _fRestoreHealth);
            // The caller can force the change hidden even when the data sheet would show it.
            m_entityHitpointModifiedEvent.m_bHideHitpointChange =
                _bForceHideHitpointChange || m_entity.DataSheetInstance.bHideHitpointChanges;
            m_entityHitpointModifiedEvent.m_fTryModifyAmount = _fRestoreHealth;

            m_entity.DataSheetInstance.ModifyHealth(_fRestoreHealth);

            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.TriggerEvent(m_entityHitpointModifiedEvent);

            InvokeOnHealthChanged();
        }

        #endregion

        private void DefeatEntity(EntityDestroyData _destroyData)
        {
            m_entity.DefeatEntity(_destroyData);
        }

        private void DestroyEntity(EntityDestroyData _destroyData)
        {
            m_entity.DestroyEntity(_destroyData, true);
        }

        #region God Mode

        public void SetInvincible(bool _bInvincible)
        {
            m_bInvincible = _bInvincible;

            // Turning invincibility off with health at zero or below defeats the entity
            // immediately, rather than through the cached record.
            if(!m_bInvincible && m_entity.DataSheetInstance.fHealth <= 0)
            {
                DefeatEntity(new EntityDestroyData());
            }
        }

        #endregion

    }
}
