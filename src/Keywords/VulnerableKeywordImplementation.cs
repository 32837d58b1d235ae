/*
 * Increases an entity's damage taken for every damage type while the keyword is active, with the
 * multiplier chosen by the kind of entity. VulnerableKeyword holds three configurable multipliers,
 * a boss tag and a flag that decides how player-controlled entities count. The implementation
 * classifies the target, checks the boss tag on its data sheet instance and asks
 * fGetDamageMultiplier for a value. It adds that value to all damage types and keeps it for
 * removal.
 */
using ELLEDEX.Entities;
using static ELLEDEX.Entities.SubComponents.Damage;
using UnityEngine;

namespace ELLEDEX.Keywords
{
    [CreateAssetMenu(fileName = "VulnerableKeyword", menuName = "Entities/Keywords/Parameters/Vulnerable")]
    public class VulnerableKeyword : KeywordBase
    {
        //Properties
        #region
        
        public bool bTreatPlayerControlledEntitiesAsPlayer => m_bTreatPlayerControlledEntitiesAsPlayer;

        /// <summary>
        /// Matched against the target's data sheet instance to select the boss multiplier.
        /// </summary>
        public EntityTag BossTag => m_bossTag;
        #endregion
        
        //Member Fields
        #region
        [SerializeField] private float m_fPlayerDamageMultiplier = 2.0f;
        /// <summary>
        /// All three multipliers default to 2 and have no lower bound, unlike the Min(0) multiplier
        /// in DamageModifierKeywordBase.
        /// </summary>
        [SerializeField] private float m_fNonPlayerDamageMultiplier = 2.0f;
        [SerializeField] private float m_fBossTagDamageMultiplier = 2.0f;
        [Tooltip("If true, entities that are currently controlled by the player will also be affected by the PlayerDamageMultiplier. Otherwise, they will be affected by the NonPlayerDamageMultiplier.")]
        [SerializeField] private bool m_bTreatPlayerControlledEntitiesAsPlayer = true;
        [SerializeField] private EntityTag m_bossTag = default;
        #endregion
        
        /// <summary>
        /// Player status takes priority over boss status. With multipliers of 3 for player, 2 for
        /// boss and 1.5 for non-player, (true, true) gives 3, (false, true) gives 2 and (false,
        /// false) gives 1.5.
        /// </summary>
        public float fGetDamageMultiplier(bool _bIsPlayerEntity, bool _bIsBoss)
        {
            if (_bIsPlayerEntity)
                return m_fPlayerDamageMultiplier;

            if (_bIsBoss)
                return m_fBossTagDamageMultiplier;

            return m_fNonPlayerDamageMultiplier;
        }
        
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData) 
        {
            return new VulnerableKeywordImplementation(this, _implementationData);
        }
    }

    public class VulnerableKeywordImplementation : KeywordImplementation<VulnerableKeyword>
    {
        public VulnerableKeywordImplementation(VulnerableKeyword _keywordBase, KeywordImplementationData _implementationData) 
            : base(_keywordBase, _implementationData) { }

        private float m_fAppliedMultiplier;
        
        /// <summary>
        /// Handles Keyword application logic.
        /// </summary>
        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter) 
        {
            // With the flag on, an entity the player currently controls counts as a player. This
            // choice is made once, at application.
            bool isPlayerEntity = Keyword.bTreatPlayerControlledEntitiesAsPlayer
                ? _entityTarget.bIsPlayerEntityOrControlledByPlayer
                : _entityTarget.bIsPlayerEntity;
            
            _entityTarget.SetVulnerableState(true);
            
            // The multiplier is stored so removal takes off the same value.
            m_fAppliedMultiplier = Keyword.fGetDamageMultiplier(
                    isPlayerEntity, 
                    _entityTarget.bDataSheetInstanceHasTag(Keyword.BossTag));
            // The value is added once to every damage type. RemoveDamageMultiplierAllDamageTypes
            // must receive the same value to undo it.
            _entityTarget.AddDamageMultiplierAllDamageTypes(m_fAppliedMultiplier);
        }

        /// <summary>
        /// Handles Keyword removal logic.
        /// </summary>
        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData) 
        {
            // Removes the multiplier added on application, even if control or the boss tag changed
            // since then.
            _entityTarget.RemoveDamageMultiplierAllDamageTypes(m_fAppliedMultiplier);
            
            // Cleared after the multiplier is removed, which reverses the order used in
            // application.
            _entityTarget.SetVulnerableState(false);
        }
    }
}
