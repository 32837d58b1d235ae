/*
 * Runs once in the final boss's phase-2 tree to place its movement target at the scene movement
 * point nearest the boss. OnAwake casts the shared encounter scene data to the phase-2 type, so
 * that variable must hold that type before wake. The first OnUpdate moves the destination and
 * follow points, publishes the chosen index and clears the shared reached flag. Later updates skip
 * that work through m_bInitialized and simply report Success.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using ELLEDEX.Encounter;
using UnityEngine;

namespace ELLEDEX.AI.BehaviorTree
{
    public class InitializeFinalBossPhase2 : Action
    {
        [SerializeField] private SharedEntity m_bossEntity;
        [SerializeField] private SharedEncounterSceneData m_encounterSceneData;
        [SerializeField] private SharedBool m_bReachedDestinationPoint;
        [SerializeField] private SharedInt m_iCurrentDestinationIndex;

        private bool m_bInitialized;
        
        private FinalBossPhase2SceneData m_phase2SceneData;

        public override void OnAwake()
        {
            m_phase2SceneData = (FinalBossPhase2SceneData)m_encounterSceneData.Value;
        }

        public override TaskStatus OnUpdate()
        {
            if (!m_bInitialized)
            {
                SetInitialDestinationPoint();
            }            
            
            return TaskStatus.Success;
        }

        private void SetInitialDestinationPoint()
        {
            int IGetClosestDestinationPoint()
            {
                // Height is zeroed on both sides so only horizontal distance decides. For example,
                // with the boss at (0,5,0) and points at (3,0,4) and (1,9,1), the squared
                // distances are 25 and 2, so index 1 wins.
                Vector3 v3YLessCurrentPosition = m_bossEntity.Value.transform.position;
                v3YLessCurrentPosition.y = 0;

                int iClosestDestinationPointIndex = 0;
                float fCurrentDistance;
                float fClosestDistance = float.PositiveInfinity;

                for (int i = 0; i < m_phase2SceneData.arBossMovementPoints.Length; i++)
                {
                    Vector3 v3YLessCurrentDestinationPointPosition = m_phase2SceneData.arBossMovementPoints[i].position;
                    v3YLessCurrentDestinationPointPosition.y = 0;
                    
                    fCurrentDistance = (v3YLessCurrentDestinationPointPosition - v3YLessCurrentPosition).sqrMagnitude;

                    // The strict < keeps the earlier index on ties, and an empty array leaves the
                    // index at 0.
                    if (fCurrentDistance < fClosestDistance)
                    {
                        iClosestDestinationPointIndex = i;
                        fClosestDistance = fCurrentDistance;
                    }
                }

                return iClosestDestinationPointIndex;
            }
            
            int iClosestIndex = IGetClosestDestinationPoint();
            Vector3 v3Position = m_phase2SceneData.arBossMovementPoints[iClosestIndex].position;
            m_phase2SceneData.TDestinationPoint.transform.position = v3Position;
            m_phase2SceneData.TFollowPoint.transform.position = v3Position;
            
            m_iCurrentDestinationIndex.Value = iClosestIndex;
            m_bReachedDestinationPoint.Value = false;
            
            m_bInitialized = true;
        }
    }
}
