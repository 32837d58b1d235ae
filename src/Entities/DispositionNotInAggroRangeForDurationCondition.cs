/*
 * Measures how long no entity of the configured disposition has been in the target's aggro range.
 * OnUpdate adds the frame delta to m_fCounter while the range is empty or holds no matching
 * entity, and sets it back to zero as soon as one appears. The check then only compares that
 * counter with the duration. The range component is fetched by whichever of the two calls runs
 * first and is reused afterwards.
 */
using WelroRix.Singletons;
using ELLEDEX.LineOfSight;
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ELLEDEX.Entities
{

    /// <summary>
    /// The comparer slot holds the Disposition to avoid, and the compare value holds the required
    /// absence time in seconds.
    /// </summary>
    public class DispositionNotInAggroRangeForDurationCondition : EntityDataConditionBase<EntityDataEnums.Disposition, float>
    {
        [SerializeField] private bool m_bUseTrickAffiliation;
        /// <summary>
        /// When set, entities the target cannot target still count as present and so reset the
        /// timer.
        /// </summary>
        [SerializeField] private bool m_bConsiderUntargetableEntities;

        /// <summary>
        /// Cached from the first target seen and never refreshed, so later calls with another
        /// target still read this component.
        /// </summary>
        private EntityRangeComponent m_rangeComponent;

        private HashSet<(Entity, float)> m_hashEntityExitTimes;
        /// <summary>
        /// Seconds accumulated without a matching entity; only OnUpdate changes it.
        /// </summary>
        private float m_fCounter;
        private bool m_bContainsValidEntity;

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            if (m_rangeComponent == null)
                m_rangeComponent = _checkTarget.SubComponent<EntityRangeComponent>();

            // With a 3 s duration and updates at 60 fps, about 180 frames without a matching
            // entity are needed, and a single matching frame starts the count again from 0.
            if (m_fCounter >= Mathf.Max(m_eTCompareValue, Mathf.Epsilon))
                return true;

            return false;
        }

        /// <summary>
        /// This must run every frame for the counter to advance, since the check only reads it.
        /// </summary>
        public override void OnUpdate(float _fDeltaTime, Entity _checkTarget, Entity _checkSource = null)
        {
            if (m_rangeComponent == null)
                m_rangeComponent = _checkTarget.SubComponent<EntityRangeComponent>();

            // An empty range short-circuits, so the scan runs only when some entity is in range.
            if (m_rangeComponent.liEntitiesInRange.Count == 0 || !bContainsEntityOfDisposition(_checkTarget))
                m_fCounter += _fDeltaTime;
            else
                m_fCounter = 0f;
        }

        /// <summary>
        /// Scans the whole list without stopping early and reports whether any entity matched.
        /// </summary>
        private bool bContainsEntityOfDisposition(Entity _checkTarget)
        {
            m_bContainsValidEntity = false;

            for (int i = 0; i < m_rangeComponent.liEntitiesInRange.Count; i++)
            {
                Entity rangeEntity = m_rangeComponent.liEntitiesInRange[i].Entity;

                // Entities without EntityTargetable never count, even when
                // m_bConsiderUntargetableEntities is set.
                if(rangeEntity.bTryGetSubComponent(out EntityTargetable targetable))
                {
                    if (m_bConsiderUntargetableEntities || targetable.bCanBeTargetedByEntity(_checkTarget))
                    {
                        if (EntityManager.Instance.eGetEntityDisposition(_checkTarget.eGetAffiliation(), rangeEntity.eGetAffiliation(m_bUseTrickAffiliation)) == m_eTComparer)
                        {
                            m_bContainsValidEntity = true;
                        }
                    }
                }
            }

            return m_bContainsValidEntity;
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition) => new();

        protected override void StartEventListener() { }
        protected override void StopEventListener() { }

        /// <summary>
        /// Clears the range component's entry times on the check source; m_fCounter is not changed
        /// here.
        /// </summary>
        public override void ResetData() => m_checkSource.SubComponent<EntityRangeComponent>().ResetEntryTimes();
    }
}
