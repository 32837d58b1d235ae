/*
 * On activation, adds the configured progression milestone to the saved progression data; the
 * returned success flag is ignored.
 */
using ELLEDEX.PlayerProgression;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class UnlockProgressionMilestoneGameEvent : GenericGameEventBase
    {
        [SerializeField]
        private ProgressionMilestoneBase_SO m_progressionMilestone = null;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            ProgressionSaveData.bUnlockProgressionMilestone(m_progressionMilestone);
        }
    }
}
