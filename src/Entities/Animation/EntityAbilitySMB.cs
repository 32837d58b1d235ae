/*
 * Animator state behaviour that tags its state with an AbilityState (charge, channel or recovery).
 * It forwards each entry into that state to OnStateEnterEvent subscribers, passing the state info
 * and layer index.
 */
using UnityEngine;

namespace ELLEDEX.Entities.Animation
{
    public class EntityAbilitySMB : StateMachineBehaviour
    {
        [SerializeField]
        private AbilityState m_eAbilityState;

        public AbilityState eAbilityState => m_eAbilityState;

        public delegate void StateEnterEvent(AnimatorStateInfo _stateInfo, int _iLayerIndex);
        public event StateEnterEvent OnStateEnterEvent;

        public enum AbilityState
        {
            Charge = 0,
            Channel = 1,
            Recovery = 2
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            OnStateEnterEvent?.Invoke(stateInfo, layerIndex);
        }
    } 
}
