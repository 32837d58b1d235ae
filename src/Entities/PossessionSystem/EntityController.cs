/*
 * Base for objects that possess an Entity: it tracks CurrentPossessedEntity, raises
 * OnPossessedEntityChanged on each possess and unpossess, and writes stat modifications onto the
 * possessed entity. Modifications are recorded in m_entityStatData and applied by
 * ApplyStatModChanges to max health, shield, mana, mana recovery or ability tier. Reverting
 * applies the negated amount. Public notifications forward to virtual hooks that subclasses
 * override.
 */
using WelroRix.Singletons;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.EntityAbilities;
using ELLEDEX.EntityStatSystem;
using System;
using UnityEngine;

namespace ELLEDEX.Entities.PossessionSystem
{
	public abstract class EntityController : IDisposable
	{
		public delegate void PossessedEntityChangedEvent(Entity _possessedEntity);
		public event PossessedEntityChangedEvent OnPossessedEntityChanged;

		/// <summary>
		/// Kept on the controller rather than on the possessed entity, so recorded modifications
		/// stay with the controller when it changes body.
		/// </summary>
		[DebugWatchAttribute]
		protected EntityStatData m_entityStatData = new();

		[field: NonSerialized]
		public Entity CurrentPossessedEntity { get; protected set; }

		public virtual bool bHasEntityAsCompanion(Entity _entity)
		{
			return false;
		}

		public EntityStatData EntityStatData => m_entityStatData;

		protected EntityCursor m_entityCursor;

		/// <summary>
		/// Takes a cursor from the EntityManager singleton, so that instance must exist before any
		/// controller is built; derived constructors can use m_entityCursor because this runs
		/// before their bodies.
		/// </summary>
		public EntityController()
		{
			if (m_entityCursor == null)
			{
				m_entityCursor = MonoBehaviourSingleton<EntityManager>.Instance.GetCursorInstance();
			}
		}


		public virtual void Dispose()
		{
			OnPossessedEntityChanged = null;
		}


		/// <summary>
		/// Records and applies each entry, whereas ApplyModificationList below only applies and
		/// leaves m_entityStatData unchanged. A null list is ignored.
		/// </summary>
		public void AddModificationList(EntityStatModificationList _statModificationList)
		{
			if (_statModificationList == null)
			{
				return;
			}

			for (int i = 0; i < _statModificationList.Count; i++)
			{
				AddModification(_statModificationList[i]);
			}
		}

		public void ApplyModificationList(EntityStatModificationList _statModificationList)
		{
			if (_statModificationList == null)
			{
				return;
			}

			for (int i = 0; i < _statModificationList.Count; i++)
			{
				ApplyModification(_statModificationList[i]);
			}
		}

		/// <summary>
		/// Applies only entries of the given type and does not record them. For example, passing
		/// Spell reapplies ability tier changes and skips Health or Mana entries.
		/// </summary>
		public void ApplyTypedModificationsOfList(EntityStatModificationList _statModificationList, EntityStatModification.StatModificationType _statModificationType)
		{
			if (_statModificationList == null)
			{
				return;
			}

			for (int i = 0; i < _statModificationList.Count; i++)
			{
				if (_statModificationList[i].eModificationType == _statModificationType)
				{
					ApplyModification(_statModificationList[i]);
				}
			}
		}

		/// <summary>
		/// Recording happens even with no possessed entity; in that case the apply step does
		/// nothing, and the entity only receives the change on a later apply.
		/// </summary>
		internal void AddModification(EntityStatModification _statModification)
		{
			m_entityStatData.AddModification(_statModification);
			ApplyModification(_statModification);
		}

		/// <summary>
		/// Returns null if nothing is possessed. Otherwise it copies the active modifications minus
		/// Spell entries, then reverts every active one on the current entity. The caller keeps
		/// that copy to reapply to the next body, while ability tiers, which RevertModification
		/// skips, stay as they are.
		/// </summary>
		protected EntityStatModificationList BlockActiveModifications(EntityStatData _statData)
		{
			if (CurrentPossessedEntity == null)
			{
				return null;
			}

			// store last known active modifications, so we can reapply them when we switch bodies
			EntityStatModificationList activeModificationsWithoutAbilityMods = new(_statData.ActiveStatModifications);

			// never store ability stats
			for (int i = activeModificationsWithoutAbilityMods.Count - 1; i >= 0; i--)
			{
				if (activeModificationsWithoutAbilityMods[i].eModificationType == EntityStatModification.StatModificationType.Spell)
				{
					activeModificationsWithoutAbilityMods.RemoveAt(i);
				}
			}

			// revert data sheet changes imposed by modifications
			for (int i = 0; i < _statData.ActiveStatModifications.Count; i++)
			{
				EntityStatModification iActiveModification = _statData.ActiveStatModifications[i];
				RevertModification(iActiveModification);
			}

			return activeModificationsWithoutAbilityMods;
		}

		internal void RevertModification(EntityStatModification _modification)
		{
			// abilities are always available; therefore no need to update a character's data sheet
			if (_modification.eModificationType == EntityStatModification.StatModificationType.Spell)
			{
				return;
			}

			// Negating undoes an earlier apply, e.g. a +20 Health modification becomes
			// ModifyMaxHealth(-20).
			ApplyStatModChanges(_modification, -_modification.fModificationAmount);
		}

		internal void ApplyModification(EntityStatModification _modification)
		{
			if (CurrentPossessedEntity == null)
			{
				return;
			}

			ApplyStatModChanges(_modification, _modification.fModificationAmount);
		}

		/// <summary>
		/// Mana and ManaRecovery truncate to int, e.g. -2.7 becomes -2. The Spell case reads the
		/// amount from the modification, not from the passed value, so a negated amount never
		/// reaches it; RevertModification returns before this for Spell. Unknown types change
		/// nothing.
		/// </summary>
		private void ApplyStatModChanges(EntityStatModification _modification, float _fModificationAmount)
		{
			switch (_modification.eModificationType)
			{
				case EntityStatModification.StatModificationType.Health:        // stat modification
					CurrentPossessedEntity.ModifyMaxHealth(_fModificationAmount);
					break;
				case EntityStatModification.StatModificationType.ShieldHealth:  // stat modification
					CurrentPossessedEntity.ModifyInitialShieldHealth(_fModificationAmount);
					break;
				case EntityStatModification.StatModificationType.Mana:			// stat modification
					CurrentPossessedEntity.ModifyMaxMana((int)_fModificationAmount);
					break;
				case EntityStatModification.StatModificationType.ManaRecovery:  // stat modification
					CurrentPossessedEntity.ModifyManaRecovery((int)_fModificationAmount);
					break;
				case EntityStatModification.StatModificationType.Spell:         // ability tier modification
					CurrentPossessedEntity.ModifyAbilityTier(_modification.strAbilityToModifyGuid, (int)_modification.fModificationAmount);
					break;
				default:
					return;
			}
		}

		public virtual EntityDataEnums.Tier eGetAbilityTier(string _strAbilityToModifyGuid, IAbilityGetter _iAbilityGetter, int _iChainIndex)
		{
			return _iAbilityGetter.GetAbilityBase(_iChainIndex).eAbilityDefaultTier;
		}

		/// <summary>
		/// The old entity is unpossessed first, which raises the changed event with null. The field
		/// is then set before DoPossessEntity, so the subclass and listeners already see the new
		/// entity. Possessing the current entity again unpossesses and repossesses it.
		/// </summary>
		public void PossessEntity(Entity _entity)
		{
			TryUnpossessEntity(EntityUnpossessReason.PossessOtherEntity);

			CurrentPossessedEntity = _entity;
			DoPossessEntity(_entity);
			OnPossessedEntityChanged?.Invoke(CurrentPossessedEntity);
		}

		protected abstract void DoPossessEntity(Entity _entity);

		/// <summary>
		/// Does nothing when nothing is possessed. The field is cleared before OnUnpossessedEntity
		/// and the event run, so both see null.
		/// </summary>
		public void TryUnpossessEntity(EntityUnpossessReason _eReason)
		{
			if (CurrentPossessedEntity != null)
			{
				CurrentPossessedEntity.Unpossess(_eReason);
				CurrentPossessedEntity = null;
				OnUnpossessedEntity(_eReason);
				OnPossessedEntityChanged?.Invoke(CurrentPossessedEntity);
			}
		}

		protected virtual void OnUnpossessedEntity(EntityUnpossessReason _eReason)
		{
		}

		public void OnPossessedEntityRestored()
		{
			OnPossessedEntityRestoredInternal();
		}

		protected virtual void OnPossessedEntityRestoredInternal()
		{
		}

		public void OnPossessedEntityDefeated(EntityDestroyData _destroyData)
		{
			OnPossessedEntityDefeatedInternal(_destroyData);
		}

		protected virtual void OnPossessedEntityDefeatedInternal(EntityDestroyData _destroyData)
		{
		}

		/// <summary>
		/// The subclass hook runs while the entity is still possessed; only then is it released
		/// with reason EntityDestroyed.
		/// </summary>
		public void OnBeforeDestroyPossessedEntity(EntityDestroyData _destroyData)
		{
			OnBeforeDestroyPossessedEntityInternal(_destroyData);
			TryUnpossessEntity(EntityUnpossessReason.EntityDestroyed);
		}

		protected virtual void OnBeforeDestroyPossessedEntityInternal(EntityDestroyData _destroyData)
		{
		}

		public virtual void OnRuntimeEntityDataSheetChanged(EntityDataSheet _newDataSheet, EntityDataSheetInstance _datasheetInstance, bool _bRevertToOriginal, Entity _bAffectedEntity)
		{
		}

		internal virtual void OnUpdate(float _fDeltaTime)
		{
		}

		internal virtual void OnFixedUpdate(float _fFixedDeltaTime)
		{
		}
	}
}
