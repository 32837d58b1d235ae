/*
 * Picks the AI's ability target and, when the preset asks for one, a separate movement target,
 * each according to its own AITargeting settings. OnUpdate first checks whether retargeting is
 * allowed, then GetEntityTarget dispatches on the targeting mode. Most modes fill the reused
 * scratch list through GetTargetableEntites, which filters by defeat, disposition, exclusion
 * conditions and line of sight, and then choose by distance, health, randomness or conditions.
 * Both scratch lists are shared across calls, so each must be emptied before it is refilled.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using WelroRix.Singletons;
using ELLEDEX.AI.Behaviors;
using ELLEDEX.Entities;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAffiliations;
using ELLEDEX.LineOfSight;
using UnityEngine;

namespace ELLEDEX.AI.BehaviorTree
{
    public class GetTarget : Action
    {
        public SharedEntity m_entity;
        public SharedEntity m_abilityTargetEntity;
        public SharedEntity m_movementTargetEntity;
        /// <summary>
        /// Second scratch list, created on first use, holding the entities that the
        /// closest-to-affiliation mode measures against.
        /// </summary>
        private List<Entity> m_liEntitiesOfAffiliationInRange;

        /// <summary>
        /// Scratch list reused by every mode. GetEntityTarget empties it before each mode fills it,
        /// and the fill helpers only append.
        /// </summary>
        private List<Entity> m_liEntities = new(16);
        private EntityAIAgent m_aiAgent;

        /// <summary>
        /// Finds the agent on the same GameObject once, and binds the shared entity to the agent's
        /// entity when the tree left it unset.
        /// </summary>
        public override void OnAwake()
        {
            if (m_aiAgent == null)
            {
                m_aiAgent = gameObject.GetComponent<EntityAIAgent>();
            }

            if (m_entity.Value == null)
            {
                m_entity.Value = m_aiAgent.Entity;
            }
        }

        public override TaskStatus OnUpdate()
        {
            // A newly chosen ability target, possibly null, is stored both in the shared variable
            // and on the agent.
            if (bIsRetargetingAbilityTargetAllowed(m_aiAgent.CurrentBehaviourPreset.BehaviourPresetData.AITargeting))
            {
                m_abilityTargetEntity.Value = GetEntityTarget(m_aiAgent.CurrentBehaviourPreset.BehaviourPresetData.AITargeting);
                m_aiAgent.SetEntityTarget(m_abilityTargetEntity.Value);
            }

            // The movement target is picked only when the preset wants a separate one, using its
            // own targeting settings; unlike the ability target, it is not handed to the agent.
            if (m_aiAgent.CurrentBehaviourPreset.BehaviourPresetData.bUseSeperateMovementTarget &&
                bIsRetargetingMovementTargetAllowed(m_aiAgent.CurrentBehaviourPreset.BehaviourPresetData.MovementTargeting))
            {
                m_movementTargetEntity.Value = GetEntityTarget(m_aiAgent.CurrentBehaviourPreset.BehaviourPresetData.MovementTargeting);
            }

            return TaskStatus.Success;
        }

        /// <summary>
        /// Retargeting needs the agent's permission and, when prevention conditions are on, those
        /// conditions must evaluate false. They are evaluated with the owner passed as both entity
        /// arguments.
        /// </summary>
        private bool bIsRetargetingAbilityTargetAllowed(AITargeting _aiTargeting)
        {
            var bRetargetAllowed = true;

            if (_aiTargeting.bUseTargetingPreventionConditions)
            {
                bRetargetAllowed = !_aiTargeting.TargetingPreventionConditions.bUpdateConditionStates(
                    m_entity.Value,
                    m_entity.Value);
            }

            return m_aiAgent.bIsRetargetingAbilityTargetAllowed(_aiTargeting) && bRetargetAllowed;
        }

        /// <summary>
        /// Same rule as for the ability target, but it asks the agent about movement retargeting.
        /// </summary>
        private bool bIsRetargetingMovementTargetAllowed(AITargeting _aiTargeting)
        {
            var bRetargetAllowed = true;

            if (_aiTargeting.bUseTargetingPreventionConditions)
            {
                bRetargetAllowed = !_aiTargeting.TargetingPreventionConditions.bUpdateConditionStates(
                    m_entity.Value,
                    m_entity.Value);
            }

            return m_aiAgent.bIsRetargetingMovementTargetAllowed(_aiTargeting) && bRetargetAllowed;
        }

        private Entity GetEntityTarget(AITargeting _aiTargeting)
        {
            // Leftovers from an earlier call would otherwise mix into this mode's candidates.
            if (m_liEntities.Count >= 1)
            {
                m_liEntities.Clear();
            }

            // SelfForward returns the owner itself. Scripted, NoTarget and any unlisted value give
            // null.
            switch (_aiTargeting.eTargetingBehavior)
            {
                case AITargeting.TargetingBehavior.SelfForward:
                    return m_entity.Value;
                case AITargeting.TargetingBehavior.Closest:
                    return GetClosestEntity(_aiTargeting);
                case AITargeting.TargetingBehavior.RandomInRange:
                    return GetRandomEntityInRange(_aiTargeting);
                case AITargeting.TargetingBehavior.MostDamagedAbsolute:
                case AITargeting.TargetingBehavior.MostDamagedRelative:
                    return GetMostDamagedEntity(_aiTargeting);
                case AITargeting.TargetingBehavior.ClosestToAffiliationInRange:
                    return GetClosestEntityToAffiliationInRange(_aiTargeting);
                case AITargeting.TargetingBehavior.ClosestInLoS:
                    return GetClosestEntityInLoS(_aiTargeting);
                case AITargeting.TargetingBehavior.Scripted:
                case AITargeting.TargetingBehavior.NoTarget:
                    return null;
                case AITargeting.TargetingBehavior.DEPRECATEDConditional:
                    return GetEntityByCondition(_aiTargeting);
            }

            return null;
        }

        /// <summary>
        /// Gets the closest entity.
        /// </summary>
        /// <returns>The closest entity.</returns>
        private Entity GetClosestEntity(AITargeting _aiTargeting)
        {
            // Candidates come from the ability target component's targetable list.
            GetTargetableEntites(
                m_liEntities,
                _aiTargeting,
                m_entity.Value.SubComponent<EntityAbilityTarget>().liTargetableEntities,
                _aiTargeting.eDispositionPreset);

            var distance = 0f;
            var target = float.PositiveInfinity;
            var iClosestTarget = -1;

            if (m_liEntities.Count == 0)
            {
                return null;
            }

            // A single candidate is returned without any distance math.
            if (m_liEntities.Count == 1)
            {
                return m_liEntities[0];
            }

            var m_v3OwnerPosition = m_entity.Value.transform.position;

            // Compares squared distances, which keep the same order without a square root:
            // entities 3 and 4 units away compare as 9 and 16. Strict less-than keeps the earlier
            // entity on a tie, and with two or more entries the index is always set.
            for (var i = 0; i < m_liEntities.Count; i++)
            {
                distance = (m_liEntities[i].transform.position - m_v3OwnerPosition).sqrMagnitude;

                if (distance < target)
                {
                    target = distance;
                    iClosestTarget = i;
                }
            }

            return m_liEntities[iClosestTarget];
        }

        private Entity GetRandomEntityInRange(AITargeting _aiTargeting)
        {
            GetTargetableEntites(
                m_liEntities,
                _aiTargeting,
                m_entity.Value.SubComponent<EntityAbilityTarget>().liTargetableEntities,
                _aiTargeting.eDispositionPreset);

            // The range is squared once to compare against squared distances. A range of 10 gives
            // 100, so an entity 12 units away (144) is dropped.
            var fRandomEntityRange =
                m_entity.Value.SubComponent<EntityAIAgent>().AIConstants.fRandomTargetingRange *
                m_entity.Value.SubComponent<EntityAIAgent>().AIConstants.fRandomTargetingRange;

            // Walks backwards so RemoveAt never shifts an unvisited entry into an index already
            // passed.
            for (var i = m_liEntities.Count - 1; i >= 0; i--)
            {
                if ((m_liEntities[i].transform.position - m_entity.Value.transform.position).sqrMagnitude >
                    fRandomEntityRange)
                {
                    m_liEntities.RemoveAt(i);
                }
            }

            if (m_liEntities.Count == 0)
            {
                return null;
            }

            if (m_liEntities.Count == 1)
            {
                return m_liEntities[0];
            }

            // Unity's integer Random.Range excludes the upper bound, so any index from 0 to Count
            // - 1 can come out.
            var randomValue = Random.Range(0, m_liEntities.Count);

            return m_liEntities[randomValue];
        }

        private Entity GetMostDamagedEntity(AITargeting _aiTargeting)
        {
            GetTargetableEntites(
                m_liEntities,
                _aiTargeting,
                m_entity.Value.SubComponent<EntityAbilityTarget>().liTargetableEntities,
                _aiTargeting.eDispositionPreset);

            if (m_liEntities.Count == 0)
            {
                return null;
            }

            if (m_liEntities.Count == 1)
            {
                return m_liEntities[0];
            }

            // Index 0 is kept when no entity beats the starting value of 1.
            var iMostDamageEntity = 0;
            var fMostDamageValue = 1f;

            for (var i = 0; i < m_liEntities.Count; i++)
            {
                // The mode is read from the targeting passed to this call.
                if (_aiTargeting
                        .eTargetingBehavior ==
                    AITargeting.TargetingBehavior.MostDamagedAbsolute)
                {
                    // Absolute mode tracks the largest missing health, fMaxHealth minus fHealth. A
                    // candidate needs at least 1 missing to win, and >= gives ties to the later
                    // entity. Example: missing 5, then missing 12, picks the second.
                    if (m_liEntities[i].DataSheetInstance.fMaxHealth - m_liEntities[i].DataSheetInstance.fHealth >=
                        fMostDamageValue)
                    {
                        fMostDamageValue = m_liEntities[i].DataSheetInstance.fMaxHealth -
                                           m_liEntities[i].DataSheetInstance.fHealth;
                        iMostDamageEntity = i;
                    }
                }
                else
                {
                    // Relative mode tracks the lowest fGetRelativeHealth result at or below 1; <=
                    // again lets later entities win ties.
                    if (m_liEntities[i].fGetRelativeHealth() <= fMostDamageValue)
                    {
                        fMostDamageValue = m_liEntities[i].fGetRelativeHealth();
                        iMostDamageEntity = i;
                    }
                }
            }

            return m_liEntities[iMostDamageEntity];
        }

        private Entity GetEntityByCondition(AITargeting _aiTargeting)
        {
            GetTargetableEntites(
                m_liEntities,
                _aiTargeting,
                m_entity.Value.SubComponent<EntityAbilityTarget>().liTargetableEntities,
                _aiTargeting.eDispositionPreset);

            if (m_liEntities.Count == 0)
            {
                return null;
            }

            // A single candidate is returned without evaluating the targeting conditions.
            if (m_liEntities.Count == 1)
            {
                return m_liEntities[0];
            }

            var conditionList = _aiTargeting.TargetingConditions;
            var indices = new List<int>();

            for (var i = 0; i < m_liEntities.Count; i++)
            {
                // The one condition list is ticked with this frame's delta time for each candidate
                // before its states are read, with the candidate and the agent's entity as
                // arguments.
                conditionList.OnUpdate(m_entity.Value.fDeltaTime, m_liEntities[i], m_aiAgent.Entity);

                if (conditionList.bUpdateConditionStates(m_liEntities[i], m_aiAgent.Entity))
                {
                    indices.Add(i);
                }
            }

            // One passing candidate is chosen at random; if none pass, the result is null.
            if (indices.Count > 0)
            {
                var finalIndex = Random.Range(0, indices.Count);
                return m_liEntities[indices[finalIndex]];
            }

            return null;
        }

        private Entity GetClosestEntityInLoS(AITargeting _aiTargeting)
        {
            var distance = 0f;
            var target = float.PositiveInfinity;
            Entity validEntity = null;

            // Candidates come straight from the line-of-sight component rather than from the fill
            // helpers, so only disposition and exclusion filters apply here.
            var ltEntsInLos = m_entity.Value.SubComponent<EntityLineOfSightComponent>().liEntitiesInLoS;

            for (int i = 0; i < ltEntsInLos.Count; i++)
            {
                var checkEntity = ltEntsInLos[i].Entity;

                if (!bFitsTargetingDispositionPreset(
                        m_entity.Value.DataSheetInstance.eAffiliation,
                        eGetTargetAffiliation(checkEntity, _aiTargeting),
                        _aiTargeting.eDispositionPreset))
                {
                    continue;
                }

                if (bIsTargetExcluded(_aiTargeting, checkEntity))
                {
                    Debug.Log(string.Format("AI Targeting: Excluded Entity {0}", checkEntity));
                    continue;
                }

                // Squared distance with strict less-than keeps the first of equally close
                // entities; null is returned when nothing passes.
                distance = (checkEntity.transform.position - m_entity.Value.transform.position).sqrMagnitude;
                if (distance < target)
                {
                    target = distance;
                    validEntity = checkEntity;
                }
            }

            return validEntity;
        }

        private Entity GetClosestEntityToAffiliationInRange(AITargeting _aiTargeting)
        {
            if (m_liEntitiesOfAffiliationInRange == null)
            {
                m_liEntitiesOfAffiliationInRange = new List<Entity>();
            }

            if (m_liEntitiesOfAffiliationInRange.Count > 0)
            {
                m_liEntitiesOfAffiliationInRange.Clear();
            }

            // The first list holds candidates matching the targeting disposition, with exclusion
            // applied. The second holds, from the same range list, entities matching the
            // affiliation preset, without exclusion.
            GetTargetableEntites(
                m_liEntities,
                _aiTargeting,
                m_entity.Value.SubComponent<EntityRangeComponent>().liEntitiesInRange,
                _aiTargeting.eDispositionPreset);

            GetTargetableEntites(
                m_liEntitiesOfAffiliationInRange,
                _aiTargeting,
                m_entity.Value.SubComponent<EntityRangeComponent>().liEntitiesInRange,
                _aiTargeting.eClosestAffiliationInRangeDispositionPreset,
                false);

            var closestEntityIndex = -1;
            var distanceMin = Mathf.Infinity;
            var distance = Mathf.Infinity;

            // Picks the candidate with the smallest flattened distance to any entity in the second
            // list, skipping pairs of an entity with itself. Example: a candidate at (0, 5, 0) and
            // a reference at (3, 0, 4) flatten to a squared distance of 25. With <=, a later pair
            // wins a tie.
            for (var i = 0; i < m_liEntities.Count; i++)
            {
                var position = v3GetYParameterLessPosition(m_liEntities[i].transform.position);

                for (var j = 0; j < m_liEntitiesOfAffiliationInRange.Count; j++)
                {
                    var testEntity = m_liEntitiesOfAffiliationInRange[j];

                    if (m_liEntities[i] == testEntity)
                    {
                        continue;
                    }

                    var testPosition = v3GetYParameterLessPosition(testEntity.transform.position);
                    distance = (testPosition - position).sqrMagnitude;
                    if (distance <= distanceMin)
                    {
                        distanceMin = distance;
                        closestEntityIndex = i;
                    }
                }
            }

            // Stays -1 when either list is empty or every pair matched an entity with itself.
            if (closestEntityIndex == -1)
            {
                return null;
            }

            return m_liEntities[closestEntityIndex];
        }

        /// <summary>
        /// Zeroes the height so only horizontal distance is compared.
        /// </summary>
        private Vector3 v3GetYParameterLessPosition(Vector3 _v3Position)
        {
            _v3Position.y = 0f;
            return _v3Position;
        }

        /// <summary>
        /// Gets the targetable entites.
        /// </summary>
        /// <param name="_liTargetableEntities">entities that are in entity target range.</param>
        private void GetTargetableEntites(List<Entity> _liEntities, AITargeting _aiTargeting,
            List<Entity> _liTargetableEntities,
            EntityDataEnums.DispositionPreset _aiTargetingDispositionPreset, bool _bUseTargetExclusion = true)
        {
            // When bTargetThroughWalls is true, obstructed entities are kept.
            var bCheckLoS = _aiTargeting.bTargetThroughWalls;

            // Filters run in order: null or defeated, disposition, optional exclusion, then
            // obstruction. Survivors are appended to the caller's list, which is not cleared here.
            for (var i = 0; i < _liTargetableEntities.Count; i++)
            {
                var checkEntity = _liTargetableEntities[i];

                if (checkEntity == null || checkEntity.bDefeated)
                {
                    continue;
                }

                if (!bFitsTargetingDispositionPreset(
                        m_entity.Value.DataSheetInstance.eAffiliation,
                        eGetTargetAffiliation(checkEntity, _aiTargeting),
                        _aiTargetingDispositionPreset))
                {
                    continue;
                }

                if (_bUseTargetExclusion && bIsTargetExcluded(_aiTargeting, checkEntity))
                {
                    continue;
                }

                // The line-of-sight query runs for every candidate that got this far; its result
                // removes the candidate only when targeting through walls is off.
                var bIsObstructed = LineOfSightManager.Instance.bIsEntityLineOfSightToTargetObstructed(
                    m_entity.Value,
                    checkEntity);

                if (!bCheckLoS && bIsObstructed)
                {
                    continue;
                }

                _liEntities.Add(checkEntity);
            }
        }

        /// <summary>
        /// Gets the targetable entites.
        /// </summary>
        /// <param name="_liTargetableEntities">Check entities that are part of a collider enter -> the entity target component feeds that information to the AI</param>
        private void GetTargetableEntites(List<Entity> _liEntities, AITargeting _aiTargeting,
            List<EntityCollisionHandler> _liTargetableEntities,
            EntityDataEnums.DispositionPreset _aiTargetingDispositionPreset, bool _bUseTargetExclusion = true)
        {
            var bCheckLoS = _aiTargeting.bTargetThroughWalls;

            for (var i = 0; i < _liTargetableEntities.Count; i++)
            {
                // Same filters and order as the entity-list overload, reading each handler's
                // Entity first.
                var checkEntity = _liTargetableEntities[i].Entity;

                if (checkEntity == null || checkEntity.bDefeated)
                {
                    continue;
                }

                if (!bFitsTargetingDispositionPreset(
                        m_entity.Value.DataSheetInstance.eAffiliation,
                        eGetTargetAffiliation(checkEntity, _aiTargeting),
                        _aiTargetingDispositionPreset))
                {
                    continue;
                }

                if (_bUseTargetExclusion && bIsTargetExcluded(_aiTargeting, checkEntity))
                {
                    continue;
                }

                var bIsObstructed = LineOfSightManager.Instance.bIsEntityLineOfSightToTargetObstructed(
                    m_entity.Value,
                    checkEntity);

                if (!bCheckLoS && bIsObstructed)
                {
                    continue;
                }

                _liEntities.Add(checkEntity);
            }
        }

        /// <summary>
        /// Gets the target's affiliation.
        /// </summary>
        /// <returns>The target affiliation</returns>
        /// <param name="_checkEntity">Target entity.</param>
        /// <param name="_aiTargeting">AI targeting.</param>
        private EntityDataEnums.Affiliation eGetTargetAffiliation(Entity _checkEntity,
            AITargeting _aiTargeting)
        {
            // bUseTrickAffiliation is handed to the entity, which decides which affiliation it
            // reports.
            return _checkEntity.eGetAffiliation(_aiTargeting.bUseTrickAffiliation);
        }

        /// <summary>
        /// Fits the targeting disposition preset.
        /// </summary>
        /// <returns><c>true</c>, if the target fits the targeting disposition preset, <c>false</c> otherwise.</returns>
        /// <param name="_eOwnerAffilation">Owner affilation.</param>
        /// <param name="_eTargetAffiliation">Target affiliation.</param>
        /// <param name="_targetingDispositionPreset">Targeting disposition preset.</param>
        private bool bFitsTargetingDispositionPreset(EntityDataEnums.Affiliation _eOwnerAffilation,
            EntityDataEnums.Affiliation _eTargetAffiliation,
            EntityDataEnums.DispositionPreset _targetingDispositionPreset)
        {
            // The entity manager gives the disposition for the owner-target affiliation pair,
            // which must then be one of the preset's flags.
            var Disposition = EntityManager.Instance.eGetEntityDisposition(_eOwnerAffilation,
                _eTargetAffiliation);

            if (!EntityDispositionHelper.bDispositionPresetHasFlag(_targetingDispositionPreset, Disposition))
            {
                return false;
            }

            return true;
        }

        private bool bIsTargetExcluded(AITargeting _aiTargeting, Entity _entity)
        {
            // With exclusion turned off, nothing is excluded.
            if (!_aiTargeting.bUseTargetExclusionConditions)
            {
                return false;
            }

            var conditionList = _aiTargeting.TargetExclusionConditions;

            // The conditions are ticked with delta time for this candidate before evaluation; true
            // from the evaluation excludes it.
            conditionList.OnUpdate(m_entity.Value.fDeltaTime, _entity, m_aiAgent.Entity);

            return conditionList.bUpdateConditionStates(_entity, m_aiAgent.Entity);
        }
    }
}
