/*
 * Measures how long no entity of the configured disposition has been in the target's line of
 * sight, and is met once that time reaches the configured duration. OnUpdate adds the frame delta
 * to m_fCounter while nothing matching is seen and sets it back to zero when something is. The
 * check only compares the counter. The line-of-sight component is cached by whichever call runs
 * first.
 */
using UnityEngine;
using ELLEDEX.LineOfSight;
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.DataConditions;
using ELLEDEX.Entities.DataConditions;
using WelroRix.Singletons;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;

namespace ELLEDEX.Entities
{
    public class DispositionNotInLineOfSightForDurationCondition : EntityDataConditionBase<EntityDataEnums.Disposition, float> , INonEventBasedConditionOnly
    {
        /// <summary>
        /// When set, the seen entity's trick affiliation is used to work out the disposition.
        /// </summary>
        [SerializeField] private bool m_bUseTrickAffiliation;

        private bool m_bContainsValidEntity;
        /// <summary>
        /// Fetched once from the first target and reused for later calls.
        /// </summary>
        private EntityLineOfSightComponent m_lineOfSightComponent;
        /// <summary>
        /// Seconds without a matching entity in sight; reset to 0 on any frame that has one.
        /// </summary>
        private float m_fCounter;

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition) => new();

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            if (m_lineOfSightComponent == null)
                m_lineOfSightComponent = _checkTarget.SubComponent<EntityLineOfSightComponent>();

            // The Epsilon floor means a duration of 0 is met after any positive accumulated time,
            // not at a counter of exactly 0.
            if (m_fCounter >= Mathf.Max(m_eTCompareValue, Mathf.Epsilon))
                return true;

            return false;
        }

        /// <summary>
        /// Unlike the aggro-range variant, targetability is not checked here, so any entity in
        /// sight with the disposition resets the timer.
        /// </summary>
        private bool bContainsEntityOfDisposition(Entity _checkTarget)
        {
            m_bContainsValidEntity = false;

            for (int i = 0; i < m_lineOfSightComponent.liEntitiesInLoS.Count; i++)
            {
                // Keeps scanning after a match, so the result reflects the whole list.
                if (EntityManager.Instance.eGetEntityDisposition(_checkTarget.eGetAffiliation(), m_lineOfSightComponent.liEntitiesInLoS[i].Entity.eGetAffiliation(m_bUseTrickAffiliation)) == m_eTComparer)
                {
                    m_bContainsValidEntity = true;
                }
            }

            return m_bContainsValidEntity;
        }

        /// <summary>
        /// Must be called each frame for the counter to advance, since the check reads it without
        /// updating it.
        /// </summary>
        public override void OnUpdate(float _fDeltaTime, Entity _checkTarget, Entity _checkSource = null)
        {
            if (m_lineOfSightComponent == null)
                m_lineOfSightComponent = _checkTarget.SubComponent<EntityLineOfSightComponent>();

            // An empty list skips the scan and adds the delta directly.
            if (m_lineOfSightComponent.liEntitiesInLoS.Count == 0 || !bContainsEntityOfDisposition(_checkTarget))
                m_fCounter += _fDeltaTime;
            else
                m_fCounter = 0f;

            return;
        }

        protected override void StartEventListener() { }
        protected override void StopEventListener() { }

        /// <summary>
        /// Resets entry times on the check source's line-of-sight component; m_fCounter is left as
        /// it is.
        /// </summary>
        public override void ResetData() => m_checkSource.SubComponent<EntityLineOfSightComponent>().ResetEntryTimes();
    }
}
