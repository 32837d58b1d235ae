/*
 * Checks whether a target's material, read from its runtime data sheet instance, is or is not a
 * configured material. In event-based mode it hooks the material-change event on the listened
 * entity's material subcomponent and recomputes on each change. The unhook in StopEventListener
 * has to hit that same subcomponent.
 */
using ELLEDEX.Entities.SubComponents;
using UnityEngine;
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.Entities.DataConditions;
using ELLEDEX.GameConstants;
using WelroRix.Singletons;

namespace ELLEDEX.Entities
{
    public class MaterialCondition : EntityDataConditionBase<IsComparer, EntityDataEnums.EntityMaterial>
    {
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            switch (m_eTComparer)
            {
                case IsComparer.Is:
                    return _entityTarget.DataSheetInstance.MaterialData.eMaterial == m_eTCompareValue;

                case IsComparer.IsNot:
                    return _entityTarget.DataSheetInstance.MaterialData.eMaterial != m_eTCompareValue;

                // Other comparer values give false.
                default:
                    return default;
            }
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            // The block text is the comparer-specific prefix plus the material's enum name in
            // upper case.
            return new EffectBlockMessageData() { m_strText = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityConditionConstants.MaterialConditionBlockMessage.strGetText(_eApplicationCondition, m_eTComparer) + " " + m_eTCompareValue.ToString().ToUpper() };
        }

        protected override void StartEventListener()
        {
            m_eventListenerTarget.SubComponent<ELLEDEX.Entities.SubComponents.EntityMaterialComponent>().OnMaterialChanged += OnMaterialChanged;
        }

        /// <summary>
        /// The entity argument is not checked; the subscription is made on the listened entity's
        /// own component, so only its changes arrive here.
        /// </summary>
        void OnMaterialChanged(Entity _entity)
        {
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            m_eventListenerTarget.SubComponent<ELLEDEX.Entities.SubComponents.EntityMaterialComponent>().OnMaterialChanged -= OnMaterialChanged;
        }
    }

}
