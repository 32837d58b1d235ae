/*
 * A polled condition that is met when some entity in the target's aggro range has the configured
 * disposition towards it and can be targeted by it. That entity must also be visible from the
 * check source, if required, and have been in range for at least m_eTCompareValue seconds. Entry
 * times come from EntityRangeComponent.liEntryTimesOfEntities, read at the same index as
 * liEntitiesInRange. ResetData clears those times on the check source.
 */
using ELLEDEX.LineOfSight;
using ELLEDEX.DataConditions;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;
using System.Linq;
using UnityEngine;
using WelroRix.Singletons;
using ELLEDEX.AbilityEffects;

namespace ELLEDEX.Entities
{
    /// <summary>
    /// The comparer slot holds a Disposition, and the compare value holds a duration in seconds.
    /// </summary>
    public class DispositionInAggroRangeForDuration : EntityDataConditionBase<EntityDataEnums.Disposition, float>, INonEventBasedConditionOnly
    {
        [SerializeField] private bool m_bRequiresVisibleTarget = true;
        /// <summary>
        /// When set, the ranged entity's trick affiliation is used to work out the disposition.
        /// </summary>
        [SerializeField] private bool m_bUseTrickAffiliation;

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null) => bAnyDispositionInRangeForDuration(_checkTarget, _checkSource);

        private bool bAnyDispositionInRangeForDuration(Entity _checkTarget, Entity _checkSource)
        {
            EntityRangeComponent rangeComp = _checkTarget.SubComponent<EntityRangeComponent>();

            for (int i = 0; i < rangeComp.liEntitiesInRange.Count; i++)
            {
                Entity checkEntity = rangeComp.liEntitiesInRange[i].Entity;

                // The disposition is computed from the target's own affiliation towards the ranged
                // entity's affiliation, and that entity must also be targetable by the target.
                if (EntityManager.Instance.eGetEntityDisposition(_checkTarget.eGetAffiliation(), checkEntity.eGetAffiliation(m_bUseTrickAffiliation)) == m_eTComparer &&
                    checkEntity.SubComponent<EntityTargetable>().bCanBeTargetedByEntity(_checkTarget))
                {
                    // Visibility is tested from _checkSource, not _checkTarget; clearing
                    // m_bRequiresVisibleTarget skips the line-of-sight query.
                    if (!m_bRequiresVisibleTarget || !LineOfSightManager.Instance.bIsEntityLineOfSightToTargetObstructed(_checkSource, checkEntity))
                    {
                        // Clamping to Mathf.Epsilon means a duration of 0 still needs some elapsed
                        // time, so an entity whose entry time equals the current time does not
                        // count yet.
                        if (Time.time - rangeComp.liEntryTimesOfEntities[i] >= Mathf.Max(m_eTCompareValue, Mathf.Epsilon))
                            return true;
                    }
                }
            }

            return false;
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition) => new();

        protected override void StartEventListener() { }
        protected override void StopEventListener() { }

        /// <summary>
        /// Clears the entry times on the check source's range component, which restarts every
        /// duration measured there.
        /// </summary>
        public override void ResetData() => m_checkSource.SubComponent<EntityRangeComponent>().ResetEntryTimes();
    }
}
