/*
 * A ScriptableObject asset that bundles a list of stat modifications and offers it both as a shop
 * item and as a progression unlockable. Shop text prefers the localized strings and falls back to
 * the serialized plain strings. A purchase first asks the shop manager for approval. Player
 * entities are then routed through the possession manager and an unlock event, while other
 * entities get the list added straight to their controller, and finally the caller's callback
 * runs. Unlock state is a GUID lookup in player controller 0's active stat modifications, and
 * add/remove check it first.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;
using ELLEDEX.Shop;
using ELLEDEX.Entities;
using ELLEDEX.GameConstants;
using ELLEDEX.PlayerProgression;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;
using WelroRix.Singletons;
using ELLEDEX.Entities.PossessionSystem;

namespace ELLEDEX.EntityStatSystem
{
	[CreateAssetMenu(fileName = "EntityStatMod_", menuName = "EntityStatSystem/StatMod")]
	public class EntityStatMod_SO : ScriptableObject, IShopItem, IAssetGuidProvider, IProgressionUnlockable
	{
		#region FIELDS
		[SerializeField] private string m_strName;
		[SerializeField] private string m_strDescription;
		[SerializeField] private LocalizedString m_localizedName;
		[SerializeField] private LocalizedString m_localizedDescription;
		[SerializeField] private Sprite m_icon;
		[SerializeField] private EntityStatModificationList m_statModificationList;
		[SerializeField] private string m_strGUID;
		#endregion

		#region PROPERTIES
		public EntityStatModificationList StatModificationList => m_statModificationList;
		#endregion

		#region METHODS
		public string strGetShopItemName()
		{
			// A null or empty localized name falls back to m_strName, so assets without a
			// localization entry still show text.
			if (m_localizedName == null || m_localizedName.IsEmpty)
			{
				return m_strName;
			}
			else
			{
				return (m_localizedName.GetLocalizedString());
			}
		}

		public Sprite GetShopItemIcon()
		{
			return (m_icon);
		}

		public string strGetShopItemDescription()
		{
			// Same fallback as the name, using m_strDescription.
			if (m_localizedDescription == null || m_localizedDescription.IsEmpty)
			{
				return m_strDescription;
			}
			else
			{
				return (m_localizedDescription.GetLocalizedString());
			}
		}

		/// <summary>
		/// Nothing is precomputed per shop instance, so the seed and entity are ignored.
		/// </summary>
		public void InitializeShopItem(ShopItemData _shopItemBase, Entity _entity, RandomSeedData _seedData)
		{
			// This item doesn't need to make any calculations.
		}

		public void OnShopOpened(ShopItemData _shopItemBase, Entity _entity)
		{
			// This item doesn't need to do anything when the shop is opened.
		}

		public void OnPurchase(ShopItemData _shopItemBase, ShopCategory _shopCategory, Entity _entity, Action _OnValidPurchaseCallback)
		{
			// A refused purchase returns before the callback, so the caller only hears about valid
			// purchases.
			if (ShopManager.Instance.bCanEntityPurchaseItem(_entity, _shopItemBase) == false)
			{
				return;
			}

			// Players get the mod through the possession manager and an event; non-player entities
			// receive the list directly.
			if (_entity.bIsPlayerEntity)
			{
				EntityPossessionManager.Instance.OnPlayerPurchasedStatModification(this);
				UnityEventManager<PlayerEntityEvent>.Instance.TriggerEvent(new PlayerUnlockedStatModEvent(_entity, _entity.iPlayerId, this));
			}
			else
			{
				_entity.EntityController.AddModificationList(m_statModificationList);
			}

			Debug.Log("Player has purchased a statmod: " + m_strName + ".");
			// The null-conditional call tolerates a caller that passes no callback.
			_OnValidPurchaseCallback?.Invoke();
		}

		public virtual string strGetShopItemType()
		{
			return (null);
		}
		#endregion

		#region INTERFACES
		//====IProgressionUnlockable====
		public string strGuid
		{
			// bIsUnlocked searches for this exact string, so changing it changes which active
			// entry counts as this mod.
			get => m_strGUID;
			set => m_strGUID = value;
		}

		/// <summary>
		/// Uses the Unity asset name, not m_strName or the localized name; the description likewise
		/// skips localization.
		/// </summary>
		public string strUnlockableDisplayName => name;
		public string strUnlockableDescription => m_strDescription;

		/// <summary>
		/// Returns false and changes nothing when already unlocked; it always targets player
		/// controller 0.
		/// </summary>
		public bool bAddUnlockable()
		{
			if (bIsUnlocked())
			{
				return (false);
			}

			MonoBehaviourSingleton<EntityPossessionManager>.Instance.GetPlayerController(0).AddModificationList_SO(this, true);
			return (true);
		}

		/// <summary>
		/// Returns false when not unlocked, so a remove without a prior add is a no-op.
		/// </summary>
		public bool bRemoveUnlockable()
		{
			if (bIsUnlocked() == false)
			{
				return (false);
			}

			MonoBehaviourSingleton<EntityPossessionManager>.Instance.GetPlayerController(0).RemoveModificationList_SO(this, true);
			return (true);
		}

		public bool bIsUnlocked()
		{
			// Unlocked means controller 0's active stat modification list contains strGuid.
			return (MonoBehaviourSingleton<EntityPossessionManager>.Instance.GetPlayerController(0).EntityStatData.liActiveStatModifications.Contains(strGuid));
		}
		#endregion
	}
}
