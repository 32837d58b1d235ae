/*
 * Shield drops that emit a number of identical shield pickups, each worth
 * DropConstants.ShieldHealth.iAmount. On pickup, the value is added to the picking entity's
 * current shield. No constructor here sets m_eDropType, so the sound and the event use whatever
 * value the field already holds.
 */
using System;
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.Audio;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;

namespace ELLEDEX.DropFramework
{
    public class ShieldHealthResourceDrop : ResourceDropBase
    {
        public override void OnDropPickup(Entity _entity, DropObject _dropObject)
        {
            DropManager.Instance.SpawnLootAudioSource(m_eDropType, _entity.transform.position);
            UnityEventManager<DropEvent>.Instance.TriggerEvent(new DropPickUpEvent(_dropObject, m_eDropType, 1, m_iResourceValue));
            // Adds to the current shield of the entity that picked the drop up, through its
            // EntityHealth subcomponent.
            _entity.SubComponent<EntityHealth>().ModifyCurrentShield(m_iResourceValue);
        }

        public override int iGetDropAmountAndDropObjects(System.Collections.Generic.List<DropBase> _liDropBases, System.Collections.Generic.List<DropObject> _liDropObjects, RandomSeedData _seed = null)
        {
            //Setup drops
            if (s_dropConstants == null)
            {
                s_dropConstants = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.DropConstants;
            }
            // The amount fields count shield pickups. Example: m_iResourceAmount 2 emits two
            // pickups of ShieldHealth.iAmount each.
            if (!m_bHasRandomRange)
            {
                for (int i = 0; i < m_iResourceAmount; i++)
                {
                    _liDropObjects.Add(s_dropConstants.ShieldHealth.DropObject);
                    m_iResourceValue = s_dropConstants.ShieldHealth.iAmount;
                    _liDropBases.Add(GetShallowCopy());
                }
                return m_iResourceAmount;
            }
            else
            {
                int iDropAmount;
                
                if (_seed != null)
                {
                    // The upper bound is exclusive in both random calls, hence the +1 to reach
                    // m_iMaxResourceAmount.
                    iDropAmount = _seed.RandomInstance.Next(m_iMinResourceAmount, m_iMaxResourceAmount + 1);
                }
                else
                {
                    iDropAmount = UnityEngine.Random.Range(m_iMinResourceAmount, m_iMaxResourceAmount + 1);
                }

                for (int i = 0; i < iDropAmount; i++)
                {
                    _liDropObjects.Add(s_dropConstants.ShieldHealth.DropObject);
                    m_iResourceValue = s_dropConstants.ShieldHealth.iAmount;
                    _liDropBases.Add(GetShallowCopy());
                }
                return iDropAmount;
            }
        }
    }
}
