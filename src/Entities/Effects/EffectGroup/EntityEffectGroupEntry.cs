/*
 * Describes one effect inside an effect group. It holds inline effect data of one type, the timing
 * at which the effect fires, and optional preset assets for each effect type. CreateEffectInstance
 * turns the entry into a live implementation object. It prefers the preset whose type matches the
 * data's effect type and otherwise uses the inline data. It then stamps the entry's timing onto
 * the created effect's data.
 */
using ELLEDEX.Entities.Effects.SpecialEffects;
using WelroRix.Unity.OdinInspector;
using UnityEngine;

namespace ELLEDEX.Entities.Effects.EffectGroup
{
    public class EntityEffectGroupEntry<TEffectData> : IEntityEffectGroupEntry where TEffectData : EntityEffectDataBase, new()
    {
        #region Variables

        /// <summary>
        /// Default timing is OnStart. CreateEffectInstance copies it onto every instance it
        /// creates, overriding what the data itself holds.
        /// </summary>
        [SerializeField]
        protected EntityEffectDataEnums.EffectTiming m_eTiming = EntityEffectDataEnums.EffectTiming.OnStart;
        /// <summary>
        /// The new() constraint lets every entry start with an editable data object instead of
        /// null.
        /// </summary>
        [SerializeField]
        protected TEffectData TheEffectData = new TEffectData();
        /// <summary>
        /// Only the preset whose type matches eEffectType is ever consulted; filled slots for other
        /// types are ignored by both bHasPreset and CreateEffectInstance.
        /// </summary>
        [SerializeField, VCSInlineEditor]
        public EntityKeywordEffectPreset m_keywordPreset;
        [SerializeField, VCSInlineEditor]
        public EntityPhysicsEffectPreset m_physicsPreset;
        [SerializeField, VCSInlineEditor]
        public EntitySpecialEffectPreset m_specialPreset;
        [SerializeField, VCSInlineEditor]
        public EntityMovementEffectPreset m_movementPreset;
        [SerializeField, VCSInlineEditor]
        public EntityHitpointEffectPreset m_hitpointPreset;
        [SerializeField, VCSInlineEditor]
        public EntityDamageEffectPreset m_damagePreset;

        #endregion

        public TEffectData Effect => TheEffectData;

        /// <summary>
        /// True only when the slot matching the current effect type is filled. A damage entry with
        /// only a keyword preset set reports false.
        /// </summary>
        protected bool bHasPreset => bHasKeywordPreset ||
                                     bHasPhysicsPreset ||
                                     bHasSpecialPreset ||
                                     bHasMovementPreset ||
                                     bHasHitpointPreset ||
                                     bHasDamagePreset;
        private bool bHasKeywordPreset => eEffectType == EntityEffectDataEnums.EffectType.Keyword &&
                                          m_keywordPreset != null;
        private bool bHasPhysicsPreset => eEffectType == EntityEffectDataEnums.EffectType.Physics &&
                                          m_physicsPreset != null;
        private bool bHasSpecialPreset => eEffectType == EntityEffectDataEnums.EffectType.Special &&
                                          m_specialPreset != null;
        private bool bHasMovementPreset => eEffectType == EntityEffectDataEnums.EffectType.Movement &&
                                           m_movementPreset != null;
        private bool bHasHitpointPreset => eEffectType == EntityEffectDataEnums.EffectType.Hitpoint &&
                                           m_hitpointPreset != null;
        private bool bHasDamagePreset => eEffectType == EntityEffectDataEnums.EffectType.Damage &&
                                         m_damagePreset != null;

        public EntityEffectDataEnums.EffectTiming eTiming => m_eTiming;
        /// <summary>
        /// The type comes from the serialized data rather than the entry, so changing the data's
        /// type changes which preset slot and switch case apply.
        /// </summary>
        public EntityEffectDataEnums.EffectType eEffectType => TheEffectData.eEffectType;

        public virtual EntityEffectImplementationBase CreateEffectInstance(
            EntityEffectGroupApplicationData _applicationData)
        {
            // The implementation data always references this entry and its inline TheEffectData,
            // even when a preset's data is the one that creates the instance.
            EntityEffectImplementationData parameters = new EntityEffectImplementationData(this, TheEffectData, _applicationData);
            EntityEffectImplementationBase result = null;
            // There is no Special case here; SpecialEffectGroupEntry overrides this method to
            // handle its own preset.
            switch (eEffectType)
            {
                case EntityEffectDataEnums.EffectType.Keyword:
                    result = m_keywordPreset != null ? m_keywordPreset.KeywordEffectData.CreateInstance(parameters) : TheEffectData.CreateInstance(parameters);
                    break;
                case EntityEffectDataEnums.EffectType.Damage:
                    result = m_damagePreset != null ? m_damagePreset.DamageEffectData.CreateInstance(parameters) : TheEffectData.CreateInstance(parameters);
                    break;
                case EntityEffectDataEnums.EffectType.Hitpoint:
                    result = m_hitpointPreset != null ? m_hitpointPreset.HitpointEffectData.CreateInstance(parameters) : TheEffectData.CreateInstance(parameters);
                    break;
                case EntityEffectDataEnums.EffectType.Physics:
                    result = m_physicsPreset != null ? m_physicsPreset.PhysicsEffectData.CreateInstance(parameters) : TheEffectData.CreateInstance(parameters);
                    break;
                case EntityEffectDataEnums.EffectType.Movement:
                    result = m_movementPreset != null ? m_movementPreset.MovementEffectData.CreateInstance(parameters) : TheEffectData.CreateInstance(parameters);
                    break;
                default:
                    break;
            }
            // Timing is applied after creation, so the entry decides when the effect fires
            // regardless of any timing stored in a preset.
            result.EffectDataBase.SetEffectTiming(m_eTiming);

            return result;
        }
    }
}
