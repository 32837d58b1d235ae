/*
 * Applies a player's artifacts to each stage of an ability's use: animation, targeting,
 * activation, movement, area and effect groups. When a player controller possesses the entity, the
 * class reuses the list and lookup held by that controller's PlayerArtifactData rather than
 * copying them, so changes made here and there affect the same collections. Each Modify or Add
 * method first applies the imprinted artifact if it is bound to that exact ability. It then
 * applies every artifact listed for the ability in the lookup, skipping the imprinted one. Until a
 * player controller possesses the entity the fields stay null, so every query returns false and
 * every modify method does nothing.
 */
using System.Collections.Generic;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.Artifacts;
using ELLEDEX.EntityAbilities;
using ELLEDEX.EntityAbilities.Chains;
using ELLEDEX.Entities.PossessionSystem;


namespace ELLEDEX.Entities.SubComponents
{
    public class EntityArtifacts : EntitySubComponent
    {
        /// <summary>
        /// Keys are IAbilityGetter, so both abilities and ability chains can act as keys. Each key
        /// maps to the artifacts that act on it. This is the same dictionary object as the one in
        /// PlayerArtifactData.
        /// </summary>
        private Dictionary<IAbilityGetter, List<IAbilityArtifact>> m_dictAbilityArtifactLookup;

        /// <summary>
        /// This is the same list object as PlayerArtifactData's active artifacts, and it stays null
        /// until a player controller possesses the entity.
        /// </summary>
        [Watch]
        private List<IAbilityArtifact> m_liActiveArtifacts;

        /// <summary>
        /// The imprinted artifact is read from here on every call and is never cached, so replacing
        /// it in the data takes effect on the next call.
        /// </summary>
        private PlayerArtifactData m_playerArtifactData;

        public bool bHasAnyArtifact => m_liActiveArtifacts != null && m_liActiveArtifacts.Count > 0;

        /// <summary>
        /// Possession by a non-player controller returns early without resetting anything, so the
        /// fields keep whatever an earlier player possession assigned.
        /// </summary>
        public override void OnPossessEntity(EntityController _entityController)
        {
            PlayerEntityController playerEntityController = _entityController as PlayerEntityController;

            if (playerEntityController == null)
            {
                return;
            }

            this.m_playerArtifactData = playerEntityController.PlayerArtifactData;
            this.m_liActiveArtifacts = playerEntityController.PlayerArtifactData.m_liActiveArtifacts;
            this.m_dictAbilityArtifactLookup = playerEntityController.PlayerArtifactData.m_dictAbilityArtifactLookup;
        }

        /// <summary>
        /// The collections are cleared in place, so the player's artifact data loses them too. The
        /// imprinted artifact is not touched, so it still applies through
        /// bCanApplyImprintedArtifact.
        /// </summary>
        public void ClearArtifacts()
        {
            if (this.m_dictAbilityArtifactLookup != null)
            {
                m_dictAbilityArtifactLookup.Clear();
            }

            if (this.m_liActiveArtifacts != null)
            {
                m_liActiveArtifacts.Clear();
            }
        }

        public bool bHasAnyArtifactForAbility(AbilityBase _ability)
        {
            // This only reports whether a key exists. A key that maps to an empty list still
            // counts as having artifacts.
            return m_dictAbilityArtifactLookup != null && m_dictAbilityArtifactLookup.ContainsKey(_ability);
        }

        public bool bHasAnyArtifactForAbilityChain(AbilityChain _abilityChain)
        {
            return m_dictAbilityArtifactLookup != null && m_dictAbilityArtifactLookup.ContainsKey(_abilityChain);
        }

        public bool bHasArtifact(IAbilityArtifact _artifact)
        {
            return m_liActiveArtifacts != null && m_liActiveArtifacts.Contains(_artifact);
        }

        /// <summary>
        /// The imprinted artifact is applied before the others, and the rest follow in list order.
        /// Each of the five methods below repeats this same pattern for its own stage.
        /// </summary>
        public void ModifyAnimation(AbilityBase _ability, AbilityUsageData _abilityUsageData)
        {
            if (this.bCanApplyImprintedArtifact(_ability))
            {
                this.m_playerArtifactData.ImprintedArtifact.ModifyAnimation(_abilityUsageData);
            }

            if (bHasAnyArtifactForAbility(_ability) == false)
            {
                return;
            }

            for (int i = 0; i < m_dictAbilityArtifactLookup[_ability].Count; i++)
            {
                IAbilityArtifact artifact = m_dictAbilityArtifactLookup[_ability][i];

                // This skip applies even when the imprinted artifact is bound to a different
                // ability, so an imprinted artifact only ever runs through the match check above.
                if (artifact == this.m_playerArtifactData.ImprintedArtifact)
                {
                    continue;
                }

                artifact.ModifyAnimation(_abilityUsageData);
            }
        }

        public void ModifyTargeting(AbilityBase _ability, AbilityBase.AbilityTargetingData _targetingData)
        {
            if (this.bCanApplyImprintedArtifact(_ability))
            {
                this.m_playerArtifactData.ImprintedArtifact.ModifyTargeting(_targetingData);
            }

            if (bHasAnyArtifactForAbility(_ability) == false)
            {
                return;
            }

            for (int i = 0; i < m_dictAbilityArtifactLookup[_ability].Count; i++)
            {
                IAbilityArtifact artifact = m_dictAbilityArtifactLookup[_ability][i];

                if (artifact == this.m_playerArtifactData.ImprintedArtifact)
                {
                    continue;
                }

                artifact.ModifyTargeting(_targetingData);
            }
        }

        public void ModifyActivation(AbilityBase _ability, AbilityBase.AbilityActivationData _activationData)
        {
            if (this.bCanApplyImprintedArtifact(_ability))
            {
                this.m_playerArtifactData.ImprintedArtifact.ModifyActivation(_activationData);
            }

            if (bHasAnyArtifactForAbility(_ability) == false)
            {
                return;
            }

            for (int i = 0; i < m_dictAbilityArtifactLookup[_ability].Count; i++)
            {
                IAbilityArtifact artifact = m_dictAbilityArtifactLookup[_ability][i];

                if (artifact == this.m_playerArtifactData.ImprintedArtifact)
                {
                    continue;
                }

                artifact.ModifyActivation(_activationData);
            }
        }

        public void ModifyMovement(AbilityBase _ability, AbilityBase.AbilityMovementData _movementData)
        {
            if (this.bCanApplyImprintedArtifact(_ability))
            {
                this.m_playerArtifactData.ImprintedArtifact.ModifyMovement(_movementData);
            }

            if (bHasAnyArtifactForAbility(_ability) == false)
            {
                return;
            }

            for (int i = 0; i < m_dictAbilityArtifactLookup[_ability].Count; i++)
            {
                IAbilityArtifact artifact = m_dictAbilityArtifactLookup[_ability][i];

                if (artifact == this.m_playerArtifactData.ImprintedArtifact)
                {
                    continue;
                }

                artifact.ModifyMovement(_movementData);
            }
        }

        /// <summary>
        /// The area data and power level are passed unchanged to each artifact in turn.
        /// </summary>
        public void ModifyAbilityArea(AbilityBase _ability, AbilityArea.AbilityAreaData r_areaData, AbilityUsageData.AbilityPowerlevel _ePowerLevel)
        {
            if (this.bCanApplyImprintedArtifact(_ability))
            {
                this.m_playerArtifactData.ImprintedArtifact.ModifyAbilityArea(r_areaData, _ePowerLevel);
            }

            if (bHasAnyArtifactForAbility(_ability) == false)
            {
                return;
            }

            for (int i = 0; i < m_dictAbilityArtifactLookup[_ability].Count; i++)
            {
                IAbilityArtifact artifact = m_dictAbilityArtifactLookup[_ability][i];

                if (artifact == this.m_playerArtifactData.ImprintedArtifact)
                {
                    continue;
                }

                artifact.ModifyAbilityArea(r_areaData, _ePowerLevel);
            }
        }

        /// <summary>
        /// Effect groups from the imprinted artifact are added first, then those from the other
        /// listed artifacts.
        /// </summary>
        public void AddAdditionalEffects(AbilityUsageData _abilityUsageData, AbilityBase _ability, AbilityUsageData.AbilityPowerlevel _ePowerLevel)
        {
            if (this.bCanApplyImprintedArtifact(_ability))
            {
                this.m_playerArtifactData.ImprintedArtifact.AddEffectGroupData(_abilityUsageData, _ePowerLevel);
            }

            if (bHasAnyArtifactForAbility(_ability) == false)
            {
                return;
            }

            for (int i = 0; i < m_dictAbilityArtifactLookup[_ability].Count; i++)
            {
                IAbilityArtifact artifact = m_dictAbilityArtifactLookup[_ability][i];

                if (artifact == this.m_playerArtifactData.ImprintedArtifact)
                {
                    continue;
                }

                artifact.AddEffectGroupData(_abilityUsageData, _ePowerLevel);
            }
        }

        /// <summary>
        /// Uses the same imprinted-first order as AddAdditionalEffects, but calls each artifact's
        /// method for changing existing effect group data.
        /// </summary>
        public void ModifyExistingEffectGroupDatas(AbilityUsageData _abilityUsageData, AbilityBase _ability, AbilityUsageData.AbilityPowerlevel _ePowerLevel)
        {
            if (this.bCanApplyImprintedArtifact(_ability))
            {
                this.m_playerArtifactData.ImprintedArtifact.ModifyExistingEffectGroupData(_abilityUsageData, _ePowerLevel);
            }

            if (bHasAnyArtifactForAbility(_ability) == false)
            {
                return;
            }

            for (int i = 0; i < m_dictAbilityArtifactLookup[_ability].Count; i++)
            {
                IAbilityArtifact artifact = m_dictAbilityArtifactLookup[_ability][i];

                if (artifact == this.m_playerArtifactData.ImprintedArtifact)
                {
                    continue;
                }

                artifact.ModifyExistingEffectGroupData(_abilityUsageData, _ePowerLevel);
            }
        }

        /// <summary>
        /// Returns true only when the artifact data exists, it has an imprinted artifact, and that
        /// artifact's IModifyAbility is the very same object as _ability.
        /// </summary>
        private bool bCanApplyImprintedArtifact(AbilityBase _ability)
        {
            if (m_playerArtifactData == null)
            {
                return false;
            }

            if (this.m_playerArtifactData.ImprintedArtifact == null)
            {
                return false;
            }

            // The cast to object makes this a reference comparison, so any overloaded equality
            // operator on the ability types is bypassed.
            if ((object)m_playerArtifactData.ImprintedArtifact.IModifyAbility == _ability)
            {
                return true;
            }

            return false;
        }
    }
}
