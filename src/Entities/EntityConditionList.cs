/*
 * Defines entity data conditions that decide whether an effect may apply and supply the text shown
 * when it is blocked. Each class overrides bGetConditionMetStateInternal to test a target entity,
 * and sometimes an owner, against its m_eTComparer and m_eTCompareValue. Each overrides
 * GetScrollingErrorTextData to return a filled message, an empty one or null. StartEventListener
 * and StopEventListener work as a pair: every INonEventBasedConditionOnly class leaves both empty.
 * The other classes subscribe to global or per-entity events and call
 * UpdateEventBasedConditionMetState when something relevant changes, and Stop must remove exactly
 * what Start added.
 */
using WelroRix.Singletons;
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.GameConstants;
using ELLEDEX.Keywords;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using WelroRix.Unity.EventManager;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using Sirenix.Serialization;
using Sirenix.OdinInspector;

namespace ELLEDEX.Entities
{
    /// <summary>
    /// DataCondition that is never met.
    /// </summary>
    public class NeverUse : EntityDataConditionBase<VoidComparer, VoidComparer>, INonEventBasedConditionOnly
    {
        /// <summary>
        /// Ignores both entities and the comparer, so any effect gated by this condition never
        /// passes.
        /// </summary>
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            return false;
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            return new EffectBlockMessageData
            {
                // Message is hard coded here because the concept of "Never Use" does not exist outside of debug purposes.
                // If in the future the concept of "never use an effect" ever becomes usable, the message field for this
                // class can be added to the constants editor.
                m_strText = string.Empty
            };
        }

        protected override void StartEventListener()
        {
        }

        protected override void StopEventListener()
        {
        }
    }

    /// <summary>
    /// DataCondition that checks whether or not a game object is active.
    /// This DataCondition is considered non-event based.
    /// </summary>
    public class GameObjectActiveCondition : EntityDataConditionBase<IsComparer, GameObject>,
        INonEventBasedConditionOnly
    {
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            // activeSelf reads only the object's own flag, so an object whose parent is inactive
            // still counts as active. The entity arguments are unused, and any comparer other than
            // Is or IsNot yields false.
            if (m_eTComparer == IsComparer.Is) return m_eTCompareValue.activeSelf;
            return m_eTComparer == IsComparer.IsNot && !m_eTCompareValue.activeSelf;
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(
            EffectApplicationCondition _eApplicationCondition)
        {
            // Returns a data object whose m_strText is left null, unlike NeverUse, which sets an
            // empty string.
            return new EffectBlockMessageData();
        }

        protected override void StartEventListener()
        {
        }

        protected override void StopEventListener()
        {
        }
    }

    /// <summary>
    /// DataCondition that checks whether or not the owner entity is the companion of the target entity's player.
    /// </summary>
    public class IsPartnerCondition : EntityDataConditionBase<IsComparer, VoidComparer>,
        INonEventBasedConditionOnly
    {
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            // Looks up the controller for the target's player id. A missing target or a missing
            // controller means the condition is not met.
            if (_entityTarget == null) return false;

            var playerController =
                MonoBehaviourSingleton<EntityPossessionManager>.Instance.GetPlayerController(_entityTarget.iPlayerId);
            if (playerController == null) return false;
            
            // Compares against _entityOwner as passed in. When the owner argument is omitted it is
            // null, so Is then holds exactly when the controller has no companion.
            if (m_eTComparer == IsComparer.Is) return playerController.CompanionEntity == _entityOwner;
            return m_eTComparer == IsComparer.IsNot && playerController.CompanionEntity != _entityOwner;
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            // Returns null rather than an empty message object, as several classes below also do,
            // so callers must handle a null result.
            return null;
        }

        protected override void StartEventListener()
        {
        }

        protected override void StopEventListener()
        {
        }
    }

    /// <summary>
    /// DataCondition that checks whether or not a target entity is a companion.
    /// </summary>
    public class IsCompanionCondition : EntityDataConditionBase<IsComparer, VoidComparer>, INonEventBasedConditionOnly
    {
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            // There is no null check here, unlike in IsPartnerCondition, so the target and its
            // DataSheetInstance must both exist.
            if (m_eTComparer == IsComparer.Is) return _entityTarget.DataSheetInstance.bIsCompanion;
            return m_eTComparer == IsComparer.IsNot && !_entityTarget.DataSheetInstance.bIsCompanion;
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            return null;
        }

        protected override void StartEventListener()
        {
        }

        protected override void StopEventListener()
        {
        }
    }

    /// <summary>
    /// Returns a random decider. Param in range 0 - 99.
    /// </summary>
    public class ReturnRandom : EntityDataConditionBase<VoidComparer, float>, INonEventBasedConditionOnly
    {
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            // The float overload of Random.Range includes both ends, so randomValue lies in 0..99.
            // Example: a compare value of 25 passes about 25 times in 99, a value of 0 never
            // passes, and any value above 99 always passes. The comparer is not read.
            var randomValue = UnityEngine.Random.Range(0, 99f);
            return randomValue < m_eTCompareValue;
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            return null;
        }

        protected override void StartEventListener()
        {
        }

        protected override void StopEventListener()
        {
        }
    }

    /// <summary>
    /// DataCondition that checks whether or not a target entity has been healed.
    /// </summary>
    public class EntityHealedCondition : EntityDataConditionBase<VoidComparer, VoidComparer>
    {
        [SerializeField] private bool m_bOnlyPlayerEntity;

        /// <summary>
        /// The heal handler sets this value, and it stays above zero only until the end of the
        /// frame in which the heal happened.
        /// </summary>
        private float m_fHealedAmount;

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            return new EffectBlockMessageData();
        }

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            // m_bOnlyPlayerEntity tests the target passed in, not the entity that was healed.
            return m_bOnlyPlayerEntity 
                ? _checkTarget.bIsPlayerEntity && m_fHealedAmount > 0f 
                : m_fHealedAmount > 0f;
        }

        protected override void StartEventListener()
        {
            // Listens on the global entity event manager, so a heal on any entity sets the amount,
            // not only a heal on the listener target.
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.AddListener<EntityHitpointModifiedEvent>(OnAnyEntityHealed);
        }

        private void OnAnyEntityHealed(EntityHitpointModifiedEvent _event)
        {
            // Zero or negative modifications are ignored, so damage never sets the amount.
            if (_event.m_fActualModifyAmount <= 0) return;
            m_fHealedAmount = _event.m_fActualModifyAmount;
            UpdateEventBasedConditionMetState();
            
            // Each heal causes two updates: one now with the amount set, and one after
            // WaitForEndOfFrame with it zeroed. If two heals land in one frame, each starts its
            // own reset and the later amount overwrites the earlier.
            _event.m_entitySender.StartCoroutine(coroResetHealTaken());
        }

        private IEnumerator coroResetHealTaken()
        {
            yield return new WaitForEndOfFrame();
            m_fHealedAmount = 0;
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.RemoveListener<EntityHitpointModifiedEvent>(OnAnyEntityHealed);
        }
    }

    /// <summary>
    /// DataCondition that checks whether or not an entity is player controlled.
    /// </summary>
    public class PlayerControlledCondition : EntityDataConditionBase<IsComparer, VoidComparer>
    {
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            if (_entityTarget == null) return false;
            // A non-negative player id counts as player controlled: id 0 is controlled, while -1
            // is not. A null target fails both comparers.
            if (m_eTComparer == IsComparer.Is) return _entityTarget.iPlayerId >= 0;
            return m_eTComparer == IsComparer.IsNot && _entityTarget.iPlayerId < 0;
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            return null;
        }

        protected override void StartEventListener()
        {
            if (m_eventListenerTarget == null) return;
            m_eventListenerTarget.OnPossessedStateChanged += OnPossessStateChanged;
        }

        // Let's assume that if a player is possessing, they obtain control.
        private void OnPossessStateChanged(bool _bPossessed)
        {
            // Becoming unpossessed does not trigger a re-evaluation, so the met state only
            // refreshes on gaining possession.
            if (!_bPossessed) return;
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            if (m_eventListenerTarget == null) return;
            m_eventListenerTarget.OnPossessedStateChanged -= OnPossessStateChanged;
        }
    }

    /// <summary>
    /// DataCondition that checks whether or not a target entity has a specified keyword.
    /// Compared to instance.
    /// </summary>
    public class KeywordCondition : EntityDataConditionBase<HasComparer, KeywordBase>
    {
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            if (m_eTComparer == HasComparer.Has) return _entityTarget.bHasKeyword(m_eTCompareValue);
            return m_eTComparer == HasComparer.HasNot && !_entityTarget.bHasKeyword(m_eTCompareValue);
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            // The message is the configured text for this comparer and application condition, then
            // a space, then the keyword name in upper case. It reads m_eTCompareValue, so that
            // value must be set.
            return new EffectBlockMessageData
            {
                m_strText = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityConditionConstants.KeywordConditionBlockMessage.strGetText(_eApplicationCondition, m_eTComparer) + " " + m_eTCompareValue.strName.ToUpper()
            };
        }

        protected override void StartEventListener()
        {
            // Subscribes on the listener target's keyword handler. Stop removes the handler from
            // the same lookup, so the target must not change between the two calls.
            m_eventListenerTarget.SubComponent<EntityKeywordHandler>().OnActiveKeywordsChanged 
                += OnActiveKeywordsChanged;
        }

        private void OnActiveKeywordsChanged(KeywordImplementationBase _keywordChanged, bool _bApplied)
        {
            // Only changes to the configured keyword instance trigger a re-evaluation. Whether the
            // keyword was applied or removed is not examined.
            if (_keywordChanged.KeywordBase == m_eTCompareValue)
                UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            m_eventListenerTarget.SubComponent<EntityKeywordHandler>().OnActiveKeywordsChanged 
                -= OnActiveKeywordsChanged;
        }
    }

    public class KeywordWithinTimeCondition : EntityDataConditionBase<HasComparer, KeywordBase>
    {
        /// <summary>
        /// The required duration in seconds; Min(0) keeps it non-negative in the inspector.
        /// </summary>
        [SerializeField, Min(0)] private float m_fTimeInSeconds;

        /// <summary>
        /// Seconds accumulated so far. Only the coroutine advances it, and it is cleared after each
        /// completed run or by ResetData.
        /// </summary>
        private float m_fTimer;

        private Coroutine m_coroKeywordUpdate;

        protected override void InitializeInternal(Entity _checkSource)
        {
            // When m_bEventBased is set, this returns at once. Otherwise the condition makes the
            // source its listener target and subscribes itself here.
            if (m_bEventBased) return;

            m_eventListenerTarget = _checkSource;
            StartEventListener();
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            return new EffectBlockMessageData();
        }

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            if (m_eTComparer == HasComparer.Has)
            {
                // Both comparers require the timer to have reached the duration. The coroutine
                // zeroes the timer right after its update call, so this part normally holds only
                // during that update; with a duration of 0 it always holds.
                return _checkTarget.bHasKeyword(m_eTCompareValue) && m_fTimer >= m_fTimeInSeconds;
            }

            // HasNot needs the keyword to be absent and the timer to have elapsed. Any other
            // comparer gives false.
            return m_eTComparer == HasComparer.HasNot &&
                   (!_checkTarget.bHasKeyword(m_eTCompareValue) && m_fTimer >= m_fTimeInSeconds);
        }

        protected override void StartEventListener()
        {
            m_eventListenerTarget.SubComponent<EntityKeywordHandler>().OnActiveKeywordsChanged
                += OnKeywordsChanged;
        }

        private void OnKeywordsChanged(KeywordImplementationBase _keywordChanged, bool _bApplied)
        {
            // Each keyword change replaces the running coroutine, so only one adds to the timer.
            if (m_coroKeywordUpdate != null) m_eventListenerTarget.StopCoroutine(m_coroKeywordUpdate);
            // Stopping the old coroutine does not clear m_fTimer, so time gathered before a change
            // carries over into the new run.
            m_coroKeywordUpdate = m_eventListenerTarget.StartCoroutine(coroUpdateKeyword());
        }

        protected override void StopEventListener()
        {
            m_eventListenerTarget.SubComponent<EntityKeywordHandler>().OnActiveKeywordsChanged
                -= OnKeywordsChanged;
        }

        private IEnumerator coroUpdateKeyword()
        {
            // The do-while adds at least one frame's deltaTime before testing, so even a zero
            // duration waits one frame. Example: 0.5 s at a steady 60 fps takes about 30 frames,
            // after which the met state is updated with the timer at or above 0.5 and then reset
            // to 0.
            do
            {
                m_fTimer += Time.deltaTime;
                yield return null;
            } while (m_fTimer < m_fTimeInSeconds);
            UpdateEventBasedConditionMetState();
            m_fTimer = 0;
        }

        public override void ResetData()
        {
            // Clears only the timer; a coroutine that is already running keeps adding to it from
            // zero.
            m_fTimer = 0;
        }
    }

    /// <summary>
    /// DataCondition that checks whether or not a target entity is within a specified range of the casting entity.
    /// </summary>
    public class RangeToCondition : EntityDataConditionBase<NumericComparer, float>, INonEventBasedConditionOnly
    {
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            // If any entity is null, consider the condition to not be met.
            if (_entityTarget == null || _entityOwner == null) return false;

            // Actually calculating the squared mag because it is a more cost-effective comparison.
            float fDistanceToTargetSqrd = (_entityTarget.transform.position -
                                              _entityOwner.transform.position)
                                          .sqrMagnitude;
            return bIsWithinRange(fDistanceToTargetSqrd);
        }

        private bool bIsWithinRange(float _fDistanceToTarget)
        {
            switch (m_eTComparer)
            {
                case NumericComparer.Smaller:
                    // Both sides are squared, so a range of 5 compares the squared distance with
                    // 25. A negative compare value squares to the same result as its positive.
                    return _fDistanceToTarget < m_eTCompareValue * m_eTCompareValue;
                case NumericComparer.Equal:
                    return _fDistanceToTarget == m_eTCompareValue * m_eTCompareValue;
                case NumericComparer.Greater:
                    return _fDistanceToTarget > m_eTCompareValue * m_eTCompareValue;
                default:
                    return false;
            }
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            // The text comes only from the configured message for the comparer; the distance value
            // is not included.
            return new EffectBlockMessageData
            {
                m_strText = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityConditionConstants.RangeToConditionBlockMessage.strGetText(_eApplicationCondition, m_eTComparer)
            };
        }

        protected override void StartEventListener()
        {
        }

        protected override void StopEventListener()
        {
        }
    }
    
    /// <summary>
    /// Event based data condition that checks whether any entities of a requested tag are near the local entity.
    /// </summary>
    public class EntitiesOfTagWithinRangeCondition : EntityDataConditionBase<IsComparer, float>
    {
        [SerializeField] private EntityTag m_entityTag;
        
        private EntityRangeComponent m_entityRangeComponent;

        /// <summary>
        /// The range component is looked up on the current target each time.
        /// </summary>
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            if (!_entityTarget.bTryGetSubComponent(out EntityRangeComponent rangeComponent)) return false;

            bool bEntityTagInRange = false;
            // The loop does not stop at the first match, but it only ever sets the flag to true,
            // so the outcome is the same as "any match". Example: with a range of 3, a tagged
            // entity at distance exactly 3 counts, because the test is <=, unlike the strict
            // comparisons in RangeToCondition.
            for (int i = 0; i < rangeComponent.liEntitiesInRange.Count; i++)
            {
                var entity = rangeComponent.liEntitiesInRange[i].Entity;
                if (entity.bDataSheetInstanceHasTag(m_entityTag))
                {
                    if ((entity.transform.position - _entityTarget.transform.position).sqrMagnitude <=
                        m_eTCompareValue * m_eTCompareValue)
                    {
                        bEntityTagInRange = true;
                    }
                }
            }

            if (m_eTComparer == IsComparer.Is) return bEntityTagInRange;
            return m_eTComparer == IsComparer.IsNot && !bEntityTagInRange;
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            return new EffectBlockMessageData();
        }

        protected override void StartEventListener()
        {
            // Caches the listener target's component so that Stop unsubscribes from that same
            // instance. The check itself reads the range component of whichever target it is
            // given.
            if (!m_eventListenerTarget.bTryGetSubComponent(out m_entityRangeComponent)) return;
            m_entityRangeComponent.OnRangeComponentUpdate += OnRangeComponentUpdate;
        }

        private void OnRangeComponentUpdate()
        {
            // Every range update triggers a re-evaluation; the tag and distance filtering happen
            // in the check, not here.
            UpdateEventBasedConditionMetState();
        }

        private void OnEntityEnteredRange(Entity _entity)
        {
            UpdateEventBasedConditionMetState();
        }

        private void OnEntityInRangeChanged((Entity entity, float fMaxColliderOffset) _exitData)
        {
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            // If Start found no component, the cached field is null here and nothing was subscribed.
            if (m_entityRangeComponent == null) return;
            m_entityRangeComponent.OnRangeComponentUpdate -= OnRangeComponentUpdate;
        }
    }

    /// <summary>
    /// Checks the amount of entities in range based on the scriptable object.
    /// </summary>
    public class AmountOfEntitiesInRangeCondition : EntityDataConditionBase<NumericComparer, int>,
        INonEventBasedConditionOnly
    {
        [SerializeField] private EntityDataSheet m_entityDatasheet;

        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            // Without a configured datasheet, the condition is never met.
            if (m_entityDatasheet == null) return false;

            if (!_entityTarget.bTryGetSubComponent<EntityRangeComponent>(out var rangeComponent)) return false;

            // Counts entities by reference equality with the configured datasheet asset. Example:
            // three matching entities in range with Greater and 2 gives true, while Equal and 2
            // gives false.
            int iEntityAmount = rangeComponent.liEntitiesInRange.Count(x => x.Entity.DataSheet == m_entityDatasheet);
            return bIsAmountInRange(iEntityAmount);
        }

        private bool bIsAmountInRange(int _iEntityAmount)
        {
            switch (m_eTComparer)
            {
                case NumericComparer.Smaller: return _iEntityAmount < m_eTCompareValue;
                case NumericComparer.Equal: return _iEntityAmount == m_eTCompareValue;
                case NumericComparer.Greater: return _iEntityAmount > m_eTCompareValue;
                default: return false;
            }
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            return null;
        }

        protected override void StartEventListener()
        {
        }

        protected override void StopEventListener()
        {
        }
    }
}
