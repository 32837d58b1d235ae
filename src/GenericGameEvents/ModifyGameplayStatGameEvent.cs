/*
 * Adds a fixed signed amount to a tracked gameplay stat through the StatTracker singleton when the
 * event fires.
 */
using WelroRix.Unity.EventManager;
using ELLEDEX.Entities;
using ELLEDEX.StatTrackingSystem;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class ModifyGameplayStatGameEvent : GenericGameEventBase
    {
        #region Variables

        [SerializeField] private GameplayStat_SO m_statSO = null;
        /// <summary>
        /// Signed delta: negative values lower the stat, and 0 still results in a ModifyStat call.
        /// </summary>
        [SerializeField] private int m_iModifyBy = 0;
        
        #endregion Variables

        #region Methods

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            if (m_statSO == null)
            {
                return;
            }
            
            // The null-conditional skips the call entirely when StatTracker.Instance is null.
            StatTracker.Instance?.ModifyStat(m_statSO, m_iModifyBy);
        }

        #endregion Methods
    }
}
