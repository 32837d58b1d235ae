/*
 * Checks whether the target is giving movement input, judged by its input handler's last movement
 * vector being non-zero. It can also require that state to have held for a minimum time. OnUpdate
 * accumulates how long the wanted state (input for Has, no input for HasNot) has lasted and zeroes
 * it when the state breaks. bGetConditionMetStateInternal then compares that time with the
 * threshold. ResetData clears the accumulated time, and the condition is non-event-based only, so
 * its listener hooks are empty.
 */
using WelroRix.Singletons;
using ELLEDEX;
using ELLEDEX.DataConditions;
using ELLEDEX.LoadingScreenSystem;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.Entities
{
    public class MovementInputConditions : ELLEDEX.Entities.DataConditions.EntityDataConditionBase<ELLEDEX.DataConditions.GenericDataConditionComparers.HasComparer, ELLEDEX.DataConditions.GenericDataConditionComparers.VoidComparer>, INonEventBasedConditionOnly
    {
        [Tooltip("If true, will check whether Movement Input has been given:\nHas: Input given for the specified amount of seconds.\nHas Not: No Input within the last specified amount of seconds.")]
        [SerializeField] private bool m_bInTimeSpan;

        [SerializeField] [Min(0f)] private float m_fTimeInSeconds;

        /// <summary>
        /// Seconds the wanted state has held without a break; it is not serialized and grows only
        /// through OnUpdate, so it depends on OnUpdate being called each frame.
        /// </summary>
        [System.NonSerialized] private float m_fCalculatedTime = 0f;

        public override EffectBlockMessageData GetScrollingErrorTextData(AbilityEffects.EffectApplicationCondition _eApplicationCondition)
        {
            return new EffectBlockMessageData();
        }

        protected override bool bGetConditionMetStateInternal(Entity _checkTarget, Entity _checkSource = null)
        {
            // Any non-zero vector, however small, counts as input.
            bool bHasMovementInput = _checkTarget.SubComponent<ELLEDEX.Entities.SubComponents.EntityInputHandler>().v2LastMovementInput != Vector2.zero;

            switch (m_eTComparer)
            {
                case ELLEDEX.DataConditions.GenericDataConditionComparers.HasComparer.Has:
                    {
                        if (!bHasMovementInput)
                        {
                            return false;
                        }

                        // Example: with the time span on and a 2 s threshold, updates of 1/60 s
                        // push the accumulated time to 2 after about 120 consecutive frames with
                        // input, and only then is this true.
                        return (!m_bInTimeSpan || m_fCalculatedTime >= m_fTimeInSeconds);
                    }

                case ELLEDEX.DataConditions.GenericDataConditionComparers.HasComparer.HasNot:
                    {
                        if (bHasMovementInput)
                        {
                            return false;
                        }

                        // Mirrors the Has case: without the time span, having no input right now
                        // is enough.
                        return (!m_bInTimeSpan || m_fCalculatedTime >= m_fTimeInSeconds);
                    }

                default:
                    return false;
            }
        }

        public override void OnUpdate(float _fDeltaTime, Entity _checkTarget, Entity _checkSource = null)
        {
            if (!m_bInTimeSpan || _checkTarget == null)
            {
                return;
            }

            // While the loading screen is shown the timer neither grows nor resets, so a streak
            // pauses across loading.
            if (LoadingScreen.bLoadingScreenVisible)
            {
                return;
            }

            bool bHasMovementInput = _checkTarget.SubComponent<ELLEDEX.Entities.SubComponents.EntityInputHandler>().v2LastMovementInput != Vector2.zero;

            // The wanted state is input for Has and no input for HasNot; comparing the two
            // booleans picks the matching one.
            if (bHasMovementInput == (m_eTComparer == ELLEDEX.DataConditions.GenericDataConditionComparers.HasComparer.Has))
            {
                m_fCalculatedTime += _fDeltaTime;
            }
            else
            {
                // Reset if one of the conditions has been violated, since we check continuously.
                m_fCalculatedTime = 0f;
            }
        }

        protected override void StartEventListener()
        {
        }

        protected override void StopEventListener()
        {
        }

        /// <summary>
        /// Clears the streak so the next checks count from zero.
        /// </summary>
        public override void ResetData()
        {
            m_fCalculatedTime = 0f;
        }
    }
}
