using UnityEngine;

namespace ELLEDEX.PlayerProgression
{
	/// <summary>
	/// The resources the player collects and spends: experience, currency and credit.
	/// </summary>
	public class PlayerResources
	{
		public enum ResourceType
		{
			Health,
			ShieldHealth,
			Experience,
			Currency,
			Credit,
			/// <summary>
			/// Another name of Credit.
			/// </summary>
			Credits = Credit,
			Sigils,
		}

		private int m_iExperience;
		private int m_iCurrency;
		private int m_iCredit;

		public PlayerResources(int _iExperience, int _iCurrency, int _iCredit)
		{
			m_iExperience = _iExperience;
			m_iCurrency = _iCurrency;
			m_iCredit = _iCredit;
		}

		public int iExperience => m_iExperience;
		public int iCurrency => m_iCurrency;
		public int iCredit => m_iCredit;

		/// <summary>
		/// The amount of a resource kept here; health and the others that belong to the entity
		/// are not kept here and give 0.
		/// </summary>
		public int iGetResourceAmount(ResourceType _eResourceType)
		{
			switch (_eResourceType)
			{
				case ResourceType.Experience:
					return m_iExperience;
				case ResourceType.Currency:
					return m_iCurrency;
				case ResourceType.Credit:
					return m_iCredit;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Adds the amount, which may be negative; a resource never drops below 0.
		/// </summary>
		public void ModifyExperience(int _iModifyAmount)
		{
			m_iExperience = Mathf.Max(0, m_iExperience + _iModifyAmount);
		}

		public void ModifyCurrency(int _iModifyAmount)
		{
			m_iCurrency = Mathf.Max(0, m_iCurrency + _iModifyAmount);
		}

		public void ModifyCredit(int _iModifyAmount)
		{
			m_iCredit = Mathf.Max(0, m_iCredit + _iModifyAmount);
		}

		public void ResetCurrency()
		{
			m_iCurrency = 0;
		}
	}
}
