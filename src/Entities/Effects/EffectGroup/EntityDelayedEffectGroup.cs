/*
 * Serializable pair of an effect group and a delay value, both set in the inspector and exposed
 * read-only.
 */
using ELLEDEX.Entities.Effects.SpecialEffects;
using UnityEngine;

namespace ELLEDEX.Entities.Effects.EffectGroup
{
    [System.Serializable]
    public class EntityDelayedEffectGroup
    {
        [SerializeField]
        private EntityEffectGroup m_effectGroup;

        [SerializeField]
        private float m_fDelay;

        public EntityEffectGroup EffectGroup { get => m_effectGroup; }
        public float fDelay { get => m_fDelay; }
    }
}
