/*
 * Checks the artifact inventories of two player controllers instead of the target entity. Has is
 * met if either player owns the configured artifact, and HasNot is met only if neither does.
 * Controllers come from the possession manager by player ID, and the condition re-evaluates on
 * each player artifact change event. The block message joins the artifact constant text with the
 * artifact's upper-cased name.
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

    public class ArtifactInInventoryCondition : EntityDataConditionBase<HasComparer, ArtifactData>
    {
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            // The target and owner arguments are not used; player IDs 0 and 1 are both queried
            // whichever entity is passed in.
            const int player1ID = 0;
            const int player2ID = 1;

            // Both lookups run before the comparer is checked, so each evaluation queries both
            // controllers.
            bool bHasArtifactInPlayer1Inventory = bIsArtifactInInventory(player1ID);
            bool bHasArtifactInPlayer2Inventory = bIsArtifactInInventory(player2ID);

            if (m_eTComparer is HasComparer.Has)
            {
                return bHasArtifactInPlayer1Inventory || bHasArtifactInPlayer2Inventory;
            }

            if (m_eTComparer is HasComparer.HasNot)
            {
                return !bHasArtifactInPlayer1Inventory && !bHasArtifactInPlayer2Inventory;
            }

            // Comparer values other than Has and HasNot give false.
            return false;
        }

        private bool bIsArtifactInInventory(int _iPlayerID)
        {
            PlayerEntityController controller = MonoBehaviourSingleton<EntityPossessionManager>
                .Instance.GetPlayerController(_iPlayerID);

            // A missing controller counts as not owning the artifact. For example, if player 0
            // owns it and player 1 has no controller, Has is true and HasNot is false.
            if (controller == null)
                return false;

            return controller.PlayerArtifactData.bHasArtifact(m_eTCompareValue);
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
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
