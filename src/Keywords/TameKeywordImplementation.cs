using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;
using UnityEngine;
using static ELLEDEX.Entities.EntityDataEnums;

namespace ELLEDEX.Keywords
{
    /// <summary>
    /// A scriptable object defining a Tame keyword.
    /// </summary>
    [CreateAssetMenu(fileName = "TameKeyword", menuName = "Entities/Keywords/Tame")]
    public class TameKeyword : KeywordBase
    {
        /// <summary>
        /// Each application stores its own original affiliation.
        /// </summary>
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData) 
        {
            // Each application gets its own implementation instance.
            return new TameKeywordImplementation(this, _implementationData);
        }
    }

    /// <summary>
    /// Applies and removes the Tame keyword implementation.
    /// </summary>
    public class TameKeywordImplementation : KeywordImplementation<TameKeyword>
    {
        /// <summary>
        /// The target's affiliation from before taming, restored on removal.
        /// </summary>
        private Affiliation m_eOriginalAffiliation;
        /// <summary>
        /// Same data the base class receives.
        /// </summary>
        private KeywordImplementationData m_implementation;
        
        //Constructors
        #region
        
        /// <summary>
        /// Inheritance constructor. Sets the keyword and implementation data containers.
        /// </summary>
        /// <param name="_keywordBase">The keyword data container.</param>
        /// <param name="_implementationData">The implementation data.</param>
        public TameKeywordImplementation(TameKeyword _keywordBase, KeywordImplementationData _implementationData) 
            : base(_keywordBase, _implementationData)
        {
            // Kept to reach the keyword owner at application time.
            m_implementation = _implementationData;
        }
        #endregion
        
        //Keyword Application and Removal
        #region

        /// <summary>
        /// Handles Keyword application logic.
        /// </summary>
        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            // Read from the data sheet instance before it is overwritten.
            m_eOriginalAffiliation = _entityTarget.DataSheetInstance.eAffiliation;
            
            //Entity should match affiliation of owner.
            Affiliation eAffiliation = eGetTameAffiliation(m_implementation.m_keywordEffectImplementation.EntityOwner.eGetAffiliation(false));
            // Player owners give PlayerAlly; NPC and Puzzle owners give Neutral.
            _entityTarget.SetEntityAffiliation(eAffiliation);
        }

        /// <summary>
        /// Handles Keyword removal logic.
        /// </summary>
        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            // A Companion keeps its tamed affiliation after Tame ends.
            if (_entityTarget.bHasKeyword<CompanionKeyword>())
                return;
            
            // Restores the affiliation read at application.
            _entityTarget.SetEntityAffiliation(m_eOriginalAffiliation);
        }

        /// <summary>
        /// A value outside the listed cases throws a SwitchExpressionException.
        /// </summary>
        private Affiliation eGetTameAffiliation(Affiliation _eOwnerAffiliation)
        {
            return _eOwnerAffiliation switch
            {
                Affiliation.Player => Affiliation.PlayerAlly,
                Affiliation.PlayerAlly => Affiliation.PlayerAlly,
                Affiliation.Enemy => Affiliation.Enemy,
                Affiliation.NPC => Affiliation.Neutral,
                Affiliation.Neutral => Affiliation.Neutral,
                Affiliation.Puzzle => Affiliation.Neutral
            };
        }
        #endregion
    }
}
