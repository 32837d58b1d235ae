/*
 * Reports whether the last projectile to hit the listened-to entity had been reflected. A hit
 * stores the projectile and re-evaluates the condition at once. Each evaluation consumes the
 * stored projectile by clearing it, and a coroutine on the shared Coroutiner re-evaluates one
 * frame later, when the cleared field makes the result false. A hit therefore counts for one
 * evaluation only.
 */
using WelroRix.Singletons;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.EntityAbilities.Projectiles;
using ELLEDEX.Entities.DataConditions;
using System.Collections;
using ELLEDEX.AbilityEffects;
using UnityEngine;
using WelroRix.Unity;

namespace ELLEDEX.Entities
{
    public class HitByReflectedProjectileCondition : EntityDataConditionBase<IsComparer, VoidComparer>
    {
        /// <summary>
        /// Set by the hit handler and cleared by every evaluation that finds it non-null.
        /// </summary>
        Projectile m_projectile;

        public override EffectBlockMessageData GetScrollingErrorTextData(EffectApplicationCondition _eApplicationCondition)
        {
            return new EffectBlockMessageData();
        }

        /// <summary>
        /// When the condition is not event-based, the check source itself becomes the entity whose
        /// projectile hits are watched.
        /// </summary>
        protected override void InitializeInternal(Entity _checkSource)
        {
            if(!m_bEventBased)
            {
                m_eventListenerTarget = _checkSource;
                StartEventListener();
            }
        }

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            if(m_projectile == null)
                return false;

            bool _bResult = false;
            if (m_eTComparer == IsComparer.Is)
                _bResult = m_projectile.bHasBeenReflected;

            if(m_eTComparer == IsComparer.IsNot)
                _bResult = !m_projectile.bHasBeenReflected;

            // Clearing here means that a second evaluation without a new hit returns false.
            m_projectile = null;
            return _bResult;
        }

        protected override void StartEventListener()
        {
            if(m_eventListenerTarget == null)
            {
                return;
            }
            m_eventListenerTarget.OnEntityHitByProjectile += OnProjectileHitEntity;
        }

        private void OnProjectileHitEntity(Projectile _projectile)
        {
            m_projectile = _projectile; 
            UpdateEventBasedConditionMetState();
            // Runs on the lazily created Coroutiner rather than on the entity, and re-evaluates
            // after one frame once the field has been cleared.
            MonoBehaviourSingletonLazy<Coroutiner>.Instance.StartCoroutine(coroResetHitByProjectile());
        }

        protected override void StopEventListener()
        {
            if(m_eventListenerTarget == null)
            {
                return;
            }
            m_eventListenerTarget.OnEntityHitByProjectile -= OnProjectileHitEntity;
        }

        IEnumerator coroResetHitByProjectile()
        {
            yield return null;

            UpdateEventBasedConditionMetState();
        }
    }
}
