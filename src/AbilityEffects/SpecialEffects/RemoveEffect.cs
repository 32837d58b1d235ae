/*
 * Defines a special-effect asset, creatable from the asset menu, whose settings choose effects to
 * remove: either all of them, or those matching listed effect types, keywords or damage types. Its
 * factory pairs the asset with a RemoveEffectImplementation. Before application, that
 * implementation reads these settings and builds an EffectRemovalData naming this asset as the
 * cause.
 */
using static ELLEDEX.Entities.SubComponents.Damage;
using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.AbilityEffects.SpecialEffects
{
    /// <summary>
    /// Remove active effects from the target
    /// </summary>
    [CreateAssetMenu(fileName = "SpecialEffect_RemoveEffect", menuName = "Effects/Old/Special/Remove Effect")]
    public class RemoveEffect : SpecialEffect
    {
        /// <summary>
        /// When true, the three filter lists below are not consulted at all.
        /// </summary>
        [SerializeField] bool m_bRemoveAllEffects;
        /// <summary>
        /// Effect categories to remove. The list is read with .Count, so it must not be null when
        /// bRemoveAllEffects is false.
        /// </summary>
        [SerializeField] List<AbilityEffectBase.EffectType> m_liRemoveEffectsOfEffectType;
        /// <summary>
        /// Keyword filter. It is read with .Count, so like the other lists it must be non-null.
        /// </summary>
        [SerializeField] List<Keywords.KeywordBase> m_liRemoveKeywordEffectsThatActivateListedKeywords;
        /// <summary>
        /// Damage types to remove. It is also read with .Count.
        /// </summary>
        [SerializeField] List<DamageType> m_liRemoveDamageEffectsOfDamageType;

        public bool bRemoveAllEffects => m_bRemoveAllEffects;
        public List<AbilityEffectBase.EffectType> liRemoveEffectsOfEffectType => m_liRemoveEffectsOfEffectType;
        public List<Keywords.KeywordBase> liRemoveKeywordEffectsThatActivateListedKeywords => m_liRemoveKeywordEffectsThatActivateListedKeywords;
        public List<DamageType> liRemoveDamageEffectsOfDamageType => m_liRemoveDamageEffectsOfDamageType;

        /// <summary>
        /// Static, so all instances share this one fixed set of effect types.
        /// </summary>
        private static EffectType[] EditorValueDropdownEffectTypes = new EffectType[]
        {
            EffectType.Keyword,
            EffectType.Damage,
            EffectType.Hitpoint,
            EffectType.Physics,
            EffectType.Movement,
            EffectType.Special
        };

        /// <summary>
        /// Static fixed set of damage types shared by all instances.
        /// </summary>
        private static DamageType[] EditorValueDropdownDamageTypes = new DamageType[]
        {
            DamageType.Physical,
            DamageType.Material,
            DamageType.Mental,
            DamageType.Heat,
            DamageType.Cold,
            DamageType.Flux,
            DamageType.Arcane,
            DamageType.Radiant,
            DamageType.Occult
        };

        /// <summary>
        /// Creates a new implementation for each application data, passing this asset as the
        /// settings source.
        /// </summary>
        public override SpecialEffectImplementation CreateGenericInstance(AbilityEffectImplementationData _effectImplementationData) => new RemoveEffectImplementation(this, _effectImplementationData);
    }


    public class RemoveEffectImplementation : SpecialEffectImplementation
    {
        RemoveEffect m_removeEffect;

        /// <summary>
        /// Kept alongside the copy passed to the base constructor.
        /// </summary>
        AbilityEffectImplementationData m_abilityEffectImplementationData;

        public RemoveEffectImplementation(RemoveEffect _abilityEffect, AbilityEffectImplementationData _effectImplementationData) : base(_abilityEffect, _effectImplementationData)
        {
            m_removeEffect = _abilityEffect;

            m_abilityEffectImplementationData = _effectImplementationData;
        }

        /// <summary>
        /// The base hook runs first. The removal record is then tagged with m_removeEffect so
        /// removals can be traced to this asset.
        /// </summary>
        protected override void OnBeforeApplyImplementation()
        {
            base.OnBeforeApplyImplementation();
            EffectRemovalData effectRemovalData = new EffectRemovalData(m_removeEffect);
            if (!m_removeEffect.bRemoveAllEffects)
            {
                if (m_removeEffect.liRemoveEffectsOfEffectType.Count >= 1)
                {
                    for (int i = 0; i < m_removeEffect.liRemoveEffectsOfEffectType.Count; i++)
                    {
                    }
                }

                if (m_removeEffect.liRemoveDamageEffectsOfDamageType.Count >= 1)
                {
                    for (int i = 0; i < m_removeEffect.liRemoveDamageEffectsOfDamageType.Count; i++)
                    {
                    }
                }

                if (m_removeEffect.liRemoveKeywordEffectsThatActivateListedKeywords.Count >= 1)
                {
                }
            }
        }

        protected override void OnApplyToTarget(float _fTickRate = 0)
        {
            base.OnApplyToTarget();
        }

        protected override void OnEffectRemoved(EffectRemovalData _effectRemovalData)
        {
            base.OnEffectRemoved(_effectRemovalData);
        }
    }
}
