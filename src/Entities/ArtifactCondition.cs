/*
 * Checks whether the target entity's artifact sub-component holds a configured artifact, using Has
 * or HasNot. It re-evaluates on every player artifact change event from the player event manager,
 * without filtering by sender. Its block message joins a constant text, chosen by application
 * condition and comparer, with the artifact's name.
 */
namespace ELLEDEX.Entities
{
    using DataConditions;
    using ELLEDEX.DataConditions.GenericDataConditionComparers;
    using EntityAffiliations;
    using AbilityEffects;
    using Artifacts;
    using GameConstants;
    using WelroRix.Singletons;
    using WelroRix.Unity.EventManager;
    using SubComponents;
    using UnityEngine;
    using PossessionSystem;

    public class ArtifactCondition : EntityDataConditionBase<HasComparer, ArtifactData>
    {
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            if (m_eTComparer is HasComparer.Has)
            {
                // The component is fetched with SubComponent rather than a try lookup, so this
                // branch relies on the target carrying EntityArtifacts.
                var artifactEntity = _entityTarget.SubComponent<EntityArtifacts>();
                return artifactEntity.bHasArtifact(m_eTCompareValue);
            }
            if (m_eTComparer is HasComparer.HasNot)
            {
                var artifactEntity = _entityTarget.SubComponent<EntityArtifacts>();
                return !artifactEntity.bHasArtifact(m_eTCompareValue);
            }

            // Any comparer other than Has or HasNot yields false.
            return false;
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            // The text is the constant's prefix, a space, and then the artifact name in upper
            // case; for example, a prefix P and an artifact named x give "P X".
            EffectBlockMessageData effectBlockMessageData = new EffectBlockMessageData()
            {
                m_strText = 
                    MonoBehaviourSingleton<GameConstants>.Instance.EntityConditionConstants.ArtifactConditionBlockMessage.strGetText(_eApplicationCondition, m_eTComparer)
                    + " "
                    + m_eTCompareValue.strGetName().ToUpper() 
            };
            return effectBlockMessageData;
        }

        protected override void StartEventListener()
        {
            MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance
                .AddListener<PlayerArtifactsChangedEvent>(OnArtifactsChanged);
        }

        private void OnArtifactsChanged(PlayerArtifactsChangedEvent _event)
        {
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance
                .RemoveListener<PlayerArtifactsChangedEvent>(OnArtifactsChanged);
        }
    }
}
