/*
 * Collects the transforms of the entities spawned by the configured spawners and sends them, with
 * the interactor, as an AddCameraFollowTargetEvent on the general game event channel. An empty
 * spawner array sends an empty target array.
 */
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;
using Sirenix.OdinInspector;
using WelroRix.Unity.EventManager;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class AddCameraFollowTargetGameEvent : GenericGameEventBase
    {
        [SerializeField] SingleEntitySpawner[] m_arEntityFollowTargets;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            Transform[] arFollowTargets = {};

            if (m_arEntityFollowTargets.Length > 0)
            {
                arFollowTargets = new Transform[m_arEntityFollowTargets.Length];
                
                for (int i = 0; i < m_arEntityFollowTargets.Length; i++)
                {
                    // A spawner that has spawned nothing leaves a null slot, so the array still
                    // holds one entry per spawner.
                    arFollowTargets[i] = m_arEntityFollowTargets[i].SpawnedEntity?.transform;
                }
            }
            
            UnityEventManager<GeneralGameEvent>.Instance.TriggerEvent(new AddCameraFollowTargetEvent(_goInteractor, arFollowTargets));
        }
    }
}
