using ELLEDEX.Entities;
using static ELLEDEX.Entities.SubComponents.Damage;
using UnityEngine;

namespace ELLEDEX.Keywords
{
    /// <summary>
    /// A scriptable object defining an Arcane weakness keyword.
    /// </summary>
    [CreateAssetMenu(fileName = "ArcaneWeaknessKeyword", menuName = "Entities/Keywords/Weaknesses/Arcane")]
    public class ArcaneWeaknessKeyword : DamageModifierKeywordBase { }

    /// <summary>
    /// A scriptable object defining a Cold resistant keyword.
    /// </summary>
    [CreateAssetMenu(fileName = "ColdResistantKeyword", menuName = "Entities/Keywords/Resistances/Cold")]
    public class ColdResistantKeyword : DamageModifierKeywordBase {  }
    
    /// <summary>
    /// A scriptable object defining a Damage Modification keyword.
    /// </summary>
    public class DamageModifierKeywordBase : KeywordBase
    {
        //Properties
        #region
        
        /// <summary>
        /// The damage multiplier value associated with this keyword.
        /// </summary>
        public float fDamageMultiplier { get { return m_fDamageMultiplier; } }

        /// <summary>
        /// The type of damage this keyword should affect.
        /// </summary>
        public DamageType eDamageType { get { return m_eDamageType; } }
        
        #endregion
        
        //Member Fields
        #region
        [SerializeField, Min(0)] private float m_fDamageMultiplier = 1;
        /// <summary>
        /// Which damage type the multiplier applies to; subclasses only set these values as assets.
        /// </summary>
        [SerializeField] private DamageType m_eDamageType = default;
        #endregion
        
        //Keyword Implementation Methods
        #region

        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData) 
        {
            // Every subclass without its own override uses this shared implementation.
            return new DamageModifierKeywordImplementation(this, _implementationData);
        }
        #endregion
    }
    
    /// <summary>
    /// Applies and removes the damage modifier keyword implementation.
    /// </summary>
    public class DamageModifierKeywordImplementation : KeywordImplementation<DamageModifierKeywordBase>
    {
        //Constructors
        #region
        
        /// <summary>
        /// Inheritance constructor. Sets the keyword and implementation data containers.
        /// </summary>
        /// <param name="_keywordBase">The keyword data container.</param>
        /// <param name="_implementationData">The implementation data.</param>
        public DamageModifierKeywordImplementation(DamageModifierKeywordBase _keywordBase, KeywordImplementationData _implementationData) 
            : base(_keywordBase, _implementationData) { }
        #endregion
        
        //Keyword Application and Removal
        #region
        
        /// <summary>
        /// Handles Keyword application logic.
        /// </summary>
        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter) 
        {
            // Removal passes the same value and type, so the multiplier must not change while the
            // keyword is applied.
            _entityTarget.AddDamageMultiplier(Keyword.fDamageMultiplier, Keyword.eDamageType);
        }
        
        /// <summary>
        /// Handles Keyword removal logic.
        /// </summary>
        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData) 
        {
            // Must match the pair added in ApplyKeywordImplementation exactly.
            _entityTarget.RemoveDamageMultiplier(Keyword.fDamageMultiplier, Keyword.eDamageType);
        }
        #endregion
    }
}
