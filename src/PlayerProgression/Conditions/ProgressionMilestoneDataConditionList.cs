using System;
using ELLEDEX.DataConditions;

namespace ELLEDEX.PlayerProgression.Conditions
{
    /// <summary>
    /// A condition list on the player's progression. The overloads without a target check against
    /// <see cref="s_mockCheckTarget"/>.
    /// </summary>
    [Serializable]
    public class ProgressionMilestoneDataConditionList : GenericDataConditionList<IProgressionMilestoneDataCondition, PlayerProgressionConditionMockClass>
    {
        public static readonly PlayerProgressionConditionMockClass s_mockCheckTarget = new PlayerProgressionConditionMockClass();

        public void InitializeConditions()
        {
            InitializeConditions(s_mockCheckTarget);
        }

        public bool bInitializeConditionsEventBased(Action<GenericDataConditionList<IProgressionMilestoneDataCondition, PlayerProgressionConditionMockClass>, bool> _onConditionStateChanged)
        {
            return bInitializeConditionsEventBased(s_mockCheckTarget, _onConditionStateChanged);
        }

        public bool bUpdateConditionStates()
        {
            return bUpdateConditionStates(s_mockCheckTarget, s_mockCheckTarget);
        }

        /// <summary>
        /// One-off check of lists that are never initialized, such as shop and drop conditions.
        /// </summary>
        public bool bCheckProgressionConditions()
        {
            return bUpdateConditionStates();
        }

        public void OnUpdate(float _fDeltaTime)
        {
            OnUpdate(_fDeltaTime, s_mockCheckTarget, s_mockCheckTarget);
        }
    }
}
