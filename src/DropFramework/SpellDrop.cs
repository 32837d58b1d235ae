/*
 * A drop carrying a single ability or an ability chain. It emits one drop only when one of them is
 * set. On spawn, it passes that ability to an UnlockAbilityObject under the drop object. Its own
 * pickup handler only plays the loot sound.
 */
using System;
using WelroRix.Singletons;
using ELLEDEX.Audio;
using ELLEDEX.Entities;
using ELLEDEX.EntityAbilities;
using ELLEDEX.EntityAbilities.Chains;
using ELLEDEX.GameConstants;
using UnityEngine;

namespace ELLEDEX.DropFramework
{
    [Serializable]
    public class SpellDrop : DropBase
    {
        [SerializeField] private AbilityBase m_spellDrop = null;
        [SerializeField] private AbilityChain m_abilityChain = null;
        private UnlockAbilityObject m_unlockAbilityObject = null;
        
        public override void OnDropPickup(Entity _entity, DropObject _dropObject)
        {
            DropManager.Instance.SpawnLootAudioSource(m_eDropType, _entity.transform.position);
        }

        public override void OnDropSpawn(DropObject _dropObject)
        {
            // Called without includeInactive, so only active children are searched; with no match,
            // nothing is configured.
            m_unlockAbilityObject = _dropObject.GetComponentInChildren<UnlockAbilityObject>();
            if (m_unlockAbilityObject != null)
            {
                // When both are set, the single ability wins over the chain.
                if (m_spellDrop != null)
                {
                    m_unlockAbilityObject.SetUnlockAbility(m_spellDrop);
                }
                else
                {
                    m_unlockAbilityObject.SetUnlockAbility(m_abilityChain);
                }
            }
        }
        
        public override int iGetDropAmountAndDropObjects(System.Collections.Generic.List<DropBase> _liDropBases, System.Collections.Generic.List<DropObject> _liDropObjects, RandomSeedData _seed = null)
        {
            // With neither field set, the drop emits nothing and returns 0.
            if (m_spellDrop != null || m_abilityChain != null)
            {
                _liDropBases.Add(GetShallowCopy());
                _liDropObjects.Add(MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.DropConstants.Spell.DropObject);
                return 1;
            }
            return 0;
        }
    }
}
