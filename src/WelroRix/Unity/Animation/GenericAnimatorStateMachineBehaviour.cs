using UnityEngine;

namespace WelroRix.Unity.Animation
{
    /// <summary>
    /// State machine behaviour that works on a component of the animated object: on entering its
    /// state it binds the first T found on the animator's object or its parents, then calls
    /// Execute. m_classInstance stays null while no T is found.
    /// </summary>
    public abstract class GenericAnimatorStateMachineBehaviour<T> : StateMachineBehaviour where T : class
    {
        protected T m_classInstance;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (m_classInstance == null || m_classInstance is Object unityObject && unityObject == null)
            {
                m_classInstance = animator.GetComponentInParent<T>();
            }

            Execute(animator, stateInfo, layerIndex);
        }

        protected abstract void Execute(Animator _animator, AnimatorStateInfo _stateInfo, int _iLayerIndex);
    }
}
