/*
 * Disables all inputs for every player and holds both player-possessed entities in place under a
 * barrier effect group. When set to cancel, it undoes this instead. With a nonzero duration, a
 * coroutine unblocks everything once the wait ends. While that timer runs, a repeat activation
 * only restarts the wait and does not push the rule set or apply the barriers again, so each push
 * is matched by one pop. Blocking and unblocking use the same rule set, effect group and rigidbody
 * constraint, so each removal matches what was added.
 */
using System.Collections;
using System.Collections.Generic;
using WelroRix.Unity;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;
using ELLEDEX.InputUtils;
using Rewired;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class BlockInputsGameEvent : GenericGameEventBase
    {
        [SerializeField][Min(0f)] float m_fDuration = 0f;
        [SerializeField] bool m_bCancelBlock = false;

        /// <summary>
        /// Coroutine handle passed by reference to Coroutiner.StartCoroutineRef each time the wait
        /// starts or restarts.
        /// </summary>
        private IEnumerator coroCache = null;
        /// <summary>
        /// True between a timed block and its automatic unblock.
        /// </summary>
        private bool m_bTimerRunning = false;
        
        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            if (_goInteractor == null)
            {
                return;
            }

            if (m_bCancelBlock)
            {
                UnblockInputs(_goInteractor);
                return;
            }

            BlockInputs(_goInteractor);
        }

        void BlockInputs(GameObject _goInteractor)
        {
            // A timed block is already in place, so only the wait is restarted with the current
            // duration. The input rule set and the barriers are not stacked a second time.
            if (m_bTimerRunning)
            {
                Coroutiner.StartCoroutineRef(ref coroCache, coroWaitForDuration(_goInteractor, m_fDuration));
                return;
            }

            EntityPossessionManager.Instance.PushControllerMapRuleSetAllPlayers(ControllerMapRuleSet.AllInputsDisabled, false);

            // Apply Barrier Effect Group
            TryApplyBarrier(EntityPossessionManager.Instance.GetPlayerController(0));
            TryApplyBarrier(EntityPossessionManager.Instance.GetPlayerController(1));

            // With a zero duration, inputs stay blocked until an activation with the cancel option
            // pops them.
            if (m_fDuration != 0f)
            {
                m_bTimerRunning = true;
                Coroutiner.StartCoroutineRef(ref coroCache, coroWaitForDuration(_goInteractor, m_fDuration));
            }
        }

        IEnumerator coroWaitForDuration(GameObject _goInteractor, float _fDuration)
        {
            yield return new WaitForSeconds(_fDuration);
            m_bTimerRunning = false;
            
            // The flag is reset before unblocking so that the next activation performs a full
            // block again.
            UnblockInputs(_goInteractor);
        }

        void UnblockInputs(GameObject _goInteractor)
        {
            EntityPossessionManager.Instance.PopControllerMapRuleSetAllPlayers(ControllerMapRuleSet.AllInputsDisabled);

            TryRemoveBarrier(EntityPossessionManager.Instance.GetPlayerController(0));
            TryRemoveBarrier(EntityPossessionManager.Instance.GetPlayerController(1));
        }

        
        
        void TryApplyBarrier(PlayerEntityController controller)
        {
            // A player slot may have no controller or no possessed entity; such slots are skipped.
            if(controller == null || controller?.CurrentPossessedEntity == null)
                return;
            
            if (controller.CurrentPossessedEntity.bTryGetSubComponent(out EntityEffectHandler effectHandler))
            {
                // Applies the barrier effect group with the possessed entity as both source and
                // target, with the duration type forced to Temporary.
                effectHandler.TryApplyEffectGroup(
                    GameConstants.GameConstants.Instance.EffectConstants.BarrierEffectGroup,
                    controller.CurrentPossessedEntity,
                    controller.CurrentPossessedEntity,
                    null,
                    false,
                    false,
                    0f,
                    null,
                    _eDurationTypeOverride: Entities.Effects.EntityEffectDataEnums.DurationType.Temporary);
            }
            if(controller.CurrentPossessedEntity.bTryGetSubComponent(out EntityCollisionHandler collisionHandler))
            {
                // Freezing position keeps the entity still while blocked. TryRemoveBarrier removes
                // the same constraint.
                collisionHandler.AddRigidbodyConstraints(RigidbodyConstraints.FreezePosition);
            }
        }

        void TryRemoveBarrier(PlayerEntityController controller)
        {
            if(controller == null || controller?.CurrentPossessedEntity == null)
                return;
            
            if (controller.CurrentPossessedEntity.bTryGetSubComponent(out EntityEffectHandler effectHandler))
            {
                // The removal is stamped with the current game time.
                effectHandler.RemoveEffectGroup(GameConstants.GameConstants.Instance.EffectConstants.BarrierEffectGroup, new ELLEDEX.Entities.Effects.EffectGroup.EntityEffectRemovalData(Time.time));
            }
            if(controller.CurrentPossessedEntity.bTryGetSubComponent(out EntityCollisionHandler collisionHandler))
            {
                collisionHandler.RemoveRigidbodyConstraints(RigidbodyConstraints.FreezePosition);
            }
        }
    }
}
