/*
 * A drop entry that turns an authored consumable into a runtime clone. The consumable is either
 * the fixed m_consumable or a random pick from m_liConsumablePool. iGetDropAmountAndDropObjects
 * selects the asset, clones it and appends one copy of this drop with the consumable drop object.
 * OnDropSpawn and OnDropPickup then act on that clone. Pickup gives both the asset and the clone
 * to the player's SpellHandler, and OnDispose destroys the clone. The two-argument constructor
 * takes an asset and clone chosen in advance, as a shop purchase does.
 */
using System;
using WelroRix.Extensions;
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.Audio;
using ELLEDEX.Consumables;
using ELLEDEX.Entities;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.GameConstants;
using ELLEDEX.Shop;
using UnityEngine;

namespace ELLEDEX.DropFramework
{
    [Serializable]
    public class ConsumableDrop : DropBase
    {
        /// <summary>
        /// When set, this fixed consumable takes priority over the pool.
        /// </summary>
        [SerializeField] private Consumable m_consumable = null;
        [SerializeField] private System.Collections.Generic.List<Consumable> m_liConsumablePool = null;
        
        private Consumable m_selectedConsumableInstance = null;
        public Consumable Consumable => m_selectedConsumableInstance;

        private Consumable m_selectedConsumableSO = null;
        
        /// <summary>
        /// The two flags mirror each other: the pool flag is true once the pool has entries, and
        /// the consumable flag is true once a fixed consumable is set.
        /// </summary>
        private bool bHideConsumable => m_liConsumablePool != null && m_liConsumablePool.Count > 0;
        private bool bHideConsumablePool => m_consumable != null;

        public ConsumableDrop()
        {
            m_eDropType = DropEntry.DropType.Consumable;
        }

        /// <summary>
        /// A drop built this way already has its pair. If SelectConsumable later returns null,
        /// iGetDropAmountAndDropObjects keeps this pair and still emits one drop.
        /// </summary>
        public ConsumableDrop(Consumable _consumableSO, Consumable _consumableInstance)
        {
            m_selectedConsumableSO = _consumableSO;
            m_selectedConsumableInstance = _consumableInstance;
            m_eDropType = DropEntry.DropType.Consumable;
        }
        
        public override void OnDropPickup(Entity _entity, DropObject _dropObject)
        {
            // The consumable-specific pickup sound plays only when a clip is assigned. The generic
            // loot sound and the pickup event (count 1, amount 1) fire every time.
            if (m_selectedConsumableInstance.PickUpAudioClipData.m_audioClip != null)
            {
                DropManager.Instance.SpawnDropSpecificAudioSource(m_selectedConsumableInstance.PickUpAudioClipData, _entity.transform.position);
            }
            
            DropManager.Instance.SpawnLootAudioSource(m_eDropType, _entity.transform.position);
            UnityEventManager<DropEvent>.Instance.TriggerEvent(new DropPickUpEvent(_dropObject, m_eDropType, 1, 1));
            
            //Apply consumable to player
            PlayerEntityController playerController = _entity.EntityController as PlayerEntityController;
            // Only a PlayerEntityController receives the consumable. Any other entity gets the
            // sound and the event but no item.
            playerController?.SpellHandler.SetConsumable(m_selectedConsumableSO, m_selectedConsumableInstance, true);
        }

        public override void OnDropSpawn(DropObject _dropObject)
        {
            if (m_selectedConsumableInstance.DropAudioClipData.m_audioClip != null)
            {
                DropManager.Instance.SpawnDropSpecificAudioSource(m_selectedConsumableInstance.DropAudioClipData, _dropObject.transform.position);
            }
            
            //Check if the drop is a shop object. If so, replace it's visual
            ShopObject shopObject = _dropObject.GetComponentInChildren<ShopObject>(true);
            // The search passes true, so it also finds inactive children. Without a ShopObject,
            // only the drop audio runs.
            if (shopObject != null)
            {
                shopObject.SetConsumable(m_selectedConsumableInstance);
                GameObject consumableDropVisual = m_selectedConsumableInstance.GetDropVisual();
                // May be null when no world visual is assigned for the clone's current usable
                // state, in which case the existing visual stays.
                if (consumableDropVisual != null)
                {
                    shopObject.ReplaceVisual(consumableDropVisual);
                }
            }
        }

        public override int iGetDropAmountAndDropObjects(System.Collections.Generic.List<DropBase> _liDropBases, System.Collections.Generic.List<DropObject> _liDropObjects, RandomSeedData _seed = null)
        {
            // If nothing can be selected, the previous selection is kept and one drop is still
            // added. With no previous selection, nothing is added.
            Consumable consumableSO = SelectConsumable(_seed);
            if (consumableSO != null)
            {
                // The asset is stored alongside the clone because the pickup needs both the asset
                // and the clone.
                m_selectedConsumableSO = consumableSO;
                
                //Create an instance of the consumable we selected
                m_selectedConsumableInstance = UnityEngine.Object.Instantiate(consumableSO);
            }
            else if (m_selectedConsumableInstance == null)
            {
                return 0;
            }
            // The copy is taken after selection, so it carries the asset and clone just chosen.
            _liDropBases.Add(GetShallowCopy());
            _liDropObjects.Add(MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.DropConstants.Consumable.DropObject);

            return 1;
        }
        
        private Consumable SelectConsumable(RandomSeedData _seed = null)
        {
            // Returns null only when there is no fixed consumable and the pool is null or empty.
            if (m_consumable == null)
            {
                if (m_liConsumablePool == null || m_liConsumablePool.Count == 0)
                {
                    return null;
                }
            }

            // A fixed consumable wins over the pool even when the pool has entries.
            if (m_consumable != null)
            {
                return m_consumable;
            }

            int index;

            if (_seed != null)
            {
                // The seeded path draws from the seed's own random instance, so the same seed
                // repeats the same pick.
                return m_liConsumablePool.GetRandomElementWithSystemSeed(-1, out index, _seed.RandomInstance);
            }
            else
            {
                // Unity's integer Range excludes its maximum. Example: with Count 3, the index is
                // 0, 1 or 2.
                index = UnityEngine.Random.Range(0, m_liConsumablePool.Count);
                return m_liConsumablePool[index];
            }
        }

        public override void OnDispose()
        {
            //Destroy the instanced consumable once it is disposed
            if (m_selectedConsumableInstance != null)
            {
                // Only the runtime clone is destroyed; the asset it was cloned from is left alone.
                UnityEngine.Object.Destroy(m_selectedConsumableInstance);
            }
        }
    }
}
