/*
 * Succeeds exactly when the shared reached-destination flag is true, which
 * InitializeFinalBossPhase2 clears after placing a new destination.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using ELLEDEX.Encounter;
using UnityEngine;

namespace ELLEDEX.AI.BehaviorTree
{
    public class CanSetDestinationPoint : Conditional
    {
        [SerializeField] private SharedBool m_bReachedDestinationPoint;

        public override TaskStatus OnUpdate()
        {
            return m_bReachedDestinationPoint.Value
                ? TaskStatus.Success
                : TaskStatus.Failure;
        }
    }
}
