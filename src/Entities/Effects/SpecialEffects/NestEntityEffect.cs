/*
 * Nests entities inside the owner entity or releases them. In attach mode, Activate checks for a
 * free dynamic slot and applies the configured effect groups to the target. It then attaches the
 * target with the configured sleep mode, listens for its possession changes and adds this
 * implementation as a targetable condition that makes nested entities untargetable. In detach-all
 * mode it releases every dynamic entity and applies the denesting effect groups to each.
 * Deactivate removes the condition and detaches the entity when configured to or when the owner is
 * defeated; becoming possessed detaches it early.
 */
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.Keywords;
using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.Entities.Effects.SpecialEffects
{
	public class NestEntityEffectData : EntitySpecialEffectData
	{
		[SerializeField]
		private EntitySleepMode m_eEntitySleepMode = EntitySleepMode.EffectHandlerUpdates;
		[Tooltip("If true, the all dynamically nested entities will be detached. ")]
		[SerializeField]
		private bool m_bDetachAllEntitiesOnActivate;
		[Tooltip("If true, the effect will attach the target entity, and on deactivate detach it again.")]
		[SerializeField]
		private bool m_bDetachOnDeactivate;
		[Tooltip("Effect Groups that will be applied to target entity before nesting it")]
		[SerializeField]
		private List<EffectGroupData> m_liEffectGroupsToApplyBeforeNestingEntity = new List<EffectGroupData>();
		[Tooltip("Effect Groups that will be applied to the detached entity")]
		[SerializeField]
		private List<EffectGroupData> m_liEffectGroupsToApplyOnDenestedEntity = new List<EffectGroupData>();

		public EntitySleepMode eEntitySleepMode => m_eEntitySleepMode;
		public bool bDetachAllEntitiesOnActivate => m_bDetachAllEntitiesOnActivate;
		public bool bDetachOnDeactivate => m_bDetachOnDeactivate;
		public List<EffectGroupData> liEffectGroupsToApplyBeforeNestingEntity => m_liEffectGroupsToApplyBeforeNestingEntity;
		public List<EffectGroupData> liEffectGroupsToApplyOnDenestedEntity => m_liEffectGroupsToApplyOnDenestedEntity;

		public override EntityEffectImplementationBase CreateInstance(EntityEffectImplementationData _effectImplementationData)
		{
			return new NestEntityEffectImplementation(this, _effectImplementationData);
		}
	}

	public class NestEntityEffectImplementation : EntitySpecialEffectImplementation, IEntityTargetableCondition
	{
		public event System.Action IOnTargetableConditionStateChanged;
		private NestEntityEffectData m_effectData;
		/// <summary>
		/// Entity attached by this instance. It stays null in detach-all mode, when no slot is free
		/// or when the target is null, and it is cleared again if the entity becomes possessed.
		/// </summary>
		private Entity m_attachedEntity;

		public NestEntityEffectImplementation(NestEntityEffectData _effectData, EntityEffectImplementationData _effectImplementationData) : base(_effectData, _effectImplementationData)
		{
			m_effectData = _effectData;
			m_bHandleTicks = false;
		}

		protected override void Activate(float _fTickRate = 0)
		{
			if (m_effectData.bDetachAllEntitiesOnActivate)
			{
				List <Entity> liEntities = EntityOwner.DetachAllDynamicEntities();
				ApplyEffectGroupsAfterDenesting(liEntities);
			}
			else
			{
				// With no free dynamic slot, Activate returns before m_attachedEntity is set and
				// before the event at the end is raised.
				if (!EntityOwner.SubComponent<EntityNestingComponent>().bHasFreeDynamicSlot())
					return;

				m_attachedEntity = EntityTarget;

				if (m_attachedEntity == null)
					return;

				// Effect groups are applied to the target before AttachDynamicEntity, so they
				// reach it before it is nested.
				ApplyEffectGroupsBeforeNesting();

				EntityOwner.AttachDynamicEntity(m_attachedEntity, (EffectData as NestEntityEffectData).eEntitySleepMode);
				EntityTarget.OnPossessedStateChanged += OnPossessedStateChanged;

				// Registers this implementation, with its bITargetableConditionFulfilled check
				// below, as a targetable condition of the attached entity; Deactivate removes it.
				m_attachedEntity.SubComponent<EntityTargetable>().AddTargetableCondition(this, true);

				
			}
			// Raised in both modes, including after detach-all.
			IOnTargetableConditionStateChanged?.Invoke();
		}

		private void OnPossessedStateChanged(bool _bPossessed)
		{
			// Only a change to the possessed state detaches the entity; afterwards
			// m_attachedEntity is null, so Deactivate logs an error and returns early.
			if(_bPossessed)
            {
				EntityOwner.DetachNestedEntityOfDataSheet(m_attachedEntity);
				m_attachedEntity = null;
				EntityTarget.OnPossessedStateChanged -= OnPossessedStateChanged;
			}
		}

		

		private void ApplyEffectGroupsBeforeNesting()
		{
			if (m_effectData.liEffectGroupsToApplyBeforeNestingEntity == null || m_effectData.liEffectGroupsToApplyBeforeNestingEntity.Count == 0)
				return;

			foreach (var item in m_effectData.liEffectGroupsToApplyBeforeNestingEntity)
			{
				m_attachedEntity.TryApplyEffectGroup(item.EffectGroup, EntityOwner, EntityOwner, null, false, false, 0);
			}
		}

		private void ApplyEffectGroupsAfterDenesting(List<Entity> _liDetachedEntities)
		{
			if (_liDetachedEntities == null || m_effectData.liEffectGroupsToApplyOnDenestedEntity == null || m_effectData.liEffectGroupsToApplyOnDenestedEntity.Count == 0)
				return;

			// Each group is applied to each detached entity: two groups and three entities make
			// six TryApplyEffectGroup calls.
			foreach (var item in m_effectData.liEffectGroupsToApplyOnDenestedEntity)
			{
				for (int i = 0; i < _liDetachedEntities.Count; i++)
				{
					_liDetachedEntities[i].TryApplyEffectGroup(item.EffectGroup, EntityOwner, EntityOwner, null, false, false, 0);
				}
			}
		}

		protected override void Deactivate(EntityEffectRemovalData _effectGroupRemovalData)
		{
			if (EntityTarget != null)
				EntityTarget.OnPossessedStateChanged -= OnPossessedStateChanged;

			if (m_attachedEntity == null)
			{
				Debug.LogError($"EntityOwner {EntityOwner} attempted to detach an entity, but that was null!");
				return;
			}
				

			m_attachedEntity.SubComponent<EntityTargetable>().RemoveTargetableCondition(this);

			// Otherwise the entity stays nested after the effect ends, with only its targetable
			// condition removed.
			if (m_effectData.bDetachOnDeactivate || EntityOwner.bDefeated)
				EntityOwner.DetachNestedEntityOfDataSheet(m_attachedEntity);

			IOnTargetableConditionStateChanged?.Invoke();
		}

		protected override void DisposeInternal()
		{
			m_effectData = null;
			m_attachedEntity = null;
		}

		/// <summary>
		/// Returns false for a query entity nested in the sender's nesting component, and true for
		/// any other query entity.
		/// </summary>
		public bool bITargetableConditionFulfilled(Entity _entitySender, Entity _entityQuery)
		{
			// A nested entity is untargetable
			return !_entitySender.SubComponent<EntityNestingComponent>().bIsEntityNested(_entityQuery);
		}
	}
}
