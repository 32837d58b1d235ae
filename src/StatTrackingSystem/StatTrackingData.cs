using ELLEDEX.SaveLoad;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.StatTrackingSystem
{
	/// <summary>
	/// The values of the tracked stats, by stat guid. Saved as two lists of the same length, keys
	/// and values, which are rebuilt into the lookup after loading.
	/// </summary>
	[Serializable]
	public class StatTrackingData : ICustomSerializationCallbackReceiver
	{
		[SerializeField]
		private List<string> m_liStatKeys = new List<string>();

		[SerializeField]
		private List<int> m_liStatValues = new List<int>();

		[NonSerialized]
		private Dictionary<string, int> m_dictStats = new Dictionary<string, int>();

		public StatTrackingData()
		{
		}

		public StatTrackingData(StatTrackingData _copyFrom)
		{
			m_dictStats = new Dictionary<string, int>(_copyFrom.m_dictStats);
		}

		public int iGetStat(GameplayStat_SO _stat)
		{
			return m_dictStats.TryGetValue(_stat.strGuid, out int iValue) ? iValue : 0;
		}

		/// <summary>
		/// Adds the amount to the stat, which may be negative, and returns the new value.
		/// </summary>
		public int ModifyStat(GameplayStat_SO _stat, int _iModifyBy)
		{
			int iValue = iGetStat(_stat) + _iModifyBy;
			m_dictStats[_stat.strGuid] = iValue;
			return iValue;
		}

		/// <summary>
		/// Adds every stat of the other data to this one.
		/// </summary>
		public void Add(StatTrackingData _other)
		{
			foreach (KeyValuePair<string, int> stat in _other.m_dictStats)
			{
				m_dictStats.TryGetValue(stat.Key, out int iValue);
				m_dictStats[stat.Key] = iValue + stat.Value;
			}
		}

		public void Clear()
		{
			m_dictStats.Clear();
		}

		public void OnBeforeCustomSerialize()
		{
			m_liStatKeys = new List<string>(m_dictStats.Keys);
			m_liStatValues = new List<int>(m_dictStats.Values);
		}

		public void OnAfterCustomDeserialize()
		{
			m_dictStats = new Dictionary<string, int>();
			for (int i = 0; i < m_liStatKeys.Count && i < m_liStatValues.Count; i++)
			{
				m_dictStats[m_liStatKeys[i]] = m_liStatValues[i];
			}
		}
	}
}
