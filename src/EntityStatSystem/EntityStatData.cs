/*
 * Holds the stat modifications active on an entity. The runtime list of modifications is not
 * serialized. Only the guids of the stat modification assets that were added as a whole are saved.
 * After deserialization, each guid is loaded synchronously through Addressables and its
 * modifications are appended again. Modifications added one by one, without an asset, are
 * therefore not restored after a save and load.
 */
using WelroRix.Unity.OdinInspector;
using ELLEDEX.SaveLoad;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace ELLEDEX.EntityStatSystem
{
    [Serializable]
    public class EntityStatData : ICustomSerializationCallbackReceiver
	{
        [SerializeField, HideInInspector]
        List<string>						m_liActiveStatModifications							= new List<string>();
        public List<string>					liActiveStatModifications							{ get { return m_liActiveStatModifications; } }

        [NonSerialized, DebugWatch]
        private EntityStatModificationList	m_activeStatModifications;							// Active StatModifications to calculate a stat
        public EntityStatModificationList	ActiveStatModifications								{ get { return m_activeStatModifications; } }

        public EntityStatData()
        {
            m_activeStatModifications = new EntityStatModificationList();
        }

        /// <summary>
        /// Copies only the active modifications; the copy's guid list starts empty from its field
        /// initializer.
        /// </summary>
        public EntityStatData(EntityStatData _copyFrom)
        {
            m_activeStatModifications = new EntityStatModificationList(_copyFrom.m_activeStatModifications);
        }

		#region Interface

		#region Add Modifications
		/// <summary>
		/// Adds a stat modification list scriptable object. We store it's unique guid and only serialize that.
		/// </summary>
		/// <param name="_statModSO"></param>
		internal void AddModificationListSO(EntityStatMod_SO _statModSO)
        {
            // The guid is recorded before the modifications are added; adding the same asset twice
            // records its guid twice.
            m_liActiveStatModifications.Add(_statModSO.strGuid);
            this.AddModificationList(_statModSO.StatModificationList);
        }

        internal void AddModificationList(EntityStatModificationList _statModificationList)
        {
            for(int i = 0; i < _statModificationList.Count; i++)
            {
                this.AddModification(_statModificationList[i]);
            }
        }

        internal void AddModification(EntityStatModification _statModification)
        {
            m_activeStatModifications.Add(_statModification);
        }
		#endregion
		#region Remove Modifications
		/// <summary>
		/// Removes a stat modification list scriptable object. It also removes it's unique guid.
		/// </summary>
		/// <param name="_statModSO"></param>
        internal void RemoveModificationListSO(EntityStatMod_SO _statModSO)
		{
            // List.Remove drops only the first matching guid, so an asset added twice keeps one
            // guid entry.
            m_liActiveStatModifications.Remove(_statModSO.strGuid);
            this.RemoveModificationList(_statModSO.StatModificationList, false);
        }

        internal void RemoveModificationList(EntityStatModificationList _modificationList, bool _bRemoveOnlyTemporary = false)
        {
            for (int i = 0; i < _modificationList.Count; i++)
            {
                this.RemoveModification(_modificationList[i]);
            }
        }

        internal void RemoveModification(EntityStatModification _statModification)
        {
            // Removing a modification that is not active does nothing.
            if (m_activeStatModifications.Contains(_statModification))
            {
                m_activeStatModifications.Remove(_statModification);
            }
        }

        internal List<EntityStatModification> RemoveTemporaryStatMods()
		{
            return ActiveStatModifications.RemoveTemporaryStatMods();
        }
		#endregion
		#endregion

		#region Callback Receiver
		public void OnAfterCustomDeserialize()
		{
            // Reset our list since we have our serialized guids and are going to repopulate it
            m_activeStatModifications = new EntityStatModificationList();
            // Any exception is logged and ends the loop, so guids after the failing one contribute
            // no modifications, while the guid list itself stays unchanged.
            try
			{
                for(int i = 0; i < m_liActiveStatModifications.Count; i++)
				{
                    AsyncOperationHandle<EntityStatMod_SO> handle = Addressables.LoadAssetAsync<EntityStatMod_SO>(m_liActiveStatModifications[i]);
                    // Blocks until the asset is loaded, because the list must be complete before
                    // deserialization returns.
                    handle.WaitForCompletion();

                    EntityStatMod_SO statModSO = handle.Result;
                    // A guid that loads to null is skipped but stays in the saved guid list.
                    if (statModSO != null)
                        this.AddModificationList(statModSO.StatModificationList);

                    // The handle is released right after the asset's modifications have been
                    // added.
                    Addressables.Release(handle);
				}
			}
            catch (Exception e)
			{
                Debug.LogException(e);
			}
		}

        public void OnBeforeCustomSerialize()
		{
            
		}
		#endregion
	}
}
