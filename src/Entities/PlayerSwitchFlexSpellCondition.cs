using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using System.Collections;

namespace ELLEDEX.Entities
{
    /// <summary>
    /// True for one frame after the owning player switches the active wildcard spell. Its block
    /// message is empty.
    /// </summary>
    public class PlayerSwitchFlexSpellCondition : EntityDataConditionBase<VoidComparer, VoidComparer>
    {
        /// <summary>
        /// True, if player equipped a new flex spell this frame. Reset after a frame.
        /// </summary>
        bool m_bFlexSpellChange;

        protected override void InitializeInternal(Entity _checkSource)
        {
            // In polled mode the base sets up no listener, so this subscribes on the source entity
            // here. DisposeInternal undoes it.
            if (!m_bEventBased)
            {
                // *HACK* In non-event-based DataConditions, the source is always ignored. In this case, we need to use the source entity as the check target.
                m_eventListenerTarget = _checkSource;
                StartEventListener();
            }
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            // Can't actively block a spell from being switched.
            return new EffectBlockMessageData();
        }

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            return m_bFlexSpellChange;
        }

        protected override void StartEventListener()
        {
            MonoBehaviourSingleton<UnityEventManager<PlayerEntityEvent>>.Instance.AddListener<PlayerActiveWildcardSpellChangedEvent>(OnSwitchFlexSpell);
        }

        /// <summary>
        /// Ignores switches made by other players.
        /// </summary>
        void OnSwitchFlexSpell(PlayerActiveWildcardSpellChangedEvent _event)
        {
            // Don't continue if event wasn't raised by our Player character.
            if (_event.m_iRePlayer != m_eventListenerTarget.iPlayerId)
            {
                return;
            }

            m_bFlexSpellChange = true;
            // The flag clears on the next frame, so a polled check only sees the change in the
            // frame it happened.
            m_eventListenerTarget.StartCoroutine(coroReset());
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            // The null check lets this run when the event manager is already gone, for example on
            // shutdown.
            MonoBehaviourSingleton<UnityEventManager<PlayerEntityEvent>>.Instance?.RemoveListener<PlayerActiveWildcardSpellChangedEvent>(OnSwitchFlexSpell);
        }

        public override void ResetData()
        {
            m_bFlexSpellChange = false;
        }

        IEnumerator coroReset()
        {
            yield return null;
            m_bFlexSpellChange = false;
            UpdateEventBasedConditionMetState();
        }

        /// <summary>
        /// Matches the subscription made in InitializeInternal for polled mode.
        /// </summary>
        protected override void DisposeInternal()
        {
            if (!m_bEventBased)
            {
                StopEventListener();
            }
        }
    }
}
