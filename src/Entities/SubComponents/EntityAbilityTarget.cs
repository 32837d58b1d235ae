/*
 * Keeps the list of entities this entity may target, filled from EntityManager's active entities
 * on possession and kept current by targetable-condition and on-screen events. Entries are
 * admitted through bCanTargetEntity, which excludes self, can require non-player entities to be on
 * screen via LineOfSightManager, and defers the rest to the target's own bCanBeTargetedByEntity.
 * Removal after a condition change or an off-screen event raises OnTargetableEntityLost; refreshes
 * and destroy-time clearing do not. Listeners are added only when the event manager singleton
 * exists and are removed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.LineOfSight;
using UnityEngine;

namespace ELLEDEX.Entities.SubComponents
{
    public class EntityAbilityTarget : EntitySubComponent
    {
        /// <summary>
        /// Holds no duplicates, since every add checks Contains first; new entries are appended at
        /// the end.
        /// </summary>
        [DebugWatch]
        private List<Entity> m_liTargetableEntities = new List<Entity>(16);
        [SerializeField]
        private AbilityLine m_targetingLine;
        /// <summary>
        /// When set, the on-screen listener is added at init and non-player entities must be on
        /// screen to enter the list.
        /// </summary>
        [SerializeField]
        private bool m_bCanTargetOnScreenOnly = false;

        /// <summary>
        /// Invoked with the entity removed after losing its targetable condition or leaving the
        /// screen.
        /// </summary>
        internal Action<Entity> OnTargetableEntityLost;
        
        /// <summary>
        /// Returns the live list itself, so changes made by callers alter this component's state.
        /// </summary>
        public List<Entity> liTargetableEntities => m_liTargetableEntities;
        
        public override void InitializeSubComponent()
        {
            // Without an event manager instance no listener is added; the list is still filled on
            // possession but not updated by events.
            if (MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance != null)
            {
                UnityEventManager<EntityEvent>.Instance.AddListener<EntityTargetableConditionStateChangedEvent>(OnEntityTargetableConditionChanged);

                if (m_bCanTargetOnScreenOnly)
                {
                    UnityEventManager<EntityEvent>.Instance.AddListener<CoreEntityOnScreenChangedEvent>(
                        OnEntityOnScreenChanged);
                }
            }
        }

        public override void OnBeforeDestroyEntity(EntityDestroyData _entityDestroyData)
        {
            m_liTargetableEntities.Clear();
        }

        private void OnDestroy()
        {
            // Both listeners are removed regardless of m_bCanTargetOnScreenOnly.
            if (MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance != null)
            {
                UnityEventManager<EntityEvent>.Instance.RemoveListener<EntityTargetableConditionStateChangedEvent>(OnEntityTargetableConditionChanged);
                UnityEventManager<EntityEvent>.Instance.RemoveListener<CoreEntityOnScreenChangedEvent>(OnEntityOnScreenChanged);
            }
        }

        public override void OnPossessEntity(EntityController _entityController)
        {
            // Entities already listed are kept; the Contains check in TryAddEntityToTargetableList
            // prevents duplicates.
            InitializeTargetableList();
        }
        
        internal override void OnUpdate(float _fDeltaTime)
        {
            // Line renderer positions are refreshed every update only when a targeting line is
            // assigned.
            if (m_targetingLine != null)
            {
                    m_targetingLine.UpdateLineRendererPositions();
            }
        }

        private void InitializeTargetableList()
        {
            for (int i = 0; i < MonoBehaviourSingleton<EntityManager>.Instance.liActiveEntities.Count; ++i)
            {
                TryAddEntityToTargetableList(MonoBehaviourSingleton<EntityManager>.Instance.liActiveEntities[i]);
            }
        }

        internal void RefreshTargetableList()
        {
            // Walks backwards so RemoveAt does not shift entries not yet visited; removals here
            // raise no lost event.
            for (int i = m_liTargetableEntities.Count - 1; i >= 0; --i)
            {
                if (bCanTargetEntity(m_liTargetableEntities[i]) == false)
                {
                    m_liTargetableEntities.RemoveAt(i);
                }
            }
            
            // Second pass adds entities that have become targetable since the list was built.
            for (int i = 0; i < MonoBehaviourSingleton<EntityManager>.Instance.liActiveEntities.Count; ++i)
            {
                TryAddEntityToTargetableList(MonoBehaviourSingleton<EntityManager>.Instance.liActiveEntities[i]);
            }
        }

        /// <summary>
        /// The on-screen event passes false for _bCheckIfOnScreen, since that event already reports
        /// the entity as on screen.
        /// </summary>
        private void TryAddEntityToTargetableList(Entity _entity, bool _bCheckIfOnScreen = true)
        {
            if (m_liTargetableEntities.Contains(_entity) == false && bCanTargetEntity(_entity, _bCheckIfOnScreen))
                m_liTargetableEntities.Add(_entity);
        }

        private void OnEntityOnScreenChanged(CoreEntityOnScreenChangedEvent _event)
        {
            // Player entities leaving the screen stay listed; Remove returns false for an unlisted
            // entity, so no lost event fires for it.
            if (_event.m_bOnScreen)
                TryAddEntityToTargetableList(_event.m_entitySender, false);
            else if (_event.m_entitySender.bIsPlayerEntity == false && m_liTargetableEntities.Remove(_event.m_entitySender))
                OnTargetableEntityLost?.Invoke(_event.m_entitySender);
        }

        private bool bCanTargetEntity(Entity _entity, bool _bCheckIfOnScreen = true)
        {
            if (_entity == m_entity)
                return false;

            // Player entities are exempt from the on-screen rule.
            if (_bCheckIfOnScreen && m_bCanTargetOnScreenOnly && _entity.bIsPlayerEntity == false)
            {
                if (!MonoBehaviourSingleton<LineOfSightManager>.Instance.bIsLineOfSightObjectOnScreen(_entity))
                    return false;
            }

            return _entity.bCanBeTargetedByEntity(m_entity);
        }

        private void OnEntityTargetableConditionChanged(EntityTargetableConditionStateChangedEvent _event)
        {
            EntityTargetableConditionChanged(_event.m_entitySender);
        }

        private void EntityTargetableConditionChanged(Entity _entityChanged)
        {
            // A change on this entity reruns the full refresh instead of checking one entity.
            if (_entityChanged == m_entity)
            {
                RefreshTargetableList();
                return;
            }

            // Includes the on-screen check, unlike the add made from the on-screen event.
            bool bCanTarget = bCanTargetEntity(_entityChanged);
            
            if (bCanTarget && m_liTargetableEntities.Contains(_entityChanged) == false)
            {
                m_liTargetableEntities.Add(_entityChanged);
            }
            else if (bCanTarget == false && m_liTargetableEntities.Contains(_entityChanged))
            {
                RemoveEntity(_entityChanged);
                OnTargetableEntityLost?.Invoke(_entityChanged);
            }
        }

        private void RemoveEntity(Entity _entity)
        {
            if (m_liTargetableEntities.Contains(_entity))
            {
                m_liTargetableEntities.Remove(_entity);
            }
        }
    }
}
