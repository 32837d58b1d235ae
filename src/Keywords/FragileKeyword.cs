/*
 * Makes an entity more vulnerable to chosen damage types. The asset holds a multiplier and a list
 * of DamageType values. Apply registers them with the entity, and remove unregisters them by
 * passing the same two values, read again from the asset. The keyword's effect on damage depends
 * entirely on how the entity uses these registered multipliers.
 */
using ELLEDEX.Entities;
using static ELLEDEX.Entities.SubComponents.Damage;

namespace ELLEDEX.Keywords
{
    using UnityEngine;

    [CreateAssetMenu(fileName = "FragileKeyword", menuName = "Entities/Keywords/Fragile")]
    public class FragileKeyword : KeywordBase
    {
        /// <summary>
        /// Set in the asset. It is 2 unless the asset overrides it. The same value is handed to
        /// both AddDamageMultipliers and RemoveDamageMultipliers.
        /// </summary>
        [SerializeField]
        private float m_fDamageMultiplier = 2;
        
        public float fDamageMultiplier { get { return m_fDamageMultiplier; } }

        [SerializeField]
        private DamageType[] m_arDamageTypes;
        public DamageType[] arDamageTypes { get { return m_arDamageTypes; } }

        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new FragileKeywordImplementation(this, _implementationData);
        }
    }

    public class FragileKeywordImplementation : KeywordImplementation<FragileKeyword>
    {
        //==================================================================================================================================//

        public FragileKeywordImplementation(FragileKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData) { }

        //==================================================================================================================================//

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            // Registers the multiplier and the damage types together.
            _entityTarget.AddDamageMultipliers(Keyword.fDamageMultiplier, Keyword.arDamageTypes);
        }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            _entityTarget.RemoveDamageMultipliers(Keyword.fDamageMultiplier, Keyword.arDamageTypes);
        }
    }
}
