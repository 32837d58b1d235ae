/*
 * Records progression when the effect activates on an entity. Depending on the data's collection,
 * it saves the entity's GUID to the prop or companion collection and unlocks its milestone. In a
 * dungeon it also unlocks a faction area milestone. For a boss under Rebuke, saving waits for a
 * BeforeEntityDefeatedEvent for that same entity; the listener is removed when it fires or when
 * the effect is deactivated.
 */
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;

using UnityEngine;

using ELLEDEX.AbilityArea;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.PlayerProgression;
using ELLEDEX.GameConstants;
using ELLEDEX.GameState;

namespace ELLEDEX.Entities.Effects.SpecialEffects
{
	public class AddToCollectionEffectImplementation : EntitySpecialEffectImplementation
	{
		/// <summary>
		/// Cached on Activate so the boss event handler and UnlockCollectionMilestone can compare
		/// against it and read it later.
		/// </summary>
		private Entity m_entityTarget;

		public AddToCollectionEffectImplementation(EntitySpecialEffectData _effectData, EntityEffectImplementationData _effectImplementationData) : base(_effectData, _effectImplementationData)
		{
			m_bHandleTicks = false;
		}

		protected override void Activate(float _fTickRate = 0)
		{
			m_entityTarget = EntityTarget;

			if (m_entityTarget == null)
			{
				return;
			}
			ProgressionMilestoneConstants milestoneConstants = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.ProgressionMilestoneConstants;


			// Casts the data, so this implementation must be built with AddToCollectionEffect; any
			// other special data makes the cast null and the switch throws.
			switch ((EffectData as AddToCollectionEffect).eCollection)
			{
				case AddToCollectionEffect.Collection.Imitate:
					if (EntityTarget.DataSheet.eCollectionType == EntityDataSheet.CollectionType.Prop)
					{
						ProgressionSaveData.SaveCollectedPropEntity(EntityTarget.DataSheet.strGuid);
						UnlockCollectionMilestone();
					}
					// The faction milestone unlocks in the dungeon whether or not the entity's
					// collection type matched.
					if (GameStateManager.bInDungeon)
					{
						ProgressionSaveData.bUnlockProgressionMilestone(milestoneConstants.Faction1AreaUnlocked);
					}
					break;
				case AddToCollectionEffect.Collection.Partner:
					if (EntityTarget.DataSheet.eCollectionType == EntityDataSheet.CollectionType.Creature)
					{
						ProgressionSaveData.SaveCollectedCompaniedEntity(EntityTarget.DataSheet.strGuid);
						UnlockCollectionMilestone();
					}
					if (GameStateManager.bInDungeon)
					{
						ProgressionSaveData.bUnlockProgressionMilestone(milestoneConstants.Faction3AreaUnlocked);
					}
					break;
				case AddToCollectionEffect.Collection.Rebuke:
					if (GameStateManager.bInDungeon)
					{
						ProgressionSaveData.bUnlockProgressionMilestone(MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.ProgressionMilestoneConstants.Faction4AreaUnlocked);
					}
					// A boss is saved only when defeated, by the listener added here.
					if (EntityTarget.DataSheet.eCollectionType == EntityDataSheet.CollectionType.Boss)
					{
						MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.AddListener<BeforeEntityDefeatedEvent>(OnBeforeBossEntityDefeated);
					}
					
					break;
				default:
					return;
			}

		}
		private void UnlockCollectionMilestone()
		{
			if (m_entityTarget.DataSheet.CollectionMilestone != null)
			{
				ProgressionSaveData.bUnlockProgressionMilestone(m_entityTarget.DataSheet.CollectionMilestone);
			}
		}

		private void OnBeforeBossEntityDefeated(BeforeEntityDefeatedEvent _event)
		{
			// The event is raised for every defeat, so defeats of other entities are ignored.
			if (_event.m_entitySender != m_entityTarget)
			{
				return;
			}
			ProgressionSaveData.SaveCollectedBossEntity(m_entityTarget.DataSheet.strGuid);
			UnlockCollectionMilestone();

			// Removed after the first match, so the boss is saved once.
			MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.RemoveListener<BeforeEntityDefeatedEvent>(OnBeforeBossEntityDefeated);
		}

		protected override void Deactivate(EntityEffectRemovalData _effectGroupRemovalData)
		{
			// Also removes the listener if the boss was never defeated; ?. skips the call when no
			// manager instance is returned.
			MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance?.RemoveListener<BeforeEntityDefeatedEvent>(OnBeforeBossEntityDefeated);
		}
	}
}
