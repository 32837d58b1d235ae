/*
 * Currency drops that split a rolled total into coins. The total is first rolled, or read as a
 * fixed amount. It is then broken greedily into huge, large, medium and small denominations from
 * DropConstants. Each coin adds one drop object and one copy of this drop, with m_iResourceValue
 * set to that coin's denomination. On pickup, the coin's value goes to
 * PlayerEntityController.ModifyResource as currency, and a pickup event fires.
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
    public class CurrencyResourceDrop : ResourceDropBase
    {
        /// <summary>
        /// Serialized instances use this constructor, so it sets the drop type itself. The other
        /// constructor passes the type to the base.
        /// </summary>
        public CurrencyResourceDrop()
        {
            m_eDropType = DropEntry.DropType.Currency;
        }

        public CurrencyResourceDrop(int _iResourceAmount) : base(DropEntry.DropType.Currency, _iResourceAmount)
        {
        }
        
        public override void OnDropPickup(Entity _entity, DropObject _dropObject)
        {
            DropManager.Instance.SpawnLootAudioSource(m_eDropType, _entity.transform.position);
            UnityEventManager<DropEvent>.Instance.TriggerEvent(new DropPickUpEvent(_dropObject, m_eDropType, 1, m_iResourceValue));
            PlayerEntityController.ModifyResource(ResourceType.Currency, m_iResourceValue);
        }

        public override int iGetDropAmountAndDropObjects(List<DropBase> _liDropBases, List<DropObject> _liDropObjects, RandomSeedData _seed = null)
        {
            // m_iResourceValue is assigned before each copy so that the copy carries its own coin
            // value. Afterwards, this instance keeps the last denomination added.
            void AddDrops(int _iDropAmount, DropObject _dropObject, int _iResourceValue)
            {
                for (int i = 0; i < _iDropAmount; i++)
                {
                    _liDropObjects.Add(_dropObject);
                    m_iResourceValue = _iResourceValue;
                    _liDropBases.Add(GetShallowCopy());
                }
            }

            // The cache is a static shared with every ResourceDropBase subclass and is filled on
            // first use.
            if (s_dropConstants == null)
            {
                s_dropConstants = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.DropConstants;
            }
            int iAmountAfterOverkillMultiplier = iGetTotalDropAmount(_seed);
            // A total of zero adds nothing and returns 0.
            if (iAmountAfterOverkillMultiplier == 0)
            {
                return 0;
            }

            // Greedy split, using example denominations of 100, 25, 5 and 1: a total of 137 gives
            // 1 huge (37 left), 1 large (12 left), 2 medium (2 left) and 2 small. Any remainder
            // below SmallCurrency.iAmount produces no coin.
            int iHugeDropAmount = iAmountAfterOverkillMultiplier / s_dropConstants.HugeCurrency.iAmount;
            iAmountAfterOverkillMultiplier -= (iHugeDropAmount * s_dropConstants.HugeCurrency.iAmount);
            
            int iLargeDropAmount = iAmountAfterOverkillMultiplier / s_dropConstants.LargeCurrency.iAmount;
            iAmountAfterOverkillMultiplier -= (iLargeDropAmount * s_dropConstants.LargeCurrency.iAmount);
            
            int iMediumDropAmount = iAmountAfterOverkillMultiplier / s_dropConstants.MediumCurrency.iAmount;
            iAmountAfterOverkillMultiplier -= (iMediumDropAmount * s_dropConstants.MediumCurrency.iAmount);

            int iSmallDropAmount = iAmountAfterOverkillMultiplier / s_dropConstants.SmallCurrency.iAmount;
            
            AddDrops(iHugeDropAmount, s_dropConstants.HugeCurrency.DropObject, s_dropConstants.HugeCurrency.iAmount);
            AddDrops(iLargeDropAmount, s_dropConstants.LargeCurrency.DropObject, s_dropConstants.LargeCurrency.iAmount);
            AddDrops(iMediumDropAmount, s_dropConstants.MediumCurrency.DropObject, s_dropConstants.MediumCurrency.iAmount);
            AddDrops(iSmallDropAmount, s_dropConstants.SmallCurrency.DropObject, s_dropConstants.SmallCurrency.iAmount);
            // Returns the number of coins added, not the currency total.
            return iHugeDropAmount + iLargeDropAmount + iMediumDropAmount + iSmallDropAmount;
        }

        private int iGetTotalDropAmount(RandomSeedData _seed = null)
        {
            int iDropAmount;
            if (m_bHasRandomRange)
            {
                if (_seed != null)
                {
                    // Both Next and Unity's integer Range exclude their upper bound, so the +1
                    // makes m_iMaxResourceAmount reachable. Example: min 3 and max 5 yields 3, 4
                    // or 5.
                    iDropAmount = _seed.RandomInstance.Next(m_iMinResourceAmount, m_iMaxResourceAmount + 1);
                }
                else
                {
                    iDropAmount = UnityEngine.Random.Range(m_iMinResourceAmount, m_iMaxResourceAmount + 1);
                }
            }
            else
            {
                // Without a random range, the configured amount is used as is.
                iDropAmount = m_iResourceAmount;
            }

            return iDropAmount;
        }
    }
}
