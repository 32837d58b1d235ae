/*
 * A polled condition that is met when an entity with the configured disposition has stayed for at
 * least m_eTCompareValue seconds in either the target's aggro range or its line of sight. Each
 * source is scanned by its own helper with its own entry-time list, so an entity's time in range
 * and its time in sight are measured separately and never added together. Both helpers apply the
 * same visibility, disposition, targetability and duration tests. ResetData clears the entry times
 * of both components on the check source.
 */
using ELLEDEX.LineOfSight;
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;
using System.Linq;
using UnityEngine;
using WelroRix.Singletons;

namespace ELLEDEX.Entities
{
    /// <summary>
    /// The comparer slot holds a Disposition, and the compare value holds a duration in seconds.
    /// </summary>
    public class DispositionInLoSOrAggroRangeForDurationCondition : EntityDataConditionBase<EntityDataEnums.Disposition, float>, INonEventBasedConditionOnly
    {
        [SerializeField] private bool m_bRequiresVisibleTarget = true;
        [SerializeField] private bool m_bUseTrickAffiliation;

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition) => new();

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            // Both helpers always run, because neither result is used to skip the other.
            bool bAnyDispositionInRange = bAnyDispositionInRangeForDuration(_checkTarget, _checkSource);
            bool bAnyDispositionInLoS = bAnyDispositionInLoSForDuration(_checkTarget, _checkSource);

            // This early return and the one below together give the plain OR of the two results.
            if (!bAnyDispositionInRange && !bAnyDispositionInLoS)
                return false;

            return bAnyDispositionInLoS || bAnyDispositionInRange;
        }

        /// <summary>
        /// Scans the aggro range list and reads the entry times at the same index.
        /// </summary>
        private bool bAnyDispositionInRangeForDuration(Entity _checkTarget, Entity _checkSource)
        {
            EntityRangeComponent rangeComp = _checkTarget.SubComponent<EntityRangeComponent>();

            for (int i = 0; i < rangeComp.liEntitiesInRange.Count; i++)
            {
                Entity checkEntity = rangeComp.liEntitiesInRange[i].Entity;

                // Unlike the single-source conditions, visibility from _checkSource is tested
                // before disposition and targetability.
                if (!m_bRequiresVisibleTarget || !LineOfSightManager.Instance.bIsEntityLineOfSightToTargetObstructed(_checkSource, checkEntity))
                {
                    // The entry time is read only once disposition and targetability pass; the
                    // Epsilon floor keeps a duration of 0 from matching an entity at zero elapsed
                    // time.
                    if (EntityManager.Instance.eGetEntityDisposition(_checkTarget.eGetAffiliation(), checkEntity.eGetAffiliation(m_bUseTrickAffiliation)) == m_eTComparer &&
                    checkEntity.SubComponent<EntityTargetable>().bCanBeTargetedByEntity(_checkTarget) &&
                    (Time.time - rangeComp.liEntryTimesOfEntities[i] >= Mathf.Max(m_eTCompareValue, Mathf.Epsilon)))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Mirrors the range helper but uses the line-of-sight list and its entry times.
        /// </summary>
        private bool bAnyDispositionInLoSForDuration(Entity _checkTarget, Entity _checkSource)
        {
            EntityLineOfSightComponent losComp = _checkTarget.SubComponent<EntityLineOfSightComponent>();

            for (int i = 0; i < losComp.liEntitiesInLoS.Count; i++)
            {
                Entity checkEntity = losComp.liEntitiesInLoS[i].Entity;

                // The obstruction query is skipped when m_bRequiresVisibleTarget is false.
                if (!m_bRequiresVisibleTarget || !LineOfSightManager.Instance.bIsEntityLineOfSightToTargetObstructed(_checkSource, checkEntity))
                {
                    // An entity counts only if it has the configured disposition, is targetable by
                    // the target, and has been seen for at least the Epsilon-floored duration.
                    if (EntityManager.Instance.eGetEntityDisposition(_checkTarget.eGetAffiliation(), checkEntity.eGetAffiliation(m_bUseTrickAffiliation)) == m_eTComparer &&
                     checkEntity.SubComponent<EntityTargetable>().bCanBeTargetedByEntity(_checkTarget) &&
                     Time.time - losComp.liEntryTimesOfEntities[i] >= Mathf.Max(m_eTCompareValue, Mathf.Epsilon))
                        return true;
                }
            }

            return false;
        }

        protected override void StartEventListener() { }
        protected override void StopEventListener() { }

        /// <summary>
        /// Both components are reset so that neither source keeps an old entry time.
        /// </summary>
        public override void ResetData()
        {
            m_checkSource.SubComponent<EntityRangeComponent>().ResetEntryTimes();
            m_checkSource.SubComponent<EntityLineOfSightComponent>().ResetEntryTimes();
        }
    }
}
