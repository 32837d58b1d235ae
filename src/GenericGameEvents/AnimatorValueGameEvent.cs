/*
 * Adds a serialized struct value of type T for animator parameter events to apply.
 */
using UnityEngine;


namespace ELLEDEX.GenericGameEvents
{
    public abstract class AnimatorValueGameEvent<T> : AnimatorBaseGameEvent where T : struct
    {
        [SerializeField] protected T m_parameterValue;
    }
}
