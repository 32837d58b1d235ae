using ELLEDEX.SaveLoad;
using WelroRix.Singletons;

namespace ELLEDEX.StatTrackingSystem
{
	/// <summary>
	/// Counts the gameplay stats. While tracking, a change goes both into the stats of the current
	/// run and into the totals of all runs; the totals are saved.
	/// </summary>
	public class StatTracker : MonoBehaviourSingleton<StatTracker>
	{
		private const string c_strTotalStatsKey = "GameplayStats";

		private StatTrackingData m_runtimeStats = new StatTrackingData();
		private StatTrackingData m_totalStats;
		private bool m_bTracking = true;

		/// <summary>
		/// The stats of the current run.
		/// </summary>
		public StatTrackingData RuntimeStats => m_runtimeStats;

		public StatTrackingData TotalStats => m_totalStats;

		public bool bTracking => m_bTracking;

		protected override void Awake()
		{
			base.Awake();
			m_totalStats = MonoBehaviourSingleton<SaveLoadManager>.Instance.LoadProgressionDataWithKey(c_strTotalStatsKey, new StatTrackingData());
			SaveLoadManager.OnBeforeSaveProgressionToStorage += SaveTotalStats;
		}

		protected override void OnDestroy()
		{
			SaveLoadManager.OnBeforeSaveProgressionToStorage -= SaveTotalStats;
			base.OnDestroy();
		}

		public void StartTracking(bool _bResetRuntimeStats)
		{
			if (_bResetRuntimeStats)
			{
				m_runtimeStats = new StatTrackingData();
			}

			m_bTracking = true;
		}

		/// <summary>
		/// Stops counting; changes made afterwards are dropped until tracking starts again.
		/// </summary>
		public void StopTracking(bool _bResetRuntimeStats, bool _bSaveTotalStats)
		{
			m_bTracking = false;

			if (_bResetRuntimeStats)
			{
				m_runtimeStats = new StatTrackingData();
			}

			if (_bSaveTotalStats)
			{
				SaveTotalStats();
			}
		}

		/// <summary>
		/// Adds the amount, which may be negative, to the stat; ignored while not tracking.
		/// </summary>
		public void ModifyStat(GameplayStat_SO _stat, int _iModifyBy)
		{
			if (!m_bTracking || _stat == null)
			{
				return;
			}

			m_runtimeStats.ModifyStat(_stat, _iModifyBy);
			m_totalStats.ModifyStat(_stat, _iModifyBy);
		}

		private void SaveTotalStats()
		{
			MonoBehaviourSingleton<SaveLoadManager>.Instance.SaveProgressionData(c_strTotalStatsKey, m_totalStats);
		}
	}
}
