/*
 * Checks whether the target entity holds, or lacks, the configured artifact by asking its
 * EntityArtifacts subcomponent. It builds its blocked-effect message from a shared constant text
 * followed by the artifact's name. The met state is refreshed through
 * UpdateEventBasedConditionMetState whenever the player event manager raises
 * PlayerArtifactsChangedEvent, and the listener is added to and removed from that same singleton.
 */
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Artifacts;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;
using UnityEngine;


namespace ELLEDEX.Entities
{
    public class AbilityChainArtifactCondition : EntityDataConditionBase<HasComparer, AbilityChainArtifactData>
    {
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            // Has returns the artifact lookup as is and HasNot negates it.
            if(m_eTComparer == HasComparer.Has)
                return _entityTarget.SubComponent<EntityArtifacts>().bHasArtifact(m_eTCompareValue);

            else if(m_eTComparer == HasComparer.HasNot)
                return !_entityTarget.SubComponent<EntityArtifacts>().bHasArtifact(m_eTCompareValue);

            // Any comparer value other than Has or HasNot reaches this false.
            return false;
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            EffectBlockMessageData data = new EffectBlockMessageData();

            // The text is the comparer-specific prefix, one space, then the artifact name in
            // capitals.
            data.m_strText = GameConstants.GameConstants.Instance.EntityConditionConstants.ArtifactConditionBlockMessage.strGetText(_eApplicationCondition, this.m_eTComparer) + " " + m_eTCompareValue.strGetName().ToUpper();

            return data;
        }

        /// <summary>
        /// The handler listens on the global player event channel rather than on
        /// m_eventListenerTarget, and nothing filters by player, so any artifact change triggers a
        /// re-evaluation.
        /// </summary>
        protected override void StartEventListener() => WelroRix.Singletons.MonoBehaviourSingleton<WelroRix.Unity.EventManager.UnityEventManager<PlayerEvent>>.Instance.AddListener<PlayerArtifactsChangedEvent>(OnArtifactsChanged);
        private void OnArtifactsChanged(PlayerArtifactsChangedEvent _event) => UpdateEventBasedConditionMetState();
        protected override void StopEventListener() => WelroRix.Singletons.MonoBehaviourSingleton<WelroRix.Unity.EventManager.UnityEventManager<PlayerEvent>>.Instance.RemoveListener<PlayerArtifactsChangedEvent>(OnArtifactsChanged);
    }
}
