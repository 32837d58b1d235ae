/*
 * Tests a target's runtime data sheet instance against a list of entity tags. Has is met when at
 * least one listed tag is present. HasNot is met when at least one listed tag is absent. It is
 * non-event-based only, so its listener hooks do nothing.
 */
using UnityEngine;
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using System;

namespace ELLEDEX.Entities
{
    public class EntityTagsCondition : ELLEDEX.Entities.DataConditions.EntityDataConditionBase<HasComparer, ELLEDEX.DataConditions.GenericDataConditionComparers.VoidComparer>, ELLEDEX.DataConditions.INonEventBasedConditionOnly
    {
        /// <summary>
        /// Starts empty; with no tags neither loop runs, so both Has and HasNot return false.
        /// </summary>
        [SerializeField] EntityTag[] m_arEntityTag = new EntityTag[0];
        protected override bool bGetConditionMetStateInternal(Entity _entityTarget, Entity _entityOwner = null)
        {
            switch (m_eTComparer)
            {
                case HasComparer.Has:
                    for (int _iTagIndex = 0; _iTagIndex < m_arEntityTag.Length; _iTagIndex++)
                    {
                        // Returns on the first match, so the order of tags only affects how early
                        // the loop stops.
                        if (_entityTarget.DataSheetInstance.liEntityTags.Contains(m_arEntityTag[_iTagIndex]))
                        {
                            return true;
                        }
                    }
                    return false;

                case HasComparer.HasNot:
                    for (int _iTagIndex = 0; _iTagIndex < m_arEntityTag.Length; _iTagIndex++)
                    {
                        // Example: tags A and B with the target holding only A: A is present, B is
                        // absent, so HasNot returns true at B.
                        if (!_entityTarget.DataSheetInstance.liEntityTags.Contains(m_arEntityTag[_iTagIndex]))
                        {
                            return true;
                        }
                    }
                    return false;

                default:
                    return false;
            }
        }

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            return new EffectBlockMessageData();
        }

        protected override void StartEventListener()
        {
        }

        protected override void StopEventListener()
        {
        }
    }
}
