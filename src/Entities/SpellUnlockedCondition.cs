/*
 * Checks a player progression milestone: whether a given spell or ability chain is unlocked, asked
 * of the player entity controller through a static call. Which reference is used depends on which
 * of the two is empty. Listening is deferred until the player event manager singleton exists, and
 * from then on the condition recomputes on every unlock event.
 */
using WelroRix;
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.AbilityEffects;
using ELLEDEX.Database;
using ELLEDEX.DataConditions.GenericDataConditionComparers;
using ELLEDEX.PlayerProgression.Conditions;
using UnityEngine;

namespace ELLEDEX.Entities
{
    public class SpellUnlockedCondition : ELLEDEX.PlayerProgression.Conditions.ProgressionMilestoneDataConditionBase<IsComparer, ELLEDEX.DataConditions.GenericDataConditionComparers.VoidComparer>
    {
        [SerializeField] ScriptableObjectDatabaseEntryReference<ELLEDEX.EntityAbilities.Spells.SpellAbility> m_checkSpell = null;
        [SerializeField] ScriptableObjectDatabaseEntryReference<ELLEDEX.EntityAbilities.Chains.AbilityChain> m_checkAbilityChain = null;

        /// <summary>
        /// Checked first in bGetConditionMetStateInternal: a null chain reference or one with an
        /// empty GUID selects the spell.
        /// </summary>
        bool bUseSpell => m_checkAbilityChain == null || string.IsNullOrEmpty(m_checkAbilityChain.strGUID);
        /// <summary>
        /// The chain is used only when the spell reference is null or has an empty GUID. When both
        /// references are set, neither branch runs and the result is false.
        /// </summary>
        bool bUseChain => m_checkSpell == null || string.IsNullOrEmpty(m_checkSpell.strGUID);

        protected override bool bGetConditionMetStateInternal(PlayerProgressionConditionMockClass _checkTarget, PlayerProgressionConditionMockClass _checkSource = null)
        {
            if (bUseSpell)
            {
                return ELLEDEX.Entities.PossessionSystem.PlayerEntityController.bIsAbilityUnlocked(m_checkSpell);
            }
            if (bUseChain)
            {
                return ELLEDEX.Entities.PossessionSystem.PlayerEntityController.bIsAbilityUnlocked(m_checkAbilityChain);
            }

            return false;
        }

        protected override void StartEventListener()
        {
            // Registers SubscribeToEvent to run when the singleton instance is created, rather
            // than reading Instance here.
            MonoBehaviourSingleton<UnityEventManager<PlayerEntityEvent>>.AddInstanceCreatedListener(SubscribeToEvent);
        }

        void SubscribeToEvent()
        {
            MonoBehaviourSingleton<UnityEventManager<PlayerEntityEvent>>.Instance.AddListener<PlayerUnlockedSpellEvent>(OnPlayerUnlockedSpell);
        }

        void OnPlayerUnlockedSpell(PlayerUnlockedSpellEvent _event)
        {
            // Any unlock triggers a recheck; the event's content is not filtered.
            UpdateEventBasedConditionMetState();
        }

        protected override void StopEventListener()
        {
            // The null-conditional skips removal when no event manager instance exists.
            MonoBehaviourSingleton<UnityEventManager<PlayerEntityEvent>>.Instance?.RemoveListener<PlayerUnlockedSpellEvent>(OnPlayerUnlockedSpell);
        }
    }
}
