/*
 * Carries why an entity is being destroyed, along with the effect implementation that caused it
 * when there is one. Each constructor picks the reason from the kind of argument it receives.
 * Dispose drops the effect references so this object no longer keeps them alive.
 */
using ELLEDEX.Entities.Effects;
using System;

namespace ELLEDEX.Entities
{
    public class EntityDestroyData : IDisposable
    {
        public EntityDestroyData.DestroyReason m_eDestroyReason;
        /// <summary>
        /// Both the damage and the hitpoint constructors store into this base-typed field under the
        /// same reason, so the reason alone does not tell which of the two it holds.
        /// </summary>
        public EntityEffectImplementationBase m_entityDamageOrHitpointEffectImplementation;
        public EntitySpecialEffectImplementation m_entitySpecialEffectImplementation;
        /// <summary>
        /// No constructor sets this, so it stays 0 until a caller assigns it.
        /// </summary>
        public float m_fDamage;


        public EntityDestroyData()
        {
            m_eDestroyReason = EntityDestroyData.DestroyReason.SceneUnloaded;
        }

        public EntityDestroyData(EntityDestroyData.DestroyReason _eDestroyReason)
        {
            m_eDestroyReason = _eDestroyReason;
        }

        public EntityDestroyData(EntityDamageEffectImplementation _entityDamageEffectImplementation)
        {
            m_eDestroyReason = EntityDestroyData.DestroyReason.DamageOrHitpointEffect;
            m_entityDamageOrHitpointEffectImplementation = _entityDamageEffectImplementation;
        }

        public EntityDestroyData(EntityHitpointEffectImplementation _entityHitpointEffectImplementation)
        {
            m_eDestroyReason = EntityDestroyData.DestroyReason.DamageOrHitpointEffect;
            m_entityDamageOrHitpointEffectImplementation = _entityHitpointEffectImplementation;
        }

        public EntityDestroyData(EntitySpecialEffectImplementation entitySpecialEffectImplementation)
        {
            m_eDestroyReason = EntityDestroyData.DestroyReason.SpecialEffect;
            m_entitySpecialEffectImplementation = entitySpecialEffectImplementation;
        }

        /// <summary>
        /// Only the references are cleared; the reason and m_fDamage can still be read after
        /// disposal.
        /// </summary>
        public void Dispose()
        {
            m_entityDamageOrHitpointEffectImplementation = null;
            m_entitySpecialEffectImplementation = null;
        }

        public enum DestroyReason
        {
            DamageOrHitpointEffect,
            SceneUnloaded,
            KillZone,
            Delete,
            SpecialEffect,
            Encounter,
            AllPlayersDefeated,
            Cheat,
            Despawn,
        }
    }
}
