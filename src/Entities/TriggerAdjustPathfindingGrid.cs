using System;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.SceneManagement;
using UnityEngine;
using UnityEngine.Serialization;

namespace ELLEDEX.Entities
{
    #if ASTAR
    public class TriggerAdjustPathfindingGrid : MonoBehaviour
    {
        [SerializeField] private BoxCollider m_boxCollider;
        private bool bHasPlayer;
        private static TriggerAdjustPathfindingGrid s_currentAdjustmentTrigger; 
        public static Action s_onPathfindingGridAdjustedEvent;
        
        private void Awake()
        {
            if (m_boxCollider == null)
            {
                m_boxCollider = GetComponent<BoxCollider>();
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (s_currentAdjustmentTrigger == this || AstarPath.active == null)
            {
                return;
            }
            
            if(other.TryGetComponent(out EntityCollisionHandler entityCollisionHandler))
            {
                if (!entityCollisionHandler.Entity.CompareTag("Player"))
                {
                    return;
                }
                // Adjust graph only for controlled player, not for companions
                if (entityCollisionHandler.Entity.iPlayerId != 0)
                {
                    return; 
                }
                if (!bHasPlayer)
                {
                    var graphs = AstarPath.active.graphs;
                    for (int index = 0; index < graphs.Length; index++)
                    {
                        var grid = graphs[index] as Pathfinding.GridGraph;
                        if (grid != null)
                        {
                            grid.center = transform.position;
                            grid.SetDimensions((int)(transform.localScale.x*m_boxCollider.size.x / grid.nodeSize), (int)(transform.localScale.z*m_boxCollider.size.z / grid.nodeSize), grid.nodeSize);
                        }
                    }
                    bHasPlayer = true;
                    s_currentAdjustmentTrigger = this;
                    if (UnitySceneManager.bIsLoadingOrUnloading)
                    {
                        UnitySceneManager.OnSceneOperationsFinished -= DoScan;
                        UnitySceneManager.OnSceneOperationsFinished += DoScan;
                    }
                    else
                    {
                        DoScan();
                    }
                }
            }
        }

        private static void DoScan()
        {
            AstarPath.active.Scan(null);
            s_onPathfindingGridAdjustedEvent?.Invoke();
        }
        
        private void OnTriggerExit(Collider other)
        {
            if (AstarPath.active == null)
            {
                return;
            }
            
            if(other.TryGetComponent(out EntityCollisionHandler entityCollisionHandler))
            {
                if (!entityCollisionHandler.Entity.CompareTag("Player"))
                {
                    return;
                }
                // Adjust graph only for controlled player, not for companions
                if (entityCollisionHandler.Entity.iPlayerId != 0)
                {
                    return; 
                }
                bHasPlayer = false;
            }
        }
    }
    #endif
}
