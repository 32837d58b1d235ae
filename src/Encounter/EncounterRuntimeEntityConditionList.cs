/*
 * Tracks entities that appear during an encounter and checks an entity condition list against each
 * of them. An entity is tracked if it comes from the chosen data sheet or from the shared floor
 * pool. Matching entities from section-spawn and entity-spawn events are added once and bound to
 * this object through a destroy dependency. bConditionsMet passes only if all tracked entities
 * pass. Dispose unsubscribes, releases the dependencies and drops the list.
 */
using WelroRix.Unity.OdinInspector;
using ELLEDEX.Entities;
using System.Collections.Generic;
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.GenericSceneObjects;
using UnityEngine;
using UnityEngine.Serialization;

namespace ELLEDEX.Encounter
{
	[System.Serializable]
	public class EncounterRuntimeEntityConditionList : System.IDisposable, IEntityDependency
	{
		[SerializeField] 
		private EntityDataSheet m_entityDataSheet;

		[SerializeField]
		[Tooltip("REQUIRES FLOOR DATA AND GENERATION MANAGER! If true, the encounter will use the current entity datasheet pool that is being used in the floor. Also contains all additional pools and challenge pools.")]
		private bool m_UseRuntimeDataSheetPoolOfFloorData = false;
		/// <summary>
		/// Static, so every instance shares one pool; DisposeStatics clears it.
		/// </summary>
		public static List<EntityDataSheet> m_liRuntimePool;
		
		[SerializeField]
		private EntityDataConditionList m_conditionList = new EntityDataConditionList();
		
		[Tooltip("If true, only entities spawned by spawn sections will be checked for the conditions")]
        [SerializeField]
        private bool m_bOnlyConsiderEntitiesSpawnedBySpawnSections = false;

		[DebugWatch]
		private List<Entity> m_liSpawnedEntities;

		private Encounter m_encounter;

		public void Initialize(Encounter _encounter)
		{
			// Without a data sheet or the pool flag, nothing is tracked and bConditionsMet returns
			// true.
			if (m_entityDataSheet == null && !m_UseRuntimeDataSheetPoolOfFloorData)
				return;
			
			m_encounter = _encounter;
			UnityEventManager<EncounterEvent>.Instance.AddListener<EncounterSectionSpawnEvent>(OnSpawnSectionSpawned);
			UnityEventManager<EntityEvent>.Instance.AddListener<EntitySpawnedEvent>(OnEntitySpawned);
			m_conditionList.InitializeConditions(null);
		}

        private void OnSpawnSectionSpawned(EncounterSectionSpawnEvent _event)
        {
	        // Sections from other encounters, or sections arriving before Initialize set the
	        // encounter, are ignored.
	        if (m_encounter == null || m_encounter != _event.m_encounter)
		        return;
	        
	        // && binds tighter than ||, so a data sheet match alone is enough and the pool is
	        // consulted only when the pool flag is set.
	        if (m_entityDataSheet == _event.m_entity.DataSheet || m_UseRuntimeDataSheetPoolOfFloorData && m_liRuntimePool.Contains(_event.m_entity.DataSheet))
	            AddSpawnedEntity(_event.m_entity);
        }
        
        /// <summary>
        /// Stops tracking the entity, so it no longer has to satisfy the conditions.
        /// </summary>
        internal void OnEntityBecameCompanion(Entity _entity)
        {
            if (m_liSpawnedEntities == null) return;
            m_liSpawnedEntities.Remove(_entity);
        }

		private void OnEntitySpawned(EntitySpawnedEvent _event)
		{
			// Plain spawns count only while the encounter is active and section-only tracking is
			// off.
			if (m_encounter.eEncounterState != Encounter.EncounterState.Active || m_bOnlyConsiderEntitiesSpawnedBySpawnSections)
				return;
			
			if (m_entityDataSheet == _event.m_entitySender.DataSheet ||  m_UseRuntimeDataSheetPoolOfFloorData && m_liRuntimePool.Contains(_event.m_entitySender.DataSheet))
				AddSpawnedEntity(_event.m_entitySender);
		}

		private void AddSpawnedEntity(Entity _entity)
		{
			if (m_liSpawnedEntities == null) 
				m_liSpawnedEntities = new List<Entity>();
			
			// Duplicates are skipped, so an entity reported by both spawn events is tracked and
			// dependency-bound only once.
			if (m_liSpawnedEntities.Contains(_entity))
				return;
			
			m_liSpawnedEntities.Add(_entity);
			_entity.AddDestroyDependency(this);
		}

		public bool bConditionsMet()
		{
			// An empty or unset entity list passes, so nothing blocks before a matching entity has
			// spawned.
			if ((m_entityDataSheet == null && !m_UseRuntimeDataSheetPoolOfFloorData) || (m_liSpawnedEntities == null || m_liSpawnedEntities.Count == 0))
				return true;

			for (int i = 0; i < m_liSpawnedEntities.Count; i++)
			{
				// Stops at the first failing entity; with three tracked entities and the second
				// failing, the third is never checked.
				if (!m_conditionList.bUpdateConditionStates(m_liSpawnedEntities[i]))
					return false;
			}

			return true;
		}

		public void Dispose()
		{
			if (UnityEventManager<ELLEDEX.Entities.EntityEvent>.Instance != null) 
				UnityEventManager<ELLEDEX.Entities.EntityEvent>.Instance.RemoveListener<ELLEDEX.Entities.EntitySpawnedEvent>(OnEntitySpawned);
			
			if (UnityEventManager<EncounterEvent>.Instance != null) 
				UnityEventManager<EncounterEvent>.Instance.RemoveListener<EncounterSectionSpawnEvent>(OnSpawnSectionSpawned);
			
			if (m_liSpawnedEntities != null)
			{
				for (int i = 0; i < m_liSpawnedEntities.Count; i++)
				{
					// Releases each destroy dependency added in AddSpawnedEntity before the list
					// is dropped.
					m_liSpawnedEntities[i].RemoveDestroyDependency(this);
				}

				m_liSpawnedEntities = null;
			}
		}

		public static void DisposeStatics()
		{
			if(m_liRuntimePool != null)
				m_liRuntimePool.Clear();
			m_liRuntimePool = null;
		}
	}
}
