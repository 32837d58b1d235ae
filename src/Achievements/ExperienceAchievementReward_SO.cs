/*
 * An achievement reward asset that grants a fixed amount of experience when unlocked and shows
 * that amount as its name.
 */
using ELLEDEX.Entities.PossessionSystem;
using static ELLEDEX.PlayerProgression.PlayerResources;
using UnityEngine;

namespace ELLEDEX.Achievements
{
    [CreateAssetMenu(fileName = "AchievementReward_Experience_AMOUNT", menuName = "Achievements/Rewards/Experience")]
    public class ExperienceAchievementReward_SO : AchievementRewardBase_SO
    {
        [SerializeField]
        private int m_iAmount = 250;

        public override string strGetName()
        {
            // The name is only the amount as text, so the default 250 displays as "250".
            return string.Format("{0}", m_iAmount);
        }

        public override void UnlockReward()
        {
            PlayerEntityController.ModifyResource(ResourceType.Experience, m_iAmount);
        }
    }
}
