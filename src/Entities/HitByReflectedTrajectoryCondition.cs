/*
 * Reports whether the last trajectory object to hit the listened-to entity had been reflected. A
 * hit stores the trajectory and re-evaluates the condition immediately. Each evaluation clears the
 * stored trajectory after reading it, and a coroutine on the shared Coroutiner re-evaluates after
 * one frame, when the cleared field gives false. A hit therefore yields true for a single
 * evaluation at most.
 */
using WelroRix.Singletons;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.EntityAbilities.Trajectory;
using ELLEDEX.Entities.DataConditions;
using System.Collections;
using ELLEDEX.AbilityEffects;
using UnityEngine;
using WelroRix.Unity;

namespace ELLEDEX.Entities
{
    public class HitByReflectedTrajectoryCondition : EntityDataConditionBase<IsComparer, VoidComparer>
    {
        /// <summary>
        /// Written by the hit handler and reset to null by any evaluation that reads it.
        /// </summary>
        TrajectoryObject m_trajectory;

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            return new EffectBlockMessageData();
        }

        /// <summary>
        /// In the non-event-based case the check source is the entity whose trajectory hits are
        /// observed.
        /// </summary>
        protected override void InitializeInternal(Entity _checkSource)
        {
            if (!m_bEventBased)
            {
                m_eventListenerTarget = _checkSource;
                StartEventListener();
            }
        }

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            if (m_trajectory == null)
                return false;

            bool _bResult = false;
            if (m_eTComparer == IsComparer.Is)
                _bResult = m_trajectory.bHasBeenReflected;

            if (m_eTComparer == IsComparer.IsNot)
                _bResult = !m_trajectory.bHasBeenReflected;

            // Consuming the stored hit keeps a later evaluation from reporting it again.
            m_trajectory = null;

            return _bResult;
        }

        protected override void StartEventListener()
        {
            if(m_eventListenerTarget == null)
            {
                return;
            }
            m_eventListenerTarget.OnEntityHitByTrajectory += OnEntityHitByTrajectory;
        }

        private void OnEntityHitByTrajectory(TrajectoryObject _trajectory)
        {
            m_trajectory = _trajectory;
            UpdateEventBasedConditionMetState();
            // The coroutine runs on the shared Coroutiner, so it does not depend on the hit entity
            // to run.
            MonoBehaviourSingletonLazy<Coroutiner>.Instance.StartCoroutine(coroResetHitByTrajectory());
        }

        IEnumerator coroResetHitByTrajectory()
        {
            yield return null;

            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            if(m_eventListenerTarget == null)
            {
                return;
            }
            m_eventListenerTarget.OnEntityHitByTrajectory -= OnEntityHitByTrajectory;
        }
    }
}
