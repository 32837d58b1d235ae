/*
 * Defines a serializable single stat change (its kind, amount, temporary flag and optional ability
 * GUID) and a serializable list wrapper around such changes. The list offers add, remove, lookup
 * and index access. It also offers a pass that strips temporary entries and hands them back to the
 * caller. Both classes are plain serializable types, so Unity can edit them inline inside assets
 * such as the stat mod ScriptableObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WelroRix.Singletons;
using ELLEDEX.Entities;
using WelroRix.Unity.EventManager;

namespace ELLEDEX.EntityStatSystem
{
	[System.Serializable]
	public class EntityStatModification
	{
		#region FIELDS
		[SerializeField] private string m_strName;

		[SerializeField] private string m_strDescription;

		[SerializeField] private Sprite m_icon;

		/// <summary>
		/// Selects which stat the amount targets; the enum has five values, from Health to Spell.
		/// </summary>
		[SerializeField] private StatModificationType m_eModificationType;

		[SerializeField] private float m_fModificationAmount;

		/// <summary>
		/// Only the flag is stored here; RemoveTemporaryStatMods is the code that acts on it.
		/// </summary>
		[SerializeField, Tooltip("Temporary stat mods are removed when exiting the dungeon.")] private bool m_bTemporary;

		/// <summary>
		/// Only serialized data fills this, so instances built with the constructor leave it null.
		/// </summary>
		[SerializeField] private string m_strAbilityToModifyGuid;
		#endregion

		#region CONSTRUCTORS
		/// <summary>
		/// Sets only name, type, amount and temporary flag; description, icon and ability GUID stay
		/// null.
		/// </summary>
		public EntityStatModification(string _strName, StatModificationType _eModificationType, float _fModificationAmount, bool _bTemporary)
		{
			m_strName = _strName;
			m_eModificationType = _eModificationType;
			m_fModificationAmount = _fModificationAmount;
			m_bTemporary = _bTemporary;
		}
		#endregion

		#region PROPERTIES
		public string strName
		{
			get { return (m_strName); }
		}

		public string strDescription
		{
			get { return (m_strDescription); }
		}

		public Sprite Icon
		{
			get { return (m_icon); }
		}

		public StatModificationType eModificationType
		{
			get { return (m_eModificationType); }
		}

		public float fModificationAmount
		{
			get { return (m_fModificationAmount); }
		}

		public bool bTemporary
		{
			get { return (m_bTemporary); }
		}

		public string strAbilityToModifyGuid
		{
			get { return (m_strAbilityToModifyGuid); }
		}
		#endregion

		#region ENUMS
		public enum StatModificationType
		{
			Health,
			ShieldHealth,
			Mana,
			ManaRecovery,
			Spell
		}
		#endregion
	}

	[System.Serializable]
	public class EntityStatModificationList
	{
		#region FIELDS
		[SerializeField] List<EntityStatModification> m_liStatModifications;
		#endregion

		#region PROPERTIES
		public int Count
		{
			get { return (m_liStatModifications.Count); }
		}

		/// <summary>
		/// Walks backward so RemoveAt never shifts an index still to be visited. The result comes
		/// out in reverse stored order: [A temp, B, C temp] returns [C, A] and leaves [B].
		/// </summary>
		internal List<EntityStatModification> RemoveTemporaryStatMods()
		{
			List<EntityStatModification> liRemovedStatMods = new List<EntityStatModification>();

			for (int i = m_liStatModifications.Count - 1; i >= 0; --i)
			{
				if (m_liStatModifications[i].bTemporary == false)
				{
					continue;
				}
				liRemovedStatMods.Add(m_liStatModifications[i]);
				m_liStatModifications.RemoveAt(i);
			}

			return (liRemovedStatMods);
		}
		#endregion

		#region CONSTRUCTORS
		public EntityStatModificationList()
		{
			m_liStatModifications = new List<EntityStatModification>();
		}

		/// <summary>
		/// Builds a new list over the same element references, so adding or removing on the copy
		/// leaves the source list intact.
		/// </summary>
		public EntityStatModificationList(EntityStatModificationList _copyFrom)
		{
			m_liStatModifications = new List<EntityStatModification> (_copyFrom.m_liStatModifications);
		}
		#endregion

		#region METHODS
		/// <summary>
		/// EntityStatModification has no Equals override, so Contains and Remove match by
		/// reference; Remove drops the first match only and ignores absent items.
		/// </summary>
		public bool Contains(EntityStatModification _statModification)
		{
			return (m_liStatModifications.Contains(_statModification));
		}

		public void Add(EntityStatModification _statModification)
		{
			m_liStatModifications.Add(_statModification);
		}

		public void Remove(EntityStatModification _statModification)
		{
			m_liStatModifications.Remove(_statModification);
		}

		/// <summary>
		/// Out-of-range indices throw from List, as does the indexer below.
		/// </summary>
		public void RemoveAt(int _iIndex)
		{
			m_liStatModifications.RemoveAt(_iIndex);
		}

		public EntityStatModification this[int _iIndex]
		{
			get { return (m_liStatModifications[_iIndex]); }
		}
		#endregion
	}
}
