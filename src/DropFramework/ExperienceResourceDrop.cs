/*
 * Experience drops that break a rolled total into orbs. The total is rolled or fixed, then split
 * greedily into huge, large, medium and small experience denominations from DropConstants. Each
 * orb adds one drop object and one copy of this drop carrying that orb's value in
 * m_iResourceValue. On pickup, that value is added as experience through
 * PlayerEntityController.ModifyResource, after the loot sound and the pickup event.
 */
using System;
using System.Collections.Generic;
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.Audio;
using ELLEDEX.Entities;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.GameConstants;
using static ELLEDEX.PlayerProgression.PlayerResources;
using UnityEngine;

namespace ELLEDEX.DropFramework
{
    [Serializable]
    public class ExperienceResourceDrop : ResourceDropBase
    {
        /// <summary>
        /// Sets the type for instances created by serialization; the int constructor passes it to
        /// the base instead.
        /// </summary>
        public ExperienceResourceDrop()
        {
            m_eDropType = DropEntry.DropType.Experience;
        }
        
        public ExperienceResourceDrop(int _iResourceAmount) : base(DropEntry.DropType.Experience, _iResourceAmount)
        {
        }
        
        public override void OnDropPickup(Entity _entity, DropObject _dropObject)
        {
            DropManager.Instance.SpawnLootAudioSource(m_eDropType, _entity.transform.position);
            UnityEventManager<DropEvent>.Instance.TriggerEvent(new DropPickUpEvent(_dropObject, m_eDropType, 1, m_iResourceValue));
            PlayerEntityController.ModifyResource(ResourceType.Experience, m_iResourceValue);
        }
        
        public override int iGetDropAmountAndDropObjects(List<DropBase> _liDropBases, List<DropObject> _liDropObjects, RandomSeedData _seed = null)
        {
            // Writing m_iResourceValue just before each copy is what gives every orb its own
            // denomination.
            void AddDrops(int _iDropAmount, DropObject _dropObject, int _iResourceValue)
            {
                for (int i = 0; i < _iDropAmount; i++)
                {
                    _liDropObjects.Add(_dropObject);
                    m_iResourceValue = _iResourceValue;
                    _liDropBases.Add(GetShallowCopy());
                }
            }

            // Filled on first use and shared through the base class's static field.
            if (s_dropConstants == null)
            {
                s_dropConstants = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.DropConstants;
            }
            int iAmountAfterOverkillMultiplier = iGetTotalDropAmount(_seed);
            // Zero experience emits no orbs.
            if (iAmountAfterOverkillMultiplier == 0)
            {
                return 0;
            }

            // Example with denominations 50, 20, 5 and 1: a total of 78 gives 1 huge (28 left), 1
            // large (8 left), 1 medium (3 left) and 3 small. A leftover smaller than
            // SmallExperience.iAmount is not emitted.
            int iHugeDropAmount = iAmountAfterOverkillMultiplier / s_dropConstants.HugeExperience.iAmount;
            iAmountAfterOverkillMultiplier -= (iHugeDropAmount * s_dropConstants.HugeExperience.iAmount);
            
            int iLargeDropAmount = iAmountAfterOverkillMultiplier / s_dropConstants.LargeExperience.iAmount;
            iAmountAfterOverkillMultiplier -= (iLargeDropAmount * s_dropConstants.LargeExperience.iAmount);
            
            int iMediumDropAmount = iAmountAfterOverkillMultiplier / s_dropConstants.MediumExperience.iAmount;
            iAmountAfterOverkillMultiplier -= (iMediumDropAmount * s_dropConstants.MediumExperience.iAmount);

            int iSmallDropAmount = iAmountAfterOverkillMultiplier / s_dropConstants.SmallExperience.iAmount;
            
            AddDrops(iHugeDropAmount, s_dropConstants.HugeExperience.DropObject, s_dropConstants.HugeExperience.iAmount);
            AddDrops(iLargeDropAmount, s_dropConstants.LargeExperience.DropObject, s_dropConstants.LargeExperience.iAmount);
            AddDrops(iMediumDropAmount, s_dropConstants.MediumExperience.DropObject, s_dropConstants.MediumExperience.iAmount);
            AddDrops(iSmallDropAmount, s_dropConstants.SmallExperience.DropObject, s_dropConstants.SmallExperience.iAmount);
            // The result counts orbs, not experience points.
            return iHugeDropAmount + iLargeDropAmount + iMediumDropAmount + iSmallDropAmount;
        }

        private int iGetTotalDropAmount(RandomSeedData _seed = null)
        {
            int iDropAmount;
            if (m_bHasRandomRange)
            {
                if (_seed != null)
                {
                    // The +1 makes the maximum inclusive, because Next and Unity's integer Range
                    // both exclude their upper bound.
                    iDropAmount = _seed.RandomInstance.Next(m_iMinResourceAmount, m_iMaxResourceAmount + 1);
                }
                else
                {
                    iDropAmount = UnityEngine.Random.Range(m_iMinResourceAmount, m_iMaxResourceAmount + 1);
                }
            }
            else
            {
                iDropAmount = m_iResourceAmount;
            }

            return iDropAmount;
        }
    }
}
