/*
 * Counts the entities in the target's range that carry a tag and whose disposition toward the
 * target matches a preset, then compares that count with a configured number. Evaluation reads the
 * range list of the entity passed in. The event listener subscribes to the range component of the
 * listener target and re-evaluates whenever that component reports an update. The reference cached
 * by StartEventListener is the one StopEventListener unsubscribes from.
 */
namespace ELLEDEX.Entities
{
    using DataConditions;
    using ELLEDEX.DataConditions.GenericDataConditionComparers;
    using EntityAffiliations;
    using SubComponents;
    using UnityEngine;
    using WelroRix.Singletons;

    public class AmountOfEntitiesWithTagAndDispositionInRangeCondition : EntityDataConditionBase<NumericComparer, int>
    {
        [SerializeField] private EntityTag m_entityTag;
        [SerializeField] private EntityDataEnums.DispositionPreset m_eDisposition;

        /// <summary>
        /// When true, the other entity's affiliation is read from its data sheet instance; when
        /// false, it is read from its data sheet.
        /// </summary>
        [SerializeField] private bool m_bCheckDispositionOfDataSheetInstance;

        /// <summary>
        /// Set only by StartEventListener, and it stays null if the listener target has no range
        /// component, in which case StopEventListener does nothing.
        /// </summary>
        private EntityRangeComponent m_rangeComponent;

        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            bool bFitsDisposition(Entity _entity)
            {
                var eTargetAffiliation = m_bCheckDispositionOfDataSheetInstance ? _entity.DataSheetInstance.eAffiliation : _entity.DataSheet.eAffiliation;
                // The disposition is looked up from the target's instance affiliation toward the
                // other entity's affiliation, so the first argument is the same for every entity
                // in the loop.
                var eTargetDisposition = MonoBehaviourSingleton<EntityManager>.Instance.eGetEntityDisposition(_entityTarget.DataSheetInstance.eAffiliation, eTargetAffiliation);

                return EntityDispositionHelper.bDispositionPresetHasFlag(m_eDisposition, eTargetDisposition);
            }

            if (m_entityTag == null) return false;
            // The range component is looked up on the current target each time.
            if (!_entityTarget.bTryGetSubComponent(out EntityRangeComponent rangeComponent)) return false;

            var iAmountOfTags = 0;
            for (var i = 0; i < rangeComponent.liEntitiesInRange.Count; i++)
            {
                var otherEntity = rangeComponent.liEntitiesInRange[i].Entity;

                if (!otherEntity.bDataSheetInstanceHasTag(m_entityTag)) continue;
                if (!bFitsDisposition(otherEntity)) continue;

                iAmountOfTags++;
            }

            // For example, with compare value 2 and Greater, three matching entities give true and
            // two give false.
            return bIsAmountInRange(iAmountOfTags);
        }

        private bool bIsAmountInRange(int _iEntityAmount)
        {
            return m_eTComparer switch
            {
                NumericComparer.Smaller => _iEntityAmount < m_eTCompareValue,
                NumericComparer.Equal => _iEntityAmount == m_eTCompareValue,
                NumericComparer.Greater => _iEntityAmount > m_eTCompareValue,
                _ => false,
            };
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(AbilityEffects.EffectApplicationCondition _eApplicationCondition)
        {
            return null;
        }

        protected override void StartEventListener()
        {
            if (!m_eventListenerTarget.bTryGetSubComponent(out m_rangeComponent)) return;

            m_rangeComponent.OnRangeComponentUpdate += OnRangeComponentUpdate;
        }

        private void OnRangeComponentUpdate() => UpdateEventBasedConditionMetState();

        protected override void StopEventListener()
        {
            if (m_rangeComponent == null) return;

            m_rangeComponent.OnRangeComponentUpdate -= OnRangeComponentUpdate;
        }
    }
}
