/*
 * Runs the shared activation path for animator events. It first checks that an Animator is
 * assigned and logs an error if not, then hashes the parameter name once and passes control to the
 * subclass's SetAnimatorParameter. Subclasses that find their Animator at runtime use
 * GetEntityAnimator to take it from the interactor's visual sub-component.
 */
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public abstract class AnimatorBaseGameEvent : GenericGameEventBase
    {
        [SerializeField] protected Animator m_animator;
        [SerializeField] string m_strParameterName;

        protected int m_iParameterHash = 0;

        protected abstract void SetAnimatorParameter();

        protected virtual bool bShowAnimatorField => true;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            if (m_animator == null)
            {
                Debug.LogError($"No Animator was referenced in AnimatorTriggerGameEvent.\nInteractor {_goInteractor?.name}\nEvent Owner {_goEventOwner?.name}", _goEventOwner);
                return;
            }

            // Zero means the name has not been hashed yet, so the hash is computed on the first
            // activation and reused after that.
            if (m_iParameterHash == 0)
            {
                m_iParameterHash = Animator.StringToHash(m_strParameterName);
            }

            SetAnimatorParameter();
        }

        protected Animator GetEntityAnimator(GameObject _goInteractor)
        {
            var visualComponent = GetEntitySubComponent<EntityVisualComponent>(_goInteractor);

            if (visualComponent == null)
            {
                return null;
            }

            // Returns null when the visuals are missing, and the caller's Animator check then
            // reports it.
            return visualComponent.Visuals?.Animator;
        }
    }
}
