/*
 * Health drops that emit a number of identical health pickups. Each pickup carries
 * DropConstants.Health.iAmount. On pickup, it plays the loot sound, fires the event, logs the
 * amount and heals the picking entity through its EntityHealth subcomponent.
 */
using System;
using System.Collections.Generic;
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.Audio;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;

namespace ELLEDEX.DropFramework
{
    [Serializable]
    public class HealthResourceDrop : ResourceDropBase
    {
        public HealthResourceDrop()
        {
            m_eDropType = DropEntry.DropType.Health;
        }

        public HealthResourceDrop(int _iAmount) : base(DropEntry.DropType.Health, _iAmount)
        {
        }
        

        public override void OnDropPickup(Entity _entity, DropObject _dropObject)
        {
            // Writes a log line on every health pickup.
            UnityEngine.Debug.Log($"A pickup healed the player for {m_iResourceValue}!");
            DropManager.Instance.SpawnLootAudioSource(m_eDropType, _entity.transform.position);
            UnityEventManager<DropEvent>.Instance.TriggerEvent(new DropPickUpEvent(_dropObject, m_eDropType, 1, m_iResourceValue));
            // Heals the entity that picked the drop up, which must have an EntityHealth
            // subcomponent.
            _entity.SubComponent<EntityHealth>().ModifyHealth(m_iResourceValue);
        }
        
        public override int iGetDropAmountAndDropObjects(List<DropBase> _liDropBases, List<DropObject> _liDropObjects, RandomSeedData _seed = null)
        {
            //Setup drops
            if (s_dropConstants == null)
            {
                s_dropConstants = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.DropConstants;
            }
            // Here the amount settings count pickups, not health points. Example:
            // m_iResourceAmount 3 with Health.iAmount 10 gives three drops worth 10 each.
            if (!m_bHasRandomRange)
            {
                for (int i = 0; i < m_iResourceAmount; i++)
                {
                    _liDropObjects.Add(s_dropConstants.Health.DropObject);
                    m_iResourceValue = s_dropConstants.Health.iAmount;
                    _liDropBases.Add(GetShallowCopy());
                }
                return m_iResourceAmount;
            }
            else
            {
                int iDropAmount;
                
                if (_seed != null)
                {
                    // The +1 makes m_iMaxResourceAmount inclusive. Example: min 1 and max 2 yields
                    // one or two pickups.
                    iDropAmount = _seed.RandomInstance.Next(m_iMinResourceAmount, m_iMaxResourceAmount + 1);
                }
                else
                {
                    iDropAmount = UnityEngine.Random.Range(m_iMinResourceAmount, m_iMaxResourceAmount + 1);
                }

                for (int i = 0; i < iDropAmount; i++)
                {
                    _liDropObjects.Add(s_dropConstants.Health.DropObject);
                    m_iResourceValue = s_dropConstants.Health.iAmount;
                    _liDropBases.Add(GetShallowCopy());
                }
                // The return value equals the number of pickups added.
                return iDropAmount;
            }
        }
    }
}
