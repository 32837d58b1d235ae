using System;
using System.Collections.Generic;

namespace ELLEDEX.PlayerProgression.Conditions
{
    /// <summary>
    /// A progression condition whose compare value is a collection: it is met when every element
    /// passes <see cref="bCheckCollectionElement"/>, so an empty collection is met.
    /// </summary>
    [Serializable]
    public abstract class ProgressionCollectionConditionBase<TComparer, TElement> :
        ProgressionMilestoneDataConditionBase<TComparer, List<TElement>>
        where TComparer : Enum
    {
        protected abstract bool bCheckCollectionElement(TElement _checkValue);

        protected override bool bGetConditionMetStateInternal(PlayerProgressionConditionMockClass _checkTarget, PlayerProgressionConditionMockClass _checkSource = null)
        {
            if (m_eTCompareValue == null)
            {
                return true;
            }
            for (int i = 0; i < m_eTCompareValue.Count; i++)
            {
                if (!bCheckCollectionElement(m_eTCompareValue[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
