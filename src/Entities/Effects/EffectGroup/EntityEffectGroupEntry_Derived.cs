/*
 * Closes the generic entry over each concrete effect data type so that every effect kind has its
 * own non-generic entry class. The special-effect entry adds its own polymorphically serialized
 * data object and overrides instance creation to use it or its preset.
 */
using System;
using ELLEDEX.Entities.Effects.SpecialEffects;
using UnityEngine;

namespace ELLEDEX.Entities.Effects.EffectGroup
{
    public class KeywordEffectGroupEntry : EntityEffectGroupEntry<EntityKeywordEffectData> { }

    public class PhysicsEffectGroupEntry : EntityEffectGroupEntry<EntityPhysicsEffectData> { }

    public class MovementEffectGroupEntry : EntityEffectGroupEntry<EntityMovementEffectData> { }

    public class DamageEffectGroupEntry : EntityEffectGroupEntry<EntityDamageEffectData> { }

    public class HitpointEffectGroupEntry : EntityEffectGroupEntry<EntityHitpointEffectData> { }

    [Serializable]
    public class SpecialEffectGroupEntry : EntityEffectGroupEntry<EntitySpecialEffectData>
    {
        #region Variables

        /// <summary>
        /// SerializeReference lets this field hold a subclass of EntitySpecialEffectData, which the
        /// inherited TheEffectData field would not keep.
        /// </summary>
        [SerializeReference]
        protected EntitySpecialEffectData m_effect = new EntitySpecialEffectData();

        #endregion

        /// <summary>
        /// True only when m_effect holds a subclass, not the base EntitySpecialEffectData itself.
        /// </summary>
        private bool bIsInheritedType => m_effect != null && m_effect.GetType() != typeof(EntitySpecialEffectData);

        public override EntityEffectImplementationBase CreateEffectInstance(
            EntityEffectGroupApplicationData _applicationData)
        {
            EntityEffectImplementationBase result;
            // Unlike the base method, the preset's own data is passed as the implementation data
            // when a preset is used; otherwise m_effect is used for both, never the inherited
            // TheEffectData.
            if (m_specialPreset != null)
                result = m_specialPreset.SpecialEffectData.CreateInstance(new EntityEffectImplementationData(this, m_specialPreset.SpecialEffectData, _applicationData));
            else
            {
                result = m_effect.CreateInstance(new EntityEffectImplementationData(this, m_effect, _applicationData));
            }
            result.EffectDataBase.SetEffectTiming(m_eTiming);
            return result;
        }
    }
}
