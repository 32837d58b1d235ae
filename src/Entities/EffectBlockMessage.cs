/*
 * Turns a comparer setting and an application condition into the text shown when an effect is
 * blocked. EffectBlockMessageData wraps one string and returns it from ToString. The abstract
 * generic base gives each comparer enum its own subclass, whose serialized string fields hold one
 * message per comparer value and outcome. strGetText switches on the comparer value, then uses the
 * application condition to pick one of two strings.
 */
using System;
using ELLEDEX.AbilityEffects;

namespace ELLEDEX.Entities
{
    public class EffectBlockMessageData
    {
        /// <summary>
        /// Stays null when the object is built without setting it, and ToString then returns null.
        /// </summary>
        public string m_strText;

        public override string ToString()
        {
            return m_strText;
        }
    }
    
    /// <summary>
    /// Container class utility for defining a message that gets played when an effect is blocked by a condition.
    /// </summary>
    /// <typeparam name="TComparer">Comparer to use for a specific condition type.</typeparam>
    [Serializable]
    public abstract class EffectBlockMessage<TComparer> where TComparer : Enum
    {
        /// <summary>
        /// The implementations shown return string.Empty, not null, for enum values their switch
        /// does not list.
        /// </summary>
        public abstract string strGetText(EffectApplicationCondition _eApplicationCondition, TComparer _eComparerValue);
    }

    /// <summary>
    /// Effect block message class that is used for the NumericComparer.
    /// </summary>
    public class NumericComparerEffectBlockMessage : EffectBlockMessage<ELLEDEX.DataConditions.GenericDataConditionComparers.NumericComparer>
    {
        /// <summary>
        /// These fields are pairs, one pair per NumericComparer value. The True member of a pair is
        /// picked when the condition is DontApply, and the False member otherwise.
        /// </summary>
        public string m_strLowerTrue;
        public string m_strLowerFalse;
        public string m_strExactTrue;
        public string m_strExactFalse;
        public string m_strHigherTrue;
        public string m_strHigherFalse;
        
        public override string strGetText(EffectApplicationCondition _eApplicationCondition, ELLEDEX.DataConditions.GenericDataConditionComparers.NumericComparer _eComparerValue)
        {
            switch (_eComparerValue)
            {
                case ELLEDEX.DataConditions.GenericDataConditionComparers.NumericComparer.Smaller:
                    // Example: Smaller with DontApply returns m_strLowerTrue, while Smaller with
                    // any other condition returns m_strLowerFalse.
                    return _eApplicationCondition == EffectApplicationCondition.DontApply ? m_strLowerTrue : m_strLowerFalse;
                case ELLEDEX.DataConditions.GenericDataConditionComparers.NumericComparer.Equal:
                    return _eApplicationCondition == EffectApplicationCondition.DontApply ? m_strExactTrue : m_strExactFalse;
                case ELLEDEX.DataConditions.GenericDataConditionComparers.NumericComparer.Greater:
                    return _eApplicationCondition == EffectApplicationCondition.DontApply ? m_strHigherTrue : m_strHigherFalse;
                default:
                    return string.Empty;
            }
        }
    }

    /// <summary>
    /// Effect block message class that is used for the IsComparer.
    /// </summary>
    public class IsComparerEffectBlockMessage : EffectBlockMessage<ELLEDEX.DataConditions.GenericDataConditionComparers.IsComparer>
    {
        /// <summary>
        /// Unlike the numeric messages, DontApply here selects the False member of each pair, and
        /// every other condition selects the True member.
        /// </summary>
        public string m_strIsTrue;
        public string m_strIsFalse;
        public string m_strIsNotTrue;
        public string m_strIsNotFalse;

        public override string strGetText(EffectApplicationCondition _eApplicationCondition, ELLEDEX.DataConditions.GenericDataConditionComparers.IsComparer _eComparerValue)
        {
            switch (_eComparerValue)
            {
                case ELLEDEX.DataConditions.GenericDataConditionComparers.IsComparer.Is:
                    // Example: Is with DontApply returns m_strIsFalse, and IsNot with DontApply
                    // returns m_strIsNotFalse.
                    return _eApplicationCondition == EffectApplicationCondition.DontApply ? m_strIsFalse : m_strIsTrue;
                case ELLEDEX.DataConditions.GenericDataConditionComparers.IsComparer.IsNot:
                    return _eApplicationCondition == EffectApplicationCondition.DontApply ? m_strIsNotFalse : m_strIsNotTrue;
                default:
                    return string.Empty;
            }
        }
    }
    
    /// <summary>
    /// Effect block message class that is used for the HasComparer.
    /// </summary>
    public class HasComparerEffectBlockMessage : EffectBlockMessage<ELLEDEX.DataConditions.GenericDataConditionComparers.HasComparer>
    {
        /// <summary>
        /// Pairs the same way as the Is messages: DontApply selects the False string and any other
        /// condition selects the True string.
        /// </summary>
        public string m_strHasTrue;
        public string m_strHasFalse;
        public string m_strHasNotTrue;
        public string m_strHasNotFalse;

        public override string strGetText(EffectApplicationCondition _eApplicationCondition, ELLEDEX.DataConditions.GenericDataConditionComparers.HasComparer _eComparerValue)
        {
            switch (_eComparerValue)
            {
                case ELLEDEX.DataConditions.GenericDataConditionComparers.HasComparer.Has:
                    return _eApplicationCondition == EffectApplicationCondition.DontApply ? m_strHasFalse : m_strHasTrue;
                case ELLEDEX.DataConditions.GenericDataConditionComparers.HasComparer.HasNot:
                    return _eApplicationCondition == EffectApplicationCondition.DontApply ? m_strHasNotFalse : m_strHasNotTrue;
                default:
                    // A HasComparer value outside the two cases, such as a cast integer, lands
                    // here and gives an empty message.
                    return string.Empty;
            }
        }
    }
}
