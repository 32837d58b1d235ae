/*
 * Declares a serializable class with no members.
 */
using System;

namespace ELLEDEX.AbilityEffects
{
    [Serializable]
    public class EffectApplicationConditionTypePair
    {
    }
}
