/*
 * Defines the designer-set data shared by every use of one ability effect, stored as a
 * ScriptableObject asset: name, icon, UI visibility, category, duration type and length, sub-type
 * flags and two optional pooled particle systems. Subclasses supply TryApplyToTarget, which takes
 * an owner, a target, an innate flag and an optional ability area. They may also override
 * bCanBeApplied and strGetBlockingKeyword to turn targets away. The per-target runtime state lives
 * in AbilityEffectImplementationBase, which reads eDurationType, fDuration and the particle
 * systems from this asset.
 */
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using WelroRix.Unity.EventManager;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.Entities;
using ELLEDEX.Keywords;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.AbilityEffects
{
    public abstract class AbilityEffectBase : ScriptableObject
    {
        /// <summary>
        /// Each value is its own bit, so timings combine: OnStart | Periodical is 1 | 4 = 5.
        /// </summary>
        [Flags]
        public enum EffectTiming
        {
            OnStart = 1 << 0,
            OnFinish = 1 << 1,
            Periodical = 1 << 2,
            OnEnterArea = 1 << 3,
            OnExitArea = 1 << 4,
            Continuous = 1 << 5,
        }

        /// <summary>
        /// AbilityEffectImplementationBase reads this. Temporary expires once fDuration seconds
        /// have passed. Persistent and Continuous never expire by time. Instant counts as expired
        /// at once and skips tick handling. Continuous also tracks the source entities that keep it
        /// alive.
        /// </summary>
        public enum DurationType
        {
            Temporary,
            Persistent,
            Continuous,
            Instant
        }

        [Flags]
        public enum EffectSubType
        {
            Curse = 1 << 0,
            Ground = 1 << 1,
        }

        public enum EffectType
        {
            Keyword,
            Damage,
            Hitpoint,
            Physics,
            Movement,
            Special
        }


        [SerializeField]
        protected string m_strName;

        public string strName => m_strName;

        [SerializeField]
        [IconPreviewField]
        private Sprite m_icon;
        public Sprite Icon => m_icon;

        [SerializeField]
        private bool m_bHideInUi = false;
        public bool bHideInUi => m_bHideInUi;

        [SerializeField]
        private bool m_bIsExploitEffect = false;
        public bool bIsExploitEffect => m_bIsExploitEffect;

        [SerializeField]
        protected EffectType m_eEffectType;
        public EffectType eEffectType => m_eEffectType;

        /// <summary>
        /// The default of 0 is Temporary, the first member.
        /// </summary>
        [SerializeField]
        protected DurationType m_eDurationType = 0;
        public DurationType eDurationType => m_eDurationType;

        /// <summary>
        /// Zero means no sub-type bit is set.
        /// </summary>
        [SerializeField]
        protected EffectSubType m_eSubTypeFlag = 0;
        public EffectSubType eSubTypeFlag => m_eSubTypeFlag;

        /// <summary>
        /// Seconds; compared against elapsed time only for Temporary effects.
        /// </summary>
        [SerializeField]
        protected float m_fDuration;
        public float fDuration => m_fDuration;

        /// <summary>
        /// Spawned on the target once when the effect is applied; no handle to it is kept.
        /// </summary>
        [SerializeField]
        private AutoRecycleParticleSystem m_OnEffectActivationParticleSystem = default;
        public AutoRecycleParticleSystem OnEffectActivationParticleSystem => m_OnEffectActivationParticleSystem;

        /// <summary>
        /// Spawned parented to the target on apply and stopped when the implementation is removed.
        /// </summary>
        [SerializeField]
        private AutoRecycleParticleSystem m_OnEffectContinuousParticleSystem = default;
        public AutoRecycleParticleSystem OnEffectContinuousParticleSystem => m_OnEffectContinuousParticleSystem;


        public abstract AbilityEffectImplementationBase TryApplyToTarget(Entity _entityOwner, Entity _entityTarget, bool _bInnateEffect = false, AbilityArea.AbilityAreaObject _abilityAreaOwner = null);

        public virtual bool bCanBeApplied(Entity _entityTarget)
        {
            return true;
        }

        /// <summary>
        /// The base returns null rather than an empty list, so callers must handle null;
        /// KeywordEffect returns a list instead.
        /// </summary>
        public virtual List<string> strGetBlockingKeyword(Entity _entityTarget)
        {
            return null;
        }
    }
}
