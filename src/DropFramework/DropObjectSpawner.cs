/*
 * Once the core scene initializer reports ready, builds a ConsumableDrop from the assigned
 * consumable and an instantiated copy of it. It then spawns the drop prefab as a child, assigns
 * the drop and calls OnDropSpawn.
 */
using WelroRix.Unity;
using ELLEDEX.Consumables;
using UnityEngine;

namespace ELLEDEX.DropFramework
{
    public class DropObjectSpawner : MonoBehaviour
    {
        [SerializeField] private DropObject p_dropObject;
        [SerializeField] private Consumable m_consumableSO;
        
        private void Start()
        {
            // Spawning waits for CoreSceneInitializer instead of running in Start.
            OrderedInitializer<CoreSceneInitializer>.AddInitializedListener(Spawn);
        }

        private void Spawn()
        {
            if (m_consumableSO != null)
            {
                SpawnConsumable();
            }
        }

        private void SpawnConsumable()
        {
            // Without a prefab nothing spawns.
            if (p_dropObject == null)
            {
                return;
            }
            
            ConsumableDrop _drop = new ConsumableDrop(m_consumableSO, Instantiate(m_consumableSO));
            DropObject _dropObj = Instantiate(p_dropObject, transform);
            // SetDropBase must precede the object's Start, which reads the drop type.
            _dropObj.SetDropBase(_drop);
            _drop.OnDropSpawn(_dropObj);
        }
    }  
}
