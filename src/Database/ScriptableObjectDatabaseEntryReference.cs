using System;
using UnityEngine;
using WelroRix.Unity;

namespace ELLEDEX.Database
{
	/// <summary>
	/// Serialized reference to an asset of the database by its guid only. It stands for the guid
	/// wherever text is wanted, and equals the asset, or another reference, with the same guid.
	/// </summary>
	[Serializable]
	public class ScriptableObjectDatabaseEntryReference<T> where T : class
	{
		[SerializeField]
		private string m_strGUID;

		public ScriptableObjectDatabaseEntryReference()
		{
		}

		public ScriptableObjectDatabaseEntryReference(string _strGUID)
		{
			m_strGUID = _strGUID;
		}

		public string strGUID => m_strGUID;

		public static implicit operator string(ScriptableObjectDatabaseEntryReference<T> _reference)
		{
			return _reference?.m_strGUID;
		}

		public override bool Equals(object _other)
		{
			switch (_other)
			{
				case ScriptableObjectDatabaseEntryReference<T> reference:
					return reference.m_strGUID == m_strGUID;
				case IAssetGuidProvider asset:
					return asset.strGuid == m_strGUID;
				case string strGuid:
					return strGuid == m_strGUID;
				default:
					return false;
			}
		}

		public override int GetHashCode()
		{
			return m_strGUID != null ? m_strGUID.GetHashCode() : 0;
		}

		public override string ToString()
		{
			return m_strGUID;
		}
	}
}
