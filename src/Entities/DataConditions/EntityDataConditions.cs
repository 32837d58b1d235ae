/*
 * Checks conditions against entities and decides whether effects may be applied.
 * EntityAndProgressionConditionList pairs an optional entity list with an optional
 * progression-milestone list, forwards each lifecycle call to whichever is set, and passes only
 * when each present list passes. EntityDataConditionBase picks which entity to test from
 * m_eTargetCheck and turns a pass or fail into an apply or block decision with an error message.
 * EntityDataConditionList combines those decisions over its conditions with AND or OR, and can
 * raise an EntityEffectsBlockedEvent through EntityEventManager.
 */
using WelroRix.Unity.OdinInspector;
using ELLEDEX.AbilityEffects;
using ELLEDEX.DataConditions;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.PlayerProgression.Conditions;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.Entities.DataConditions
{
    [Serializable]
    public class EntityAndProgressionConditionList
    {
        [SerializeField]
        private EntityDataConditionList m_entityConditionList;
        [SerializeField]
        private ProgressionMilestoneDataConditionList m_progressionConditionList;

        public void InitializeConditions(Entity _checkEntity)
        {
            m_entityConditionList?.InitializeConditions(_checkEntity);
            m_progressionConditionList?.InitializeConditions();

        }

        public bool bConditionsMet(Entity _checkEntity)
        {
            // A missing list counts as passed. A failing entity list returns before the
            // progression list is evaluated, so its states are not updated on that call.
            if(!(m_entityConditionList == null ||m_entityConditionList.bUpdateConditionStates(_checkEntity)))
            {
                return false;
            }

            return m_progressionConditionList == null ||m_progressionConditionList.bUpdateConditionStates();
        }

        public void OnUpdate(float _fDeltaTime, Entity _checkEntity)
        {
            m_entityConditionList?.OnUpdate(_fDeltaTime, _checkEntity);
            m_progressionConditionList?.OnUpdate(_fDeltaTime);
        }
        public void ResetConditionData()
        {
            m_entityConditionList?.ConditionsResetData();
            m_progressionConditionList?.ConditionsResetData();
        }

        public void DisposeConditions()
        {
            m_entityConditionList?.Dispose();
            m_progressionConditionList?.Dispose();
        }
    }
    /// <summary>
    /// Use on the owner of the data conditions, for example inside of an Ability class. This attribute is used for checking 
    /// references of whether the owner condition is being used to make sure that the InitializeConditions call set the correct values
    /// </summary>
    public class EntityOwnerConditionListAttribute : Attribute
    {

    }
    [Serializable]
    public abstract class EntityDataConditionBase<TComparer, TCompareValue> : GenericDataCondition<Entity, TComparer, TCompareValue>, IEntityDataCondition where TComparer : Enum
    {
        [SerializeField]
        protected TargetCheck m_eTargetCheck = TargetCheck.Target;

        public abstract EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition);
        
        /// <summary>
        /// If the entity for the chosen mode is null, the result is false without evaluating the
        /// condition.
        /// </summary>
        public override bool bUpdateConditionMetState(Entity _checkTarget, Entity _checkSource = null)
        {
           
            if (m_eTargetCheck == TargetCheck.Owner)
            {
                if(_checkSource == null)
                {
                    return false;
                }
                return bGetConditionMetStateInternal(_checkSource, _checkSource);
            }
            else
            {
                if( _checkTarget == null)
                {
                    return false;
                }
                return bGetConditionMetStateInternal(_checkTarget, _checkSource);
            }
        }

        public bool bCanApplyEffects(List<EffectBlockMessageData> _liErrorTexts, EffectApplicationCondition _eApplicationCondition, Entity _entityTarget, Entity _entityOwner = null)
        {
            //Effect application condition is none so always apply
            if(_eApplicationCondition == EffectApplicationCondition.None)
            {
                return true;
            }
            //Determine if the project is valid based on the bUpdateConditionMetState and if the effect application condition is met
            bool bIsEffectApplicable = bUpdateConditionMetState(_entityTarget, _entityOwner) == (_eApplicationCondition == EffectApplicationCondition.Apply);

            if (!bIsEffectApplicable)
            {
                // _liErrorTexts must be non-null whenever the check can fail.
                _liErrorTexts.Add(GetScrollingErrorTextData(_eApplicationCondition));
            }
            return bIsEffectApplicable;

        }
    }
    [Serializable]
    public class EntityDataConditionList : GenericDataConditionList<IEntityDataCondition, Entity>
    {
        public EntityDataConditionList() : base()
        {

        }

        public EntityDataConditionList(bool _bEventBased) : base(_bEventBased)
        {

        }

        public EntityDataConditionList(EntityDataConditionList _copy) : base(_copy)
        {

        }

        /// <summary>
        /// A null target returns false before anything else. A null or empty condition list returns
        /// true.
        /// </summary>
        public bool bCanApplyEffects(EffectApplicationCondition _eApplicationCondition, Entity _entityTarget, bool _bShowEffectBlockMessage, Entity _entityOwner = null)
        {
            List<EffectBlockMessageData> liErrorTexts = new List<EffectBlockMessageData>();

            if (_entityTarget == null)
            {
                return false;
            }

            if (m_liDataConditions == null ||m_liDataConditions.Count == 0)
            {
                return true;
            }

            // bValid becomes true when any condition fails. OR returns true at the first passing
            // condition. AND evaluates every condition, collecting each error text, and returns
            // true only if none failed.
            bool bCheckTypeOR = m_eCheckType == CheckType.OR;
            bool bValid = false;

            for (int i = 0; i < m_liDataConditions.Count; i++)
            {
                if (m_liDataConditions[i].bCanApplyEffects(liErrorTexts, _eApplicationCondition, _entityTarget, _entityOwner))
                {
                    if (bCheckTypeOR)
                    {
                        return true;
                    }
                } else
                {
                    bValid = true;
                }

            }

            // Examples: AND over [pass, fail] gives false, and OR over [fail, fail] gives false
            // with two error texts. An OR loop that finishes always yields false here.
            bool bReturnVal = bCheckTypeOR == false && bValid == false;

            // The blocked-effects event is raised only on a false result, only when requested, and
            // only if at least one error text was collected.
            if (bReturnVal == false && _bShowEffectBlockMessage && liErrorTexts.Count > 0)
            {
                EntityEffectsBlockedEvent effectBlockedEvent = new EntityEffectsBlockedEvent(_entityTarget.SubComponent<EntityEffectHandler>(), liErrorTexts);
                EntityEventManager.Instance.TriggerEvent(effectBlockedEvent);
            }

            return bReturnVal;
        }
    }
}
