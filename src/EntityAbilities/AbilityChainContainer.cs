/*
 * Asset that holds an editor-filled list of ability chains and hands that same list out through a
 * read-only property, so callers can still change its contents.
 */
using System.Collections.Generic;
using ELLEDEX.EntityAbilities.Chains;
using UnityEngine;

namespace ELLEDEX.EntityAbilities
{
    [CreateAssetMenu(fileName = "AbilityChainContainer_", menuName = "Entities/Abilities/AbilityChainContainer")]
    public class AbilityChainContainer : ScriptableObject
    {
        [SerializeField] private List<AbilityChain> m_liAbilityChains;
        public List<AbilityChain> liAbilityChains
        {
            get { return m_liAbilityChains; }
        }
    }
}
