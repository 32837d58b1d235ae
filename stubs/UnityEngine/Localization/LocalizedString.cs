// Stand-in for the Localization package of the Unity engine: LocalizedString resolves to its entry's key, since no string table of the game is here.
using System;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization.Tables
{
	/// <summary>A string table, by its collection name.</summary>
	[Serializable]
	public struct TableReference
	{
		[SerializeField] private string m_TableCollectionName;

		public string TableCollectionName { get { return m_TableCollectionName; } }

		public bool IsEmpty { get { return string.IsNullOrEmpty(m_TableCollectionName); } }

		public static implicit operator TableReference(string tableCollectionName)
		{
			TableReference reference = new TableReference();
			reference.m_TableCollectionName = tableCollectionName;
			return reference;
		}

		public override string ToString() { return m_TableCollectionName; }
	}

	/// <summary>An entry of a table, by its key or its numeric id.</summary>
	[Serializable]
	public struct TableEntryReference
	{
		[SerializeField] private string m_Key;
		[SerializeField] private long m_KeyId;

		public string Key { get { return m_Key; } }
		public long KeyId { get { return m_KeyId; } }

		public bool IsEmpty { get { return string.IsNullOrEmpty(m_Key) && m_KeyId == 0; } }

		public static implicit operator TableEntryReference(string key)
		{
			TableEntryReference reference = new TableEntryReference();
			reference.m_Key = key;
			return reference;
		}

		public static implicit operator TableEntryReference(long keyId)
		{
			TableEntryReference reference = new TableEntryReference();
			reference.m_KeyId = keyId;
			return reference;
		}

		/// <summary>The key, or the id when the entry is referenced by id.</summary>
		public override string ToString() { return !string.IsNullOrEmpty(m_Key) ? m_Key : m_KeyId.ToString(); }
	}
}

namespace UnityEngine.Localization
{
	[Serializable]
	public class LocalizedString
	{
		[SerializeField] private TableReference m_TableReference;
		[SerializeField] private TableEntryReference m_TableEntryReference;

		public LocalizedString() { }

		public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
		{
			m_TableReference = tableReference;
			m_TableEntryReference = entryReference;
		}

		public TableReference TableReference { get { return m_TableReference; } set { m_TableReference = value; } }
		public TableEntryReference TableEntryReference { get { return m_TableEntryReference; } set { m_TableEntryReference = value; } }

		/// <summary>True when no table or no entry is referenced.</summary>
		public bool IsEmpty { get { return m_TableReference.IsEmpty || m_TableEntryReference.IsEmpty; } }

		/// <summary>The entry's key: there are no string tables headless.</summary>
		public string GetLocalizedString() { return m_TableEntryReference.ToString(); }

		public override string ToString() { return m_TableReference + "/" + m_TableEntryReference; }
	}
}
