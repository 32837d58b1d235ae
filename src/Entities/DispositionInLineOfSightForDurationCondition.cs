/*
 * A polled condition that is met when some entity in the target's line of sight has the configured
 * disposition towards it and can be targeted by it. That entity must also be unobstructed from the
 * check source, if required, and have been seen for at least m_eTCompareValue seconds. Entry times
 * come from EntityLineOfSightComponent.liEntryTimesOfEntities, read at the same index as
 * liEntitiesInLoS. ResetData clears them on the check source.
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
    public class DispositionInLineOfSightForDurationCondition : EntityDataConditionBase<EntityDataEnums.Disposition, float>, INonEventBasedConditionOnly
    {
        [SerializeField] private bool m_bRequiresVisibleTarget = true;
        /// <summary>
        /// When set, the seen entity's trick affiliation is used to work out the disposition.
        /// </summary>
        [SerializeField] private bool m_bUseTrickAffiliation;

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null) => bAnyDispositionInLoSForDuration(_checkTarget, _checkSource);

        private bool bAnyDispositionInLoSForDuration(Entity _checkTarget, Entity _checkSource)
        {
            EntityLineOfSightComponent losComp = _checkTarget.SubComponent<EntityLineOfSightComponent>();

            // The loop returns on the first entity that passes every test, so the order of the
            // list does not change the result.
            for (int i = 0; i < losComp.liEntitiesInLoS.Count; i++)
            {
                Entity checkEntity = losComp.liEntitiesInLoS[i].Entity;

                if (EntityManager.Instance.eGetEntityDisposition(_checkTarget.eGetAffiliation(), checkEntity.eGetAffiliation(m_bUseTrickAffiliation)) == m_eTComparer &&
                    checkEntity.SubComponent<EntityTargetable>().bCanBeTargetedByEntity(_checkTarget))
                {
                    // The obstruction query runs from _checkSource to the seen entity, and only
                    // when m_bRequiresVisibleTarget is set.
                    if (!m_bRequiresVisibleTarget || !LineOfSightManager.Instance.bIsEntityLineOfSightToTargetObstructed(_checkSource, checkEntity))
                    {
                        // With a compare value of 0 the Epsilon floor still needs a positive
                        // elapsed time; with 1.5, an entity seen since t=10 qualifies from t=11.5.
                        if (Time.time - losComp.liEntryTimesOfEntities[i] >= Mathf.Max(m_eTCompareValue, Mathf.Epsilon))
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
        /// Clears the entry times on the check source's line-of-sight component, which restarts
        /// every duration measured there.
        /// </summary>
        public override void ResetData() => m_checkSource.SubComponent<EntityLineOfSightComponent>().ResetEntryTimes();
    }
}
