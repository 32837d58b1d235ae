/*
 * Borrows the interactor's entity Animator for one activation and sets the bool through the base
 * path. It then clears the reference, so no Animator is kept between activations.
 */
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class PlayerAnimatorBoolGameEvent : AnimatorBoolGameEvent
    {
        protected override bool bShowAnimatorField => false;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            m_animator = GetEntityAnimator(_goInteractor);

            base.OnActivation(_goInteractor, _goEventOwner);

            m_animator = null;
        }
    }
}
