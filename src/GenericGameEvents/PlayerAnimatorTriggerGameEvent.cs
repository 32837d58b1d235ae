/*
 * Fires an animator trigger on a player entity. When forced, it uses the Animator of the entity
 * possessed by the configured player ID; otherwise it uses the interactor's Animator. The
 * reference is cleared after every activation.
 */
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class PlayerAnimatorTriggerGameEvent : AnimatorTriggerGameEvent
    {
        protected override bool bShowAnimatorField => false;


        [SerializeField] bool m_bForceForPlayerOfID;
        [SerializeField] int m_iPlayerID;
        
        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            
            if (m_bForceForPlayerOfID && m_iPlayerID >= 0)
            {
                var controller = EntityPossessionManager.Instance.GetPlayerController(m_iPlayerID);
                if (controller != null)
                {
                    m_animator = controller.CurrentPossessedEntity.SubComponent<EntityVisualComponent>()?.Visuals?.Animator;
                }
            }
            
            // Falls back to the interactor when forcing is off, the ID is negative, or no Animator
            // was found for that player.
            if (m_animator is null)
            {
                m_animator = GetEntityAnimator(_goInteractor);
            }

            base.OnActivation(_goInteractor, _goEventOwner);

            m_animator = null;

        }
    }
}
