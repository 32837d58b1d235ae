/*
 * Fires the named animator trigger, using the parameter hash the base class caches on activation.
 */
using UnityEngine;


namespace ELLEDEX.GenericGameEvents
{
    public class AnimatorTriggerGameEvent : AnimatorBaseGameEvent
    {
        protected override void SetAnimatorParameter()
        {
            m_animator.SetTrigger(m_iParameterHash);
        }
    }
}
