/*
 * Tracks one entity's mana between zero and a maximum, refilling it on each mana tick event and
 * broadcasting every change. InitializeSubComponent reads the maximum and per-tick recovery from
 * the entity constants and builds one reusable changed event; OnEntityInitialized subscribes to
 * ticks, and OnBeforeDestroyEntity unsubscribes and clears the skip and initialized state. The
 * first possession after that sets mana to zero with a forced event. Changing mana through
 * ModifyResource normally pauses recovery for a configured number of ticks.
 */
using System;
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.Entities.PossessionSystem;
using UnityEngine;

namespace ELLEDEX.Entities.SubComponents
{
    public class EntityAbilityResource : EntitySubComponent
    {
        /// <summary>
        /// Static and shared by every instance; raised with the new maximum on init and from
        /// ModifyMaxMana, and ClearStatics drops all subscribers.
        /// </summary>
        public static event Action<int> s_MaxManaChanged;
        internal static void ClearStatics()
        {
            s_MaxManaChanged = null;
        }
        
        [DebugWatch]
        private int m_iCurrentMana;
        [DebugWatch]
        private int m_iMaxMana;
        [DebugWatch]
        private int m_iManaRecoveryPerTick;
        /// <summary>
        /// Counts ticks passed while skipping; both this and the flag below reset once it reaches
        /// iSkipReductionTicksAfterManaGain.
        /// </summary>
        private int m_iSkippedResourceTicks;
        private bool m_bSkipResourceTicks;
        
        /// <summary>
        /// A single instance reused for every change, with its fields overwritten before each
        /// trigger, so a listener holding a reference sees later values.
        /// </summary>
        private EntityManaChangedEvent m_manaChangedEvent;
        private EntityAbilityHandler m_abilityHandler;
        
        /// <summary>
        /// Cleared on destroy so the next possession resets mana again.
        /// </summary>
        private bool m_bInitialized;
        
        public int iCurrentMana => m_iCurrentMana;
        public int iMaxMana => m_iMaxMana;
        public int iManaRecoveryPerTick => m_iManaRecoveryPerTick;

        public override void InitializeSubComponent()
        {
            base.InitializeSubComponent();
            
            m_abilityHandler = m_entity.SubComponent<EntityAbilityHandler>();

            m_iMaxMana = m_entity.EntityConstants.iMaxMana;
            m_iManaRecoveryPerTick = m_entity.EntityConstants.iManaRecoveryPerTick;
            
            s_MaxManaChanged?.Invoke(m_iMaxMana);

            m_manaChangedEvent = new EntityManaChangedEvent(m_entity);
            m_manaChangedEvent.m_iMaxMana = m_iMaxMana;
        }

        public override void OnEntityInitialized()
        {
            UnityEventManager<EntityEvent>.Instance.AddListener<EntityManaTickEvent>(OnManaTick);
        }

        public override void OnBeforeDestroyEntity(EntityDestroyData _entityDestroyData)
        {
            UnityEventManager<EntityEvent>.Instance.RemoveListener<EntityManaTickEvent>(OnManaTick);

            m_iSkippedResourceTicks = 0;
            m_bSkipResourceTicks = false;
            m_bInitialized = false;
        }
        
        public override void OnPossessEntity(EntityController _entityController)
        {
            base.OnPossessEntity(_entityController);
            // Only the first possession after init or destroy resets mana; repossessing keeps the
            // current amount.
            if (!m_bInitialized)
            {
                m_bInitialized = true;
                ResetResource();
            }
        }

        /// <summary>
        /// Current mana is not re-clamped here; the event carries the unchanged current value as
        /// both before and after, with the new maximum.
        /// </summary>
        public void ModifyMaxMana(int _iValue)
        {
            m_iMaxMana += _iValue;
            s_MaxManaChanged?.Invoke(m_iMaxMana);
            TriggerResourceChangedEvent(m_iCurrentMana);
        }

        public void ModifyManaRecovery(int _iValue)
        {
            float fRecoverModifier = _iValue * m_entity.EntityConstants.fManaGainTickRate; //times the recover amount by the mana per tick and the vales added something like 0.2 * 1.5 = 0.3
            // The cast truncates toward zero: 3 * 0.5 = 1.5 adds 1, and -3 * 0.5 = -1.5 removes 1.
            m_iManaRecoveryPerTick += (int)fRecoverModifier;
        } //add/remove flat amount to mana recovery
        
        private void OnManaTick(EntityManaTickEvent _event)
        {
            if (!m_bSkipResourceTicks)
            {
                // Recovery is blocked while an ability is in use, except for a possessed player
                // entity whose controller overrides possession.
                if (m_abilityHandler.bUsingAbility == false || (m_entity.bIsPlayerEntity && m_entity.bIsPossessed && m_entity.PlayerEntityController.bOverridePossessingEntity)) //can always recover resources from own points if ui is active and overriding entity
                {
                    SetCurrentResource(m_iCurrentMana + m_iManaRecoveryPerTick);
                }
            }
            else
            {
                // With iSkipReductionTicksAfterManaGain at 3, three ticks are skipped and recovery
                // resumes on the fourth.
                m_iSkippedResourceTicks++;
                if (m_iSkippedResourceTicks >= m_entity.EntityConstants.iSkipReductionTicksAfterManaGain)
                {
                    m_bSkipResourceTicks = false;
                    m_iSkippedResourceTicks = 0;
                }
            }
        }
        
        /// <summary>
        /// A negative value spends and a positive one gains; the skip starts even when clamping
        /// leaves mana unchanged.
        /// </summary>
        public void ModifyResource(int _iModifyValue, bool _bStartSkippingResourceTicks = true)
        {
            SetCurrentResource(m_iCurrentMana + _iModifyValue);
            
            if(_bStartSkippingResourceTicks)
                StartSkippingResourceTicks();
        }
        
        private void SetCurrentResource(int _iMana, bool _bForceInvokeEvent = false)
        {
            // With a maximum of 100 and current 95, adding 10 gives 105, clamped to 100.
            int iValue = Mathf.Clamp(_iMana, 0, m_iMaxMana);
            // No event when the clamped value equals the current one, unless forced; ResetResource
            // forces it so listeners get the zero even if mana was already zero.
            if (iValue != m_iCurrentMana || _bForceInvokeEvent)
            {
                int iManaBeforeChange = m_iCurrentMana;
                m_iCurrentMana = iValue;
                TriggerResourceChangedEvent(iManaBeforeChange);
            }
        }

        private void TriggerResourceChangedEvent(int _iManaBeforeChange)
        {
            m_manaChangedEvent.m_iManaBeforeChange = _iManaBeforeChange;
            m_manaChangedEvent.m_iManaValue = m_iCurrentMana;
            m_manaChangedEvent.m_iMaxMana = m_iMaxMana;

            UnityEventManager<EntityEvent>.Instance.TriggerEvent(m_manaChangedEvent); 
        }
        
        public bool bHasMaxResource()
        {
            return m_iCurrentMana == m_iMaxMana;
        }

        private void ResetResource()
        {
            SetCurrentResource(0, true);
        }

        private void StartSkippingResourceTicks()
        {
            m_bSkipResourceTicks = true;
            m_iSkippedResourceTicks = 0;
        }
    }
}
