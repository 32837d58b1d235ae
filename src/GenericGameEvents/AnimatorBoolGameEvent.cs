/*
 * Sets the named animator bool to the serialized value, using the hash the base class caches.
 */
using UnityEngine;


namespace ELLEDEX.GenericGameEvents
{
    public class AnimatorBoolGameEvent : AnimatorValueGameEvent<bool>
    {
        protected override void SetAnimatorParameter()
        {
            m_animator.SetBool(m_iParameterHash, m_parameterValue);
        }
    }
}
